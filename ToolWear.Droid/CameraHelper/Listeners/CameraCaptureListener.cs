namespace ToolWear.Droid.CameraHelper.Listeners
{
	using System;

	using Android.Hardware.Camera2;
	using ToolWear.Droid.CustomRenderers;
	using Camera = Android.Hardware.Camera2;
	
	/// <summary>
	/// State machine over owner.mState. For each preview result it waits for focus and exposure to
	/// settle, then triggers the still capture.
	/// </summary>
	public class CameraCaptureListener : CameraCaptureSession.CaptureCallback
	{
		private CameraPage owner;


		public CameraCaptureListener(CameraPage owner)
		{
			if (owner == null)
			{
				throw new ArgumentNullException("owner");
			}
			this.owner = owner;
		}

		public override void OnCaptureCompleted(CameraCaptureSession session,
			CaptureRequest request, TotalCaptureResult result)
		{
			process(result);
		}


		public override void OnCaptureProgressed(CameraCaptureSession session,
			CaptureRequest request, CaptureResult partialResult)
		{
			// Partial results go through the same checks, so a lock can be seen before the full
			// result arrives.
			process(partialResult);
		}

		private void process(CaptureResult result)
		{
			switch (owner.mState)
			{
				case CameraPage.STATE_PREVIEW:
					{
						// We have nothing to do when the camera preview is working normally.
						break;
					}
				case CameraPage.STATE_WAITING_LOCK:
					{
						Java.Lang.Integer afState = (Java.Lang.Integer)result.Get(CaptureResult.ControlAfState);
						// No AF state, or AF inactive, means focus cannot lock here, so capture
						// right away, once: the state moves on as in the branches below.
						if (afState == null || afState.IntValue() == (int)ControlAFState.Inactive)
						{
							owner.mState = CameraPage.STATE_PICTURE_TAKEN;
							owner.CaptureStillPicture();
						}
						else if ((int)ControlAFState.FocusedLocked == afState.IntValue() ||
								(int)ControlAFState.NotFocusedLocked == afState.IntValue())
						{
							// CONTROL_AE_STATE can be null on some devices
							Java.Lang.Integer aeState = (Java.Lang.Integer)result.Get(CaptureResult.ControlAeState);
							if (aeState == null ||
									(int)ControlAEState.Converged == aeState.IntValue())
							{
								
								// State moves to picture-taken first, so results still arriving
								// during capture do not start a second one.
								owner.mState = CameraPage.STATE_PICTURE_TAKEN;
								owner.CaptureStillPicture();
							}
							else
							{
								// Focus is locked but exposure has not converged, so run
								// precapture metering first.
								owner.RunPrecaptureSequence();
							}
						}

						break;
					}
				case CameraPage.STATE_WAITING_PRECAPTURE:
					{
						// CONTROL_AE_STATE can be null on some devices
						Java.Lang.Integer aeState = (Java.Lang.Integer)result.Get(CaptureResult.ControlAeState);
						if (aeState == null || aeState.IntValue() == (int)ControlAEState.Precapture
								|| aeState.IntValue() == (int)ControlAEState.FlashRequired)
						{
							// Precapture has started or flash is needed. Now wait for AE to leave
							// the precapture state.
							owner.mState = CameraPage.STATE_WAITING_NON_PRECAPTURE;
						}
						break;
					}
				case CameraPage.STATE_WAITING_NON_PRECAPTURE:
					{
						// CONTROL_AE_STATE can be null on some devices
						Java.Lang.Integer aeState = (Java.Lang.Integer)result.Get(CaptureResult.ControlAeState);
						// Once AE leaves precapture, or reports nothing, exposure is treated as
						// ready.
						if (aeState == null || (int)ControlAEState.Precapture != aeState.IntValue())
						{
							owner.mState = CameraPage.STATE_PICTURE_TAKEN;
							owner.CaptureStillPicture();
						}
						break;
					}
			}
		}

	}
}
