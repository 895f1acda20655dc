// Stand-in for Plugin.CurrentActivity, which is not served: it keeps the activity the app runs in and
// gives the application's context.
using Android.App;
using Android.Content;
using Android.OS;

namespace Plugin.CurrentActivity
{
    /// <summary>
    /// Entry point of the plugin.
    /// </summary>
    public static class CrossCurrentActivity
    {
        public static CurrentActivityImplementation Current { get; } = new CurrentActivityImplementation();
    }

    /// <summary>
    /// The app's current activity and context.
    /// </summary>
    public class CurrentActivityImplementation
    {
        /// <summary>
        /// The activity on screen, set by Init.
        /// </summary>
        public Activity Activity { get; set; }

        public Context AppContext => Application.Context;

        /// <summary>
        /// Called from the launcher activity's OnCreate.
        /// </summary>
        public void Init(Activity activity, Bundle bundle)
        {
            this.Activity = activity;
        }
    }
}
