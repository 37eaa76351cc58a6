// Stand-in for Xamarin.Forms.Platform.Android's platform services (what Forms.Init sets up on a
// phone): runtime platform "Android", main-thread calls and timers on the MainLoop, named font
// sizes, a folder-backed isolated store, device info, system resources and the store of
// Application.Properties.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Host.Headless
{
    public class PlatformServices : IPlatformServices
    {
        readonly MainLoop loop;
        readonly string dataFolder;
        readonly Action<string> write;
        static readonly HttpClient http = new HttpClient();

        public PlatformServices(MainLoop loop, string dataFolder, Action<string> write)
        {
            this.loop = loop;
            this.dataFolder = dataFolder;
            this.write = write;
        }

        public bool IsInvokeRequired => !loop.IsMainThread;

        /// <summary>
        /// Always Light in this stub, whereas on Android the value follows the device's night mode
        /// setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action)
        {
            if (loop.IsMainThread)
                action();
            else
                loop.Post(_ => action(), null);
        }

        public Ticker CreateTicker() => new InstantTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await http.GetAsync(uri, cancellationToken);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStreamAsync();
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStore(Path.Combine(dataFolder, "store"));

        /// <summary>
        /// This only writes a line, whereas on Android the URI is opened in another app through an
        /// intent.
        /// </summary>
        public void OpenUriAction(Uri uri) => write("(open " + uri + ")");

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            // as Android's handler does: the next tick is timed from the end of this one
            timer = new Timer(_ => loop.PostTick(() =>
            {
                if (callback())
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                else
                    timer.Dispose();
            }), null, interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication() => write("(the app quits)");

        /// <summary>
        /// This always gives 0 by 0, whereas on Android the native view behind the element is
        /// measured against the constraints.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));
    }

    /// <summary>No screen to animate on: animations jump to their end, as with animations off.</summary>
    class InstantTicker : Ticker
    {
        public override bool SystemEnabled => false;
        protected override void EnableTimer() { }
        protected override void DisableTimer() { }
    }

    public class DeviceInfo : Xamarin.Forms.Internals.DeviceInfo
    {
        /// <summary>
        /// This is a fixed 1080 by 1920 screen at scale 3, whereas on Android these sizes come from
        /// the device's display metrics.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    public class SystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// This gives an empty dictionary, whereas Android's provider fills it with the
        /// Device.Styles entries such as the title and body styles.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>The isolated store UriImageSource caches into: a folder.</summary>
    public class FolderStore : IIsolatedStorageFile
    {
        readonly string root;

        public FolderStore(string root)
        {
            this.root = root;
            Directory.CreateDirectory(root);
        }

        string Full(string path) => Path.Combine(root, path);

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Full(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTime(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(File.Open(Full(path), mode, access));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(File.Open(Full(path), mode, access, share));
    }

    /// <summary>Application.Properties, kept as JSON in the data folder.</summary>
    public class PropertiesFile : IDeserializer
    {
        public static string FilePath;

        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        };

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            IDictionary<string, object> properties = null;
            if (FilePath != null && File.Exists(FilePath))
                properties = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath), settings);
            return Task.FromResult(properties ?? new Dictionary<string, object>());
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            if (FilePath != null)
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(new Dictionary<string, object>(properties), Formatting.Indented, settings));
            return Task.CompletedTask;
        }
    }
}
