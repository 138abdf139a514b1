// Stand-in for the Xamarin.Forms Android platform (what Forms.Init sets up on the phone): the
// platform services, the device's screen, the system styles and the animation ticker.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace SelviMex.Host
{
    /// <summary>
    /// Device.PlatformServices of an Android phone whose UI thread is the host's main thread.
    /// </summary>
    internal sealed class PlatformServices : IPlatformServices
    {
        private readonly MainThread mainThread;
        private readonly HashSet<Timer> timers = new HashSet<Timer>();
        private Assembly[] assemblies;

        public PlatformServices(MainThread mainThread)
        {
            this.mainThread = mainThread;
        }

        public bool IsInvokeRequired => Thread.CurrentThread != mainThread.Thread;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => mainThread.Post(_ => action(), null);

        public Ticker CreateTicker() => new HostTicker(mainThread);

        /// <summary>
        /// The app's assembly and every non-framework assembly it references, loaded here so
        /// that XAML finds the XmlnsDefinitions of the stand-ins (the toolkit's among them).
        /// </summary>
        public Assembly[] GetAssemblies()
        {
            if (assemblies != null)
                return assemblies;

            var found = new List<Assembly>();
            var pending = new Queue<Assembly>(new[] { Assembly.GetEntryAssembly(), typeof(App).Assembly });
            while (pending.Count > 0)
            {
                var assembly = pending.Dequeue();
                if (assembly == null || found.Contains(assembly))
                    continue;
                found.Add(assembly);
                foreach (var name in assembly.GetReferencedAssemblies())
                {
                    if (name.Name.StartsWith("System", StringComparison.Ordinal) || name.Name.StartsWith("Microsoft", StringComparison.Ordinal)
                        || name.Name == "netstandard" || name.Name == "mscorlib")
                        continue;
                    pending.Enqueue(Assembly.Load(name));
                }
            }
            return assemblies = found.ToArray();
        }

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        public Color GetNamedColor(string name) => Color.Default;

        /// <summary>
        /// Android's text sizes in device-independent units.
        /// </summary>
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
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                default: return 14;
            }
        }

        /// <summary>
        /// No native view draws here, so every control measures as empty.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(Size.Zero);

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
            Task.FromException<Stream>(new NotSupportedException("The host loads no images: " + uri));

        /// <summary>
        /// UriImageSource keeps its picture cache here.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() =>
            new IsolatedStore(Path.Combine(FileSystem.AppDataDirectory, "isolated"));

        public void OpenUriAction(Uri uri) => Console.WriteLine($"[browser] {uri}");

        public void QuitApplication() => Console.WriteLine("[quit]");

        /// <summary>
        /// Calls callback on the main thread every interval until it returns false.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => mainThread.Post(__ =>
            {
                if (callback())
                {
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                }
                else
                {
                    lock (timers)
                        timers.Remove(timer);
                    timer.Dispose();
                }
            }, null));
            lock (timers)
                timers.Add(timer);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }
    }

    /// <summary>
    /// The app's isolated storage: a folder in its data folder.
    /// </summary>
    internal sealed class IsolatedStore : IIsolatedStorageFile
    {
        private readonly string root;

        public IsolatedStore(string root)
        {
            this.root = root;
            Directory.CreateDirectory(root);
        }

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Path.Combine(root, path)));

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Path.Combine(root, path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Path.Combine(root, path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) =>
            Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Path.Combine(root, path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
            Task.FromResult<Stream>(File.Open(Path.Combine(root, path), mode, access));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(File.Open(Path.Combine(root, path), mode, access, share));
    }

    /// <summary>
    /// The phone's screen: 1080 x 2340 pixels at density 3, as Xamarin.Essentials' DeviceDisplay
    /// stand-in reports it.
    /// </summary>
    internal sealed class PhoneInfo : DeviceInfo
    {
        public static readonly Size Screen = new Size(360, 780);

        public override Size PixelScreenSize => new Size(1080, 2340);

        public override Size ScaledScreenSize => Screen;

        public override double ScalingFactor => 3;
    }

    /// <summary>
    /// The platform's system styles, under the keys of Device.Styles.
    /// </summary>
    internal sealed class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var resources = new ResourceDictionary();
            resources[Device.Styles.TitleStyleKey] = LabelStyle(24);
            resources[Device.Styles.SubtitleStyleKey] = LabelStyle(16);
            resources[Device.Styles.BodyStyleKey] = LabelStyle(14);
            resources[Device.Styles.CaptionStyleKey] = LabelStyle(12);
            resources[Device.Styles.ListItemTextStyleKey] = LabelStyle(16);
            resources[Device.Styles.ListItemDetailTextStyleKey] = LabelStyle(14);
            return resources;
        }

        private static Style LabelStyle(double fontSize) =>
            new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = fontSize } } };
    }

    /// <summary>
    /// Drives Forms animations at 60 frames a second on the main thread while any runs.
    /// </summary>
    internal sealed class HostTicker : Ticker
    {
        private readonly MainThread mainThread;
        private Timer timer;

        public HostTicker(MainThread mainThread)
        {
            this.mainThread = mainThread;
        }

        protected override void EnableTimer()
        {
            timer = new Timer(_ => mainThread.Post(__ => SendSignals(16), null), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }
}
