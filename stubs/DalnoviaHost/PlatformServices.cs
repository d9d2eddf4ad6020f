// Stand-in for what Xamarin.Forms.Platform.Android's Forms.Init installs: Device.PlatformServices
// (main thread, timers, named sizes, device info) and the system resources provider. It draws
// nothing; device calls it cannot make are reported to the phone stand-in.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DalnoviaHost
{
    sealed class PlatformServices : IPlatformServices
    {
        readonly UiThread ui;
        readonly Action<string> report;
        static readonly HttpClient http = new HttpClient();

        public PlatformServices(UiThread ui, Action<string> report)
        {
            this.ui = ui;
            this.report = report;
        }

        public bool IsInvokeRequired => !ui.IsCurrent;

        /// <summary>
        /// RequestedTheme is always Light here, whereas the Android platform service reports the
        /// system's night-mode setting, so dark theme values never apply.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => ui.Post(action);

        public Ticker CreateTicker() => new UiTicker(ui);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return Convert.ToHexString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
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
                case NamedSize.Header: return 14;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri, cancellationToken);

        /// <summary>
        /// Each call returns a new, empty in-memory store, so nothing is kept between calls or
        /// runs, unlike the app's isolated storage on disk.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => new MemoryStorage();

        public void OpenUriAction(Uri uri) => report("Device.OpenUri(" + uri + ")");

        public void QuitApplication() => report("Application.Quit");

        /// <summary>
        /// The size is always zero by zero, whereas Android measures the native control.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(0, 0));

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => ui.Post(() =>
            {
                if (callback())
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                else
                    timer.Dispose();
            }), null, interval, Timeout.InfiniteTimeSpan);
        }

        /// <summary>The animation ticker: signals posted to the UI thread every 16 ms while enabled.</summary>
        sealed class UiTicker : Ticker
        {
            readonly UiThread ui;
            Timer timer;

            public UiTicker(UiThread ui) { this.ui = ui; }

            /// <summary>
            /// A fixed 16 ms timer drives the ticker here, whereas Android drives it from the
            /// display's frame callbacks.
            /// </summary>
            protected override void EnableTimer() =>
                timer = new Timer(_ => ui.Post(() => SendSignals()), null, 16, 16);

            protected override void DisableTimer()
            {
                timer?.Dispose();
                timer = null;
            }
        }
    }

    /// <summary>The app's isolated storage (UriImageSource keeps its image cache there), held in memory.</summary>
    sealed class MemoryStorage : IIsolatedStorageFile
    {
        readonly System.Collections.Generic.Dictionary<string, byte[]> files = new System.Collections.Generic.Dictionary<string, byte[]>();

        public Task CreateDirectoryAsync(string path) => Task.CompletedTask;

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(true);

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(files.ContainsKey(path));

        /// <summary>
        /// This always gives the current time rather than the file's write time, so every cached
        /// entry looks just written.
        /// </summary>
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(DateTimeOffset.Now);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.None);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            if (access == FileAccess.Read)
                return Task.FromResult<Stream>(new MemoryStream(files.TryGetValue(path, out var bytes) ? bytes : throw new FileNotFoundException(path)));
            return Task.FromResult<Stream>(new SavedStream(bytes => files[path] = bytes));
        }

        sealed class SavedStream : MemoryStream
        {
            readonly Action<byte[]> save;
            public SavedStream(Action<byte[]> save) { this.save = save; }
            protected override void Dispose(bool disposing)
            {
                if (disposing) save(ToArray());
                base.Dispose(disposing);
            }
        }
    }

    /// <summary>A phone-sized screen (360 x 640 dp at 3x).</summary>
    sealed class PhoneDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    /// <summary>The system resources provider that the Application constructor asks for.</summary>
    sealed class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
