/*
 * Hands the first image an ImageReader delivers to CameraPage.OnPictureTaken as the raw bytes of
 * its first plane, then ignores every later image for the listener's lifetime.
 */
namespace ToolWear.Droid.CameraHelper.Listeners
{
	using System;

	using Android.Media;
	using Android.App;

	using Java.Nio;
	using Java.IO;

	using Android.Runtime;
	using ToolWear.Droid.CustomRenderers;

	public class ImageAvailableListener : Java.Lang.Object, ImageReader.IOnImageAvailableListener
	{
		private readonly File file;
		private CameraPage cameraPage;
		/// <summary>
		/// Set after the first delivered image and never reset, so each instance passes on at most
		/// one picture and a new listener is needed per shot.
		/// </summary>
		private bool ignoreFutureRequests;

		public ImageAvailableListener(CameraPage owner, File file = null)
		{
			if (owner == null)
				throw new ArgumentNullException("cameraPage");

			this.cameraPage = owner;
			this.file = file;
		}

		public void OnImageAvailable(ImageReader reader)
		{
			if (!ignoreFutureRequests)
			{
				// AcquireLatestImage skips older queued images and returns null when none is
				// ready; the flag then stays false and the next callback tries again.
				var image = reader.AcquireLatestImage();
				if (image != null)
				{
					ignoreFutureRequests = true;
					cameraPage.OnPictureTaken(getImageData(image));
					image.Close();
				}
			}
		}

		private byte[] getImageData(Image image)
		{
			// Remaining counts the bytes from the buffer's position to its limit, so the array
			// fits the plane's data exactly and Get copies all of it.
			var buffer = image.GetPlanes()[0].Buffer;
			var buff = new byte[buffer.Remaining()];
			buffer.Get(buff);

			return buff;
		}

		private class ImageSaver : Java.Lang.Object, Java.Lang.IRunnable
		{
			Image mImage;
			File mFile;

			public ImageSaver(Android.Media.Image image, File file)
			{
				if (image == null) throw new ArgumentNullException("image");
				if (file == null) throw new ArgumentNullException("file");

				mImage = image;
				mFile = file;
			}

			/// <summary>
			/// The image is closed in finally, which hands it back to the reader even if the write
			/// fails; an IOException is only printed.
			/// </summary>
			public void Run()
			{
				ByteBuffer buffer = mImage.GetPlanes()[0].Buffer;
				byte[] bytes = new byte[buffer.Remaining()];
				buffer.Get(bytes);

				using (var fileOutputStream = new FileOutputStream(mFile))
				{
					try
					{
						fileOutputStream.Write(bytes);
					}
					catch (IOException e)
					{
						e.PrintStackTrace();
					}
					finally
					{
						mImage.Close();
					}
				}

			}
		}
	}
}
