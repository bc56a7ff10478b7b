// Stand-in for the phone's platform part: the services Xamarin.Forms asks the platform for
// (main thread, timers, named sizes, a folder-backed storage for image caches, hashes, quitting),
// the device info and the system resources.
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Host
{
    class PlatformServices : IPlatformServices
    {
        readonly UiThread ui;
        readonly Action quit;

        public PlatformServices(UiThread ui, Action quit)
        {
            this.ui = ui;
            this.quit = quit;
        }

        public bool IsInvokeRequired => !ui.IsCurrent;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always Light here, whereas a device platform follows the system's light or dark setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => ui.Post(_ => action(), null);

        public Ticker CreateTicker() => new HostTicker(ui);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(input)));

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 14,
            NamedSize.Medium => 17,
            NamedSize.Large => 22,
            NamedSize.Body => 16,
            NamedSize.Caption => 12,
            NamedSize.Header => 14,
            NamedSize.Subtitle => 16,
            NamedSize.Title => 24,
            _ => 14,
        };

        /// <summary>
        /// Every name gives Color.Default here, while Android maps system color names to real
        /// colors.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri, cancellationToken);

        public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStore(Path.Combine(Path.GetTempPath(), "xf-host-store"));

        public void OpenUriAction(Uri uri) => Xamarin.Essentials.Browser.OpenAsync(uri.ToString());

        // Device.StartTimer: a real timer whose ticks run on the UI thread until the callback says stop.
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => ui.Post(__ =>
            {
                if (timer != null && !callback())
                {
                    timer.Dispose();
                    timer = null;
                }
            }, null), null, interval, interval);
        }

        public void QuitApplication() => quit();

        /// <summary>
        /// A fixed 100 by 20 for every view, unlike a platform renderer, which measures the native
        /// control within the given constraints.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 20));
    }

    class HostTicker : Ticker
    {
        readonly UiThread ui;
        Timer timer;

        public HostTicker(UiThread ui) => this.ui = ui;

        protected override void EnableTimer() => timer = new Timer(_ => ui.Post(__ => SendSignals(), null), null, 16, 16);

        protected override void DisableTimer() => timer?.Dispose();
    }

    class HostDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 3;
    }

    class SystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// An empty dictionary here, so none of the device's system styles, such as the
        /// Device.Styles label styles, are defined.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    // The app's private storage for Xamarin.Forms (image caches): files in one folder.
    class FolderStore : IIsolatedStorageFile
    {
        readonly string root;

        public FolderStore(string root)
        {
            this.root = root;
            Directory.CreateDirectory(root);
        }

        string Full(string path) => Path.Combine(root, path);

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }
}
