// Stand-in for Mono.Android's Android.OS: loopers and handlers (the main thread and background
// threads with their message queues), the platform version, bundles, parcelables and the shared
// storage folders.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
    /// <summary>
    /// Runs the messages posted to one thread, in order.
    /// </summary>
    public sealed class Looper
    {
        [ThreadStatic]
        private static Looper current;
        private static readonly List<Looper> All = new List<Looper>();

        private Looper()
        {
            this.Queue = new MessageQueue();
        }

        /// <summary>
        /// The looper of the app's main thread.
        /// </summary>
        public static Looper MainLooper { get; private set; }

        public MessageQueue Queue { get; }

        /// <summary>
        /// True when no looper of the process has a message to run or is running one.
        /// </summary>
        internal static bool AllIdle
        {
            get
            {
                lock (All)
                {
                    return All.TrueForAll(l => l.Queue.IsIdle);
                }
            }
        }

        public static void Prepare()
        {
            if (current != null)
            {
                throw new InvalidOperationException("Only one Looper may be created per thread");
            }

            current = new Looper();
            lock (All)
            {
                All.Add(current);
            }
        }

        /// <summary>
        /// Makes the calling thread's looper the main one, with a synchronization context that
        /// posts to it, so awaits in UI code resume on the main thread.
        /// </summary>
        public static void PrepareMainLooper()
        {
            Prepare();
            MainLooper = current;
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(new Handler(current)));
        }

        public static Looper MyLooper() => current;

        /// <summary>
        /// Runs the calling thread's messages until the looper quits. An exception thrown by a
        /// message ends the loop and the thread, as it crashes the app on Android.
        /// </summary>
        public static void Loop()
        {
            Looper looper = current;
            try
            {
                while (looper.Queue.Next() is Action message)
                {
                    try
                    {
                        message();
                    }
                    finally
                    {
                        looper.Queue.Done();
                    }
                }
            }
            finally
            {
                lock (All)
                {
                    All.Remove(looper);
                }
            }
        }

        public void QuitSafely() => this.Queue.QuitSafely();
    }

    /// <summary>
    /// The messages waiting for a looper.
    /// </summary>
    public sealed class MessageQueue
    {
        private readonly Queue<Action> messages = new Queue<Action>();
        private bool running;
        private bool quitting;

        /// <summary>
        /// True when no message waits and none runs.
        /// </summary>
        public bool IsIdle
        {
            get
            {
                lock (this.messages)
                {
                    return this.messages.Count == 0 && !this.running;
                }
            }
        }

        internal bool Enqueue(Action message)
        {
            lock (this.messages)
            {
                if (this.quitting)
                {
                    return false;
                }

                this.messages.Enqueue(message);
                Monitor.PulseAll(this.messages);
                return true;
            }
        }

        internal Action Next()
        {
            lock (this.messages)
            {
                while (this.messages.Count == 0 && !this.quitting)
                {
                    Monitor.Wait(this.messages);
                }

                this.running = this.messages.Count > 0;
                return this.running ? this.messages.Dequeue() : null;
            }
        }

        internal void Done()
        {
            lock (this.messages)
            {
                this.running = false;
            }
        }

        /// <summary>
        /// Ends the loop once the messages already posted have run.
        /// </summary>
        internal void QuitSafely()
        {
            lock (this.messages)
            {
                this.quitting = true;
                Monitor.PulseAll(this.messages);
            }
        }
    }

    /// <summary>
    /// Posts work to a looper's thread.
    /// </summary>
    public class Handler
    {
        public Handler(Looper looper)
        {
            this.Looper = looper ?? throw new ArgumentNullException(nameof(looper));
        }

        public Looper Looper { get; }

        public bool Post(Action action) => this.Looper.Queue.Enqueue(action);

        public bool Post(Java.Lang.IRunnable runnable) => this.Post(runnable.Run);
    }

    /// <summary>
    /// A thread with its own looper.
    /// </summary>
    public class HandlerThread
    {
        private readonly Thread thread;
        private readonly ManualResetEventSlim prepared = new ManualResetEventSlim();
        private Looper looper;

        public HandlerThread(string name)
        {
            this.thread = new Thread(() =>
            {
                Looper.Prepare();
                this.looper = Looper.MyLooper();
                this.prepared.Set();
                Looper.Loop();
            }) { Name = name, IsBackground = true };
        }

        /// <summary>
        /// The thread's looper, once the thread has started.
        /// </summary>
        public Looper Looper
        {
            get
            {
                this.prepared.Wait();
                return this.looper;
            }
        }

        public void Start() => this.thread.Start();

        public bool QuitSafely()
        {
            this.Looper.QuitSafely();
            return true;
        }

        public void Join() => this.thread.Join();
    }

    /// <summary>
    /// Resumes awaits on a looper's thread.
    /// </summary>
    internal sealed class LooperSynchronizationContext : SynchronizationContext
    {
        private readonly Handler handler;

        public LooperSynchronizationContext(Handler handler)
        {
            this.handler = handler;
        }

        public override void Post(SendOrPostCallback d, object state) => this.handler.Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Looper.MyLooper() == this.handler.Looper)
            {
                d(state);
                return;
            }

            using var done = new ManualResetEventSlim();
            this.handler.Post(() =>
            {
                try
                {
                    d(state);
                }
                finally
                {
                    done.Set();
                }
            });
            done.Wait();
        }

        public override SynchronizationContext CreateCopy() => this;
    }

    /// <summary>
    /// Android releases by API level.
    /// </summary>
    public enum BuildVersionCodes
    {
        Q = 29,
        R = 30,
        S = 31,
        SV2 = 32,
        Tiramisu = 33,
        UpsideDownCake = 34
    }

    /// <summary>
    /// The device's build.
    /// </summary>
    public static class Build
    {
        /// <summary>
        /// The platform version.
        /// </summary>
        public static class VERSION
        {
            /// <summary>
            /// The API level: the setting ANDROID_STANDIN_SDK, else 34 (Android 14).
            /// </summary>
            public static BuildVersionCodes SdkInt { get; } =
                (BuildVersionCodes)int.Parse(System.Environment.GetEnvironmentVariable("ANDROID_STANDIN_SDK") ?? "34");
        }
    }

    /// <summary>
    /// An object that can be put into an intent or a bundle.
    /// </summary>
    public interface IParcelable
    {
    }

    /// <summary>
    /// Saved activity state; the stand-in device starts activities without any.
    /// </summary>
    public class Bundle : Java.Lang.Object
    {
    }

    /// <summary>
    /// The shared (external) storage.
    /// </summary>
    public static class Environment
    {
        public const string DirectoryPictures = "Pictures";

        public static Java.IO.File ExternalStorageDirectory =>
            new Java.IO.File(System.IO.Path.Combine(App.StandInDevice.Root, "sdcard"));

        /// <summary>
        /// A standard folder of the shared storage; every device has them.
        /// </summary>
        public static Java.IO.File GetExternalStoragePublicDirectory(string type) =>
            new Java.IO.File(System.IO.Directory.CreateDirectory(System.IO.Path.Combine(ExternalStorageDirectory.AbsolutePath, type)).FullName);
    }
}
