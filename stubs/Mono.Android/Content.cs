// Stand-in for Mono.Android's contexts, activities, intents, package manager, views and screen
// metrics. The app's folders lie under the device's root folder; the package's name and version come
// from the app's AndroidManifest.xml; an intent started is written as a line on standard output,
// which is what the phone would open.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content.PM;
using Android.OS;

namespace Android.Content
{
    /// <summary>
    /// The app's environment: its folders, package, content and activities.
    /// </summary>
    public abstract class Context : Java.Lang.Object
    {
        public virtual string PackageName => this.PackageManager.Manifest.Attribute("package").Value;

        public virtual PackageManager PackageManager { get; } = new PackageManager();

        public virtual ContentResolver ContentResolver { get; } = new ContentResolver();

        public const string CameraService = "camera";

        /// <summary>
        /// The system service of that name: the camera manager, else null.
        /// </summary>
        public virtual Java.Lang.Object GetSystemService(string name) => name == CameraService ? new Hardware.Camera2.CameraManager() : null;

        /// <summary>
        /// The app's private folder, data/data/&lt;package&gt; under the device's root.
        /// </summary>
        public virtual Java.IO.File DataDir => Folder(Path.Combine(App.StandInDevice.Root, "data", "data", this.PackageName));

        public virtual Java.IO.File FilesDir => Folder(Path.Combine(this.DataDir.AbsolutePath, "files"));

        public virtual Java.IO.File CacheDir => Folder(Path.Combine(this.DataDir.AbsolutePath, "cache"));

        /// <summary>
        /// Opens the activity the intent names: on the stand-in phone, writes the intent as a line.
        /// </summary>
        public virtual void StartActivity(Intent intent)
        {
            Console.Out.WriteLine($"intent: {intent}");
        }

        private static Java.IO.File Folder(string path)
        {
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }
    }

    /// <summary>
    /// An operation to perform: action, data, type and extras.
    /// </summary>
    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        public Intent(string action, Net.Uri uri = null)
        {
            this.Action = action;
            this.Data = uri;
        }

        public string Action { get; }

        public Net.Uri Data { get; }

        public string Type { get; private set; }

        /// <summary>
        /// The extras put, by name.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, object> Extras { get; } = new System.Collections.Generic.Dictionary<string, object>();

        public Intent SetType(string type)
        {
            this.Type = type;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            this.Extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, string[] value)
        {
            this.Extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, IParcelable value)
        {
            this.Extras[name] = value;
            return this;
        }

        /// <summary>
        /// An intent that lets the user pick the app that handles <paramref name="target"/>.
        /// </summary>
        public static Intent CreateChooser(Intent target, string title) =>
            new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);

        /// <summary>
        /// Action, data, type and extras (string arrays in brackets, an inner intent in braces).
        /// </summary>
        public override string ToString()
        {
            string extras = string.Join(", ", this.Extras.Select(e => $"{e.Key}=" + e.Value switch
            {
                string[] values => $"[{string.Join(", ", values)}]",
                Intent inner => $"{{{inner}}}",
                var value => value
            }));
            return $"action={this.Action} data={this.Data} type={this.Type} extras={{{extras}}}";
        }
    }
}

namespace Android.Content.PM
{
    /// <summary>
    /// Information about the installed app, read from its AndroidManifest.xml next to the app.
    /// </summary>
    public class PackageManager : Java.Lang.Object
    {
        private static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        private XElement manifest;

        internal XElement Manifest => this.manifest ??= XElement.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml"));

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName != this.Manifest.Attribute("package").Value)
            {
                throw new NameNotFoundException(packageName);
            }

            return new PackageInfo
            {
                VersionName = this.Manifest.Attribute(AndroidNs + "versionName")?.Value,
                LongVersionCode = long.Parse(this.Manifest.Attribute(AndroidNs + "versionCode")?.Value ?? "0")
            };
        }

        /// <summary>
        /// No package of that name is installed.
        /// </summary>
        public class NameNotFoundException : Util.AndroidException
        {
            public NameNotFoundException(string name) : base(name)
            {
            }
        }
    }

    /// <summary>
    /// What GetPackageInfo includes besides the basics.
    /// </summary>
    [Flags]
    public enum PackageInfoFlags
    {
        None = 0
    }

    /// <summary>
    /// A package's name and version.
    /// </summary>
    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; set; }

        public long LongVersionCode { get; set; }
    }
}

namespace Android.Content.Res
{
    /// <summary>
    /// The system's resources: the screen's metrics.
    /// </summary>
    public class Resources : Java.Lang.Object
    {
        public static Resources System { get; } = new Resources();

        /// <summary>
        /// The stand-in screen: 1080×1920 pixels at density 3 (480 dpi).
        /// </summary>
        public Util.DisplayMetrics DisplayMetrics { get; } = new Util.DisplayMetrics { WidthPixels = 1080, HeightPixels = 1920, Density = 3 };
    }
}

namespace Android.Util
{
    /// <summary>
    /// A screen's size in pixels and its density (pixels per dp).
    /// </summary>
    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; }

        public int HeightPixels { get; set; }

        public float Density { get; set; }
    }
}

namespace Android.App
{
    using Android.Content;

    /// <summary>
    /// Marks an activity; the device launches the one with MainLauncher set.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }

        public string Icon { get; set; }

        public bool MainLauncher { get; set; }
    }

    /// <summary>
    /// The app process's context.
    /// </summary>
    public class Application : Context
    {
        public Application()
        {
            Context = this;
        }

        /// <summary>
        /// The running app's application context.
        /// </summary>
        public static Context Context { get; private set; }
    }

    /// <summary>
    /// A screen of the app.
    /// </summary>
    public class Activity : Context
    {
        internal void Create() => this.OnCreate(null);

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }
    }
}

namespace Android.Views
{
    using Android.Content;

    /// <summary>
    /// A view on the screen.
    /// </summary>
    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            this.Context = context;
        }

        public Context Context { get; }
    }

    /// <summary>
    /// A view that holds other views.
    /// </summary>
    public class ViewGroup : View
    {
        public ViewGroup(Context context) : base(context)
        {
        }

        private readonly System.Collections.Generic.List<View> children = new System.Collections.Generic.List<View>();

        public int ChildCount => this.children.Count;

        public void AddView(View child) => this.children.Add(child);

        public View GetChildAt(int index) => this.children[index];
    }
}
