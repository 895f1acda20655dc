// Stand-in for the Android system itself (no Mono.Android type): the device that the app runs on. It
// holds the device's root folder (ANDROID_STANDIN_ROOT), starts the main thread and launches the app's
// launcher activity on it, as Android does when the user taps the app's icon.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.OS;

namespace Android.App
{
    /// <summary>
    /// The stand-in phone: its root folder, its main thread, and app launches.
    /// </summary>
    public static class StandInDevice
    {
        /// <summary>
        /// The folder holding the app's data and the shared storage: the setting
        /// ANDROID_STANDIN_ROOT, else a folder under the user's temporary folder.
        /// </summary>
        public static string Root { get; } = System.Environment.GetEnvironmentVariable("ANDROID_STANDIN_ROOT")
            ?? Path.Combine(Path.GetTempPath(), "android-standin");

        /// <summary>
        /// Starts the main thread, creates the app's Application and launcher activity (the one
        /// marked MainLauncher in <paramref name="apk"/>) on it and calls its OnCreate.
        /// </summary>
        public static void Launch(Assembly apk)
        {
            Type launcher = apk.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            var ready = new ManualResetEventSlim();
            new Thread(() =>
            {
                Looper.PrepareMainLooper();
                ready.Set();
                Looper.Loop();
            }) { Name = "main", IsBackground = true }.Start();
            ready.Wait();

            new Handler(Looper.MainLooper).Post(() =>
            {
                var app = new Application();
                // .NET's LocalApplicationData is the app's files folder, as on Xamarin.Android.
                System.Environment.SetEnvironmentVariable("XDG_DATA_HOME", app.FilesDir.AbsolutePath);
                var activity = (Activity)Activator.CreateInstance(launcher);
                activity.Create();
            });
        }

        /// <summary>
        /// Returns once every looper (the main thread first) is idle and no thread pool work is
        /// queued or running.
        /// </summary>
        public static void WaitForIdle()
        {
            int idleChecks = 0;
            while (idleChecks < 2)
            {
                ThreadPool.GetMaxThreads(out int max, out _);
                ThreadPool.GetAvailableThreads(out int available, out _);
                bool idle = Looper.AllIdle && ThreadPool.PendingWorkItemCount == 0 && max == available;
                idleChecks = idle ? idleChecks + 1 : 0;
                Thread.Sleep(idle ? 10 : 2);
            }
        }
    }
}
