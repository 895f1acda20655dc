/*
 * Reads the terms-of-use HTML from a resource embedded in this assembly, named by HtmlSourceName,
 * into an HtmlWebViewSource for a web view to bind to.
 */
using System.IO;
using System.Reflection;
using ToolWear.Interfaces;
using ToolWear.Text;
using Xamarin.Forms;

namespace ToolWear.ViewModels
{
    public class TermsOfUseViewModel : ViewModelBase, IInformationFormat
    {
        public HtmlWebViewSource HtmlSource { get; set; }

        public TermsOfUseViewModel()
        {
            HtmlSource = new HtmlWebViewSource();

            // If no resource has this name, the stream is null and the StreamReader constructor
            // throws, so construction fails.
            Stream stream = typeof(TermsOfUseViewModel).GetTypeInfo().Assembly.GetManifestResourceStream(HtmlSourceName);
            string text = "";

            using (var reader = new System.IO.StreamReader(stream))
            {
                text = reader.ReadToEnd();
            }

            HtmlSource.Html = text;
        }

        public string HtmlSourceName
        {
            get => $"{Constants.TermsOfUseNS}.{Text.Text.TermsOfUseFileName}";
        }
    }
}
