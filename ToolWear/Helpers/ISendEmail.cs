/*
 * Contract for opening a mail composer; every argument is optional and defaults to null.
 */
using ToolWear.Helpers;

namespace ToolWear.Helpers
{
    public interface ISendEmail
    {
        /// <summary>
        /// Takes at most one MailAttachment per call.
        /// </summary>
        void ShowEmailComposer(string[] recepients = null, string subject = null, string messageBody = null, MailAttachment attachment = null);
    }
}
