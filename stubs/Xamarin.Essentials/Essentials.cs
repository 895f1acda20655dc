// Stand-in for the Android build of Xamarin.Essentials 1.8.1, whose served reference build only
// throws. Same type and member signatures as the served package for the members the app calls:
// secure storage (a file in the app's data folder), the main display (the stand-in screen), the
// launcher (an intent to view the URL) and runtime permissions (the user grants them, unless the
// setting ANDROID_STANDIN_DENIED names them).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Ties Essentials to the Android app.
    /// </summary>
    public static class Platform
    {
        internal static Context AppContext => Application.Context;

        /// <summary>
        /// Called from the launcher activity's OnCreate.
        /// </summary>
        public static void Init(Activity activity, Bundle bundle)
        {
        }
    }

    /// <summary>
    /// Key/value storage of the app, kept in shared_prefs of the app's data folder.
    /// </summary>
    public static class SecureStorage
    {
        private static readonly object Gate = new object();

        public static Task<string> GetAsync(string key)
        {
            lock (Gate)
            {
                return Task.FromResult(Load().GetValueOrDefault(key));
            }
        }

        public static Task SetAsync(string key, string value)
        {
            lock (Gate)
            {
                Dictionary<string, string> values = Load();
                values[key] = value ?? throw new ArgumentNullException(nameof(value));
                File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
                return Task.CompletedTask;
            }
        }

        private static string FilePath
        {
            get
            {
                string folder = Path.Combine(Platform.AppContext.DataDir.AbsolutePath, "shared_prefs");
                Directory.CreateDirectory(folder);
                return Path.Combine(folder, $"{Platform.AppContext.PackageName}.xamarinessentials.json");
            }
        }

        private static Dictionary<string, string> Load() =>
            File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
    }

    /// <summary>
    /// The device's screen.
    /// </summary>
    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo
        {
            get
            {
                var metrics = Android.Content.Res.Resources.System.DisplayMetrics;
                return new DisplayInfo(metrics.WidthPixels, metrics.HeightPixels, metrics.Density);
            }
        }
    }

    /// <summary>
    /// A screen's size in pixels and its density.
    /// </summary>
    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            this.Width = width;
            this.Height = height;
            this.Density = density;
        }

        public double Width { get; }

        public double Height { get; }

        public double Density { get; }
    }

    /// <summary>
    /// Opens URIs in the app that handles them.
    /// </summary>
    public static class Launcher
    {
        public static Task<bool> TryOpenAsync(string uri) => TryOpenAsync(new Uri(uri));

        /// <summary>
        /// Starts an activity to view the URI; true once started.
        /// </summary>
        public static Task<bool> TryOpenAsync(Uri uri)
        {
            Platform.AppContext.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(uri.AbsoluteUri)));
            return Task.FromResult(true);
        }
    }

    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Disabled,
        Granted,
        Restricted
    }

    /// <summary>
    /// Runtime permissions.
    /// </summary>
    public static class Permissions
    {
        /// <summary>
        /// Asks the user for the permission.
        /// </summary>
        public static Task<PermissionStatus> RequestAsync<TPermission>()
            where TPermission : BasePermission, new()
            => new TPermission().RequestAsync();

        /// <summary>
        /// A permission the app can request.
        /// </summary>
        public abstract class BasePermission
        {
            public abstract Task<PermissionStatus> RequestAsync();
        }

        /// <summary>
        /// An Android runtime permission: the user of the stand-in phone grants every request but
        /// those named in the setting ANDROID_STANDIN_DENIED (a comma list, e.g. "StorageWrite").
        /// </summary>
        public class BasePlatformPermission : BasePermission
        {
            public override Task<PermissionStatus> RequestAsync() => Task.FromResult(
                (System.Environment.GetEnvironmentVariable("ANDROID_STANDIN_DENIED") ?? "").Split(',').Contains(this.GetType().Name)
                    ? PermissionStatus.Denied : PermissionStatus.Granted);
        }

        public class Camera : BasePlatformPermission
        {
        }

        public class StorageRead : BasePlatformPermission
        {
        }

        public class StorageWrite : BasePlatformPermission
        {
        }
    }
}
