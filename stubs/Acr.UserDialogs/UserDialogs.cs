// Stand-in for Acr.UserDialogs, which is not served. It is the phone's dialog: each dialog and toast
// is written as a line on standard output, and the user's answer (ok or cancel, or the text typed) is
// read as a line from standard input. No more input means cancel.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    /// <summary>
    /// Kind of keyboard a prompt asks for.
    /// </summary>
    public enum InputType
    {
        Default,
        DecimalNumber
    }

    /// <summary>
    /// The answer to a prompt: Ok is false when the user cancelled.
    /// </summary>
    public class PromptResult
    {
        public PromptResult(bool ok, string text)
        {
            this.Ok = ok;
            this.Text = text;
        }

        public bool Ok { get; }

        public string Text { get; }
    }

    /// <summary>
    /// Shows dialogs and toasts on standard output and takes the answers from standard input.
    /// </summary>
    public class UserDialogs
    {
        public static UserDialogs Instance { get; } = new UserDialogs();

        /// <summary>
        /// Shows an alert; the user dismisses it with one line.
        /// </summary>
        public IDisposable Alert(string message, string title = null, string okText = null)
        {
            Show("alert", title, message, okText, null);
            Answer();
            return null;
        }

        public Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null)
        {
            Alert(message, title, okText);
            return Task.CompletedTask;
        }

        /// <summary>
        /// True when the user answers "ok" or the ok button's text.
        /// </summary>
        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null)
        {
            Show("confirm", title, message, okText ?? "ok", cancelText ?? "cancel");
            string answer = Answer();
            return Task.FromResult(answer != null && (answer.Equals("ok", StringComparison.OrdinalIgnoreCase) || answer == okText));
        }

        /// <summary>
        /// The line typed is the text entered; no input, or "cancel", cancels.
        /// </summary>
        public Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null, string placeholder = "", InputType inputType = InputType.Default, CancellationToken? cancelToken = null)
        {
            Show("prompt", title, message, okText ?? "ok", cancelText ?? "cancel");
            string answer = Answer();
            bool ok = answer != null && answer != "cancel" && answer != cancelText;
            return Task.FromResult(new PromptResult(ok, ok ? answer : null));
        }

        public IDisposable Toast(string message, TimeSpan? dismissTimer = null)
        {
            Console.Out.WriteLine($"toast: {message}");
            return null;
        }

        private static void Show(string kind, string title, string message, string okText, string cancelText)
        {
            string buttons = cancelText == null ? $"[{okText ?? "ok"}]" : $"[{okText}] [{cancelText}]";
            Console.Out.WriteLine($"{kind}: {title} | {message?.Replace("\n", " ")} | {buttons}");
        }

        private static string Answer()
        {
            return Console.In.ReadLine()?.Trim();
        }
    }
}
