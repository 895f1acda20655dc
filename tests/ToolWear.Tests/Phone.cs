using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Xamarin.Forms;
using Xunit;
using StandInDevice = Android.App.StandInDevice;

namespace ToolWear.Tests
{
    /// <summary>
    /// Test harness: each Run block starts the app as the launcher does, in a fresh child process
    /// of this assembly, and drives it as a user would (notes/HARNESS.md).
    /// </summary>
    public sealed class Phone
    {
        private static readonly ConcurrentDictionary<MethodBase, int> ParentBlocks = new();
        private static bool child;
        private static int childBlock;
        private static int childBlocksSeen;
        private static string childRoot;
        private readonly ConcurrentQueue<string> answers = new();
        private readonly StringBuilder output = new();

        /// <summary>
        /// All lines the phone wrote so far: pages shown, dialogs, toasts, intents.
        /// </summary>
        public string Output
        {
            get
            {
                lock (this.output)
                {
                    return this.output.ToString();
                }
            }
        }

        /// <summary>
        /// The page on screen (the top modal page first).
        /// </summary>
        public Page Page => this.OnMain(Top);

        /// <summary>
        /// Child process entry: test type, test method, block index, data root.
        /// </summary>
        public static int Main(string[] args)
        {
            (child, childBlock, childRoot) = (true, int.Parse(args[2]), args[3]);
            Type type = typeof(Phone).Assembly.GetType(args[0]);
            try
            {
                type.GetMethod(args[1]).Invoke(Activator.CreateInstance(type), null);
            }
            catch (TargetInvocationException e)
            {
                Console.Error.WriteLine(e.InnerException);
                return 1;
            }

            Console.Error.WriteLine($"block {childBlock} not reached");
            return 2;
        }

        /// <summary>
        /// A fresh device root folder (in the child: the root of its block).
        /// </summary>
        public static string NewRoot() => child ? childRoot : Directory.CreateTempSubdirectory("toolwear-").FullName;

        /// <summary>
        /// Starts the app on a device with this root in a child process and runs the block there;
        /// answers are queued before the start, settings are the child's environment variables.
        /// </summary>
        public static void Run(string root, Action<Phone> block, string[] answers = null, IDictionary<string, string> settings = null)
        {
            if (child)
            {
                if (childBlocksSeen++ == childBlock)
                {
                    RunHere(block, answers);
                }

                return;
            }

            MethodBase test = new StackTrace().GetFrames().Select(f => f.GetMethod()).First(m => m.IsDefined(typeof(FactAttribute)));
            int index = ParentBlocks.AddOrUpdate(test, 0, (_, i) => i + 1);
            var start = new ProcessStartInfo("dotnet", new[] { "exec", typeof(Phone).Assembly.Location, test.DeclaringType.FullName, test.Name, index.ToString(), root })
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            start.Environment["ANDROID_STANDIN_ROOT"] = root;
            foreach (var setting in settings ?? new Dictionary<string, string>())
            {
                start.Environment[setting.Key] = setting.Value;
            }

            using Process process = Process.Start(start);
            var error = process.StandardError.ReadToEndAsync();
            var stdout = process.StandardOutput.ReadToEndAsync();
            if (!process.WaitForExit(120_000))
            {
                process.Kill();
            }

            process.WaitForExit();
            Assert.True(process.ExitCode == 0, $"App start {index} failed ({process.ExitCode}):\n{stdout.Result}\n{error.Result}");
        }

        /// <summary>
        /// Queues the user's answers to the next dialogs, one line each.
        /// </summary>
        public void Answer(params string[] lines) => lines.ToList().ForEach(this.answers.Enqueue);

        /// <summary>
        /// Waits until the app's threads are idle.
        /// </summary>
        public void WaitForIdle() => StandInDevice.WaitForIdle();

        /// <summary>
        /// Runs the action on the main thread, waits for idle.
        /// </summary>
        public void OnMain(Action action) => this.OnMain(() =>
        {
            action();
            return 0;
        });

        /// <summary>
        /// Runs the function on the main thread, waits for idle, returns its result.
        /// </summary>
        public T OnMain<T>(Func<T> function)
        {
            if (!Device.IsInvokeRequired)
            {
                return function();
            }

            T result = default;
            Exception error = null;
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    result = function();
                }
                catch (Exception e)
                {
                    error = e;
                }
            });
            this.WaitForIdle();
            return error == null ? result : throw new InvalidOperationException("Failed on the main thread", error);
        }

        /// <summary>
        /// The first element of type T on the current page that matches, or null.
        /// </summary>
        public T Find<T>(Func<T, bool> match = null) where T : Element =>
            this.OnMain(() => Top().Descendants().OfType<T>().FirstOrDefault(e => match == null || match(e)));

        /// <summary>
        /// Taps the visible button, or else the toolbar item, with this text on the current page.
        /// </summary>
        public void Tap(string text)
        {
            Button button = this.Find<Button>(b => b.Text == text && Shown(b));
            ToolbarItem item = this.OnMain(() => Top().ToolbarItems.FirstOrDefault(t => t.Text == text));
            Assert.True(button != null || item != null, $"No button '{text}':\n{this.Output}");
            this.OnMain(button != null ? ((IButtonController)button).SendClicked : ((IMenuItemController)item).Activate);
        }

        /// <summary>
        /// Taps the button (nothing happens when it is disabled).
        /// </summary>
        public void Tap(Button button) => this.OnMain(((IButtonController)button).SendClicked);

        private static Page Top()
        {
            IReadOnlyList<Page> modals = Application.Current.NavigationProxy.ModalStack;
            Page page = modals.Count > 0 ? modals[modals.Count - 1] : Application.Current.MainPage;
            while (page is IPageContainer<Page> container)
            {
                page = container.CurrentPage;
            }

            return page;
        }

        private static bool Shown(Element element) =>
            element is Page || (element is VisualElement v && v.IsVisible && Shown(element.Parent));

        private static void RunHere(Action<Phone> block, string[] answers)
        {
            var phone = new Phone();
            phone.Answer(answers ?? new string[0]);
            Console.SetIn(new AnswerReader(phone));
            Console.SetOut(new TeeWriter(Console.Out, phone));
            int exitCode = 0;
            try
            {
                StandInDevice.Launch(typeof(Droid.MainActivity).Assembly);
                phone.WaitForIdle();
                block(phone);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                exitCode = 1;
            }

            Console.Out.Flush();
            Environment.Exit(exitCode);
        }

        /// <summary>
        /// Standard input of the phone: the queued answers, then the end.
        /// </summary>
        private sealed class AnswerReader(Phone phone) : TextReader
        {
            public override string ReadLine() => phone.answers.TryDequeue(out string line) ? line : null;
        }

        /// <summary>
        /// Standard output of the phone: written through and kept for Output.
        /// </summary>
        private sealed class TeeWriter(TextWriter inner, Phone phone) : TextWriter
        {
            public override Encoding Encoding => inner.Encoding;

            public override void Write(char value) => this.Write(value.ToString());

            public override void Write(string value)
            {
                inner.Write(value);
                lock (phone.output)
                {
                    phone.output.Append(value);
                }
            }
        }
    }
}
