// The stand-in phone's start: what MainActivity does on Android (LoadApplication(new App())),
// then the user's commands from standard input, the page printed after each.
using System;
using System.IO;
using Host.Headless;

namespace Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var data = Environment.GetEnvironmentVariable("OBREREL_DATA");
            if (string.IsNullOrEmpty(data))
                data = ".obrerel";
            var phone = ObreRelPhone.Create(data);
            phone.Logged += text => Console.WriteLine(text);
            phone.Start();
            Commands.Repl(phone, Console.In, Console.Out);
        }
    }

    /// <summary>A Phone running the ObreRel app (for Program and tests).</summary>
    public static class ObreRelPhone
    {
        public static Phone Create(string dataFolder) => new Phone(dataFolder, () => new ObreRel.App());
    }
}
