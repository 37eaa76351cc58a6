// Task attachments (J17: list, open, play, delete) and approval requests (J18: approve, reject
// with a reason, forward).
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ObreRelServer;
using Xunit;

namespace ObreRel.Tests
{
    /// <summary>
    /// Drives attachments and approval requests through owner and staff phones. Each test checks
    /// the rendered rows and the server's Store, read under its Lock.
    /// </summary>
    public class ApprovalTests : AppTest
    {
        public ApprovalTests(ServerFixture server) : base(server) { }

        /// <summary>Half a second of 8 kHz mono PCM.</summary>
        static byte[] Wav()
        {
            // 8000 zero bytes at 8000 samples per second and 2 bytes per sample give 16000 bytes
            // per second, which is 0.5 s and matches the "(play 0.5 s)" log line in J17.
            var data = new byte[8000];
            using (var m = new MemoryStream())
            using (var w = new BinaryWriter(m))
            {
                // The RIFF size is 36 header bytes after this field plus the data, here 36 + 8000
                // = 8036.
                w.Write("RIFF".ToCharArray()); w.Write(36 + data.Length); w.Write("WAVE".ToCharArray());
                // A 16-byte fmt chunk: PCM format 1, one channel, 8000 Hz, a byte rate of 16000, a
                // block align of 2 and 16 bits per sample.
                w.Write("fmt ".ToCharArray()); w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(16000); w.Write((short)2); w.Write((short)16);
                w.Write("data".ToCharArray()); w.Write(data.Length); w.Write(data);
                w.Flush();
                // ToArray still returns the bytes even though the stream is disposed after this
                // line.
                return m.ToArray();
            }
        }

        /// <summary>A new task from the home toolbar for one member, with a voice note (when given) and files.</summary>
        static void NewTask(TestPhone phone, string title, string member, string voice, params string[] files)
        {
            Run(phone, "tap Add New Task", "type arCompanyNameEntry " + title, "type TaskDescription About " + title);
            if (voice != null)
                Run(phone, "file " + voice, "tap recording", "tap recording");
            // A due date 20 days from today, with the first task type and the first priority, then
            // the Files tab.
            Run(phone, "pick dateTo " + DateTime.Today.AddDays(20).ToString("yyyy-MM-dd"), "pick tasktypepik 0", "pick PriorityPicker 0", "tap Files");
            foreach (var file in files)
                Run(phone, "file " + file, "tap Add attatch", "answer Attach File");
            var screen = Run(phone, "tap Staff");
            // The member's checkbox handle is taken from the Staff tab row that holds their name,
            // then switched on before saving.
            Run(phone, "pick " + HandleOn(screen, member, "checkbox") + " on", "tap Save");
            AnswerAll(phone);
        }

        /// <summary>Opens the Files tab of a task I sent (offline the lists say "No connection" on the way).</summary>
        static string SentFiles(TestPhone phone, string title)
        {
            // Each step is followed by AnswerAll, because offline every list raises a "No
            // connection" alert that would otherwise stay open.
            Run(phone, "tap Tasks");
            AnswerAll(phone);
            Run(phone, "tap Sent");
            AnswerAll(phone);
            // The row index is looked up by title, because the order of the sent list is not fixed
            // here.
            Run(phone, "item ByMeTaskListView " + RowOf(phone.Render(), title));
            AnswerAll(phone);
            return Run(phone, "tap Files");
        }

        [Fact]
        public void J17_FilesOfATaskAreListedOpenedPlayedAndDeleted()
        {
            var olgaFolder = NewFolder();
            var olga = StartPhone(olgaFolder);
            var owner = Owner(olga);
            var sam = StartPhone();
            var samUser = Staff(sam, owner, "Sam Staff");

            // a member's task for the owner needs no approval; it carries a voice note and a file
            NewTask(sam, "Read the plan", "Olga", TempFile("note.wav", Wav()), TempFile("plan.txt", System.Text.Encoding.UTF8.GetBytes("the plan")));
            Home(sam, answerAlerts: true);

            // Row 0 of the owner's received list is Sam's task, the only task sent to her.
            var screen = Run(olga, "tap Tasks", "item ToTaskListView 0", "tap Files");
            Assert.Contains("list SessionsList: (2 rows)", screen);
            // The assignee's file rows carry no tapable image, so there is no delete icon.
            Assert.DoesNotContain("(tap image", screen); // the assignee gets no delete icon
            // The stored path has the form /tasks/<number>/<number>.txt; the test later compares
            // it with the server's attachment record.
            var txt = Regex.Match(screen, @"/tasks/\d+/\d+\.txt").Value;
            Assert.NotEmpty(txt);
            Assert.Contains(".wav", screen);

            Run(olga, "item SessionsList " + RowOf(screen, ".txt"));
            // Opening the .txt row writes the downloaded file under the phone's data folder, in
            // external/TaskManager, keeping the server's file name.
            Assert.Equal("the plan", File.ReadAllText(Path.Combine(olgaFolder, "external", "TaskManager", Path.GetFileName(txt))));
            Run(olga, "item SessionsList " + RowOf(screen, ".wav"));
            Assert.Contains("(play 0.5 s)", olga.Log);

            // the task's creator deletes the voice note after confirming
            screen = SentFiles(sam, "Read the plan");
            // On the creator's view each row has an image handle that deletes it.
            var delete = HandleOn(screen, ".wav", "image");
            // Answering No to the confirmation keeps both rows.
            Run(sam, "tap " + delete, "answer No");
            Assert.Contains("list SessionsList: (2 rows)", sam.Render());
            screen = Run(sam, "tap " + delete, "answer Yes");
            Assert.Contains("Attachment deleted", screen);
            Assert.Contains("list SessionsList: (1 rows)", screen);
            Assert.DoesNotContain(".wav", screen);
            lock (Server.Store.Lock)
                Assert.Equal(new[] { txt }, Server.Store.Attachments.Where(a => a.ById == samUser.Id).Select(a => a.Path));
        }

        [Fact]
        public void J17_OfflineEachTaskShowsItsOwnCachedFilesAndDeleteNeedsTheNetwork()
        {
            var olga = StartPhone();
            var owner = Owner(olga);
            Staff(StartPhone(), owner, "Sam Staff");

            // a cancelled pick adds nothing
            Run(olga, "tap Add New Task", "tap Files", "tap Add attatch", "answer Attach File");
            Assert.Contains("list SessionsList: (0 rows)", olga.Render());
            Home(olga, answerAlerts: true);
            NewTask(olga, "Buy paint", "Sam", null, TempFile("paint.txt", new byte[] { 1 }));
            Home(olga, answerAlerts: true);
            NewTask(olga, "Buy brushes", "Sam", null, TempFile("brushes.txt", new byte[] { 2 }), TempFile("rollers.txt", new byte[] { 3 }));
            // Each task lists only its own files: 1 for the first task and 2 for the second.
            Assert.Contains("(1 rows)", SentFiles(olga, "Buy paint"));
            Home(olga, answerAlerts: true);
            Assert.Contains("(2 rows)", SentFiles(olga, "Buy brushes"));
            Home(olga, answerAlerts: true);

            Run(olga, "net off");
            AnswerAll(olga);
            // Offline, the file list is still filled from what the phone cached while online.
            var screen = SentFiles(olga, "Buy paint");
            Assert.Contains("list SessionsList: (1 rows)", screen);
            // Deleting needs the server, so offline the tap gives "No connection" instead.
            screen = Run(olga, "tap " + HandleOn(screen, ".txt", "image"));
            Assert.Contains("No connection", screen);
            AnswerAll(olga);
            Home(olga, answerAlerts: true);
            // The other task's cache is still separate: 2 rows, not the first task's 1.
            Assert.Contains("list SessionsList: (2 rows)", SentFiles(olga, "Buy brushes"));
            lock (Server.Store.Lock)
                Assert.Equal(3, Server.Store.Attachments.Count(a => a.ById == owner.Id));
        }

        [Fact]
        public void J18_RequestsAreApprovedRejectedWithAReasonAndForwarded()
        {
            var olga = StartPhone();
            var owner = Owner(olga);
            var samPhone = StartPhone();
            var sam = Staff(samPhone, owner, "Sam Staff");
            var bea = Staff(StartPhone(), owner, "Bea Staff");

            // a member's tasks for another member wait for their manager, the owner
            foreach (var title in new[] { "Fix the door", "Paint the wall", "Clean the yard" })
            {
                NewTask(samPhone, title, "Bea", null);
                Home(samPhone, answerAlerts: true);
            }

            var screen = Run(olga, "tap Requests");
            Assert.Contains("list RequestList: (3 rows)", screen);
            // The hourglass marks a request that is still waiting.
            Assert.Contains("Fix the door | ⌛ |", screen);
            Assert.Contains("Sent by Sam Staff | Sent to Bea Staff | (tap label#1) 👍 | (tap label#2) Approve | (tap label#3) 👎 | (tap label#4) Reject | (tap image#1) | (tap label#5) Forward", screen);
            // These local lookups read the Store without locking, so every call below is made
            // inside Server.Store.Lock.
            Approval RequestFor(string title) => Server.Store.Approvals.Single(a => Server.Store.Tasks.Single(t => t.Id == a.TaskId).Title == title && a.ById == sam.Id);
            Assignment Of(string title, User user) => Server.Store.Assignments.Single(a => a.TaskId == RequestFor(title).TaskId && a.UserId == user.Id);

            // Handle 0 on the row is label#1, the thumbs-up approve.
            screen = Run(olga, "tap " + HandleOn(screen, "Fix the door", "label", 0));
            Assert.Contains("are you sure to Approve Task ?", screen);
            screen = Run(olga, "answer Yes");
            Assert.Contains("list RequestList: (2 rows)", screen);
            Assert.DoesNotContain("Fix the door", screen);
            lock (Server.Store.Lock)
            {
                // Status 1 means approved, and Bea's assignment is no longer pending.
                Assert.Equal(1, RequestFor("Fix the door").Status);
                Assert.False(Of("Fix the door", bea).Pending);
            }

            // Handle 3 is label#4, the Reject label, which asks for a reason.
            screen = Run(olga, "tap " + HandleOn(screen, "Paint the wall", "label", 3));
            Assert.Contains("label: \"Please enter your Reason\"", screen);
            screen = Run(olga, "type reason Not her job", "tap OK");
            Assert.Contains("Request rejected", screen);
            AnswerAll(olga);
            screen = olga.Render();
            Assert.Contains("list RequestList: (1 rows)", screen);
            Assert.DoesNotContain("Please enter your Reason", screen);
            lock (Server.Store.Lock)
            {
                // Status 2 means rejected; the reason is stored and Bea's assignment is marked
                // deleted.
                Assert.Equal(2, RequestFor("Paint the wall").Status);
                Assert.Equal("Not her job", RequestFor("Paint the wall").Reason);
                Assert.True(Of("Paint the wall", bea).Deleted);
            }

            // Handle 4 is label#5, Forward, which opens the member picker.
            screen = Run(olga, "tap " + HandleOn(screen, "Clean the yard", "label", 4));
            Assert.Contains("SelectTeamForward", screen);
            // Forwarding with nobody selected is refused locally.
            Assert.Contains("Please Select at least one Employee", Run(olga, "tap Forward Task"));
            AnswerAll(olga);
            // a request answered meanwhile on another phone is refused, and the page says so
            lock (Server.Store.Lock)
                RequestFor("Clean the yard").Status = 1;
            // Sam is selected by tapping the image on his row in the picker.
            Run(olga, "tap " + HandleOn(olga.Render(), "Sam Staff", "image"), "tap Forward Task");
            Assert.Contains("This task is not yours", olga.AnswerAll());
            // After the refusal no busy indicator stays on the page.
            Assert.DoesNotContain("busy", olga.Render());
            lock (Server.Store.Lock)
                RequestFor("Clean the yard").Status = 0;
            Run(olga, "tap Forward Task");
            Assert.Contains("The task was sent to the members", olga.AnswerAll());
            screen = olga.Render();
            Assert.Contains("RequestsTasks", screen);
            Assert.Contains("list RequestList: (0 rows)", screen);
            lock (Server.Store.Lock)
            {
                // Status 3 means forwarded: Bea's assignment is deleted and Sam's, the selected
                // member's, is active.
                Assert.Equal(3, RequestFor("Clean the yard").Status);
                Assert.True(Of("Clean the yard", bea).Deleted);
                Assert.False(Of("Clean the yard", sam).Pending);
            }
        }

        [Fact]
        public void J18_SearchCancelAnOfflineApprovalReplayedAndArabicRows()
        {
            var olga = StartPhone();
            // Arabic is chosen on the login page before sign-up, so the owner's screens come up in
            // Arabic.
            Run(olga, "tap arb");
            var owner = Owner(olga);
            var samPhone = StartPhone();
            var sam = Staff(samPhone, owner, "Sam Staff");
            var bea = Staff(StartPhone(), owner, "Bea Staff");
            NewTask(samPhone, "Wash the car", "Bea", null);
            Home(samPhone, answerAlerts: true);
            NewTask(samPhone, "Mop the floor", "Bea", null);

            // Arabic: the right-to-left row (the date before the hourglass)
            var screen = Run(olga, "tap الطلبات");
            Assert.Contains("list RequestList: (2 rows)", screen);
            Assert.Contains("Wash the car | ", screen);
            // In the right-to-left row the hourglass comes after the date, and the sender and
            // receiver labels are in Arabic.
            Assert.Contains(" | ⌛ | مرسلة من Sam Staff | مرسلة إلى Bea Staff | (tap label#1) 👍", screen);

            // The lowercase "wash" matches "Wash the car", so the search ignores case; an empty
            // search shows both rows again.
            Assert.Contains("(1 rows)", Run(olga, "type searchbar wash"));
            Assert.Contains("(0 rows)", Run(olga, "type searchbar zzz"));
            screen = Run(olga, "type searchbar ");
            Assert.Contains("(2 rows)", screen);

            // approve answered No and the reason's No keep the row
            Run(olga, "tap " + HandleOn(screen, "Mop the floor", "label", 0), "answer No");
            // Handle 2 is label#3, the thumbs-down, which opens the reason prompt; its No closes
            // the prompt without rejecting.
            screen = Run(olga, "tap " + HandleOn(screen, "Mop the floor", "label", 2), "type reason Later", "tap No");
            Assert.Contains("(2 rows)", screen);
            Assert.DoesNotContain("Please enter your Reason", screen);

            // approved offline: the row goes at once, the server hears of it when the network is back
            Run(olga, "net off", "tap " + HandleOn(screen, "Mop the floor", "label", 0), "answer Yes");
            Assert.Contains("Your Task  is Approved offline", olga.AnswerAll());
            Assert.Contains("(1 rows)", olga.Render());
            lock (Server.Store.Lock)
                Assert.All(Server.Store.Approvals.Where(a => a.ById == sam.Id), a => Assert.Equal(0, a.Status));
            // Once the network is back, waiting 3 seconds lets the phone replay the stored
            // approval to the server.
            Run(olga, "net on", "wait 3");
            lock (Server.Store.Lock)
            {
                // Only the approved task's request became status 1, and Bea's assignment for it is
                // no longer pending.
                Assert.Equal(new[] { "Mop the floor" }, Server.Store.Approvals.Where(a => a.ById == sam.Id && a.Status == 1).Select(a => Server.Store.TaskById(a.TaskId).Title));
                Assert.False(Server.Store.Assignments.Single(a => a.UserId == bea.Id && Server.Store.TaskById(a.TaskId).Title == "Mop the floor").Pending);
            }
        }
    }
}
