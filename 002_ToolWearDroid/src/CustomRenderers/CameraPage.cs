// PLACEHOLDER, to be completed by the camera issue (issue 6): the Android renderer of the Forms
// CameraPage. It holds only the members that the camera listeners reference, so that the Android app
// compiles; it is not registered and takes no picture yet.
namespace ToolWear.Droid.CustomRenderers
{
    using System;
    using System.Threading;
    using Android.Content;
    using Android.Hardware.Camera2;
    using Android.OS;
    using ToolWear.Droid.CameraHelper.Listeners;
    using Xamarin.Forms.Platform.Android;

    /// <summary>
    /// Android renderer of the camera page (placeholder until issue 6).
    /// </summary>
    public class CameraPage : PageRenderer
    {
        public const int STATE_PREVIEW = 0;
        public const int STATE_WAITING_LOCK = 1;
        public const int STATE_WAITING_PRECAPTURE = 2;
        public const int STATE_WAITING_NON_PRECAPTURE = 3;
        public const int STATE_PICTURE_TAKEN = 4;

        public int mState = STATE_PREVIEW;
        public CameraDevice mCameraDevice;
        public CameraCaptureSession mCaptureSession;
        public CaptureRequest.Builder mPreviewRequestBuilder;
        public CaptureRequest mPreviewRequest;
        public CameraCaptureListener mCaptureCallback;
        public Handler mBackgroundHandler;
        public SemaphoreSlim mCameraOpenCloseLock = new SemaphoreSlim(1);

        public CameraPage(Context context) : base(context)
        {
            this.mCaptureCallback = new CameraCaptureListener(this);
        }

        public void CreateCameraPreviewSession() => throw new NotImplementedException("issue 6");

        public void SetFlashDefault(CaptureRequest.Builder requestBuilder) => throw new NotImplementedException("issue 6");

        public void RunPrecaptureSequence() => throw new NotImplementedException("issue 6");

        public void CaptureStillPicture() => throw new NotImplementedException("issue 6");

        public void UnlockFocus() => throw new NotImplementedException("issue 6");

        public void OnPictureTaken(byte[] bytes) => throw new NotImplementedException("issue 6");
    }
}
