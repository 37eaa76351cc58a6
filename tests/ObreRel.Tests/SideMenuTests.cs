// Side-menu jobs: team members' performance and report (J27), my team's tasks and copy (J28),
// my performance (J29), Task Manager Web QR login (J30), share / invite (J31), about (J32).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Loader;
using ObreRelServer;
using ObreRelServer.SignalR;
using Xunit;

namespace ObreRel.Tests
{
    /// <summary>
    /// Each fact builds its own owner and staff on fresh phones and reads the shared Store under
    /// its lock to check what the server recorded.
    /// </summary>
    public class SideMenuTests : AppTest
    {
        public SideMenuTests(ServerFixture server) : base(server) { }

        /// <summary>An owner on the home page with members Mona (Designer) and Sami (Developer).</summary>
        (TestPhone Phone, User Owner, TestPhone MonaPhone, User Mona, User Sami) Team()
        {
            // Sami's phone is not kept because only Mona acts from her own phone later; Sami only
            // has to exist as a member.
            var phone = StartPhone();
            var owner = Owner(phone);
            var monaPhone = StartPhone();
            var mona = Staff(monaPhone, owner, "Mona", "Designer");
            var sami = Staff(StartPhone(), owner, "Sami", "Developer");
            return (phone, owner, monaPhone, mona, sami);
        }

        /// <summary>The owner creates a task from the home toolbar (J13) for the named members, with to-dos.</summary>
        static void NewTask(TestPhone phone, string title, string priority, string[] members, params string[] todos)
        {
            // Unlike CompanyTest's helper, priority here is a picker index passed as text, the due
            // date is ten days ahead, and several members can be ticked. Each member is ticked by
            // the checkbox on its row of the screen captured after tapping Staff.
            var screen = Run(phone, "tap Add New Task", "type arCompanyNameEntry " + title, "type TaskDescription About " + title,
                "pick dateTo " + DateTime.Today.AddDays(10).ToString("yyyy-MM-dd"), "pick tasktypepik 0", "pick PriorityPicker " + priority, "tap Staff");
            foreach (var m in members)
                Run(phone, "pick " + HandleOn(screen, m, "checkbox") + " on");
            Run(phone, "tap To-do");
            foreach (var t in todos)
                Run(phone, "type TaskDescriptio " + t, "tap TASKSLIST.png");
            Run(phone, "tap Save");
            // This helper does not go Home afterwards, so the phone stays wherever Save and its
            // alerts leave it.
            phone.AnswerAll();
        }

        /// <summary>Opens a side-menu row by its text, as a user would (menu, then the row).</summary>
        static string Menu(TestPhone phone, string row)
        {
            // The row index is read from the menu as it renders, so the helper finds a row by its
            // text rather than by a fixed position. RowOf throws when no row holds the text.
            var screen = Run(phone, "tap menu");
            return Run(phone, "item navigationList " + RowOf(screen, row));
        }

        /// <summary>
        /// yyyy-MM-dd is the form the date pickers take, as with dateTo in the task helpers.
        /// </summary>
        static string Day(DateTime d) => d.ToString("yyyy-MM-dd");

        [Fact]
        public void J27_OwnerSeesMembersPerformanceAndProgressAndSendsTheReport()
        {
            var (phone, owner, monaPhone, mona, sami) = Team();
            // Mona gets one task and Sami two, so Sami's progress page below counts 2.
            NewTask(phone, "Paint walls", "0", new[] { "Mona", "Sami" });
            NewTask(phone, "Fix server", "2", new[] { "Sami" });
            // Mona opens her first task, sets the progress slider to 60 and confirms with Yes.
            // That gives her the 60% the owner sees, while Sami has set nothing and stays at 0%.
            Run(monaPhone, "tap Tasks", "item ToTaskListView 0", "pick slider 60", "tap Save", "answer Yes");
            AnswerAll(monaPhone);

            var screen = Menu(phone, "Team members");
            Shows(screen, "MyTeamMembers");
            Shows(screen, "Mona | Designer | 60%");
            Shows(screen, "Sami | Developer | 0%");

            screen = Run(phone, "item SessionsList " + RowOf(screen, "Sami"));
            Shows(screen, "TeamMemberProgress");
            Shows(screen, "label Name: \"Sami\"");
            Shows(screen, "Position: Developer");
            Shows(screen, "Number of tasks: 2");

            // report.png sends the report. Its JSON text in the Store is expected to hold Mona's
            // display name and a TotalProgress of 60.
            screen = Run(phone, "back", "tap report.png");
            Shows(screen, "The report was sent");
            lock (Server.Store.Lock)
            {
                var report = Server.Store.Reports.Last(r => r.UserId == owner.Id).Text;
                Assert.Contains("\"Contact_DisplayName\":\"Mona\"", report);
                Assert.Contains("\"TotalProgress\":60", report);
            }
        }

        [Fact]
        public void J27_DateRangeRules_EndBeforeStartIsRefused_OtherMonthsHoldNoTasks_OfflineNoLoadNoReport()
        {
            var (phone, owner, _, mona, _) = Team();
            NewTask(phone, "Paint walls", "0", new[] { "Mona" });
            // month is the first day of the current month, and the picked ranges are built around
            // it.
            var month = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);

            Menu(phone, "Team members");
            // From the 2nd of this month to the last day of the previous month puts the end before
            // the start. The page refuses it with an alert, which is answered next.
            var screen = Run(phone, "pick from " + Day(month.AddDays(1)), "pick to " + Day(month.AddDays(-1)));
            Shows(screen, "your selected End Date is before the Start Date.");
            AnswerAll(phone);

            // a range of last month: the member had no task then
            screen = Run(phone, "pick from " + Day(month.AddMonths(-1)));
            screen = Run(phone, "item SessionsList " + RowOf(screen, "Mona"));
            Shows(screen, "Number of tasks: 0");
            // and this month again: one
            screen = Run(phone, "back", "pick to " + Day(month.AddMonths(1).AddDays(-1)));
            // The end becomes the last day of this month (the first of next month minus one day),
            // so the task made today falls inside the range and counts 1.
            screen = Run(phone, "item SessionsList " + RowOf(screen, "Mona"));
            Shows(screen, "Number of tasks: 1");

            // Offline the report is refused with an alert and nothing reaches the Store for this
            // owner. Reopening the page and changing a date are refused the same way.
            screen = Run(phone, "back", "net off", "tap report.png");
            Shows(screen, "no internet connection");
            AnswerAll(phone);
            lock (Server.Store.Lock)
                Assert.DoesNotContain(Server.Store.Reports, r => r.UserId == owner.Id);
            screen = Menu(phone, "Team members");
            Shows(screen, "no internet connection");
            AnswerAll(phone);
            Shows(Run(phone, "pick from " + Day(month.AddDays(1))), "no internet connection");
        }

        [Fact]
        public void J28_OwnerSeesTeamTasksOpensTheirTabsAndCopiesOneIntoANewTask()
        {
            var (phone, owner, _, mona, sami) = Team();
            // Priority index 1 is expected to show as "Important" on the task tabs, and the task
            // gets two to-dos.
            NewTask(phone, "Clean desk", "1", new[] { "Mona" }, "Sort papers", "Wipe screen");

            var screen = Menu(phone, "My team's tasks");
            Shows(screen, "MyTeamMembersTasks");
            Shows(screen, "Clean desk");
            Shows(screen, "Sent to Mona");

            // The row opens the task's tabs; To-do and Files are tabs within that page.
            screen = Run(phone, "item ToTaskListView " + RowOf(screen, "Clean desk"));
            Shows(screen, "TaskTabs");
            Shows(screen, "label arCompanyNameEntry: \"Clean desk\"");
            Shows(screen, "label Priority: \"Important\"");
            screen = Run(phone, "tap To-do");
            Shows(screen, "Sort papers");
            Shows(screen, "Wipe screen");
            Shows(Run(phone, "tap Files"), "AttachmentsTaskPages");

            screen = Run(phone, "back");
            // Back returns to the team task list, where the row's image opens AddNewTask prefilled
            // from the task as a copy.
            screen = Run(phone, "tap " + HandleOn(screen, "Clean desk", "image"));
            Shows(screen, "AddNewTask");
            Shows(screen, "entry arCompanyNameEntry: \"Clean desk\"");
            Shows(screen, "picker PriorityPicker: \"Important\"");
            screen = Run(phone, "tap Staff");
            // Only Sami is ticked for the copy. The Store should then hold two tasks of this title
            // for the owner, the second with priority 1 and assigned to Sami.
            Run(phone, "pick " + HandleOn(screen, "Sami", "checkbox") + " on", "tap Save");
            AnswerAll(phone);

            lock (Server.Store.Lock)
            {
                // Where keeps the Store's order, so copies[1] is the task added later, the copy.
                var copies = Server.Store.Tasks.Where(t => t.OwnerId == owner.Id && t.Title == "Clean desk").ToList();
                Assert.Equal(2, copies.Count);
                Assert.Equal(1, copies[1].Priority);
                Assert.Contains(Server.Store.Assignments, a => a.TaskId == copies[1].Id && a.UserId == sami.Id);
            }
            Shows(phone.Render(), "Sent to Sami");
        }

        [Fact]
        public void J28_SearchAndSortByDateAndPriority_OfflineTheListComesFromThePhoneAndDetailsNeedTheNetwork()
        {
            var phone = StartPhone();
            var owner = Owner(phone);
            Staff(StartPhone(), owner, "Mona", "Designer");
            NewTask(phone, "Alpha", "0", new[] { "Mona" });
            Run(phone, "wait 1"); // the server keeps whole seconds
            // Beta is made later and with priority index 2. The unsorted list shows Alpha first,
            // while both the date sort and the priority sort put Beta above Alpha.
            NewTask(phone, "Beta", "2", new[] { "Mona" });

            var screen = Menu(phone, "My team's tasks");
            Assert.True(screen.IndexOf("Alpha") < screen.IndexOf("Beta"), screen);
            // search#1 filters as typed, and "alp" leaves only Alpha. Typing a blank clears the
            // filter before the sort sheet is opened and answered.
            screen = Run(phone, "type search#1 alp");
            Shows(screen, "(1 rows)");
            Shows(screen, "Alpha");
            screen = Run(phone, "type search#1 ", "tap imgpicker", "answer Date");
            Assert.True(screen.IndexOf("Beta") < screen.IndexOf("Alpha"), screen);
            screen = Run(phone, "tap imgpicker", "answer Priority");
            Assert.True(screen.IndexOf("Beta") < screen.IndexOf("Alpha"), screen);

            // Offline the list still shows both tasks from the phone, but opening one shows its
            // tabs with a no-connection message.
            Run(phone, "net off");
            screen = Menu(phone, "My team's tasks");
            Shows(screen, "(2 rows)");
            screen = Run(phone, "item ToTaskListView " + RowOf(screen, "Beta"));
            Shows(screen, "TaskTabs");
            Shows(screen, "No Internet connection");
        }

        [Fact]
        public void J29_MemberAndOwnerSeeTheirOwnPerformance()
        {
            var (phone, owner, monaPhone, mona, _) = Team();
            NewTask(phone, "Paint walls", "0", new[] { "Mona" });
            NewTask(phone, "Order paper", "0", new[] { "Mona" });
            // Mona sets one of her two tasks to 50%. Her page is then expected to show progress
            // 25%, which is (50 + 0) / 2, next to an ideal of 75%.
            Run(monaPhone, "tap Tasks", "item ToTaskListView 0", "pick slider 50", "tap Save", "answer Yes");
            AnswerAll(monaPhone);
            Run(monaPhone, "back");

            var screen = Menu(monaPhone, "My performance");
            Shows(screen, "MyPerformance");
            Shows(screen, "pie: Ideal 75% | Progress 25%");
            Shows(screen, "Position: Designer");
            Shows(screen, "Number of tasks: 2");

            // The owner's own page shows no progress and counts the two members.
            screen = Menu(phone, "My performance");
            Shows(screen, "pie: Ideal 100% | Progress 0%");
            Shows(screen, "Team members: 2");

            Run(phone, "net off");
            Shows(Menu(phone, "My performance"), "no internet connection");
        }

        [Fact]
        public void J30_ScannedQrCodeLogsTheWebSessionIn_OfflineItIsNotSent()
        {
            var phone = StartPhone();
            var owner = Owner(phone);
            // A fresh code per run keeps the key unique in SignalRServer.WebSessions, a static the
            // test reads directly.
            var code = "web-" + Guid.NewGuid().ToString("N");
            var qr = TempFile("qr.txt", System.Text.Encoding.UTF8.GetBytes(code));

            // The scanner page connects to SignalR after a short wait and announces it in an
            // alert. The file command feeds the QR text as if scanned. Two seconds later the phone
            // is back home, with the code mapped to the owner's id.
            var screen = Menu(phone, "Task Manager Web");
            Shows(screen, "ZXingScannerPage");
            Run(phone, "wait 1");
            Assert.Contains("Connected to SignalR.", phone.AnswerAll());
            screen = Run(phone, "file " + qr, "wait 2");
            Shows(screen, "TappedHomeScreen");
            Assert.Equal(owner.Id, SignalRServer.WebSessions[code]);

            var offline = "web-" + Guid.NewGuid().ToString("N");
            qr = TempFile("qr.txt", System.Text.Encoding.UTF8.GetBytes(offline));
            // The second scan happens with the network off. The phone still returns home, but the
            // code is never registered.
            Menu(phone, "Task Manager Web");
            Run(phone, "wait 1");
            AnswerAll(phone);
            screen = Run(phone, "net off", "file " + qr, "wait 2");
            Shows(screen, "TappedHomeScreen");
            Assert.False(SignalRServer.WebSessions.ContainsKey(offline));
        }

        [Fact]
        public void J31_ShareSendsTheMemberCodeWithTheStoreLinks()
        {
            var phone = StartPhone();
            var owner = Owner(phone);
            var screen = Menu(phone, "Share");
            Shows(screen, "TappedHomeScreen");
            var shared = SharedMessages().Where(m => m.Text.Contains(owner.MemberCode)).ToList();
            Assert.Single(shared);
            Assert.Equal("Task Managar invitation", shared[0].Title);
            Assert.Contains("play.google.com", shared[0].Url);
        }

        /// <summary>What the Share stand-ins of all phones of this run were asked to send.</summary>
        static IEnumerable<(string Title, string Text, string Url)> SharedMessages() =>
            AssemblyLoadContext.All.SelectMany(c => c.Assemblies)
                .Select(a => a.GetType("Plugin.Share.CrossShare")).Where(t => t != null)
                .SelectMany(t => ((System.Collections.IEnumerable)t.GetProperty("Shared").GetValue(null)).Cast<dynamic>().ToList())
                .Select(m => ((string)m.Title, (string)m.Text, (string)m.Url));

        [Fact]
        public void J32_AboutOpensFromTheCompanySignUpAndFromTheMenu()
        {
            var phone = StartPhone();
            // Before signing in, About opens as a second modal from the info button of the company
            // sign-up page. Two backs close it and then the sign-up page.
            var screen = Run(phone, "tap registerNewComapany", "tap info");
            Shows(screen, "About \"About\"  (modal 2)");
            Run(phone, "back", "back");
            Owner(phone);
            // Once the owner is signed up, About opens from the menu inside the navigation page
            // and shows a web view.
            screen = Menu(phone, "About");
            Shows(screen, "NavigationPage > About \"About\"");
            Shows(screen, "web view");
        }
    }
}
