// Stand-in for Xam.Plugin.Media (Plugin.Media), which is not served. It is the phone's gallery
// picker: PickPhotoAsync reads the chosen file's path as a line from standard input and returns that
// file; no input returns null, as when the user backs out. The device has a camera unless the
// setting ANDROID_STANDIN_CAMERA is "none".
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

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

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            throw new NotImplementedException();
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
