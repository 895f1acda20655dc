using Xamarin.Forms;

[assembly: ExportRenderer(typeof(ToolWear.Views.Pages.CameraPage), typeof(ToolWear.Droid.CustomRenderers.CameraPage))]

namespace ToolWear.Droid.CustomRenderers
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using Android.Content;
    using Android.Graphics;
    using Android.Hardware.Camera2;
    using Android.Hardware.Camera2.Params;
    using Android.Media;
    using Android.OS;
    using Android.Views;
    using Android.Widget;
    using SkiaSharp;
    using ToolWear.Droid.CameraHelper;
    using ToolWear.Droid.CameraHelper.Listeners;
    using Xamarin.Forms.Platform.Android;
    using FlashMode = ToolWear.Models.Entities.FlashMode;
    using FormsCameraPage = ToolWear.Views.Pages.CameraPage;

    /// <summary>
    /// Android renderer of the camera page: a Camera2 preview of the back camera and a capture
    /// button. The picture goes to the Forms page's PictureCaptured; leaving the page closes the
    /// camera.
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

        private TextureView textureView;
        private HandlerThread backgroundThread;
        private ImageReader imageReader;

        /// <summary>
        /// Creates the renderer for the activity's context.
        /// </summary>
        public CameraPage(Context context) : base(context)
        {
            this.mCaptureCallback = new CameraCaptureListener(this);
        }

        /// <summary>
        /// Starts the session that previews into the texture view; the session callback starts
        /// the preview.
        /// </summary>
        public void CreateCameraPreviewSession()
        {
            var surface = new Surface(this.textureView.SurfaceTexture);
            this.mPreviewRequestBuilder = this.mCameraDevice.CreateCaptureRequest(CameraTemplate.Preview);
            this.mPreviewRequestBuilder.AddTarget(surface);
            this.mCameraDevice.CreateCaptureSession(new List<Surface> { surface, this.imageReader.Surface }, new CameraCaptureSessionCallback(this), this.mBackgroundHandler);
        }

        /// <summary>
        /// Sets the request's flash from the page's flash mode: FLASH fires it for still
        /// pictures, TORCH keeps it on, AUTO leaves it to the camera, OFF none.
        /// </summary>
        public void SetFlashDefault(CaptureRequest.Builder requestBuilder)
        {
            FlashMode mode = ((FormsCameraPage)this.Element).FlashMode;
            ControlAEMode aeMode = mode switch
            {
                FlashMode.FLASH => ControlAEMode.OnAlwaysFlash,
                FlashMode.AUTO => ControlAEMode.OnAutoFlash,
                _ => ControlAEMode.On
            };
            requestBuilder.Set(CaptureRequest.ControlAeMode, (int)aeMode);
            requestBuilder.Set(CaptureRequest.FlashMode, (int)(mode == FlashMode.TORCH ? Android.Hardware.Camera2.FlashMode.Torch : Android.Hardware.Camera2.FlashMode.Off));
        }

        /// <summary>
        /// Triggers exposure metering before the still picture.
        /// </summary>
        public void RunPrecaptureSequence()
        {
            this.mPreviewRequestBuilder.Set(CaptureRequest.ControlAePrecaptureTrigger, (int)ControlAEPrecaptureTrigger.Start);
            this.mState = STATE_WAITING_PRECAPTURE;
            this.mCaptureSession.Capture(this.mPreviewRequestBuilder.Build(), this.mCaptureCallback, this.mBackgroundHandler);
        }

        /// <summary>
        /// Stops the preview and captures one JPEG into the image reader.
        /// </summary>
        public void CaptureStillPicture()
        {
            CaptureRequest.Builder stillCaptureBuilder = this.mCameraDevice.CreateCaptureRequest(CameraTemplate.StillCapture);
            stillCaptureBuilder.AddTarget(this.imageReader.Surface);
            stillCaptureBuilder.Set(CaptureRequest.ControlAfMode, (int)ControlAFMode.ContinuousPicture);
            this.SetFlashDefault(stillCaptureBuilder);

            this.mCaptureSession.StopRepeating();
            this.mCaptureSession.AbortCaptures();
            this.mCaptureSession.Capture(stillCaptureBuilder.Build(), new CameraCaptureStillPictureSessionCallback(this), this.mBackgroundHandler);
        }

        /// <summary>
        /// Releases the focus lock and returns to the preview.
        /// </summary>
        public void UnlockFocus()
        {
            this.mPreviewRequestBuilder.Set(CaptureRequest.ControlAfTrigger, (int)ControlAFTrigger.Cancel);
            this.SetFlashDefault(this.mPreviewRequestBuilder);
            this.mCaptureSession.Capture(this.mPreviewRequestBuilder.Build(), this.mCaptureCallback, this.mBackgroundHandler);
            this.mState = STATE_PREVIEW;
            this.mCaptureSession.SetRepeatingRequest(this.mPreviewRequest, this.mCaptureCallback, this.mBackgroundHandler);
        }

        /// <summary>
        /// Decodes the JPEG and hands it to the Forms page on the main thread.
        /// </summary>
        public void OnPictureTaken(byte[] bytes)
        {
            SKBitmap picture = SKBitmap.Decode(bytes);
            var page = (FormsCameraPage)this.Element;
            Device.BeginInvokeOnMainThread(async () => await page.PictureCaptured(picture));
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Page> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null)
            {
                return;
            }

            this.textureView = new TextureView(this.Context);
            this.textureView.SurfaceTextureAvailable += (sender, args) => this.OpenCamera();
            var captureButton = new Button(this.Context);
            captureButton.Click += (sender, args) => this.LockFocus();
            this.AddView(this.textureView);
            this.AddView(captureButton);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.CloseCamera();
                this.backgroundThread?.QuitSafely();
                this.backgroundThread?.Join();
                this.backgroundThread = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Starts the background thread and opens the back camera with an image reader at its
        /// largest JPEG size.
        /// </summary>
        private void OpenCamera()
        {
            this.backgroundThread = new HandlerThread("CameraBackground");
            this.backgroundThread.Start();
            this.mBackgroundHandler = new Handler(this.backgroundThread.Looper);

            var manager = (CameraManager)this.Context.GetSystemService(Context.CameraService);
            string cameraId = manager.GetCameraIdList().FirstOrDefault(id =>
                ((Java.Lang.Integer)manager.GetCameraCharacteristics(id).Get(CameraCharacteristics.LensFacing)).IntValue() == (int)LensFacing.Back);
            if (cameraId == null)
            {
                return;
            }

            var map = (StreamConfigurationMap)manager.GetCameraCharacteristics(cameraId).Get(CameraCharacteristics.ScalerStreamConfigurationMap);
            var bySize = new CompareSizesByArea();
            Android.Util.Size largest = map.GetOutputSizes((int)ImageFormatType.Jpeg).Aggregate((a, b) => bySize.Compare(a, b) >= 0 ? a : b);
            this.imageReader = ImageReader.NewInstance(largest.Width, largest.Height, ImageFormatType.Jpeg, 2);
            this.imageReader.SetOnImageAvailableListener(new ImageAvailableListener(this), this.mBackgroundHandler);

            this.mCameraOpenCloseLock.Wait();
            manager.OpenCamera(cameraId, new CameraStateListener(this), this.mBackgroundHandler);
        }

        /// <summary>
        /// The capture button: locks the focus; the capture listener takes it from there.
        /// </summary>
        private void LockFocus()
        {
            if (this.mCaptureSession == null)
            {
                return;
            }

            this.mPreviewRequestBuilder.Set(CaptureRequest.ControlAfTrigger, (int)ControlAFTrigger.Start);
            this.mState = STATE_WAITING_LOCK;
            this.mCaptureSession.Capture(this.mPreviewRequestBuilder.Build(), this.mCaptureCallback, this.mBackgroundHandler);
        }

        private void CloseCamera()
        {
            this.mCameraOpenCloseLock.Wait();
            try
            {
                this.mCaptureSession?.Close();
                this.mCaptureSession = null;
                this.mCameraDevice?.Close();
                this.mCameraDevice = null;
                this.imageReader?.Close();
                this.imageReader = null;
            }
            finally
            {
                this.mCameraOpenCloseLock.Release();
            }
        }
    }
}
