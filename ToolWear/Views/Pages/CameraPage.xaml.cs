/*
 * Shows a camera page that turns on the iOS safe area when it appears and restores the saved flash
 * mode from local storage. When PictureCaptured receives a bitmap, it first pops the top page from
 * the navigation service resolved through Ioc and then raises OnPictureCaptured with that bitmap.
 */
using System;
using System.Threading.Tasks;
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using CommunityToolkit.Mvvm.Input;
using Xamarin.Forms.Xaml;
using ToolWear.Helpers;
using ToolWear.Models.Entities;
using CommunityToolkit.Mvvm.DependencyInjection;

namespace ToolWear.Views.Pages
{
    public partial class CameraPage : ContentPage
    {
        public class PictureEventArgs : EventArgs
        {
            public SKBitmap Image { get; set; }
        }

        public FlashMode FlashMode { get; set; }

        public CameraPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            On<iOS>().SetUseSafeArea(true);

            // FLASH is the value FlashMode holds while the stored mode loads.
            FlashMode = FlashMode.FLASH;
            FlashMode = await LocalStorage.LoadObjectFromLocalStorage<FlashMode>(LocalStorage.FlashModeFile);
        }

        public event EventHandler<PictureEventArgs> OnPictureCaptured;
        public async Task PictureCaptured(SKBitmap image)
        {
            // With no subscriber, the page stays open and the image is dropped.
            if (OnPictureCaptured != null)
            {
                // The pop is awaited first, so handlers run after navigating back.
                await Ioc.Default.GetService<INavigation>().PopAsync();
                OnPictureCaptured(this, new PictureEventArgs { Image = image });
            }
        }
    }
}
