/*
 * Code-behind for a Xamarin.Forms page whose XAML is compiled at build time.
 */
namespace ToolWear
{
    using Xamarin.Forms.Xaml;
    using Xamarin.Forms;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingPage : ContentPage
    {
        public LoadingPage()
        {
            // Creates the controls declared in the page's XAML.
            InitializeComponent();
        }
    }
}
