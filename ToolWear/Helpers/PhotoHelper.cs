/*
 * Static entry points for image acquisition and saving, returning SkiaSharp bitmaps. Permission,
 * picking and saving are delegated to the platform IPhotoHelper obtained from DependencyService.
 * Capture instead pushes an in-app CameraPage onto the INavigation registered in the
 * CommunityToolkit Ioc container, and waits for that page to report a picture.
 */
using System;
using System.Threading.Tasks;
using ToolWear.Views.Pages;
using CommunityToolkit.Mvvm.DependencyInjection;
using Xamarin.Forms;
using Plugin.Media;
using Plugin.Media.Abstractions;
using SkiaSharp;

namespace ToolWear.Helpers
{
    public class PhotoHelper
    {
        public static async Task<bool> AutorizePhotoUsage()
        {
            return await DependencyService.Get<IPhotoHelper>().AuthorizePhotoUsage();
        }

        /// <summary>
        /// Pushes the camera page and then awaits a TaskCompletionSource. The returned task
        /// completes only when the page raises OnPictureCaptured, and its result is the image
        /// carried by that event.
        /// </summary>
        public static async Task<SKBitmap> TakePhotoAsync()
        {
            CameraPage cameraPage = new CameraPage();
            await Ioc.Default.GetService<INavigation>().PushAsync(cameraPage);

            var tcs = new TaskCompletionSource<SKBitmap>();

            try
            {
                cameraPage.OnPictureCaptured += (object sender, CameraPage.PictureEventArgs e) =>
                {
                    tcs.SetResult(e.Image);
                };
            }
            catch (Exception ex)
            {
                tcs.SetException(ex);
            }

            return await tcs.Task;            
        }

        public static async Task<SKBitmap> PickPhotoAsync()
        {
            // Initialize runs before IsPickPhotoSupported is read, so the support check reflects
            // the initialized plugin.
            await CrossMedia.Current.Initialize();

            MediaFile image = null;
            // When picking is unsupported, image stays null and the method returns a null bitmap
            // rather than throwing.
            if (CrossMedia.Current.IsPickPhotoSupported)
            {
                image = await DependencyService.Get<IPhotoHelper>().PickPhotoAsync();
            }

            return MediaFileToBitmap(image);
        }

        public static SKBitmap MediaFileToBitmap(MediaFile mediaFile)
        {
            // A null media file, for example from an unsupported or empty pick, maps to a null
            // bitmap.
            if (mediaFile == null)
                return null;

            return SKBitmap.Decode(mediaFile.GetStream());
        }

        public static async Task<bool> SavePhotoToLibrary(SKImage image)
        {
            return await DependencyService.Get<IPhotoHelper>().SavePhotoToLibrary(image);
        }
    }
}
