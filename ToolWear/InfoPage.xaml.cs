using System;

using ToolWear.Interfaces;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ToolWear
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfoPage : ContentPage
    {
        public InfoPage(bool modal, IInformationFormat vm)
		{
			InitializeComponent();

			BindingContext = vm;

			// The button row appears only when the page is shown modally.
			buttonLayout.IsVisible = modal;

            webView.Navigating += WebView_Navigating;
		}

        async void WebView_Navigating(object sender, WebNavigatingEventArgs args)
		{
            // Local file URLs load in place, without cancelling.
            if (args.Url.StartsWith("file://"))
                return;
			// Cancelled before the await, while the web view still reads the event's arguments.
			args.Cancel = true;
			await Launcher.TryOpenAsync(args.Url);
		}

		void SkipClicked(object sender, EventArgs e)
		{
            MessagingCenter.Send(this, "Done", false);
        }

		void DontShowAgainClicked(object sender, EventArgs e)
		{
            // Sends true, where SkipClicked sends false.
            MessagingCenter.Send(this, "Done", true);
        }
	}
}
