using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using ToolWear.Interfaces;

namespace ToolWear.Views.Pages
{
    

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TermsOfUsePage : ContentPage
    {
        public TermsOfUsePage(bool modal, IInformationFormat vm)
        {
            InitializeComponent();

            BindingContext = vm;

            buttonLayout.IsVisible = modal;

            webView.Navigating += WebView_Navigating;
        }

        private void WebView_Navigating(object sender, WebNavigatingEventArgs args)
        {
            if (args.Url.StartsWith("file://"))
            {
                return;
            }
            Launcher.TryOpenAsync(new System.Uri(args.Url));
            // Cancelling keeps the web view on its local content while the link opens outside it.
            args.Cancel = true;
        }

        private void AgreeClicked(object sender, System.EventArgs e)
        {
            MessagingCenter.Send(this, "Agree");
        }
    }

    
}
