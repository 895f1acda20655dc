/*
 * Implements the app's photo helper on Android: it requests camera and storage permissions, takes
 * or picks photos through the Media plugin, and saves SkiaSharp images as JPEG files in a "Tool
 * Wear" folder under Pictures. Saving follows one of two paths depending on the Android version.
 * On Android 10 and later it inserts into MediaStore. On older versions it writes the file
 * directly and then starts a media scan. TakePhotoAsync and PickPhotoAsync initialise CrossMedia
 * themselves before each plugin call, so callers need no setup order.
 */
namespace ToolWear.Droid.CameraHelper
{
	using System;
	using System.IO;
	using System.Threading.Tasks;

	using Android.Content;
	using Android.Graphics;
	using ToolWear.Helpers;
	using Java.IO;
	using Plugin.Media;
	using Plugin.Media.Abstractions;
	using Xamarin.Essentials;
	using static Android.OS.Environment;

	using Android.Net;
	using Android.OS;
	using Android.Provider;
	using Android.Webkit;
    using SkiaSharp;
    using File = Java.IO.File;

	public class AndroidPhotoHelper : IPhotoHelper
	{

        private static string IMAGE_SUBDIRECTORY_NAME = "Tool Wear";
        private static BuildVersionCodes API_LEVEL = Build.VERSION.SdkInt;
        /// <summary>
        /// From Android 13 (Tiramisu) the broad storage permissions give way to per-media ones, so
        /// from this level a denied storage request no longer blocks photo use or saving.
        /// </summary>
        private static BuildVersionCodes MIN_API_LEVEL_FOR_GRANULAR_PERMISSION = BuildVersionCodes.Tiramisu;


        public async Task<bool> AuthorizePhotoUsage()
		{
			var cameraAuthorized = await Permissions.RequestAsync<Permissions.Camera>();
			var storageReadAuthorized = await Permissions.RequestAsync<Permissions.StorageRead>();
			// Camera must be granted, while storage read only counts below Tiramisu: with camera
			// granted and storage denied, this returns true on API 33 and false on API 30.
			return (cameraAuthorized == PermissionStatus.Granted && (storageReadAuthorized == PermissionStatus.Granted || API_LEVEL >= MIN_API_LEVEL_FOR_GRANULAR_PERMISSION));
        }

		public async Task<MediaFile> TakePhotoAsync()
		{
			await CrossMedia.Current.Initialize();

			// Camera shots and saved images end up in one album.
			var options = new StoreCameraMediaOptions
			{
				Directory = IMAGE_SUBDIRECTORY_NAME,
				SaveToAlbum = true
			};

			return await CrossMedia.Current.TakePhotoAsync(options);
		}

        public async Task<MediaFile> PickPhotoAsync()
        {
            await CrossMedia.Current.Initialize();

            MediaFile file = null;
            // When picking is unsupported the method returns null rather than throwing, so callers
            // must handle a null file.
            if (CrossMedia.Current.IsPickPhotoSupported)
            {
                file = await CrossMedia.Current.PickPhotoAsync();
            }

            return file;
        }

		/// <summary>
		/// Returns the same stream untouched; no rotation is applied on Android.
		/// </summary>
		public Stream FixImageRotation(Stream stream)
		{
			return stream;
		}


	    public async Task<bool> SavePhotoToLibrary(SkiaSharp.SKImage image)
        {
            try
            {
                Android.Content.Context context = Plugin.CurrentActivity.CrossCurrentActivity.Current.AppContext;
                // The write permission is always requested, but a refusal only aborts the save
                // below Tiramisu.
                if ((await Permissions.RequestAsync<Permissions.StorageWrite>()) != PermissionStatus.Granted
                    && API_LEVEL < MIN_API_LEVEL_FOR_GRANULAR_PERMISSION)
					return false;

                // Encodes the whole image at maximum JPEG quality (100) into one byte array before
                // either save path runs.
                var byteArray = image.Encode(SKEncodedImageFormat.Jpeg, 100).ToArray();

                var now = DateTime.Now;

                // Names come from local time to the second, so two saves in the same second share
                // a name; on the pre-Android 10 path the second save overwrites the first file.
                string filename = $"{now.ToString("yyyyMMdd_HHmmss")}.jpeg";

                string mimeType = MimeTypeMap.Singleton.GetMimeTypeFromExtension("jpeg");

                // Android 10 (Q) and later write through MediaStore with a relative path, which
                // needs no direct file access; older versions write the file themselves.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Q)
                {
                    ContentValues contentValues = new ContentValues();
                    contentValues.Put(MediaStore.IMediaColumns.DisplayName, filename);
                    contentValues.Put(MediaStore.IMediaColumns.MimeType, mimeType);
                    contentValues.Put(MediaStore.IMediaColumns.RelativePath, $"{DirectoryPictures}{File.Separator}{IMAGE_SUBDIRECTORY_NAME}");

                    ContentResolver resolver = context.ContentResolver;
                    global::Android.Net.Uri imageUri = null;
                    try
                    {
                        global::Android.Net.Uri contentUri = MediaStore.Images.Media.ExternalContentUri;
                        imageUri = resolver.Insert(contentUri, contentValues);

                        using System.IO.Stream stream = resolver.OpenOutputStream(imageUri);

                        if (stream == null)
                        {
                            throw new System.IO.IOException("Failed to open output stream.");
                        }

                        await stream.WriteAsync(byteArray);
                    }
                    catch (Exception)
                    {
                        // Removes the MediaStore row created by Insert, so a failed write leaves
                        // no empty image entry behind.
                        if (imageUri != null)
                        {
                            resolver.Delete(imageUri, null, null);
                        }

                        return false;
                    }
                }
                else
                {
                    global::Java.IO.File dir = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures);

                    // getting the folder of the snapshot.
                    dir = new File($"{dir?.ToString()}{Java.IO.File.Separator}{IMAGE_SUBDIRECTORY_NAME}");
                    // check wether the dir exist or not
                    if (!dir.Exists())
                    {
                        // Mkdir creates only the last folder, so this relies on Pictures already
                        // existing; if it is missing, CreateNewFile throws and the outer catch
                        // returns false.
                        dir.Mkdir();
                    }
                    File file = new File(dir, filename);
                    file.CreateNewFile();
                    using FileOutputStream outputStream = new FileOutputStream(file);
                    await outputStream.WriteAsync(byteArray);
                    await outputStream.FlushAsync();
                    // Sync forces the bytes to storage before the media scanner is pointed at the
                    // file.
                    outputStream.FD.Sync();
                    outputStream.Close();

                    // Created only for its constructor, which connects to the media scanner and
                    // scans the file so it shows up in gallery apps.
                    new ToolWear.Droid.CameraHelper.Listeners.MediaBroadcastClient(context, file.AbsolutePath);
                }

                

                return true;
            }
            catch (Exception)
            {
                // Any exception in either path is reported as false instead of being thrown.
                return false;
            }
        }
	}
}
