using System.Reflection;
using ToolWear.Text;
using Xamarin.Forms;
using ToolWear.Interfaces;
using System.IO;


namespace ToolWear.ViewModels
{

    /// <summary>
    /// Defines how the data logic for the instructions tab behaves
    /// </summary>
    public class InstructionsViewModel : ViewModelBase, IInformationFormat
    {

        /// <summary>
        /// Defines the source for the Instructions document as a html string literal
        /// </summary>
        public HtmlWebViewSource HtmlSource { get; set; }


        /// <summary>
        /// Initialize a new Instructions View Model, and set the HtmlSource property from embedded instructions file
        /// </summary>
        public InstructionsViewModel()
        {
            //Initialize Html source as empty
            HtmlSource = new HtmlWebViewSource();

            //Initialize and determine manifest assembly
            Assembly assembly = typeof(AboutViewModel).GetTypeInfo().Assembly;

            //Get the instructions file from assembly
            Stream stream = assembly.GetManifestResourceStream(HtmlSourceName);

            //Place the content from the stream to html literal
            string text = "";
            // This throws when the localized file name matches no embedded resource, because the
            // stream is then null.
            using (var reader = new StreamReader(stream))
            {
                // The whole document is read once, during construction.
                text = reader.ReadToEnd();
            }

            //Assign the html source variable
            HtmlSource.Html = text;
        }


        /// <summary>
        /// The instructions show no version name
        /// </summary>
        public string VersionName { get { return ""; } }


        /// <summary>
        /// Defines the html source name according the currently loaded Embedded Content Strings
        /// </summary>
        public string HtmlSourceName
        {
            // The file name comes from the localized strings, so each language can ship its own
            // instructions.
            get
            {
                // The prefix must match the embedded resource path, because a moved file changes
                // its manifest name.
                return Constants.InstructionDocumentNS + "." + Text.Text.InstructionsDocumentFilename;
            }
        }

    }


}
