// Stand-in for Xamarin.Forms' Android platform services (AndroidPlatformServices, AndroidDeviceInfo,
// AndroidTicker, ResourcesProvider): main thread and timers on the UI loop (Android.OS.Looper), assemblies
// for DependencyService, named font sizes.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    internal sealed class AndroidPlatformServices : IPlatformServices
    {
        static readonly HttpClient _http = new HttpClient();
        readonly Looper _looper;

        public AndroidPlatformServices(Looper looper)
        {
            _looper = looper;
        }

        public bool IsInvokeRequired => Looper.MyLooper() != _looper;

        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action)
        {
            new Handler(_looper).Post(action);
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            var handler = new Handler(_looper);
            handler.PostDelayed(() =>
            {
                if (callback())
                    StartTimer(interval, callback);
            }, (long)interval.TotalMilliseconds);
        }

        public Ticker CreateTicker() => new AndroidTicker(_looper);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input)
        {
            using (var sha = SHA256.Create())
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", "");
        }

        string IPlatformServices.GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", "").ToLowerInvariant();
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
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => _http.GetStreamAsync(uri);

        public IIsolatedStorageFile GetUserStoreForApplication() => new AndroidIsolatedStorageFile(System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication());

        public void OpenUriAction(Uri uri) { }

        public void QuitApplication() { }

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));
    }

    // The app's isolated storage (UriImageSource keeps its image cache there), as on Android.
    internal sealed class AndroidIsolatedStorageFile : IIsolatedStorageFile
    {
        readonly System.IO.IsolatedStorage.IsolatedStorageFile _arquivo;

        public AndroidIsolatedStorageFile(System.IO.IsolatedStorage.IsolatedStorageFile arquivo)
        {
            _arquivo = arquivo;
        }

        public Task CreateDirectoryAsync(string path) => Task.Run(() => _arquivo.CreateDirectory(path));

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(_arquivo.DirectoryExists(path));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(_arquivo.FileExists(path));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(_arquivo.GetLastWriteTime(path));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(_arquivo.OpenFile(path, mode, access));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(_arquivo.OpenFile(path, mode, access, share));
    }

    internal sealed class AndroidDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 3;
    }

    internal sealed class AndroidTicker : Ticker
    {
        readonly Looper _looper;
        Timer _timer;

        public AndroidTicker(Looper looper)
        {
            _looper = looper;
        }

        protected override void EnableTimer()
        {
            _timer = new Timer(_ => new Handler(_looper).Post(() => SendSignals(16)), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }

    internal sealed class ResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
