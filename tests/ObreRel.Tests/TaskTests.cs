/*
 * Integration tests that drive simulated phones through scripted UI commands (tap, type, pick,
 * answer, back) against one shared server, then read the server's Store under its Lock to check
 * what each journey left behind. CreateTask fills and saves the new-task form, and Team builds an
 * owner, one member and a set of sent tasks on top of it. Progress writes assignment progress
 * straight into the store, skipping the UI. Each test calls AnswerAll after a step that saves and
 * before it reads the store or goes on.
 */
using System.Linq;
using ObreRelServer;
using Xunit;

namespace ObreRel.Tests
{
    /// <summary>J9–J18: home, daily repeats, inbox, sent, new task, my task, a member's task, the owner's view, attachments, approvals.</summary>
    public class TaskTests : AppTest
    {
        /// <summary>
        /// The fixture goes to AppTest, whose Server gives these tests the store they assert
        /// against.
        /// </summary>
        public TaskTests(ServerFixture server) : base(server) { }

        /// <summary>Fills the new-task tabs from the home toolbar: details, the members ticked by row, the to-dos, files; then Save.</summary>
        string CreateTask(TestPhone phone, string title, int[] memberRows, string[] todos, params string[] files)
        {
            // The date, time, type and priority are fixed here. J13 shows that "Important" is
            // stored as Priority 1.
            Run(phone, "tap Add New Task", "type arCompanyNameEntry " + title, "type TaskDescription About " + title,
                "pick dateTo 2030-01-15", "pick timeTo 17:00", "pick tasktypepik Task", "pick PriorityPicker Important", "tap Staff");
            // Rows are zero-based but checkboxes are numbered from 1, so row 0 ticks checkbox#1.
            foreach (var row in memberRows)
                Run(phone, "pick checkbox#" + (row + 1) + " on");
            Run(phone, "tap To-do");
            // The i-th to-do is typed into the one entry and then added with image#(i+1). Two
            // to-dos use image#1 and image#2.
            for (var i = 0; i < todos.Length; i++)
                Run(phone, "type TaskDescriptio " + todos[i], "tap image#" + (i + 1));
            // an empty to-do is not added
            Assert.Contains("(" + todos.Length + " rows)", Run(phone, "type TaskDescriptio  ", "tap image#" + (todos.Length + 1)));
            Run(phone, "tap Files");
            // Each file is loaded, attached, and its Attach File prompt answered before the next
            // one.
            foreach (var file in files)
                Run(phone, "file " + file, "tap Add attatch", "answer Attach File");
            // The screen after Save is returned so callers can look for "Task created" or an
            // error.
            return Run(phone, "tap Save");
        }

        [Fact]
        public void J13_OwnerCreatesATaskWithTwoMembersTwoTodosAndAFile()
        {
            var olga = StartPhone();
            // Olga is the owner. Bob and Carol are staff, each on their own phone; the second task
            // below shows that checkbox#1 is Bob.
            var owner = Owner(olga);
            var bob = Staff(StartPhone(), owner, "Bob");
            var carol = Staff(StartPhone(), owner, "Carol");

            var screen = CreateTask(olga, "Paint the wall", new[] { 0, 1 }, new[] { "Buy paint", "Paint" }, TempFile("colours.txt", System.Text.Encoding.UTF8.GetBytes("blue, white")));
            Shows(screen, "Task created");
            AnswerAll(olga);
            // Holding Server.Store.Lock keeps the server from changing the lists while these
            // queries run.
            lock (Server.Store.Lock)
            {
                var task = Server.Store.Tasks.Single(t => t.OwnerId == owner.Id);
                Assert.Equal("Paint the wall", task.Title);
                Assert.Equal(1, task.Priority);
                // Both sides are sorted because the order of the assignments is not part of the
                // rule.
                Assert.Equal(new[] { bob.Id, carol.Id }.OrderBy(i => i), Server.Store.Assignments.Where(a => a.TaskId == task.Id).Select(a => a.UserId).OrderBy(i => i));
                Assert.Equal(new[] { "Buy paint", "Paint" }, Server.Store.Todos.Where(d => d.TaskId == task.Id).Select(d => d.Title));
                // The attachment's Path is stored without the folder, so "/Attachments" is put in
                // front before reading the bytes.
                Assert.Equal("blue, white", System.Text.Encoding.UTF8.GetString(Server.Store.GetFile("/Attachments" + Server.Store.Attachments.Single(x => x.TaskId == task.Id).Path)));
            }
            // the next task starts from the form's own values, not the last task's nor a form left unsaved
            Run(olga, "tap Add New Task", "pick dateTo 2030-02-20", "pick tasktypepik Event", "pick PriorityPicker Critical", "pick Switch on", "pick PeriodicPicker Monthly",
                "tap Staff", "pick checkbox#2 on", "tap To-do", "type TaskDescriptio Sweep", "tap image#1", "back");
            // a voice note that stops by itself (the 15-second limit) is attached as a second tap attaches it
            Run(olga, "tap Add New Task", "type arCompanyNameEntry Wash the van", "file " + TempFile("van.wav", new byte[64]), "tap recording", "wait 16");
            // Only the title and Bob are set, so the checks below see the form's defaults, not the
            // Critical, Event, Monthly or Sweep values from the form left with back.
            Run(olga, "tap Staff", "pick checkbox#1 on", "tap Save");
            AnswerAll(olga);
            lock (Server.Store.Lock)
            {
                var next = Server.Store.Tasks.Single(t => t.Title == "Wash the van");
                // No priority was picked, so the default of 0 is stored. The end date defaults to
                // today.
                Assert.Equal(0, next.Priority);
                Assert.Equal(System.DateTime.Today, next.End?.Date);
                // Type 1, no repeat and no to-dos are expected, none of them carried over from the
                // abandoned form.
                Assert.Equal((1, false, 0), (next.GroupTaskType, next.Repeated ?? false, Server.Store.Todos.Count(d => d.TaskId == next.Id)));
                Assert.Equal(new[] { bob.Id }, Server.Store.Assignments.Where(a => a.TaskId == next.Id).Select(a => a.UserId));
                // The only attachment is the voice note that stopped after the 16-second wait.
                Assert.Single(Server.Store.Attachments, x => x.TaskId == next.Id);
            }
            screen = Run(olga, "tap Tasks", "tap Sent");
            // The sent list counts assignees per task. Paint the wall went to Bob and Carol.
            Shows(screen, "Assigned to 2 members | Paint the wall");
        }

        /// <summary>An owner and one member, Bob; the owner has sent Bob the given tasks (two to-dos each).</summary>
        (TestPhone olga, User owner, TestPhone bob, User member) Team(params string[] titles)
        {
            // Bob is the only staff member, so row 0 in CreateTask always ticks him.
            var olga = StartPhone();
            var owner = Owner(olga);
            var bob = StartPhone();
            var member = Staff(bob, owner, "Bob");
            foreach (var title in titles)
            {
                // The to-dos are named from the title, for example "Buy Paint the wall" and "Do
                // Paint the wall".
                CreateTask(olga, title, new[] { 0 }, new[] { "Buy " + title, "Do " + title });
                // Save's dialogs are answered before the next task is made.
                AnswerAll(olga);
            }
            return (olga, owner, bob, member);
        }

        [Fact]
        public void J11_InboxListsMyTasksGroupedAndSearches()
        {
            // Bob has two unopened tasks, which land in the "New tasks" group.
            var (_, _, bob, member) = Team("Paint the wall", "Fix the door");
            var screen = Run(bob, "tap Tasks");
            Shows(screen, "-- New tasks");
            Shows(screen, "Paint the wall");
            Shows(screen, "Fix the door | (tap image#");
            Shows(screen, "Sent by Olga Acme");

            // The search filters by title: "door" keeps only Fix the door, and "zebra" leaves zero
            // rows.
            screen = Run(bob, "type searchbar door");
            Shows(screen, "Fix the door");
            Assert.DoesNotContain("Paint the wall", screen);
            screen = Run(bob, "type searchbar zebra");
            Shows(screen, "list ToTaskListView: (0 rows)");

            // Clearing the search brings the list back. Opening the first row must set Bob's
            // assignment SeenState to 4.
            screen = Run(bob, "type searchbar ", "item ToTaskListView 0");
            Shows(screen, "ToUserTaskDetailsTabs");
            lock (Server.Store.Lock)
                Assert.Contains(Server.Store.Assignments, a => a.UserId == member.Id && a.SeenState == 4);
        }

        [Fact]
        public void J14_MemberTicksTodosAndReportsProgress()
        {
            var (_, _, bob, member) = Team("Paint the wall");
            // The To-do tab lists Bob's to-dos unticked, in creation order.
            var screen = Run(bob, "tap Tasks", "item ToTaskListView 0", "tap To-do");
            Shows(screen, "checkbox#1: off | Buy Paint the wall");
            screen = Run(bob, "pick checkbox#1 on", "answer Yes");
            Shows(screen, "To-do saved");
            AnswerAll(bob);
            // The second to-do is ticked and then unticked. With the first only ticked, the store
            // ends with states 2 and 4: ticked is 2, and unticked after a tick is 4, not the
            // starting value.
            Run(bob, "pick checkbox#2 on", "answer Yes");
            AnswerAll(bob);
            Run(bob, "pick checkbox#2 off", "answer Yes");
            AnswerAll(bob);
            lock (Server.Store.Lock)
                Assert.Equal(new[] { 2, 4 }, Server.Store.Todos.Where(d => Server.Store.Assignments.Any(a => a.TaskId == d.TaskId && a.UserId == member.Id)).Select(d => d.States[member.Id]));
            // a to-do the owner has just removed: the server's refusal is shown and the tick put back
            lock (Server.Store.Lock)
                Server.Store.Todos.RemoveAll(d => d.Title == "Buy Paint the wall");
            // Removing the row straight from the store stands for the owner's removal, so the
            // server refuses the untick.
            Shows(Run(bob, "pick checkbox#1 off", "answer Yes"), "This to-do doesn't exist");
            AnswerAll(bob);
            // After the refusal the box must show its last saved state again.
            Shows(bob.Render(), "checkbox#1: on");

            // a value off the slider's 10 % step settles on the step, and Save sends that
            screen = Run(bob, "tap Details", "pick slider 35");
            // 35 is rounded to the 10-point step, giving 40. The label and the slider agree.
            Shows(screen, "40 %");
            Shows(screen, "slider slider: 40 ");
            Shows(Run(bob, "tap Save", "answer Yes"), "Progress saved");
            AnswerAll(bob);
            lock (Server.Store.Lock)
                Assert.Equal(40, Server.Store.Assignments.Single(a => a.UserId == member.Id).Ameter);
            // At 100 the task leaves the new group. Going back shows it under "Finished tasks"
            // with 100%.
            screen = Run(bob, "pick slider 100", "tap Save", "answer Yes");
            Shows(screen, "Progress saved");
            AnswerAll(bob);
            lock (Server.Store.Lock)
                Assert.Equal(100, Server.Store.Assignments.Single(a => a.UserId == member.Id).Ameter);
            screen = Run(bob, "back");
            Shows(screen, "-- Finished tasks");
            Shows(screen, "Progress: 100%");
        }

        /// <summary>
        /// Sets Ameter on every one of the member's assignments under the lock, so a test can fake
        /// reported progress without Bob's phone.
        /// </summary>
        void Progress(User member, float ameter)
        {
            lock (Server.Store.Lock)
                foreach (var a in Server.Store.Assignments.Where(a => a.UserId == member.Id))
                    a.Ameter = ameter;
        }

        [Fact]
        public void J12_SentListShowsAssigneesProgressAndDeletes()
        {
            var (olga, owner, _, member) = Team("Paint the wall", "Fix the door");
            // 40 % is set before the owner opens the Sent tab, so the assignee screen shows it.
            Progress(member, 40);
            var screen = Run(olga, "tap Tasks", "tap Sent");
            Shows(screen, "Assigned to 1 members | Fix the door");
            // image#3 opens the assignee screen of a task, listing Bob with his progress.
            screen = Run(olga, "tap image#3");
            Shows(screen, "UsersOfATaskAmeterState");
            Shows(screen, "Bob");
            Shows(screen, "40");

            // Answering No to the delete prompt keeps both rows.
            screen = Run(olga, "back", "tap image#2", "answer No");
            Shows(screen, "(2 rows)");
            screen = Run(olga, "tap image#2", "answer Yes");
            Shows(screen, "Task deleted");
            AnswerAll(olga);
            screen = olga.Render();
            Shows(screen, "(1 rows)");
            lock (Server.Store.Lock)
            {
                // A deleted task stays in the store with Deleted set. The test finds it by that
                // flag rather than by title, then checks that only the other title is shown.
                var gone = Server.Store.Tasks.Single(t => t.OwnerId == owner.Id && t.Deleted);
                Assert.DoesNotContain(gone.Title, screen);
                Shows(screen, Server.Store.Tasks.Single(t => t.OwnerId == owner.Id && !t.Deleted).Title);
            }
        }

        [Fact]
        public void J15_OwnerRatesAndSetsAMembersProgress()
        {
            var (olga, _, _, member) = Team("Paint the wall");
            Progress(member, 100);
            // The owner reaches Bob's task through Contacts, where Bob's 100% progress shows.
            var screen = Run(olga, "tap Contacts", "item ListView1 0");
            Shows(screen, "ContactsTasks");
            Shows(screen, "Progress: 100%");
            screen = Run(olga, "item ToTaskListView 0");
            Shows(screen, "TeamMemberTaskDetails");
            Shows(screen, "rating stars");
            // 86 rounds to 90 on the 10-point step, and the 4 stars are saved as Rate together
            // with it.
            screen = Run(olga, "pick stars 4", "pick slider 86");
            Shows(screen, "90 %");
            Shows(screen, "slider slider: 90 ");
            screen = Run(olga, "tap Save", "answer Yes");
            Shows(screen, "Progress saved");
            AnswerAll(olga);
            lock (Server.Store.Lock)
            {
                var a = Server.Store.Assignments.Single(x => x.UserId == member.Id);
                Assert.Equal(4f, a.Rate);
                Assert.Equal(90f, a.Ameter);
            }
            // A to-do ticked by the owner on Bob's task is stored under Bob's state as 2.
            Shows(Run(olga, "tap To-do", "pick checkbox#1 on", "answer Yes"), "To-do saved");
            lock (Server.Store.Lock)
                Assert.Equal(2, Server.Store.Todos.First(d => d.States.ContainsKey(member.Id)).States[member.Id]);
            AnswerAll(olga);
            lock (Server.Store.Lock)
                Server.Store.Todos.RemoveAll(d => !d.States.ContainsKey(member.Id));
            Shows(Run(olga, "pick checkbox#2 on", "answer Yes"), "This to-do doesn't exist");
            AnswerAll(olga);
            Shows(olga.Render(), "checkbox#2: off");
        }

        [Fact]
        public void J16_OwnerEditsASentTaskAndItsTodos()
        {
            var (olga, owner, _, member) = Team("Paint the wall");
            // image#1 on the sent row opens the task's editable details tab.
            var screen = Run(olga, "tap Tasks", "tap Sent", "tap image#1");
            Shows(screen, "TaskDetailsTab");
            // Tapping save asks first; the Yes answer is what sends the change.
            screen = Run(olga, "type arCompanyNameEntry Paint the fence", "type TaskDescription White", "tap save");
            screen = Run(olga, "answer Yes");
            Shows(screen, "Task saved");
            AnswerAll(olga);
            lock (Server.Store.Lock)
            {
                var task = Server.Store.Tasks.Single(t => t.OwnerId == owner.Id);
                Assert.Equal("Paint the fence", task.Title);
                Assert.Equal("White", task.Description);
            }
            Run(olga, "tap ToDo");
            // The task starts with "Buy Paint the wall" and "Do Paint the wall". "Sand the fence"
            // is added at the end.
            screen = Run(olga, "type entry#1 Sand the fence", "tap image#3");
            Shows(screen, "To-do added");
            AnswerAll(olga);
            // The first tap on edit@0 opens row 0 for editing and the second saves it, giving "Buy
            // white paint".
            screen = Run(olga, "tap edit@0", "type editor#1 Buy white paint", "tap edit@0");
            Shows(screen, "To-do saved");
            AnswerAll(olga);
            // image#2 removes the second row, "Do Paint the wall", leaving the two titles checked
            // below.
            screen = Run(olga, "tap image#2", "answer Yes");
            Shows(screen, "To-do removed");
            screen = Run(olga, "answer OK");
            Shows(screen, "[0] Buy white paint");
            Shows(screen, "[1] Sand the fence");
            lock (Server.Store.Lock)
                Assert.Equal(new[] { "Buy white paint", "Sand the fence" }, Server.Store.Todos.Where(d => Server.Store.Tasks.Any(t => t.Id == d.TaskId && t.OwnerId == owner.Id)).Select(d => d.Title));
        }

        [Fact]
        public void J9_DrawerShowsTheUserAndTheTasksBadgeFollowsTheInbox()
        {
            var (_, _, bob, member) = Team("Paint the wall", "Fix the door");
            var screen = Run(bob, "tap menu");
            // The drawer shows Bob's name and member code, and Log out is item 8.
            Shows(screen, "menu label username: \"User name: Bob\"");
            Shows(screen, "Member code: " + member.MemberCode);
            Shows(screen, "[8] Log out");
            screen = Run(bob, "item navigationList 0");
            Shows(screen, "tabs: *Contacts* | Tasks |");

            Run(bob, "tap Tasks");
            screen = Run(bob, "tap menu", "item navigationList 0");
            // The badge counts Bob's unopened inbox tasks. It drops from 2 to 1 once one task is
            // opened.
            Shows(screen, "Tasks (2)");
            Run(bob, "tap Tasks", "item ToTaskListView 0", "back");
            screen = Run(bob, "tap menu", "item navigationList 0");
            Shows(screen, "Tasks (1)");
            screen = Run(bob, "tap menu", "item navigationList 3");
            // Drawer item 3 must not lead to the home screen.
            Assert.DoesNotContain("TappedHomeScreen", screen);
        }

        [Fact]
        public void J10_RepeatedTasksAreMadeOnceADayOnStart()
        {
            var olga = StartPhone();
            var owner = Owner(olga);
            var bob = StartPhone();
            var member = Staff(bob, owner, "Bob");
            var yesterday = System.DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd");
            // The start date is yesterday so a daily repeat is already due today.
            var screen = Run(olga, "tap Add New Task", "type arCompanyNameEntry Water the plants", "pick datefrom " + yesterday, "pick dateTo 2030-01-15",
                "pick tasktypepik Task", "pick PriorityPicker Normal", "pick Switch on");
            // "Daliy" is the option's text as the picker shows it.
            screen = Run(olga, "pick PeriodicPicker Daliy", "tap Staff", "pick checkbox#1 on", "tap Save");
            Shows(screen, "Task created");
            AnswerAll(olga);
            // Copies counts the owner's tasks made from another task, which have FromTaskId set.
            int Copies() { lock (Server.Store.Lock) return Server.Store.Tasks.Count(t => t.OwnerId == owner.Id && t.FromTaskId != null); }
            // Saving the task makes no copy. Copies are only made when a phone starts.
            Assert.Equal(0, Copies());

            // Bob signs in on a new phone: the first start of the day asks for today's repeats
            var folder = NewFolder();
            // The folder keeps the phone's own data, so a second start with it counts as the same
            // phone.
            var phone = StartPhone(folder);
            Run(phone, "type usernameEntry " + member.Phone, "type passwordEntry secret1", "tap login");
            AnswerAll(phone);
            Assert.Equal(1, Copies());
            screen = Run(phone, "tap Tasks");
            // Bob's inbox holds the repeat task and today's copy.
            Shows(screen, "(2 rows)");
            Shows(screen, "[1] Water the plants");

            // once a day: starting again the same day asks nothing, though the server would make another
            lock (Server.Store.Lock)
                Server.Store.Tasks.Single(t => t.OwnerId == owner.Id && t.FromTaskId == null).LastRepeat = System.DateTime.Today.AddDays(-1);
            // LastRepeat is set back to yesterday so the server would make another copy. The count
            // staying at 1 shows this phone did not ask again that day.
            Run(StartPhone(folder), "tap Tasks");
            Assert.Equal(1, Copies());
        }

        [Fact]
        public void J16_MemberForwardsHisTaskToAColleague()
        {
            var (_, owner, bob, member) = Team("Paint the wall");
            var carol = Staff(StartPhone(), owner, "Carol");
            var screen = Run(bob, "tap Tasks", "tap image#1");
            // Carol is listed as a colleague Bob can forward to.
            Shows(screen, "[1] Carol");
            // Forwarding with nobody selected is refused.
            Shows(Run(bob, "tap Forward Task"), "Please Select at least one Employee");
            AnswerAll(bob);
            // image#2 selects Carol before the forward is sent.
            screen = Run(bob, "tap image#2", "tap Forward Task");
            Shows(screen, "The task was sent to the members");
            AnswerAll(bob);
            Shows(bob.Render(), "Tasks \"Tasks\"");
            lock (Server.Store.Lock)
            {
                // a member's forward waits for the approval of the colleague's manager
                var a = Server.Store.Assignments.Single(x => x.UserId == carol.Id);
                // Carol's assignment waits, with an approval naming Bob as sender and Olga as
                // approver.
                Assert.True(a.Pending);
                Assert.Contains(Server.Store.Approvals, x => x.TaskId == a.TaskId && x.UserId == carol.Id && x.ById == member.Id && x.ApproverId == owner.Id);
            }
        }

        [Fact]
        public void J13_SaveNeedsATitleAndAMember_OfflineTheTaskWaitsOnThePhone()
        {
            var olga = StartPhone();
            var owner = Owner(olga);
            Staff(StartPhone(), owner, "Bob");
            // The title is checked before the member list. The second Save, with a title, stops at
            // the missing member.
            Shows(Run(olga, "tap Add New Task", "tap Save"), "Please enter the task title");
            AnswerAll(olga);
            Shows(Run(olga, "type arCompanyNameEntry Mop the floor", "tap Save"), "Please Select at least one Employee");
            AnswerAll(olga);
            // With the network off, Save keeps the task on the phone, and the server has no task
            // for Olga.
            var screen = Run(olga, "tap Staff", "pick checkbox#1 on", "net off", "tap Save");
            Shows(screen, "Your Task is Saved offline");
            AnswerAll(olga);
            lock (Server.Store.Lock)
                Assert.DoesNotContain(Server.Store.Tasks, t => t.OwnerId == owner.Id);
        }
    }
}
