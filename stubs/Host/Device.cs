// Stand-in for the Android project's device side (ObreRel.Droid: MainActivity's
// registrations and its services), done on this machine: the SQLite file, downloads, opening
// files and the address book live in the Host's data folder; the package stand-ins get the
// Host's files, network switch and pushes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Com.OneSignal;
using Com.OneSignal.Abstractions;
using Plugin.Connectivity;
using ObreRel.Model;
using ObreRel.Services;
using Xamarin.Forms;
using XamarinForms.SQLite.SQLite;

namespace Host.Headless
{
    public partial class Phone
    {
        /// <summary>Where the phone's external storage is (downloads go to its TaskManager folder).</summary>
        public string ExternalFolder => Path.Combine(DataFolder, "external");

        partial void SetUpDevice()
        {
            // Android tells apps where external storage is through EXTERNAL_STORAGE
            Environment.SetEnvironmentVariable("EXTERNAL_STORAGE", ExternalFolder);
            Stubs.HostFiles.Folder = Path.Combine(DataFolder, "files");
            DependencyService.RegisterSingleton<ISQLite>(new Sqlite(Path.Combine(DataFolder, "ObreRel.db3")));
            DependencyService.RegisterSingleton<IPicture>(new Picture(Path.Combine(ExternalFolder, "TaskManager")));
            DependencyService.RegisterSingleton<IOpenFiles>(new OpenFiles(this, Path.Combine(ExternalFolder, "TaskManager")));
            DependencyService.RegisterSingleton<IUserContactsService>(new UserContactsService(
                Environment.GetEnvironmentVariable("OBREREL_CONTACTS") ?? Path.Combine(DataFolder, "contacts.txt")));
            Plugin.SimpleAudioPlayer.CrossSimpleAudioPlayer.Playing -= Speaker;
            Plugin.SimpleAudioPlayer.CrossSimpleAudioPlayer.Playing += Speaker;
        }

        /// <summary>What the speaker plays is printed, as an opened file is.</summary>
        void Speaker(TimeSpan length) => Write("(play " + length.TotalSeconds.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture) + " s)");

        public partial void File(string path) => Stubs.HostFiles.Give(path);

        /// <summary>The push arrives (the received handler runs) and waits in the tray until it is tapped.</summary>
        public partial void Push(string json)
        {
            OSNotification notification = null;
            Act(() => notification = OneSignal.Current.Deliver(json));
            if (notification == null)
                return;
            var text = notification.payload.title + (string.IsNullOrEmpty(notification.payload.body) ? "" : " — " + notification.payload.body);
            // Tapping it opens it and launches the app from the notification, as Android does:
            // the opened handler runs, then the app's start.
            AddNotice(text, () =>
            {
                OneSignal.Current.Open(notification);
                App.SendStart();
            });
        }

        public partial void Net(bool on) => Act(() => CrossConnectivity.SetConnected(on));
    }

    /// <summary>The app's local database: one file in the data folder.</summary>
    public class Sqlite : ISQLite
    {
        readonly string path;

        public Sqlite(string path)
        {
            this.path = path;
        }

        public global::SQLite.SQLiteConnection GetConnection() => new global::SQLite.SQLiteConnection(path);
    }

    /// <summary>Downloads a file into external storage's TaskManager folder, as Picture_Droid does.</summary>
    public class Picture : IPicture
    {
        static readonly HttpClient http = new HttpClient();
        readonly string folder;

        public Picture(string folder)
        {
            this.folder = folder;
        }

        public async void DownloadImage(string name, string imgurl, string exten)
        {
            try
            {
                if (!CrossConnectivity.Current.IsConnected)
                    return;
                var bytes = await http.GetByteArrayAsync(imgurl);
                Directory.CreateDirectory(folder);
                System.IO.File.WriteAllBytes(Path.Combine(folder, name + exten), bytes);
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>Opening a file: the phone shows it; here its path is printed.</summary>
    public class OpenFiles : IOpenFiles
    {
        readonly Phone phone;
        readonly string folder;

        public OpenFiles(Phone phone, string folder)
        {
            this.phone = phone;
            this.folder = folder;
        }

        public void OpenAnyfile(string path) => phone.Write("(open " + path + ")");

        public MemoryStream GetFileStream() => new MemoryStream(System.IO.File.ReadAllBytes(Path.Combine(folder, "1234567890Jane-Doe-cv.pdf")));
    }

    /// <summary>
    /// The address book: a text file, one contact a line as "name;number" (further numbers after
    /// more ';' are ignored). Only contacts with a number count, ordered by name, read once.
    /// </summary>
    public class UserContactsService : IUserContactsService
    {
        static IEnumerable<UserContact> contacts;
        readonly string path;

        public UserContactsService(string path)
        {
            this.path = path;
        }

        public List<UserContact> FindContacts(string InContactsString) => new List<UserContact>();

        public Task<IEnumerable<UserContact>> GetAllContacts()
        {
            if (contacts == null && System.IO.File.Exists(path))
                contacts = System.IO.File.ReadAllLines(path)
                    .Select(line => line.Split(';'))
                    .Where(parts => parts.Length > 1 && parts[1].Trim().Length > 0)
                    .Select(parts => new UserContact { Contact_DisplayName = parts[0].Trim(), Contact_Number = parts[1].Trim() })
                    .OrderBy(c => c.Contact_DisplayName)
                    .ToList();
            return Task.FromResult(contacts);
        }
    }
}
