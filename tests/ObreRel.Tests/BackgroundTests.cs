// Background jobs: the offline queues replayed when the network comes back (J38), and sleep and
// resume closing and reopening the live connections (J39).
using System.Linq;
using ObreRelServer;
using ObreRelServer.SignalR;
using Xunit;

namespace ObreRel.Tests
{
    public class BackgroundTests : CompanyTest
    {
        /// <summary>
        /// Each test starts its own phones against the one server that the fixture holds and passes
        /// to the base class.
        /// </summary>
        public BackgroundTests(ServerFixture server) : base(server) { }

        /// <summary>
        /// Opens the Tasks tab and then its Sent list, clearing any dialogs after each tap. It
        /// returns the rendered screen so callers can find a task row's handles, even while the
        /// phone is offline.
        /// </summary>
        static string Sent(TestPhone phone)
        {
            Home(phone);
            Run(phone, "tap Tasks");
            phone.AnswerAll();   // offline the tabs say "No connection"
            Run(phone, "tap Sent");
            phone.AnswerAll();
            return phone.Render();
        }

        [Fact]
        public void J38_WhatIsDoneOfflineReachesTheServerWhenTheNetworkComesBack()
        {
            // One phone becomes the owner and a second becomes a staff member under it. The staff
            // member's name is used to pick that member on the owner's screens.
            var o = StartPhone();
            var owner = Owner(o);
            var s = StartPhone();
            var sam = Staff(s, owner, "Sam Staff");
            // The first task gets two to-dos, which are later checked, renamed and deleted; the
            // second task exists only so it can be deleted offline.
            NewTask(o, "Paint the wall", "Sam Staff", "Buy paint", "Buy brush");
            NewTask(o, "Old task", "Sam Staff");
            TaskItem paint, old;
            // The store is read under its lock on each visit. paint and old are read again at the
            // end through their properties, with no new lookup.
            lock (Server.Store.Lock)
            {
                paint = Server.Store.Tasks.Single(t => t.Title == "Paint the wall" && t.OwnerId == owner.Id);
                old = Server.Store.Tasks.Single(t => t.Title == "Old task" && t.OwnerId == owner.Id);
            }

            // the member, offline: progress 100 % and a to-do done
            Run(s, "tap Tasks", "tap Inbox");
            // The network goes off only after the task row is opened, so the details screen loads
            // online and only the save is queued.
            Run(s, "item ToTaskListView " + RowOf(s.Render(), "Paint the wall"), "net off", "pick slider 100", "tap Save", "answer Yes");
            Assert.Contains("Your Task Ameter is Changed offline", s.AnswerAll());
            var todos = Run(s, "tap To-do");
            // Checking the box as the member shows up on the server as state 2 under the member's
            // id, which the check after reconnecting expects.
            Run(s, "pick " + HandleOn(todos, "Buy paint", "checkbox") + " on", "answer Yes");
            s.AnswerAll();
            // Turning the network on and waiting one step gives the queue time to replay before
            // the store is checked.
            Run(s, "net on", "wait 1");
            lock (Server.Store.Lock)
            {
                Assert.Equal(100, Server.Store.Assignments.Single(a => a.TaskId == paint.Id).Ameter);
                Assert.Equal(2, Server.Store.Todos.Single(d => d.TaskId == paint.Id && d.Title == "Buy paint").States[sam.Id]);
            }

            // the owner opens what it works on while online, then, offline: a new task with a file, a chat
            // message, a deletion, an edit, to-dos and a rating
            Chat(s, "Olga", "Hi boss");
            Home(o);
            // Image 1 on a contact row opens the private chat with that member.
            Run(o, "tap " + HandleOn(Run(o, "tap Contacts"), "Sam Staff", "image", 1));
            Run(o, "tap " + HandleOn(Sent(o), "Paint the wall", "image", 0), "tap ToDo", "tap Details");
            Home(o);
            Run(o, "tap Contacts");
            Run(o, "item ListView1 " + RowOf(o.Render(), "Sam Staff"));
            Run(o, "item ToTaskListView " + RowOf(o.Render(), "Paint the wall"));
            Home(o);
            // This file's bytes are compared with what the server stores once the queue has
            // replayed.
            var file = TempFile("spec.txt", System.Text.Encoding.UTF8.GetBytes("blue, two coats"));
            // The network goes off after the member is ticked and the file is attached, just
            // before Save. The new task and its file are therefore queued together.
            var screen = Run(o, "tap Add New Task", "type arCompanyNameEntry Offline task", "pick tasktypepik 0", "pick PriorityPicker 0", "tap Staff");
            Run(o, "pick " + HandleOn(screen, "Sam Staff", "checkbox") + " on", "tap Files", "file " + file, "tap Add attatch", "answer Attach File",
                "net off", "tap Save");
            Assert.Contains("Your Task is Saved offline", o.AnswerAll());
            Home(o);
            o.AnswerAll();
            Run(o, "tap Contacts");
            // A text message and an image are both sent while offline; each is looked for among
            // the server's messages after the replay.
            Run(o, "tap " + HandleOn(o.Render(), "Sam Staff", "image", 1), "type Msg See you offline", "tap EnterButton",
                "file " + TempFile("wall.png", new byte[] { 1, 2, 3 }), "tap Add attatch", "answer Send Image");
            Home(o);
            o.AnswerAll();
            // Image 1 on a Sent row asks to delete the task, and "Yes" confirms it.
            Run(o, "tap " + HandleOn(Sent(o), "Old task", "image", 1), "answer Yes");
            Assert.Contains("Your Task is Deleted offline", o.AnswerAll());
            Run(o, "tap " + HandleOn(o.Render(), "Paint the wall", "image", 0));
            o.AnswerAll();
            // The new title is the one that the replayed edit and to-do notifications must carry.
            Run(o, "type arCompanyNameEntry Paint the wall blue", "tap save", "answer Yes");
            Assert.Contains("Your Task  is Changed offline", o.AnswerAll());
            todos = Run(o, "tap ToDo", "type entry#1 Clean up", "tap AddTask.png");
            o.AnswerAll();
            // The first tap on edit opens the row's editor and the second saves it. Both taps use
            // the row found on the earlier screen.
            todos = Run(o, "tap edit@" + RowOf(todos, "Buy paint"), "type editor#1 Buy blue paint", "tap edit@" + RowOf(todos, "Buy paint"));
            o.AnswerAll();
            // Deleting "Buy brush" leaves exactly the two titles that the sorted check expects:
            // the renamed to-do and "Clean up".
            Run(o, "tap " + HandleOn(todos, "Buy brush", "image"), "answer Yes");
            Assert.Contains("Your ToDo is Deleted offline", o.AnswerAll());
            Home(o);
            o.AnswerAll();
            Run(o, "tap Contacts");
            Run(o, "item ListView1 " + RowOf(o.Render(), "Sam Staff"));
            o.AnswerAll();
            Run(o, "item ToTaskListView " + RowOf(o.Render(), "Paint the wall"));
            o.AnswerAll();
            // Four stars here must arrive on the server as a Rate of 4 on the member's assignment.
            Run(o, "pick stars 4", "tap Save", "answer Yes");
            Assert.Contains("Your Task Ameter is Changed offline", o.AnswerAll());
            Home(o);
            o.AnswerAll();

            // Before reconnecting, the new task must be absent from the server, which shows it was
            // held in the queue.
            lock (Server.Store.Lock)
                Assert.DoesNotContain(Server.Store.Tasks, t => t.Title == "Offline task");
            Run(o, "net on", "wait 1");

            lock (Server.Store.Lock)
            {
                var store = Server.Store;
                var created = store.Tasks.Single(t => t.Title == "Offline task" && t.OwnerId == owner.Id);
                Assert.Contains(store.Assignments, a => a.TaskId == created.Id && a.UserId == sam.Id);
                // Attachment paths are stored relative to the attachments folder, so
                // "/Attachments" is put in front of them for GetFile.
                Assert.Equal("blue, two coats", System.Text.Encoding.UTF8.GetString(store.GetFile("/Attachments" + store.Attachments.Single(a => a.TaskId == created.Id).Path)));
                Assert.Contains(store.Messages, m => m.From == owner.Id && m.To == sam.Id && m.Text == "See you offline");
                Assert.Contains(store.Messages, m => m.From == owner.Id && m.To == sam.Id && m.MsgType == "Image");
                Assert.True(old.Deleted);
                Assert.Equal("Paint the wall blue", paint.Title);
                // Sorting the titles keeps the check independent of the store's order.
                Assert.Equal(new[] { "Buy blue paint", "Clean up" }, store.Todos.Where(d => d.TaskId == paint.Id).Select(d => d.Title).OrderBy(t => t));
                Assert.Equal(4f, store.Assignments.Single(a => a.TaskId == paint.Id).Rate);

                // in the order the replay goes: chats, new tasks, deletions, edits, to-dos, ratings
                var said = store.Notifications.Where(n => n.ToUserId == sam.Id).Select(n => n.Text).ToList();
                // For each text, FindLastIndex gives the position of the latest notification that
                // contains it, or -1 when there is none. For example, positions 3, 4, 5, 6, 7, 8
                // pass both checks, while 4, 3, … fails because the sorted list differs.
                var order = new[] { "See you offline", "New task: Offline task", "\"Old task\" was deleted", "\"Paint the wall blue\" was updated",
                    "New to-do on \"Paint the wall blue\": Clean up", "rated 4" }
                    .Select(text => said.FindLastIndex(n => n.Contains(text))).ToList();
                Assert.DoesNotContain(-1, order);
                Assert.Equal(order.OrderBy(i => i), order);
            }
        }
    

        [Fact]
        public void J39_SleepClosesTheChatConnectionAndResumeOpensItAgain()
        {
            var o = StartPhone();
            var owner = Owner(o);
            var s = StartPhone();
            Staff(s, owner, "Sam Staff");
            Chat(s, "Olga", "Hi boss");
            Home(o);
            // Opening the private chat and waiting one step lets the owner's live connection
            // register, which IsOnline reports from the server side.
            Run(o, "tap " + HandleOn(Run(o, "tap Contacts", "tap ListView1"), "Sam Staff", "image", 1), "wait 1");
            Assert.True(SignalRServer.IsOnline(owner.Id));

            Run(o, "sleep");
            Assert.False(SignalRServer.IsOnline(owner.Id));
            Chat(s, "Olga", "Are you there");
            // A message sent while the owner's phone sleeps must not show up on its screen.
            Assert.DoesNotContain("Are you there", Run(o, "wait 1"));

            // After resume, the chat page is still open and must show a newly pushed message
            // without being reopened.
            Run(o, "resume", "wait 1");
            Assert.True(SignalRServer.IsOnline(owner.Id));
            Chat(s, "Olga", "Welcome back");
            var screen = Run(o, "wait 1");
            Assert.Contains("ChatPage \"Sam Staff\"", screen);
            Assert.Contains("Welcome back", screen);
        }
    }
}
