/*
 * Handles the outcome of configuring a capture session for CameraPage. Once the session is
 * configured, it stores the session and starts the repeating preview request with continuous
 * autofocus and the page's default flash setting.
 */
namespace ToolWear.Droid.CameraHelper.Listeners
{
	using System;

	using Android.Hardware.Camera2;
	using ToolWear.Droid.CustomRenderers;
	using Camera = Android.Hardware.Camera2;

	public class CameraCaptureSessionCallback : CameraCaptureSession.StateCallback
	{
		private CameraPage cameraPage;

		public CameraCaptureSessionCallback(CameraPage owner)
		{
			if (owner == null)
			{
				throw new ArgumentNullException("owner");
			}
			cameraPage = owner;
		}

		/// <summary>
		/// A failed configuration is ignored: no session is stored and no preview starts.
		/// </summary>
		public override void OnConfigureFailed(CameraCaptureSession session)
		{
		}

		public override void OnConfigured(CameraCaptureSession session)
		{
			// The camera is already closed
			if (null == cameraPage.mCameraDevice)
			{
				return;
			}

			// When the session is ready, start displaying the preview.
			cameraPage.mCaptureSession = session;
			try
			{
				// Auto focus should be continuous for camera preview.
				cameraPage.mPreviewRequestBuilder.Set(CaptureRequest.ControlAfMode, (int)ControlAFMode.ContinuousPicture);

				cameraPage.SetFlashDefault(cameraPage.mPreviewRequestBuilder);


				cameraPage.mPreviewRequest = cameraPage.mPreviewRequestBuilder.Build();
				// The repeating request reports every frame to the page's capture callback on its
				// background handler and keeps running until another request replaces it.
				cameraPage.mCaptureSession.SetRepeatingRequest(cameraPage.mPreviewRequest,
					cameraPage.mCaptureCallback, cameraPage.mBackgroundHandler);
			}
			catch (CameraAccessException ex)
			{
				// On an access error the exception is only printed, and the preview stays stopped.
				ex.PrintStackTrace();
			}
		}
	}
}
