// Stand-in for Xamarin.Forms.Platform.Android's start-up: Forms.Init gives Xamarin.Forms its Android
// platform services (main thread, timers, named and native sizes, the screen) and registers the
// renderers and dependencies that assemblies export.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.Dependency(typeof(ResourcesProvider))]

namespace Xamarin.Forms
{
    /// <summary>
    /// Starts Xamarin.Forms on Android.
    /// </summary>
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// Called from the activity's OnCreate, on the main thread.
        /// </summary>
        public static void Init(Context activity, Bundle bundle)
        {
            Device.PlatformServices = new AndroidPlatformServices(activity);
            Device.Info = new AndroidDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            IsInitialized = true;
        }
    }

    /// <summary>
    /// Registers an Android renderer for a Forms element type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// The phone's screen for Forms: 1080×1920 pixels at density 3.
    /// </summary>
    internal sealed class AndroidDeviceInfo : DeviceInfo
    {
        private readonly global::Android.Util.DisplayMetrics metrics = global::Android.Content.Res.Resources.System.DisplayMetrics;

        public AndroidDeviceInfo()
        {
            this.CurrentOrientation = DeviceOrientation.Portrait;
        }

        public override Size PixelScreenSize => new Size(this.metrics.WidthPixels, this.metrics.HeightPixels);

        public override Size ScaledScreenSize => new Size(this.metrics.WidthPixels / this.metrics.Density, this.metrics.HeightPixels / this.metrics.Density);

        public override double ScalingFactor => this.metrics.Density;
    }

    /// <summary>
    /// The system resources; the app uses no Device.Styles, so none are defined.
    /// </summary>
    internal sealed class ResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>
    /// What Xamarin.Forms asks of the Android platform.
    /// </summary>
    internal sealed class AndroidPlatformServices : IPlatformServices
    {
        private readonly Context context;
        private readonly Handler main = new Handler(Looper.MainLooper);

        public AndroidPlatformServices(Context context)
        {
            this.context = context;
        }

        public bool IsInvokeRequired => Looper.MyLooper() != Looper.MainLooper;

        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => this.main.Post(action);

        public Ticker CreateTicker() => new LooperTicker(this.main);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => this.GetMD5Hash(input);

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        /// <summary>
        /// Android's text sizes in dp.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 14,
            NamedSize.Medium => 17,
            NamedSize.Large => 22,
            NamedSize.Body => 16,
            NamedSize.Caption => 12,
            NamedSize.Header => 96,
            NamedSize.Subtitle => 16,
            NamedSize.Title => 24,
            _ => 14
        };

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using var client = new HttpClient();
            HttpResponseMessage response = await client.GetAsync(uri, cancellationToken);
            return response.IsSuccessStatusCode ? new MemoryStream(await response.Content.ReadAsByteArrayAsync(cancellationToken)) : null;
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("The app keeps no Forms isolated storage.");

        public void OpenUriAction(Uri uri) =>
            this.context.StartActivity(new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(uri.AbsoluteUri)));

        /// <summary>
        /// Calls back on the main thread after each interval while the callback returns true.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => this.main.Post(() =>
            {
                if (callback())
                {
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                }
                else
                {
                    timer.Dispose();
                }
            }), null, interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication() => throw new NotSupportedException("The app does not quit itself.");

        /// <summary>
        /// What the native view would measure: text at its font size (about 0.55 em per
        /// character, 1.25 em per line, wrapped to the width), buttons and spinners at least a
        /// 48 dp touch target, other views nothing of their own.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            (string text, double fontSize) = view switch
            {
                Label label => (label.Text ?? label.FormattedText?.ToString(), label.FontSize),
                Button button => (button.Text, button.FontSize),
                Entry entry => (entry.Text ?? entry.Placeholder, entry.FontSize),
                Editor editor => (editor.Text, editor.FontSize),
                _ => (null, 14)
            };
            double width = 0, height = 0;
            if (!string.IsNullOrEmpty(text))
            {
                width = text.Split('\n').Max(line => line.Length) * fontSize * 0.55;
                int lines = text.Split('\n').Length;
                if (width > widthConstraint)
                {
                    lines = (int)Math.Ceiling(width / widthConstraint);
                    width = widthConstraint;
                }

                height = lines * fontSize * 1.25;
            }

            if (view is Button || view is ActivityIndicator || view is Switch)
            {
                width = Math.Max(width + 32, 48);
                height = Math.Max(height + 16, 48);
            }

            return new SizeRequest(new Size(width, height));
        }
    }

    /// <summary>
    /// Drives Forms animations from the main thread, about 60 times a second while enabled.
    /// </summary>
    internal sealed class LooperTicker : Ticker
    {
        private readonly Handler main;
        private Timer timer;

        public LooperTicker(Handler main)
        {
            this.main = main;
        }

        protected override void EnableTimer() => this.timer = new Timer(_ => this.main.Post(() => this.SendSignals()), null, 0, 16);

        protected override void DisableTimer()
        {
            this.timer?.Dispose();
            this.timer = null;
        }
    }
}
