/*
 * Asks the Android media scanner to index one saved file so media libraries list it. The
 * constructor connects at once. Once connected, the client scans the path as JPEG, and it closes
 * the connection after the scan completes.
 */
namespace ToolWear.Droid.CameraHelper.Listeners
{
	using System;

	using Android.Content;
	using Android.Hardware.Display;
	using Android.Hardware.Camera2;
	using Android.Media;
	using Android.Media.Session;
	using Android.Net;
	
	using Android.Provider;
	using static Android.Media.MediaScannerConnection;

	public class MediaBroadcastClient : Java.Lang.Object, IMediaScannerConnectionClient
	{
		private MediaScannerConnection mScannerConnection;
		private Android.Content.Context mContext;
		private String mPath;

		public MediaBroadcastClient(Android.Content.Context context, string path)
		{
			mScannerConnection = new MediaScannerConnection(context, this);
			mContext = context;
			mPath = path;
			// Connect comes last, after mPath is set, because OnMediaScannerConnected reads the
			// path.
			mScannerConnection.Connect();
		}

		public void OnMediaScannerConnected()
		{
			String mimeType = Android.Webkit.MimeTypeMap.Singleton.GetMimeTypeFromExtension("jpeg");
			try
			{
				// Exceptions from the scan request are swallowed, so a failed scan leaves the
				// saved file in place and reports nothing.
				mScannerConnection.ScanFile(mPath, mimeType);
			}
			catch (Exception) { }
		}

		public void OnScanCompleted(string path, Android.Net.Uri uri)
		{
			// The scan is done, so the scanner service is released.
			mScannerConnection.Disconnect();
		}
	}
}
