// Notification jobs: the notifications panel (J24), a push received (J25) and a push opened (J26).
using System;
using System.Linq;
using System.Text.RegularExpressions;
using ObreRelServer;
using Xunit;

namespace ObreRel.Tests
{
    /// <summary>What the notification, background and chat tests share: tasks, chats and pushes from the Host's commands.</summary>
    public abstract class CompanyTest : AppTest
    {
        protected CompanyTest(ServerFixture server) : base(server) { }

        /// <summary>Creates a task from the home page's toolbar for one member (J13).</summary>
        protected static void NewTask(TestPhone phone, string title, string member, params string[] todos)
        {
            // The title goes into the arCompanyNameEntry handle. The due date is twenty days after
            // today, and the first task type and priority are picked by index 0. The screen after
            // tapping Staff is kept because the member's checkbox handle is read from it.
            var screen = Run(phone, "tap Add New Task", "type arCompanyNameEntry " + title, "type TaskDescription About " + title,
                "pick dateTo " + DateTime.Today.AddDays(20).ToString("yyyy-MM-dd"), "pick tasktypepik 0", "pick PriorityPicker 0", "tap Staff");
            // HandleOn takes the first checkbox#n on the line that holds the member's name, so the
            // name must sit on the same row as its checkbox. First throws when no line holds it.
            Run(phone, "pick " + HandleOn(screen, member, "checkbox") + " on", "tap To-do");
            foreach (var todo in todos)
                Run(phone, "type TaskDescriptio " + todo, "tap TASKSLIST.png");
            // Save can raise alerts, so they are answered before Home backs out of the stacked
            // pages. The next helper then starts from the home tabs.
            Run(phone, "tap Save");
            AnswerAll(phone);
            Home(phone);
        }

        /// <summary>Sends a private chat message from the contacts tab (J20).</summary>
        protected static string Chat(TestPhone phone, string name, string text)
        {
            // Starting from home makes the Contacts tab reachable whatever page an earlier step
            // left open.
            Home(phone);
            var screen = Run(phone, "tap Contacts");
            // The second image handle (index 1) on the contact's row opens the chat. The text goes
            // into Msg and is sent with EnterButton.
            Run(phone, "tap " + HandleOn(screen, name, "image", 1), "type Msg " + text, "tap EnterButton");
            // The chat screen is captured before Home leaves it, so the caller can check the sent
            // message.
            screen = phone.Render();
            Home(phone);
            return screen;
        }

        /// <summary>A push arrives on the phone (the Host's push command with the payload in a file).</summary>
        protected static string Push(TestPhone phone, string json) =>
            Run(phone, "push " + TempFile("push.json", System.Text.Encoding.UTF8.GetBytes(json)));

        /// <summary>Now as the pushes write NotificationDate (en-US).</summary>
        protected static string PushDate => DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>
        /// The Store is read under its lock because the in-process server writes the same lists.
        /// Last throws when the user has no notification yet.
        /// </summary>
        protected Notification LastNotificationOf(User user)
        {
            lock (Server.Store.Lock)
                return Server.Store.Notifications.Last(n => n.ToUserId == user.Id);
        }

    }

    /// <summary>
    /// Each fact starts its own phones on fresh data folders but shares one server, so Store
    /// lookups filter by the users made in that fact.
    /// </summary>
    public class NotificationTests : CompanyTest
    {
        public NotificationTests(ServerFixture server) : base(server) { }

        [Fact]
        public void J24_PanelListsTaskChatAndApprovalMarksReadAndOpensThem()
        {
            var o = StartPhone();
            var owner = Owner(o);
            var a = StartPhone();
            var sam = Staff(a, owner, "Sam Staff");
            var b = StartPhone();
            Staff(b, owner, "Bea Staff");

            // Sam's task for Bea turns into a request the owner sees. The owner's task for Sam
            // gives Sam's phone the task row that is opened at the end.
            NewTask(a, "Fix the door", "Bea Staff");      // a member's task for another member: the owner approves it
            Chat(a, "Olga", "Hi boss");
            NewTask(o, "Paint the wall", "Sam Staff");

            var panel = Run(o, "tap Notifications");
            Assert.Contains("Sam Staff asks to assign \"Fix the door\" to Bea Staff", panel);
            Assert.Contains("Sam Staff: Hi boss", panel);
            // The assertions expect the owner's last notification to be Sam's chat, with
            // ActionType "0" and still unread.
            var chat = LastNotificationOf(owner);
            Assert.Equal("0", chat.ActionType);
            Assert.False(chat.Seen);

            // RowOf reads the [n] index of the panel row holding the text, and the item command
            // opens that row. Opening it is what should set Seen on the server's record, which is
            // checked under the lock.
            var screen = Run(o, "item notifiList " + RowOf(panel, "Hi boss"));
            Assert.Contains("ChatPage \"Sam Staff\"", screen);
            Assert.Contains("Hi boss", screen);
            lock (Server.Store.Lock)
                Assert.True(chat.Seen);

            Run(o, "back");
            // The row index of the request is read from the panel as rendered after back, not from
            // the earlier snapshot.
            screen = Run(o, "item notifiList " + RowOf(o.Render(), "Fix the door"));
            Assert.Contains("> RequestsTasks", screen);
            Assert.Contains("list RequestList: (1 rows)", screen);
            Assert.Contains("Fix the door", screen);

            // On Sam's phone the owner's task shows as "New task: …" and opens the receiver's task
            // tabs.
            panel = Run(a, "tap Notifications");
            screen = Run(a, "item notifiList " + RowOf(panel, "New task: Paint the wall"));
            Assert.Contains("ToUserTaskDetailsTabs", screen);
            Assert.Contains("Paint the wall", screen);
        }
    

        [Fact]
        public void J25_PushedChatMessageIsStoredShownInThePanelAndMarkedReceived()
        {
            var o = StartPhone();
            var owner = Owner(o);
            var a = StartPhone();
            var sam = Staff(a, owner, "Sam Staff");
            Chat(a, "Olga", "Hi boss");
            // The message and notification records are taken from the Store so the pushed payload
            // can carry their real ids.
            Message m;
            lock (Server.Store.Lock)
                m = Server.Store.Messages.Last(x => x.From == sam.Id);
            var n = LastNotificationOf(owner);

            // The raw string uses double braces for interpolation, so single braces stay literal
            // JSON. MessageDetails is itself a JSON string with escaped quotes. kind fills
            // ChatMessagType: the test sends "1" first and later "3", after which the chat shows
            // the message as deleted.
            string Payload(string kind) => $$"""
                {"title":"Sam Staff","body":"Hi boss","additionalData":{"ActionType":"0","NotificationDate":"{{PushDate}}",
                 "ChatMessagType":"{{kind}}","Id":"{{sam.Id}}","FromName":"Sam Staff","ChatMsgId":"{{m.Id}}","NotificationPanelID":"{{n.Id}}",
                 "MessageDetails":"{\"ChatMsgId\":{{m.Id}},\"ChatId\":{{m.ChatId}},\"ChatFrom\":{{sam.Id}},\"ChatTo\":{{owner.Id}},\"FromName\":\"Sam Staff\",\"ChatType\":1,\"MsgType\":1,\"Message\":\"Hi boss\",\"MsgDate\":\"2026-01-05T10:00:00\",\"IsText\":true}"} }
                """;
            // The push adds tray entry notification#1. The assertion below expects the server's
            // message State to read "Recivied" as a result.
            var screen = Push(o, Payload("1"));
            Assert.Contains("notification#1: Sam Staff — Hi boss", screen);
            lock (Server.Store.Lock)
                Assert.Equal("Recivied", m.State);

            var panel = Run(o, "tap Notifications");
            // NotificationDate comes from PushDate, which is the current time, so the row renders
            // its date as "now".
            Assert.Matches(@"\[\d\] Hi boss \| now", panel);   // the push's own date and time

            // offline the chat shows what the phone keeps: the pushed message, then its deletion
            string ChatOffline()
            {
                // Home comes first so the contact row is on screen. With the network off the chat
                // can only show what the phone stored, and the network is turned back on after
                // leaving the chat.
                Home(o);
                Run(o, "net off");
                var chat = Run(o, "tap " + HandleOn(o.Render(), "Sam Staff", "image", 1));
                Run(o, "back", "net on");
                return chat;
            }
            Assert.Matches(@"\[0\] Hi boss \|", ChatOffline());
            // A second push for the same ChatMsgId with kind "3" changes the stored copy, so the
            // offline chat's first row now reads as deleted.
            Push(o, Payload("3"));
            Assert.Matches(@"\[0\] ⊘ This Message was deleted \|", ChatOffline());
            // opened, the notification is marked read by its own panel id
            Assert.Contains("> ChatPage", Run(o, "tap notification#1"));
            // Seen turning true shows that the tray tap marked the notification read through the
            // NotificationPanelID from the first payload.
            lock (Server.Store.Lock)
                Assert.True(n.Seen);
        }

        [Fact]
        public void J26_OpeningAPushGoesToTheChatGroupTaskOrTaskChat()
        {
            var o = StartPhone();
            var owner = Owner(o);
            var a = StartPhone();
            var sam = Staff(a, owner, "Sam Staff");
            NewTask(o, "Paint the wall", "Sam Staff");
            // t is the owner's latest task, and its id is the target of the task pushes below.
            TaskItem t;
            lock (Server.Store.Lock)
                t = Server.Store.Tasks.Last(x => x.OwnerId == owner.Id);

            // Each push carries NotificationPanelID "0" plus the given target fields. It is opened
            // from the tray, and Home afterwards clears the stack so the next push starts from the
            // home tabs.
            string Open(TestPhone phone, string data)
            {
                // data is spliced into additionalData after a comma, so it must be JSON members
                // with no leading comma.
                Push(phone, $$"""{"title":"ObreRel","body":"News","additionalData":{"NotificationDate":"{{PushDate}}","NotificationPanelID":"0",{{data}} } }""");
                var page = Run(phone, "tap notification#1");
                Home(phone);
                return page;
            }

            // ActionType "0" with the sender's Id is expected to open the private chat with that
            // sender.
            Assert.Contains("> ChatPage \"Sam Staff\"", Open(o, $$"""
                "ActionType":"0","ChatMessagType":"0","Id":"{{sam.Id}}","FromName":"Sam Staff","ChatMsgId":"0","MessageDetails":"{}"
                """));
            // ActionType "1" with GroupId and GroupTitle is expected to open GroupChatPage here.
            Assert.Contains("> GroupChatPage", Open(o, """
                "ActionType":"1","GroupId":"77","GroupTitle":"Painters","ChatMsgId":"0","MessageDetails":"{\"ChatMsgId\":0}"
                """));
            // On the owner's phone, ActionType "2" with TaskType "1" is expected to open the team
            // member's task tabs for TaskId.
            var page = Open(o, $$"""
                "ActionType":"2","TaskType":"1","TaskId":"{{t.Id}}","UserId":"{{sam.Id}}"
                """);
            Assert.Contains("> TeamMemberTaskDetailsTabs", page);
            Assert.Contains("Paint the wall", page);
            // ActionType "3" opens the task's chat; with TaskType "1" it is the chat of a sent
            // task.
            Assert.Contains("> ChatPageForTaskSent", Open(o, $$"""
                "ActionType":"3","TaskType":"1","TaskId":"{{t.Id}}","UserId":"{{sam.Id}}","ChatMsgId":"0","MessageDetails":"{\"ChatMsgId\":0}"
                """));
            // ActionType "4" carries no target, and no page is expected to be stacked over the
            // home tabs afterwards.
            page = Open(o, """
                "ActionType":"4"
                """);
            Assert.DoesNotContain("stack: ", page);

            Assert.Contains("Paint the wall", Run(a, "tap Tasks"));   // the inbox the member keeps
            // On the member's phone TaskType "2" opens the receiver's task tabs. In the ActionType
            // "3" push, UserId names the owner, who is the other side of that task chat.
            page = Open(a, $$"""
                "ActionType":"2","TaskType":"2","TaskId":"{{t.Id}}","UserId":"{{sam.Id}}"
                """);
            Assert.Contains("> ToUserTaskDetailsTabs", page);
            Assert.Contains("Paint the wall", page);
            Assert.Contains("> ChatPageForTaskInbox", Open(a, $$"""
                "ActionType":"3","TaskType":"2","TaskId":"{{t.Id}}","UserId":"{{owner.Id}}","ChatMsgId":"0","MessageDetails":"{\"ChatMsgId\":0}"
                """));
        }
    

        [Fact]
        public void J24_J26_RowsWhoseGroupOrTaskIsNotOnThePhoneAlertAndRowsWithoutTargetStayPut()
        {
            var o = StartPhone();
            Owner(o);
            // Arrives increments id before each push, so the three rows get their own panel ids:
            // 900001, 900002 and 900003.
            var id = 900000;
            // data is pasted right after NotificationPanelID, so a non-empty fragment must start
            // with its own comma. An empty fragment leaves the push with no target fields.
            void Arrives(string action, string body, string data) => Push(o, $$"""
                {"title":"ObreRel","body":"{{body}}","additionalData":{"ActionType":"{{action}}","NotificationDate":"{{PushDate}}","NotificationPanelID":"{{++id}}"{{data}} } }
                """);
            Arrives("1", "Ghost group", """
                ,"GroupId":"999991","GroupTitle":"Ghosts","ChatMsgId":"0","MessageDetails":"{\"ChatMsgId\":0}"
                """);
            Arrives("3", "Ghost task chat", """
                ,"TaskType":"2","TaskId":"999992","UserId":"1","ChatMsgId":"0","MessageDetails":"{\"ChatMsgId\":0}"
                """);
            // ActionType "-1" with no target fields: its row is expected to open nothing.
            Arrives("-1", "Just so you know", "");

            var panel = Run(o, "tap Notifications");
            // Opening a row whose group or task is not on the phone raises an alert. AnswerAll
            // dismisses it and returns its text.
            Run(o, "item notifiList " + RowOf(panel, "Ghost group"));
            Assert.Contains("This Group doesn't Exist", o.AnswerAll());
            Run(o, "item notifiList " + RowOf(panel, "Ghost task chat"));
            Assert.Contains("This Task doesn't Exist", o.AnswerAll());
            // The row without a target leaves the panel in front and raises no alert, so AnswerAll
            // returns an empty string.
            var screen = Run(o, "item notifiList " + RowOf(panel, "Just so you know"));
            Assert.Contains("> NotificationsPanel", screen);
            Assert.Empty(o.AnswerAll());

            // opened from the tray, a notification without a target leaves the user where they are
            screen = Run(o, "tap " + Regex.Match(screen, @"notification#\d+(?=: ObreRel — Just so you know)").Value);
            // The regex lookahead picks the tray handle whose title and body match. After the tap
            // the panel stays in front, and that tray entry is gone from the screen.
            Assert.Contains("> NotificationsPanel", screen);
            Assert.DoesNotContain("ObreRel — Just so you know", screen);
        }
    }
}
