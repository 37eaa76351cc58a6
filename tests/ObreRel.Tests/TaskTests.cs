using System.IO;
using System.Linq;
using ObreRelServer;
using Xunit;

namespace ObreRel.Tests
{
    /// <summary>J9–J18: home, daily repeats, inbox, sent, new task, my task, a member's task, the owner's view, attachments, approvals.</summary>
    public class TaskTests : AppTest
    {
        public TaskTests(ServerFixture server) : base(server) { }

        /// <summary>A staff member joins the owner's company with the owner's member code (J5) and activates.</summary>
        User Join(TestPhone phone, User manager, string name)
        {
            var number = NewNumber();
            Run(phone, "tap registerNewStuff", "type mangcode " + manager.MemberCode, "type enCompanyNameEntry " + name, "type Postion Dev",
                "type usernameEntry " + number, "type email " + name.ToLowerInvariant() + "@acme.test", "type passwordEntry secret1",
                "type RpasswordEntry secret1", "tap CreateCompanyBtn");
            AnswerAll(phone);
            Activate(phone, number);
            return UserOf(number);
        }

        /// <summary>Fills the new-task tabs from the home toolbar: details, the members ticked by row, the to-dos, files; then Save.</summary>
        string CreateTask(TestPhone phone, string title, int[] memberRows, string[] todos, params string[] files)
        {
            Run(phone, "tap Add New Task", "type arCompanyNameEntry " + title, "type TaskDescription About " + title,
                "pick dateTo 2030-01-15", "pick timeTo 17:00", "pick tasktypepik Task", "pick PriorityPicker Important", "tap Staff");
            foreach (var row in memberRows)
                Run(phone, "pick checkbox#" + (row + 1) + " on");
            Run(phone, "tap To-do");
            for (var i = 0; i < todos.Length; i++)
                Run(phone, "type TaskDescriptio " + todos[i], "tap image#" + (i + 1));
            // an empty to-do is not added
            Assert.Contains("(" + todos.Length + " rows)", Run(phone, "type TaskDescriptio  ", "tap image#" + (todos.Length + 1)));
            Run(phone, "tap Files");
            foreach (var file in files)
                Run(phone, "file " + file, "tap Add attatch", "answer Attach File");
            return Run(phone, "tap Save");
        }

        string NewFile(string name, string text)
        {
            var path = Path.Combine(Path.GetTempPath(), "obrerel-tests", name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void J13_OwnerCreatesATaskWithTwoMembersTwoTodosAndAFile()
        {
            var olga = StartPhone();
            var owner = Owner(olga);
            var bob = Join(StartPhone(), owner, "Bob");
            var carol = Join(StartPhone(), owner, "Carol");

            var screen = CreateTask(olga, "Paint the wall", new[] { 0, 1 }, new[] { "Buy paint", "Paint" }, NewFile("colours.txt", "blue, white"));
            Assert.Contains("Task created", screen);
            AnswerAll(olga);
            lock (Server.Store.Lock)
            {
                var task = Server.Store.Tasks.Single(t => t.OwnerId == owner.Id);
                Assert.Equal("Paint the wall", task.Title);
                Assert.Equal(1, task.Priority);
                Assert.Equal(new[] { bob.Id, carol.Id }.OrderBy(i => i), Server.Store.Assignments.Where(a => a.TaskId == task.Id).Select(a => a.UserId).OrderBy(i => i));
                Assert.Equal(new[] { "Buy paint", "Paint" }, Server.Store.Todos.Where(d => d.TaskId == task.Id).Select(d => d.Title));
                Assert.Equal("blue, white", System.Text.Encoding.UTF8.GetString(Server.Store.GetFile("/Attachments" + Server.Store.Attachments.Single(x => x.TaskId == task.Id).Path)));
            }
            screen = Run(olga, "tap Tasks", "tap Sent");
            Assert.Contains("Assigned to 2 members | Paint the wall", screen);
        }
    }
}
