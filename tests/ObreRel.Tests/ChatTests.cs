// Contacts and chat jobs: contacts and a member's tasks (J19), private and task chats (J20),
// groups and group chat (J21), creating a group (J22), a group's details (J23).
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ObreRelServer;
using Xunit;

namespace ObreRel.Tests
{
    public class ChatTests : CompanyTest
    {
        /// <summary>
        /// The fixture brings the shared server, which the base class passes to every test.
        /// </summary>
        public ChatTests(ServerFixture server) : base(server) { }

        /// <summary>A phone whose address book holds these lines ("name;number").</summary>
        TestPhone PhoneWithBook(params string[] book)
        {
            var folder = NewFolder();
            Directory.CreateDirectory(folder);
            File.WriteAllLines(Path.Combine(folder, "contacts.txt"), book);
            return new TestPhone(folder);
        }

        /// <summary>
        /// These bytes are used as image content, and the tests compare opened files with them byte
        /// for byte.
        /// </summary>
        static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==");

        /// <summary>From the contacts tab (refreshed), the private chat with the member named.</summary>
        static string OpenChat(TestPhone phone, string name)
        {
            Home(phone);
            var screen = Run(phone, "tap Contacts", "tap ListView1");
            return Run(phone, "tap " + HandleOn(screen, name, "image", 1));
        }

        /// <summary>The file the phone last opened with the device's viewer.</summary>
        static string Opened(TestPhone phone) => Regex.Matches(phone.Log, @"\(open (.*)\)").Last().Groups[1].Value;

        /// <summary>Lets the phone take what the server pushed.</summary>
        static string Later(TestPhone phone) => Run(phone, "wait 1");

        /// <summary>Lets the open chat's live connection come up: its banner shows until then.</summary>
        static void Connected(TestPhone phone)
        {
            // Waits at most ten steps while the "connectionLabel" banner is still shown. If the
            // banner stays, the loop simply ends, and the assertions that follow are what fail.
            for (var i = 0; i < 10 && Later(phone).Contains("connectionLabel"); i++)
            {
            }
        }

        /// <summary>Lets the phone take what the server pushed until the text shows (a few seconds at most).</summary>
        static string Until(TestPhone phone, string text)
        {
            // The phone waits at least once and at most nine times in all. The last screen is
            // returned whether or not it holds the text, so callers still assert on it.
            var screen = Later(phone);
            for (var i = 0; i < 8 && !screen.Contains(text); i++)
                screen = Later(phone);
            return screen;
        }

        /// <summary>
        /// Single throws unless exactly one chat that is not deleted has this kind and all the
        /// given members. Extra members in the chat do not stop a match.
        /// </summary>
        Chat ChatOf(string kind, params int[] members)
        {
            lock (Server.Store.Lock)
                return Server.Store.Chats.Single(c => c.Kind == kind && !c.Deleted && members.All(c.Members.Contains));
        }

        /// <summary>
        /// Messages come back sorted by Id, and the tests compare that order with the order in
        /// which they sent them.
        /// </summary>
        Message[] MessagesOf(Chat chat)
        {
            lock (Server.Store.Lock)
                return Server.Store.Messages.Where(m => m.ChatId == chat.Id).OrderBy(m => m.Id).ToArray();
        }

        /// <summary>From the Groups tab, creates a group with the members named (J22); back on the group list.</summary>
        static string CreateGroup(TestPhone phone, string title, params string[] members)
        {
            // The member checkboxes are found on the screen captured after the title is typed;
            // EnterButton then creates the group. Dialogs are cleared before the screen is
            // rendered.
            Home(phone);
            var screen = Run(phone, "tap Groups", "tap create", "type entry#1 " + title);
            foreach (var member in members)
                Run(phone, "pick " + HandleOn(screen, member, "checkbox") + " on");
            Run(phone, "tap EnterButton");
            AnswerAll(phone);
            return phone.Render();
        }

        /// <summary>From the Groups tab (refreshed), the group's chat, once it says it is connected.</summary>
        static string OpenGroup(TestPhone phone, string title)
        {
            // Tapping GroupList1 reloads the list before the row is picked. The wait lets the chat
            // connect, and the dialog confirming the connection is asserted.
            Home(phone);
            var screen = Run(phone, "tap Groups", "tap GroupList1");
            screen = Run(phone, "item GroupList1 " + RowOf(screen, title), "wait 1");
            Assert.Contains("Done — Connected to SignalR.", phone.AnswerAll());
            return screen;
        }

        /// <summary>The one group this owner made.</summary>
        Chat GroupOf(User owner)
        {
            lock (Server.Store.Lock)
                return Server.Store.Chats.Single(c => c.Kind == "Group" && c.OwnerId == owner.Id);
        }

        int[] MembersOf(Chat group)
        {
            // The member ids are sorted, so the comparison does not depend on how they are stored.
            lock (Server.Store.Lock)
                return group.Members.OrderBy(m => m).ToArray();
        }

        [Fact]
        public void J19_ContactsMergeTheAddressBookWithMembersAndOpenAMembersTasks()
        {
            var o = StartPhone();
            var owner = Owner(o);
            // The first entry holds the owner's number in another form, a "+20 " prefix in place
            // of its first character, so the owner appears as a member and not as a contact. The
            // entry with no number is never listed.
            var s = PhoneWithBook("Boss Olga;+20 " + owner.Phone.Substring(1), "Mum;0123456789", "Anne;0777", "No number;");
            var sam = Staff(s, owner, "Sam Staff");
            // A third member on a fresh phone, who has no entry in this address book.
            Staff(StartPhone(), owner, "Tara Third");

            var screen = Run(s, "tap ListView1");
            Assert.Contains("list ListView1: (4 rows)", screen);   // two members, then the two contacts with a number who are no members
            Assert.Contains("Olga Acme", screen);
            Assert.Contains("Tara Third", screen);
            Assert.Contains("Mum | 0123456789", screen);
            Assert.DoesNotContain("No number", screen);

            // Tapping a contact who is not a member gives the invite prompt and opens no member
            // screen.
            Run(s, "item ListView1 " + RowOf(screen, "Mum"));
            Assert.Contains("This Contact is not a Member please invite", s.AnswerAll());
            // Lowercase "tara" still finds "Tara Third", leaving one row.
            screen = Run(s, "type search#1 tara");
            Assert.Contains("list ListView1: (1 rows)", screen);
            Assert.Contains("Tara Third", screen);

            NewTask(o, "Fix the pump", "Sam Staff");
            NewTask(o, "Paint the wall", "Sam Staff");
            screen = Run(o, "tap ListView1");
            screen = Run(o, "item ListView1 " + RowOf(screen, "Sam Staff"));
            Assert.Contains("ContactsTasks \"Tasks\"", screen);
            Assert.Contains("list ToTaskListView: (2 rows)", screen);
            Assert.Contains("Fix the pump", screen);
            Assert.Contains("Paint the wall", screen);
            // Picking a task from the member's list opens the team member's task details.
            screen = Run(o, "item ToTaskListView " + RowOf(screen, "Fix the pump"));
            Assert.Contains("TeamMemberTaskDetailsTabs", screen);
            Assert.Contains("\"Fix the pump\"", screen);
        }

        [Fact]
        public void J20_PrivateChatTextFileImageVoiceTaskAndDelete()
        {
            var o = StartPhone();
            var owner = Owner(o);
            var s = StartPhone();
            var sam = Staff(s, owner, "Sam Staff");
            NewTask(o, "Fix the pump", "Sam Staff");
            var pdf = TempFile("report.pdf", System.Text.Encoding.UTF8.GetBytes("%PDF report"));

            Assert.Contains("ChatPage \"Sam Staff\"", OpenChat(o, "Sam Staff"));
            Assert.Contains("ChatPage \"Olga Acme\"", OpenChat(s, "Olga Acme"));
            // Both chats wait for their live connection, since typing indicators and new messages
            // arrive only through it.
            Connected(o);
            Connected(s);
            Run(o, "type Msg Hello Sam");
            Assert.Contains("typing...", Until(s, "typing..."));
            Run(o, "tap EnterButton");
            var screen = Until(s, "Hello Sam");
            Assert.Contains("Hello Sam", screen);
            // Once the message is sent, the next pushed update must no longer show the typing
            // indicator.
            Assert.DoesNotContain("typing...", Later(s));
            Run(s, "type Msg Hi Olga", "tap EnterButton");
            Assert.Contains("Hi Olga", Until(o, "Hi Olga"));

            // Each kind of message goes out in turn: a file, an image, a voice note (the first tap
            // on recording starts it, the second stops it) and a task picked from ChatTasks.
            Run(o, "file " + pdf, "tap Add attatch", "answer Attach File");
            Run(o, "file " + TempFile("photo.png", Png), "tap Add attatch", "answer Send Image");
            Run(o, "file " + TempFile("voice.wav", new byte[64]), "tap recording", "tap recording");
            screen = Run(o, "tap Add attatch", "answer Attach Task");
            Assert.Contains("ChatTasks", screen);
            screen = Run(o, "item ToTaskListView " + RowOf(screen, "Fix the pump"));
            // Six rows: the two text messages and the four sent just above.
            Assert.Contains("list ChatListView: (6 rows)", screen);

            var chat = ChatOf("PRV", owner.Id, sam.Id);
            var messages = MessagesOf(chat);
            Assert.Equal(new[] { "Text", "Text", "Attachment", "Image", "Voice", "Task" }, messages.Select(m => m.MsgType));
            int taskId;
            lock (Server.Store.Lock)
                taskId = Server.Store.Tasks.Single(t => t.Title == "Fix the pump" && t.OwnerId == owner.Id).Id;
            // The last message, the task one, carries the id of the task that was picked.
            Assert.Equal(taskId, messages[5].TaskId);

            // Sam gets them live, and the file opens from his download folder.
            screen = Until(s, "list ChatListView: (6 rows)");
            Assert.Contains("list ChatListView: (6 rows)", screen);
            // "[2]" is the third bubble, the file. The member's phone saves it in its TaskManager
            // folder, named by message id, before opening it.
            Run(s, "tap " + HandleOn(screen, "[2]", "image"));
            var opened = Opened(s);
            Assert.EndsWith("/TaskManager/" + messages[2].Id + ".pdf", opened);
            Assert.Equal(File.ReadAllBytes(pdf), File.ReadAllBytes(opened));
            Run(o, "tap " + HandleOn(o.Render(), "[3]", "image"));
            Assert.Equal(Png, File.ReadAllBytes(Opened(o)));

            // The task bubble opens the task; back in the chat, Olga deletes her first message.
            Assert.Contains("TeamMemberTaskDetailsTabs", Run(o, "tap " + HandleOn(o.Render(), "[5]", "image")));
            // "pin to top" on row 0 is the action that deletes the sender's own message. The
            // sender's view says "is deleted" and the other side's says "was deleted".
            Run(o, "back", "tap pin to top@0");
            Assert.Contains("This Message is deleted", o.Render());
            Assert.Contains("This Message was deleted", Run(s, "tap ChatListView"));
            // The message object taken earlier is read again under the lock to see its Deleted
            // flag.
            lock (Server.Store.Lock)
                Assert.True(messages[0].Deleted);

            // A voice note that stops by itself (the 15-second limit) is sent as a second tap sends it.
            Shows(Run(o, "file " + TempFile("long.wav", new byte[64]), "tap recording", "wait 16"), "image recording: \"record\"");
            Assert.Equal(2, MessagesOf(chat).Count(m => m.MsgType == "Voice"));
        }

        [Fact]
        public void J20_TaskChatsBetweenTheTasksOwnerAndItsMember()
        {
            var o = StartPhone();
            var owner = Owner(o);
            var s = StartPhone();
            var sam = Staff(s, owner, "Sam Staff");
            NewTask(o, "Fix the pump", "Sam Staff");

            // Olga: Contacts > Sam's tasks > the task > Chat (ChatPageForTaskSent).
            var screen = Run(o, "tap ListView1");
            // Row 0 is the member's only task; its Chat tab opens the owner's side of the task
            // chat.
            screen = Run(o, "item ListView1 " + RowOf(screen, "Sam Staff"), "item ToTaskListView 0", "tap Chat");
            Assert.Contains("> ChatPageForTaskSent", screen);
            Run(o, "type Msg Use the new seal", "tap EnterButton");
            Run(o, "file " + TempFile("plan.pdf", new byte[] { 1, 2, 3 }), "tap Add attatch", "answer Attach File");
            Run(o, "file " + TempFile("order.wav", new byte[64]), "tap recording", "tap recording");

            // Sam: Tasks > the task > Chat (ChatPageForTaskInbox).
            screen = Run(s, "tap Tasks", "item ToTaskListView 0", "tap Chat");
            Assert.Contains("> ChatPageForTaskInbox", screen);
            // The owner's three messages are already stored, so they load when the member first
            // opens the chat.
            Assert.Contains("list ChatListView: (3 rows)", screen);
            Assert.Contains("Use the new seal", screen);
            Run(s, "tap " + HandleOn(screen, "[1]", "image"));
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Opened(s)));
            Connected(s);
            Run(s, "type Msg Got it");
            Assert.Contains("typing...", Until(o, "typing..."));
            Run(s, "tap EnterButton");
            Run(s, "tap Add attatch", "answer Send Image");     // no file picked: nothing is sent
            Assert.DoesNotContain("app error", s.Log);
            Run(s, "file " + TempFile("done.png", Png), "tap Add attatch", "answer Send Image");
            Run(s, "file " + TempFile("note.wav", new byte[64]), "tap recording", "tap recording");

            // Six rows, three from each side. The image attempt with no file added nothing.
            screen = Until(o, "list ChatListView: (6 rows)");
            Assert.Contains("list ChatListView: (6 rows)", screen);
            Assert.Contains("Got it", screen);
            var chat = ChatOf("TaskPRV", owner.Id, sam.Id);
            lock (Server.Store.Lock)
                Assert.Equal(Server.Store.Tasks.Single(t => t.Title == "Fix the pump" && t.OwnerId == owner.Id).Id, chat.TaskId);
            Assert.Equal(new[] { "Text", "Attachment", "Voice", "Text", "Attachment", "Voice" }, MessagesOf(chat).Select(m => m.MsgType));
            // Every message in a task chat carries the task's id, as well as the chat does.
            Assert.All(MessagesOf(chat), m => Assert.Equal(chat.TaskId, m.TaskId));
            Run(o, "tap pin to top@0");
            Assert.True(MessagesOf(chat)[0].Deleted);
            // Voice notes that stop by themselves (the 15-second limit) are sent on both task chats.
            Run(o, "file " + TempFile("long1.wav", new byte[64]), "tap recording");
            Shows(Run(s, "file " + TempFile("long2.wav", new byte[64]), "tap recording", "wait 16"), "image recording: \"record\"");
            Shows(Later(o), "image recording: \"record\"");
            Assert.Equal(4, MessagesOf(chat).Count(m => m.MsgType == "Voice"));

            // The private chat stays apart from the task's.
            Assert.Contains("list ChatListView: (0 rows)", OpenChat(o, "Sam Staff"));
        }

        [Fact]
        public void J22_CreateAGroupNeedsANameAndTakesTheChosenMembers()
        {
            var o = StartPhone();
            var owner = Owner(o);
            var s = StartPhone();
            var sam = Staff(s, owner, "Sam Staff");
            var t = StartPhone();
            Staff(t, owner, "Tara Third");
            var title = "Pump crew";

            var screen = Run(o, "tap Groups", "tap create");
            Assert.Contains("> CreateGroup", screen);
            // The member list offers two rows to choose from.
            Assert.Contains("list SessionsList: (2 rows)", screen);
            Run(o, "pick " + HandleOn(screen, "Sam Staff", "checkbox") + " on", "tap EnterButton");
            // With no name, creation is refused and no group is stored.
            Assert.Contains("Enter the group's name", o.AnswerAll());
            lock (Server.Store.Lock)
                Assert.DoesNotContain(Server.Store.Chats, c => c.Kind == "Group" && c.OwnerId == owner.Id);

            Run(o, "file " + TempFile("icon.png", Png), "tap gIcon", "type entry#1 " + title, "tap EnterButton");
            Assert.Contains("Group created", o.AnswerAll());
            screen = o.Render();
            Assert.Contains("> GroupList", screen);
            Assert.Contains(title, screen);
            var group = GroupOf(owner);
            // Only the owner and the member who was ticked are in the group; the third member is
            // not.
            Assert.Equal(new[] { owner.Id, sam.Id }, MembersOf(group));
            // The icon is stored under the attachments folder and must match the picked bytes
            // exactly.
            Assert.Equal(Png, Server.Store.GetFile("/Attachments" + group.IconPath));

            Assert.Contains(title, Run(s, "tap Groups"));
            // Someone who is not a member sees no groups.
            Assert.Contains("list GroupList1: (0 rows)", Run(t, "tap Groups"));
        }

        [Fact]
        public void J21_GroupListOpensTheGroupChatLiveWithFilesAndDelete()
        {
            var o = StartPhone();
            var owner = Owner(o);
            var s = StartPhone();
            var sam = Staff(s, owner, "Sam Staff");
            CreateGroup(o, "Night shift", "Sam Staff");

            Assert.Contains("GroupChatPage \"Night shift\"", OpenGroup(o, "Night shift"));
            Assert.Contains("GroupChatPage \"Night shift\"", OpenGroup(s, "Night shift"));
            Connected(o);
            Connected(s);
            Run(o, "type Msg Welcome crew");
            Assert.Contains("typing...", Until(s, "typing..."));
            Run(o, "tap EnterButton");
            var screen = Until(s, "Welcome crew");
            Assert.Contains("Welcome crew", screen);
            Assert.DoesNotContain("typing...", Later(s));
            Assert.Contains("by: Olga Acme", screen);
            Run(s, "type Msg Thanks", "tap EnterButton");
            Assert.Contains("by: Sam Staff", Until(o, "by: Sam Staff"));

            Run(o, "file " + TempFile("rota.pdf", new byte[] { 7, 7 }), "tap Add attatch", "answer Attach File");
            Run(o, "file " + TempFile("crew.png", Png), "tap Add attatch", "answer Send Image");
            Run(o, "file " + TempFile("brief.wav", new byte[64]), "tap recording", "tap recording");
            Assert.Contains("list groupchatList: (5 rows)", Until(s, "list groupchatList: (5 rows)"));
            var group = GroupOf(owner);
            var messages = MessagesOf(group);
            Assert.Equal(new[] { "Text", "Text", "Attachment", "Image", "Voice" }, messages.Select(m => m.MsgType));
            // Group messages have no single recipient, so To is -1 on each of them.
            Assert.All(messages, m => Assert.Equal(-1, m.To));
            screen = Run(s, "tap groupchatList");
            Run(s, "tap " + HandleOn(screen, "[2]", "image"));
            Assert.Equal(new byte[] { 7, 7 }, File.ReadAllBytes(Opened(s)));

            // Row 1 is the member's own "Thanks", which the member may delete.
            Run(s, "tap pin to top@1");
            Assert.Contains("This Message is deleted", s.Render());
            Assert.Contains("This Message was deleted", Run(o, "tap groupchatList"));
            lock (Server.Store.Lock)
                Assert.True(messages[1].Deleted);

            // A voice note that stops by itself (the 15-second limit) is sent as a second tap sends it.
            Shows(Run(o, "file " + TempFile("long.wav", new byte[64]), "tap recording", "wait 16"), "image recording: \"record\"");
            Assert.Equal(2, MessagesOf(group).Count(m => m.MsgType == "Voice"));
        }

        [Fact]
        public void J23_GroupDetailsRenameAddAndRemoveMembersThenDeleteTheGroup()
        {
            var o = StartPhone();
            var owner = Owner(o);
            var s = StartPhone();
            var sam = Staff(s, owner, "Sam Staff");
            var t = StartPhone();
            var tara = Staff(t, owner, "Tara Third");
            CreateGroup(o, "Yard", "Sam Staff");
            var group = GroupOf(owner);

            OpenGroup(o, "Yard");
            // The group chat's attach menu also holds the group's actions, such as details and
            // delete.
            var screen = Run(o, "tap Add attatch", "answer Show Group Details");
            Assert.Contains("> GroupDetails", screen);
            // The owner and the one member chosen at creation.
            Assert.Contains("list SessionsList: (2 rows)", screen);
            Run(o, "type title Yard team", "tap EnterButton");
            Assert.Contains("Group saved", o.AnswerAll());
            lock (Server.Store.Lock)
                Assert.Equal("Yard team", group.Title);

            screen = Run(o, "tap addmember");
            Assert.Contains("> AddNewMembers", screen);
            // Only those not yet in the group are offered, which here is the third member alone.
            Assert.Contains("list SessionsList: (1 rows)", screen);
            Run(o, "pick " + HandleOn(screen, "Tara Third", "checkbox") + " on", "tap Save");
            Assert.Contains("Members added", o.AnswerAll());
            screen = o.Render();
            Assert.Contains("list SessionsList: (3 rows)", screen);

            // The image on a member's row removes that member from the group.
            Run(o, "tap " + HandleOn(screen, "Sam Staff", "image"));
            Assert.Contains("Member removed", o.AnswerAll());
            screen = o.Render();
            Assert.Contains("list SessionsList: (2 rows)", screen);
            Assert.DoesNotContain("Sam Staff", screen);
            Assert.Equal(new[] { owner.Id, tara.Id }, MembersOf(group));
            // The removed member no longer sees the group, and the member who was added sees it
            // under its new name.
            Assert.Contains("list GroupList1: (0 rows)", Run(s, "tap Groups"));
            Assert.Contains("Yard team", Run(t, "tap Groups"));

            // Going back from the details returns to the group chat, whose menu deletes the group.
            Run(o, "back", "tap Add attatch", "answer Delete Group");
            Assert.Contains("Group deleted", o.AnswerAll());
            screen = o.Render();
            Assert.Contains("> GroupList", screen);
            Assert.Contains("list GroupList1: (0 rows)", screen);
            lock (Server.Store.Lock)
                Assert.True(group.Deleted);
            // Reloading the list on the remaining member's phone drops the deleted group.
            Assert.Contains("list GroupList1: (0 rows)", Run(t, "tap GroupList1"));
        }

        [Fact]
        public void OnlyTheSenderDeletesAMessageAndOnlyTheCreatorDeletesAGroup()
        {
            var o = StartPhone();
            var owner = Owner(o);
            var s = StartPhone();
            Staff(s, owner, "Sam Staff");
            NewTask(o, "Fix the pump", "Sam Staff");
            CreateGroup(o, "Pump crew", "Sam Staff");

            // The task's owner is offered no delete action on the member's message.
            Run(s, "tap Tasks", "item ToTaskListView 0", "tap Chat", "type Msg Done", "tap EnterButton");
            Home(o);
            var screen = Run(o, "tap Contacts", "tap ListView1");
            screen = Run(o, "item ListView1 " + RowOf(screen, "Sam Staff"), "item ToTaskListView 0", "tap Chat");
            // Single requires exactly one rendered line holding "Done", and that line must offer
            // no delete action to the owner.
            Assert.DoesNotContain("{pin to top}", screen.Split('\n').Single(l => l.Contains("Done")));

            // A member's "Delete Group" is refused; the group stays.
            OpenGroup(s, "Pump crew");
            Run(s, "tap Add attatch", "answer Delete Group");
            // The member's delete request is refused with a message, and the member stays on the
            // group chat.
            Assert.Contains("Only the group's creator can delete it", s.AnswerAll());
            Assert.Contains("GroupChatPage", s.Render());
            Assert.False(GroupOf(owner).Deleted);
        }
    }
}
