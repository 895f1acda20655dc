/*
 * Shows wear types from the supplied view model, opening an info page for a tapped item and
 * passing image toggles to the view model's command.
 */
using ToolWear.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace ToolWear
{
    public partial class WearComparisonPage : ContentPage
    {
        public WearComparisonPage(WearTypesViewModel vm)
        {
            InitializeComponent();
            BindingContext = vm;
            // Keeps content inside the iOS safe area, clear of notches and system bars.
            On<iOS>().SetUseSafeArea(true);
        }

        void InfoClicked(object sender, EventArgs e)
        {
            // Expects each info button's CommandParameter to carry its row's WearTypeViewModel.
            var item = (sender as Button).CommandParameter as WearTypeViewModel;
            Navigation.PushAsync(new WearTypeInfoPage(item.WearType));
        }

        void ImageToggled(object sender, EventArgs e)
        {
            (BindingContext as WearTypesViewModel).ImageToggledCommand.Execute(null);
        }
    }
}
