// Shared test set-up: the stand-in backend in-process on a free loopback port, and stand-in
// phones (stubs/Host) running the app against it, driven by the Host's own commands.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Loader;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using ObreRelServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObreRel.Tests
{
    public sealed class ServerFixture : IDisposable
    {
        public Store Store { get; } = new Store();
        public string Url { get; }
        readonly WebApplication app;

        public ServerFixture()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            app = ServerHost.Create(new[] { "--urls", Url.TrimEnd('/') }, Store);
            app.StartAsync().GetAwaiter().GetResult();
            Environment.SetEnvironmentVariable("OBREREL_API_URL", Url);
        }

        public void Dispose() => app.StopAsync().GetAwaiter().GetResult();
    }

    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<ServerFixture> { }

    /// <summary>
    /// One stand-in phone (stubs/Host running the app), loaded into an assembly context of its own,
    /// as each phone is a process of its own: the app's statics (database, signed-in user, live
    /// connections) are per phone, and two phones can run side by side.
    /// </summary>
    public sealed class TestPhone
    {
        sealed class PhoneContext : AssemblyLoadContext
        {
            readonly string dir = AppContext.BaseDirectory;
            public PhoneContext() : base(isCollectible: false) { }
            protected override Assembly Load(AssemblyName name)
            {
                var path = Path.Combine(dir, name.Name + ".dll");
                return File.Exists(path) && !name.Name.StartsWith("System.") && !name.Name.StartsWith("Microsoft.AspNetCore")
                    ? LoadFromAssemblyPath(path) : null;
            }
        }

        readonly dynamic phone;
        readonly MethodInfo doCommand;

        public TestPhone(string dataFolder)
        {
            var host = new PhoneContext().LoadFromAssemblyName(new AssemblyName("Host"));
            phone = host.GetType("Host.ObreRelPhone").GetMethod("Create").Invoke(null, new object[] { dataFolder });
            doCommand = host.GetType("Host.Headless.Commands").GetMethod("Do");
            phone.Start();
        }

        /// <summary>Runs the Host's commands, one per line, and returns the screen as the Host prints it.</summary>
        public string Run(params string[] commands)
        {
            foreach (var line in commands)
            {
                try { doCommand.Invoke(null, new object[] { phone, line }); }
                catch (TargetInvocationException ex) { throw new InvalidOperationException(line + ": " + ex.InnerException.Message + "\n" + Render(), ex.InnerException); }
            }
            return Render();
        }

        public string Render() => phone.Render();

        /// <summary>What the phone wrote (app errors, shares, files opened).</summary>
        public string Log => string.Join("\n", (System.Collections.Generic.IEnumerable<string>)phone.Log);

        /// <summary>Answers every open alert or sheet with its first button; returns their texts.</summary>
        public string AnswerAll()
        {
            var seen = "";
            for (var i = 0; i < 10 && phone.Dialogs.Count > 0; i++)
            {
                var d = phone.Dialogs[0];
                seen += d.ToString() + "\n";
                phone.Answer((string)(d.Accept ?? d.Cancel ?? (d.Buttons.Count > 0 ? d.Buttons[0] : null)));
            }
            return seen;
        }
    }

    /// <summary>Base of the tests that drive the app: a fresh phone per test, the server shared.</summary>
    [Collection("app")]
    public abstract class AppTest : IDisposable
    {
        protected readonly ServerFixture Server;
        static readonly string Root = Path.Combine(Path.GetTempPath(), "obrerel-tests", Environment.ProcessId.ToString());
        static int phones, files;
        readonly string folder;

        protected AppTest(ServerFixture server)
        {
            Server = server;
            folder = Path.Combine(Root, GetType().Name);
        }

        /// <summary>A data folder of its own (not made yet), so a phone can be started on it again (a restart).</summary>
        protected string NewFolder() => folder + "-" + ++phones;

        /// <summary>A file of these bytes, under this name in a folder of its own, to hand to the phone's pickers or commands.</summary>
        protected static string TempFile(string name, byte[] bytes)
        {
            var dir = Path.Combine(Root, "files-" + ++files);
            Directory.CreateDirectory(dir);
            var path = Path.Combine(dir, name);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        /// <summary>A new phone with an empty data folder, started (or the same folder again: a restart).</summary>
        protected TestPhone StartPhone(string dataFolder = null) => new TestPhone(dataFolder ?? NewFolder());

        /// <summary>Runs the Host's commands, one per line, and returns the screen as the Host prints it.</summary>
        protected static string Run(TestPhone phone, params string[] commands) => phone.Run(commands);

        static int phoneNumbers = 100;
        /// <summary>A phone number no other test uses.</summary>
        protected static string NewNumber() => "05" + Environment.ProcessId % 1000 + (++phoneNumbers).ToString("D5");

        protected User UserOf(string number)
        {
            lock (Server.Store.Lock)
                return Server.Store.Users.Single(u => u.Phone == number);
        }

        /// <summary>Signs up a company from the login page as a new owner would (J4); the phone is then on the activation page.</summary>
        protected User SignUpCompany(TestPhone phone, string number, string password = "secret1", string name = "Acme")
        {
            Run(phone, "tap registerNewComapany",
                "type arCompanyNameEntry شركة " + name, "type enCompanyNameEntry " + name, "type ownerEntry Olga " + name,
                "type email olga@" + name.ToLowerInvariant() + ".test", "type hremail hr@" + name.ToLowerInvariant() + ".test",
                "pick companyFieldPkr 0", "pick NumberOfEmployeePkr 0", "pick country 0", "pick package 0",
                "type usernameEntry " + number, "type passwordEntry " + password, "type RpasswordEntry " + password,
                "tap CreateCompanyBtn");
            AnswerAll(phone);
            return UserOf(number);
        }

        /// <summary>Types the code the server sent by SMS on the activation page.</summary>
        protected string Activate(TestPhone phone, string number)
        {
            Run(phone, "type ActivationCode " + UserOf(number).ActivationCode, "tap ActivateButton");
            AnswerAll(phone);
            return phone.Render();
        }

        /// <summary>A signed-up, activated owner on the home page.</summary>
        protected User Owner(TestPhone phone, string number = null, string name = "Acme")
        {
            number = number ?? NewNumber();
            SignUpCompany(phone, number, name: name);
            Activate(phone, number);
            return UserOf(number);
        }

        /// <summary>A staff member who joined the manager's company with its member code (J5) and activated, on the home page.</summary>
        protected User Staff(TestPhone phone, User manager, string name, string position = "Dev")
        {
            var number = NewNumber();
            Run(phone, "tap registerNewStuff", "type mangcode " + manager.MemberCode, "type enCompanyNameEntry " + name,
                "type Postion " + position, "type usernameEntry " + number, "type email " + name.Split(' ')[0].ToLowerInvariant() + "@acme.test",
                "type passwordEntry secret1", "type RpasswordEntry secret1", "tap CreateCompanyBtn");
            AnswerAll(phone);
            Activate(phone, number);
            return UserOf(number);
        }

        /// <summary>Answers every open alert with its first button.</summary>
        protected static void AnswerAll(TestPhone phone) => phone.AnswerAll();

        /// <summary>Back to the home tabs (answering, when asked, the alerts each step back raises).</summary>
        protected static string Home(TestPhone phone, bool answerAlerts = false)
        {
            for (var i = 0; i < 6 && phone.Render().Contains("stack: "); i++)
            {
                Run(phone, "back");
                if (answerAlerts)
                    AnswerAll(phone);
            }
            return phone.Render();
        }

        /// <summary>The nth Host handle (kind#n) on the screen line that holds text.</summary>
        protected static string HandleOn(string screen, string text, string kind, int nth = 0)
        {
            var line = screen.Split('\n').First(l => l.Contains(text));
            return Regex.Matches(line, kind + @"#\d+").Cast<Match>().ElementAt(nth).Value;
        }

        /// <summary>The index of the list row that holds text.</summary>
        protected static int RowOf(string screen, string text) =>
            int.Parse(Regex.Match(screen.Split('\n').First(l => l.TrimStart().StartsWith("[") && l.Contains(text)), @"\[(\d+)\]").Groups[1].Value);

        /// <summary>Asserts the screen shows text; the failure message is the whole screen.</summary>
        protected static void Shows(string screen, string text) => Assert.True(screen.Contains(text), "not on screen: " + text + "\n" + screen);

        public virtual void Dispose() { }
    }
}
