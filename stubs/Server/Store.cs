// Stand-in backend: the in-memory state of the company server (companies, accounts, tasks, chat,
// notifications) and the server's own setup lists for company sign-up.
namespace ObreRelServer
{
    public class Company
    {
        public int Id; public string ArName, EnName, HREmail, Email, Code;
        public int OwnerId, CategoryId, CountryId, NumberOfEmployee, PackageID;
        public bool IsAutomatedDailyReport; public string LogoPath;
        public DateTime StartDate;
    }

    public class User
    {
        public int Id, CompanyId, AccountType, ManagerId; // AccountType 1 = owner, 2 = staff
        public string Phone, Password, Name, ArName, JobTitle, Email, PicPath;
        public bool IsActivated; public string ActivationCode, MemberCode, MobileKey, Token;
        public int? MobileType; public DateTime LastAction;
    }

    public class TaskItem
    {
        public int Id, OwnerId, CompanyId, State = 3, GroupTaskType = 1, Priority;
        public string Title, Description; public DateTime? Start, End, EndRepeat;
        public bool? Repeated; public int? RepeatPeriod; // TaskRepeatedPeriod: 1 daily, 2 weekly, 3 monthly, 4 yearly
        public DateTime Created; public bool Deleted; public int? FromTaskId; public DateTime? LastRepeat;
    }

    public class Assignment
    {
        public int Id, TaskId, UserId, ById; public float Ameter; public float? Rate;
        public DateTime Assigned; public DateTime? Finished; public int SeenState = 2; // SeenState: 2 sent, 3 in the assignee's list, 4 opened by the assignee
        public bool Deleted; public bool Pending; // Pending: waits for the approval of the member's manager
        public DateTime Changed;
    }

    public class Todo { public int Id, TaskId; public int? UserId; public string Title; public DateTime? Remind; public Dictionary<int, int> States = new(); }
    public class Review { public int Id, TaskId, UserId, ById; public string Text; public double Rate; public DateTime Date; }
    public class Approval { public int Id, TaskId, UserId, ById, ApproverId; public DateTime Date; public int Status; public string Reason; } // 0 waiting, 1 approved, 2 rejected
    public class Attachment { public int Id, TaskId, ById; public string Path, FileType; }

    public class Chat
    {
        public int Id; public string Kind; // PRV, Group, TaskPRV
        public List<int> Members = new(); public int? TaskId; public string Title, IconPath; public int OwnerId;
        public DateTime Created; public bool Deleted;
    }

    public class Message
    {
        public int Id, ChatId, From, To; public int? TaskId; public string MsgType, Text, Value, State = "Sent";
        public bool Deleted; public DateTime Date;
    }

    public class Notification
    {
        public int Id, ToUserId; public string ActionType, FromName, GroupTitle, TaskType, Text;
        public int? IdFrom, GroupId, TaskId, UserId; public DateTime Date; public bool Seen;
    }

    public class OrderRequest { public int Id, CompanyId, ById, PackageID, CountryId, CategoryId, NumberOfEmployee; public string ArCompany, EnCompany, ArName, EnName, Notes, HREmail, Phone; public DateTime Date; }

    public class Store
    {
        public readonly object Lock = new();
        int lastId;
        readonly Random random = new();

        public List<Company> Companies = new();
        public List<User> Users = new();
        public List<TaskItem> Tasks = new();
        public List<Assignment> Assignments = new();
        public List<Todo> Todos = new();
        public List<Review> Reviews = new();
        public List<Approval> Approvals = new();
        public List<Attachment> Attachments = new();
        public List<Chat> Chats = new();
        public List<Message> Messages = new();
        public List<Notification> Notifications = new();
        public List<OrderRequest> Orders = new();
        public List<(int UserId, string Text, DateTime Date)> Reports = new();
        readonly Dictionary<string, byte[]> files = new(StringComparer.OrdinalIgnoreCase);

        // The server's own configuration for the sign-up pickers (GetCompanyRegisterSettings).
        public static readonly (int Id, string Ar, string En)[] Categories =
        {
            (1, "تقنية المعلومات", "Information Technology"), (2, "تجارة", "Trade"), (3, "صناعة", "Industry"),
            (4, "خدمات", "Services"), (5, "تعليم", "Education"), (6, "صحة", "Health"),
        };
        public static readonly (int Id, string Ar, string En, string Code)[] Countries =
        {
            (1, "مصر", "Egypt", "+20"), (2, "السعودية", "Saudi Arabia", "+966"), (3, "الإمارات", "United Arab Emirates", "+971"),
            (4, "الأردن", "Jordan", "+962"), (5, "الكويت", "Kuwait", "+965"),
        };
        public static readonly (int Id, double Price, int Users, string Ar, string En)[] Packages =
        {
            (1, 0, 5, "المجانية", "Free"), (2, 50, 20, "الأساسية", "Basic"), (3, 150, 100, "المتقدمة", "Advanced"), (4, 400, 1000, "الشركات", "Enterprise"),
        };
        /// <summary>Number-of-employees choices of the sign-up page (ids 1-5).</summary>
        public static readonly int[] EmployeeRanges = { 10, 50, 100, 500, 1000 };

        /// <summary>One id sequence for every record, so an id names one record whatever its kind;
        /// ids holding "404" are skipped (the app takes any reply holding "404" for an expired token).</summary>
        public int NextId()
        {
            do lastId++; while (lastId.ToString().Contains("404"));
            return lastId;
        }

        public string NewCode(int digits)
        {
            string code;
            do code = random.Next((int)Math.Pow(10, digits - 1), (int)Math.Pow(10, digits)).ToString(); while (code.Contains("404"));
            return code;
        }

        public string NewToken()
        {
            string t;
            do t = Guid.NewGuid().ToString("N"); while (t.Contains("404"));
            return t;
        }

        public void PutFile(string path, byte[] bytes) { lock (files) files[path] = bytes; }
        public byte[] GetFile(string path) { lock (files) return files.TryGetValue(path, out var b) ? b : null; }
        public void RemoveFile(string path) { if (path != null) lock (files) files.Remove(path); }

        public User UserById(int id) => Users.FirstOrDefault(u => u.Id == id);
        /// <summary>The account with this login token; null when the token is empty or unknown.</summary>
        public User UserByToken(string token) => string.IsNullOrEmpty(token) ? null : Users.FirstOrDefault(u => u.Token == token);
        /// <summary>The account with this id when it is in the same company as me, else null.</summary>
        public User Colleague(User me, int id) => UserById(id) is User u && u.CompanyId == me.CompanyId ? u : null;
        public TaskItem TaskById(int id) => Tasks.FirstOrDefault(t => t.Id == id && !t.Deleted);
        public Company CompanyOf(User u) => Companies.FirstOrDefault(c => c.Id == u.CompanyId);
        public IEnumerable<User> CompanyUsers(User u) => Users.Where(x => x.CompanyId == u.CompanyId);

        /// <summary>What a real server sends by SMS: printed on the console.</summary>
        public static void Sms(string phone, string text)
        {
            Console.WriteLine($"[SMS to {phone}] {text}");
            Console.Out.Flush();
        }
    }
}
