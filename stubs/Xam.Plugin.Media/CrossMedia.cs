// Stand-in for Xam.Plugin.Media (Plugin.Media), which is not served. It is the phone's gallery
// picker: PickPhotoAsync reads the chosen file's path as a line from standard input and returns that
// file; no input returns null, as when the user backs out. The device has a camera unless the
// setting ANDROID_STANDIN_CAMERA is "none"; its picture is the image file that the setting
// ANDROID_STANDIN_CAMERA_IMAGE names, else a plain grey frame.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using SkiaSharp;

namespace Plugin.Media
{
    /// <summary>
    /// Entry point of the plugin.
    /// </summary>
    public static class CrossMedia
    {
        public static MediaImplementation Current { get; } = new MediaImplementation();
    }

    /// <summary>
    /// The device's picker and camera.
    /// </summary>
    public class MediaImplementation
    {
        public Task<bool> Initialize()
        {
            return Task.FromResult(true);
        }

        public bool IsCameraAvailable => Environment.GetEnvironmentVariable("ANDROID_STANDIN_CAMERA") != "none";

        public bool IsPickPhotoSupported => true;

        /// <summary>
        /// Shows the picker and returns the file whose path the user gives, or null.
        /// </summary>
        public Task<MediaFile> PickPhotoAsync()
        {
            Console.Out.WriteLine("picker: photo");
            string path = Console.In.ReadLine()?.Trim();
            return Task.FromResult(string.IsNullOrEmpty(path) || !File.Exists(path) ? null : new MediaFile(path));
        }

        /// <summary>
        /// Takes the camera's picture and stores it as IMG_&lt;time&gt;.jpg in the album (the
        /// options' Directory) under Pictures of the device's shared storage.
        /// </summary>
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            if (!this.IsCameraAvailable)
            {
                throw new NotSupportedException("No camera available");
            }

            string root = Environment.GetEnvironmentVariable("ANDROID_STANDIN_ROOT") ?? Path.Combine(Path.GetTempPath(), "android-standin");
            string album = Directory.CreateDirectory(Path.Combine(root, "sdcard", "Pictures", options.Directory ?? "")).FullName;
            string path = Path.Combine(album, $"IMG_{DateTime.Now:yyyyMMdd_HHmmss}.jpg");
            string picture = Environment.GetEnvironmentVariable("ANDROID_STANDIN_CAMERA_IMAGE");
            if (picture != null)
            {
                File.Copy(picture, path, true);
            }
            else
            {
                using (var grey = new SKBitmap(1600, 1200))
                {
                    grey.Erase(new SKColor(128, 128, 128));
                    File.WriteAllBytes(path, grey.Encode(SKEncodedImageFormat.Jpeg, 90).ToArray());
                }
            }

            return Task.FromResult(new MediaFile(path));
        }
    }
}

namespace Plugin.Media.Abstractions
{
    /// <summary>
    /// Where a photo taken with the camera is stored.
    /// </summary>
    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }

        public bool SaveToAlbum { get; set; }
    }

    /// <summary>
    /// A picked or taken photo file.
    /// </summary>
    public class MediaFile
    {
        public MediaFile(string path)
        {
            this.Path = path;
        }

        public string Path { get; }

        public Stream GetStream()
        {
            return File.OpenRead(this.Path);
        }
    }
}
