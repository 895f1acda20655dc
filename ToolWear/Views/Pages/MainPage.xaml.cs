/*
 * Binds a new MainViewModel, and on each appearance turns on measurement mode, may show a
 * measurement help prompt and shows calibration help whenever PhotoCanvasViewModel sends a
 * calibration message, until the page disappears.
 */
using System;
using Acr.UserDialogs;
using ToolWear.Helpers;
using ToolWear.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace ToolWear.Views.Pages
{
    public partial class MainPage : ContentPage
    {
        public MainPage()
        {
            InitializeComponent();

            BindingContext = new MainViewModel();
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            Title = Title.ToUpper();
            On<iOS>().SetUseSafeArea(true);

            var vm = BindingContext as MainViewModel;

            vm.PhotoCanvasViewModel.MeasureMode = true;

            if (!await LocalStorage.LoadObjectFromLocalStorage<bool>(LocalStorage.SkipMeasurementHelp))
            {
                bool result = await UserDialogs.Instance.ConfirmAsync(
                    Text.Text.MeasurementHelp,
                    Text.Text.InfoDialogHeader,
                    Text.Text.Skip,
                    Text.Text.DoNotShowAgain);

                // ConfirmAsync returns true for the Skip button, so Skip stores false and the help
                // shows again next time, while Do not show again stores true.
                await LocalStorage.SaveObjectToLocalStorage(!result, LocalStorage.SkipMeasurementHelp);
            }

            // Subscribed only after the help dialog is awaited; the matching unsubscribe in
            // OnDisappearing keeps repeated appearances from stacking handlers.
            MessagingCenter.Subscribe<PhotoCanvasViewModel>(this, Constants.CalibrationMessage, (photoCanvasViewModel) =>
                {
                    showCalibrationDialog();
                });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            MessagingCenter.Unsubscribe<PhotoCanvasViewModel>(this, Constants.CalibrationMessage);
        }

        private void showCalibrationDialog()
        {
            UserDialogs.Instance.Alert(
                Text.Text.CalibrationHelp,
                Text.Text.InfoDialogHeader,
                Text.Text.DialogConfirmation);
        }
    }
}
