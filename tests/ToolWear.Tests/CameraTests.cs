using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Views;
using SkiaSharp;
using ToolWear.Droid.CameraHelper;
using ToolWear.ViewModels;
using ToolWear.Views.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace ToolWear.Tests
{
    /// <summary>
    /// Taking a photo: the camera page's renderer runs the Camera2 capture with the flash mode from
    /// the settings, and Plugin.Media's camera stores its photo in the app's album.
    /// </summary>
    public class CameraTests
    {
        [Fact]
        public void PicturesComeBackToTheCanvasWithFlashThenTorch()
        {
            string root = Phone.NewRoot();
            string image = Path.Combine(root, "tool.jpg");
            if (!File.Exists(image))
            {
                using var tool = new SKBitmap(64, 48);
                tool.Erase(SKColors.SteelBlue);
                new SKCanvas(tool).DrawCircle(20, 30, 12, new SKPaint { Color = SKColors.OrangeRed });
                File.WriteAllBytes(image, tool.Encode(SKEncodedImageFormat.Jpeg, 100).ToArray());
            }

            Phone.Run(root, phone =>
            {
                phone.Tap("Agree");
                phone.Tap("Skip");
                TakePicture(phone);
                phone.Tap("Settings");
                phone.OnMain(() => ((SettingsViewModel)phone.Page.BindingContext).TorchCommand.Execute(null));
                phone.OnMain(() => phone.Page.Navigation.PopAsync());
                SKBitmap photo = TakePicture(phone);

                string[] pictures = { "camera: picture 64x48, flash fired", "camera: picture 64x48, flash torch" };
                Assert.Equal(pictures, phone.Output.Split('\n').Where(l => l.StartsWith("camera:")));
                Assert.Equal(SKBitmap.Decode(image).Pixels, photo.Pixels);

                string album = Path.GetDirectoryName(phone.OnMain(() => new AndroidPhotoHelper().TakePhotoAsync()).Result.Path);
                Assert.Equal(Path.Combine(root, "sdcard", "Pictures", "Tool Wear"), album);
            }, settings: new Dictionary<string, string> { ["ANDROID_STANDIN_CAMERA_IMAGE"] = image });
        }

        /// <summary>
        /// Opens the camera page from the main page, presses its capture button and returns the
        /// canvas's photo once the main page is back.
        /// </summary>
        private static SKBitmap TakePicture(Phone phone)
        {
            phone.Tap("Take");
            Assert.IsType<CameraPage>(phone.Page);
            var camera = phone.OnMain(() => (ViewGroup)Platform.GetRenderer(phone.Page).View);
            phone.OnMain(() => Enumerable.Range(0, camera.ChildCount).Select(camera.GetChildAt).OfType<Android.Widget.Button>().Single().PerformClick());
            var main = Assert.IsType<MainPage>(phone.Page);
            return phone.OnMain(() => ((MainViewModel)main.BindingContext).PhotoCanvasViewModel.Photo);
        }
    }
}
