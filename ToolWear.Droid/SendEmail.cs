namespace ToolWear.Droid
{
    using System.IO;
    using Android.Content;
    using Plugin.CurrentActivity;
    using ToolWear.Helpers;

    /// <summary>
    /// The mail composer on Android: a send intent, offered through the app chooser.
    /// </summary>
    public class SendEmail : ISendEmail
    {
        /// <summary>
        /// Writes the attachment to the app's cache folder and starts the send intent with the
        /// recipients, subject, body and that file as its stream.
        /// </summary>
        public void ShowEmailComposer(string[] recepients = null, string subject = null, string messageBody = null, MailAttachment attachment = null)
        {
            Context context = CrossCurrentActivity.Current.Activity;
            var intent = new Intent(Intent.ActionSend);
            intent.SetType(attachment?.mimeType ?? "message/rfc822");
            intent.PutExtra(Intent.ExtraEmail, recepients);
            intent.PutExtra(Intent.ExtraSubject, subject);
            intent.PutExtra(Intent.ExtraText, messageBody);
            if (attachment != null)
            {
                var file = new Java.IO.File(context.CacheDir, attachment.fileName);
                File.WriteAllBytes(file.AbsolutePath, attachment.data);
                intent.PutExtra(Intent.ExtraStream, Android.Net.Uri.FromFile(file));
            }

            context.StartActivity(Intent.CreateChooser(intent, subject));
        }
    }
}
