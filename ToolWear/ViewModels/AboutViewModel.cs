using System.Reflection;
using ToolWear.Text;
using Xamarin.Forms;
using ToolWear.Interfaces;
using System.IO;

namespace ToolWear.ViewModels
{
    /// <summary>
    /// Defines how the data logic for the about tab behaves
    /// </summary>
    public class AboutViewModel : ViewModelBase, IInformationFormat
    {

        /// <summary>
        /// Defines the source for the About document as a html string literal
        /// </summary>
        public HtmlWebViewSource HtmlSource { get; set; }

        /// <summary>
        /// Initialize a new About View Model, and set the HtmlSource property from embedded about file
        /// </summary>
        public AboutViewModel()
        {
            //Initialize Html source as empty
            HtmlSource = new HtmlWebViewSource();

            //Initialize and determine manifest assembly
            Assembly assembly = typeof(AboutViewModel).GetTypeInfo().Assembly;

            //Get the about file from assembly
            Stream stream = assembly.GetManifestResourceStream(HtmlSourceName);

            //Place the content from the stream to html literal
            string text = "";
            // GetManifestResourceStream returns null when no resource has this name, so the
            // StreamReader would throw here. The name therefore has to match an embedded file for
            // every language.
            using (var reader = new StreamReader(stream))
            {
                // The whole document is read into memory once, when the view model is constructed.
                text = reader.ReadToEnd();
            }

            //Assign the html source variable
            HtmlSource.Html = text;

        }



        /// <summary>
        /// Displays the version name, acquired from the device version code
        /// </summary>
        public string VersionName { get { return "Version " + DependencyService.Get<IApplicationMetadata>().VersionDisplayName; } }


        /// <summary>
        /// Defines the html source name according the currently loaded Embedded Content Strings
        /// </summary>
        public string HtmlSourceName
        {
            // The file name comes from the localized strings, so each language selects its own
            // embedded document.
            get
            {
                // Manifest resource names follow the pattern default namespace plus folder path
                // with dots, so this prefix must follow where the asset folder sits.
                return Constants.AboutDocumentNS + "." + Text.Text.AboutDocumentFileName;
            }
        }

    }
}
