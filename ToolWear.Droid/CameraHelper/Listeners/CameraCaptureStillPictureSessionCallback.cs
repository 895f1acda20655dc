/*
 * Capture callback for the still picture request: when that capture completes, it only asks
 * CameraPage to unlock focus, and the other callbacks keep the base behaviour.
 */
namespace ToolWear.Droid.CameraHelper.Listeners
{
	using Android.Hardware.Camera2;
	using ToolWear.Droid.CustomRenderers;
	using Camera = Android.Hardware.Camera2;

	public class CameraCaptureStillPictureSessionCallback : CameraCaptureSession.CaptureCallback
	{
		static readonly string TAG = "CameraCaptureStillPictureSessionCallback";
		CameraPage cameraPage;

		public CameraCaptureStillPictureSessionCallback(CameraPage cameraPage)
		{
			this.cameraPage = cameraPage;
		}

		public override void OnCaptureCompleted(CameraCaptureSession session, CaptureRequest request, TotalCaptureResult result)
		{
			cameraPage.UnlockFocus();
		}
	}
}
