/*
 * Reacts to camera device state changes for CameraPage. Each callback first releases the page's
 * open/close lock so a waiting open or close can continue. On open it stores the device and builds
 * the preview session.
 */
namespace ToolWear.Droid.CameraHelper.Listeners
{
	using Android.Hardware.Camera2;
	using ToolWear.Droid.CustomRenderers;
	using Camera = Android.Hardware.Camera2;

	public class CameraStateListener : CameraDevice.StateCallback
	{
		private CameraPage cameraPage;

		public CameraStateListener(CameraPage cameraPage)
		{
			this.cameraPage = cameraPage;
		}

		public override void OnOpened(CameraDevice cameraDevice)
		{
			// This method is called when the camera is opened.  We start camera preview here.
			cameraPage.mCameraOpenCloseLock.Release();
			cameraPage.mCameraDevice = cameraDevice;
			cameraPage.CreateCameraPreviewSession();
		}

		public override void OnDisconnected(CameraDevice cameraDevice)
		{
			cameraPage.mCameraOpenCloseLock.Release();
			cameraDevice.Close();
			// Clearing the reference makes CameraCaptureSessionCallback treat the camera as closed
			// and skip starting a preview.
			cameraPage.mCameraDevice = null;
		}

		public override void OnError(CameraDevice cameraDevice, CameraError error)
		{
			cameraPage.mCameraOpenCloseLock.Release();
			cameraDevice.Close();
			cameraPage.mCameraDevice = null;
		}
	}
}
