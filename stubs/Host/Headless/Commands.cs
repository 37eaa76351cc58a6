// The Host's typed commands: one line each, as a user at the stand-in phone gives them.
using System;
using System.IO;

namespace Host.Headless
{
    public static class Commands
    {
        public const string Help =
            "type NAME TEXT | tap NAME | pick NAME VALUE | item NAME INDEX | answer TEXT | back | " +
            "file PATH | push FILE.json | net on|off | sleep | resume | wait SECONDS | show | quit";

        /// <summary>Runs one command line; false when it is quit.</summary>
        public static bool Do(Phone phone, string line)
        {
            line = line.Trim();
            var space = line.IndexOf(' ');
            var verb = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            string first = rest, second = "";
            var split = rest.IndexOf(' ');
            if (split >= 0)
            {
                first = rest.Substring(0, split);
                second = rest.Substring(split + 1).Trim();
            }
            // A command that works the screen takes the focus from the view typed into last.
            if (verb != "type" && verb != "wait" && verb != "show" && verb != "file" && verb != "net" && verb != "push")
                phone.Release();
            switch (verb)
            {
                case "type":
                    phone.Type(first, second);
                    break;
                case "tap":
                    phone.Tap(Unquote(rest));
                    break;
                case "pick":
                    phone.Pick(first, Unquote(second));
                    break;
                case "item":
                    if (!int.TryParse(second, out var index))
                        throw new PhoneException("item NAME INDEX");
                    phone.Item(first, index);
                    break;
                case "answer":
                    phone.Answer(Unquote(rest));
                    break;
                case "back":
                    phone.Back();
                    break;
                case "file":
                    if (rest.Length == 0)
                        throw new PhoneException("file PATH");
                    phone.File(Path.GetFullPath(Unquote(rest)));
                    break;
                case "push":
                    phone.Push(File.ReadAllText(Unquote(rest)));
                    break;
                case "net":
                    if (rest != "on" && rest != "off")
                        throw new PhoneException("net on|off");
                    phone.Net(rest == "on");
                    break;
                case "sleep":
                    phone.Sleep();
                    break;
                case "resume":
                    phone.Resume();
                    break;
                case "wait":
                    phone.Wait(TimeSpan.FromSeconds(double.Parse(rest, System.Globalization.CultureInfo.InvariantCulture)));
                    break;
                case "show":
                    break;
                case "quit":
                    return false;
                default:
                    throw new PhoneException("commands: " + Help);
            }
            return true;
        }

        /// <summary>
        /// Reads commands until quit or the end of input, printing the page after each; while it
        /// waits for the next line the phone keeps running (timers, messages from the server).
        /// </summary>
        public static void Repl(Phone phone, TextReader input, TextWriter output)
        {
            var lines = new System.Collections.Concurrent.BlockingCollection<string>();
            var reader = new System.Threading.Thread(() =>
            {
                string read;
                while ((read = input.ReadLine()) != null)
                    lines.Add(read);
                lines.CompleteAdding();
            }) { IsBackground = true };
            reader.Start();
            output.Write(phone.Render());
            while (true)
            {
                string line;
                while (!lines.TryTake(out line))
                {
                    if (lines.IsCompleted)
                        return;
                    phone.Wait(TimeSpan.FromMilliseconds(50));
                }
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#"))
                    continue;
                output.WriteLine("> " + line.Trim());
                try
                {
                    if (!Do(phone, line))
                        return;
                }
                catch (PhoneException ex)
                {
                    output.WriteLine("! " + ex.Message);
                }
                catch (Exception ex)
                {
                    output.WriteLine("! " + ex.GetType().Name + ": " + ex.Message);
                }
                output.Write(phone.Render());
                output.Flush();
            }
        }

        static string Unquote(string text) => text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"' ? text.Substring(1, text.Length - 2) : text;
    }
}
