/*
 * Holds one email attachment's raw bytes, MIME type and file name for ISendEmail.
 */
namespace ToolWear.Helpers
{
    public class MailAttachment
    {
        public byte[] data;
        public string mimeType;
        public string fileName;
    }
}
