// Stand-in for Mono.Android's Camera2 API, image readers and byte buffers, with the camera device's
// part: one back camera that looks at a scene (the image file that the setting
// ANDROID_STANDIN_CAMERA_IMAGE names, else a plain grey frame; no camera when ANDROID_STANDIN_CAMERA
// is "none"). Sessions run their requests on the camera's own thread, one frame each, and stream
// frames while focus or exposure change or captures wait; focus and exposure answer the triggers as
// a camera does. A still capture into an image reader delivers the scene as a JPEG and writes
// "camera: picture <w>x<h>, flash <fired|torch|off>" on standard output.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Graphics;
using Android.Hardware.Camera2.Params;
using Android.Media;
using Android.OS;
using Android.Views;
using SkiaSharp;

namespace Android.Hardware.Camera2
{
    /// <summary>
    /// The device's cameras.
    /// </summary>
    public sealed class CameraManager : Java.Lang.Object
    {
        internal CameraManager()
        {
        }

        public string[] GetCameraIdList() =>
            System.Environment.GetEnvironmentVariable("ANDROID_STANDIN_CAMERA") == "none" ? new string[0] : new[] { "0" };

        /// <summary>
        /// The back camera: its JPEG sizes are the scene's and half of it.
        /// </summary>
        public CameraCharacteristics GetCameraCharacteristics(string cameraId)
        {
            SKSizeI size = Scene.Size;
            var jpeg = new[] { new Util.Size(size.Width, size.Height), new Util.Size(size.Width / 2, size.Height / 2) };
            this.Check(cameraId);
            return new CameraCharacteristics(new StreamConfigurationMap(jpeg));
        }

        /// <summary>
        /// Opens the camera; the callback hears it on the handler's thread.
        /// </summary>
        public void OpenCamera(string cameraId, CameraDevice.StateCallback callback, Handler handler)
        {
            this.Check(cameraId);
            var device = new CameraDevice();
            handler.Post(() => callback.OnOpened(device));
        }

        private void Check(string cameraId)
        {
            if (!this.GetCameraIdList().Contains(cameraId))
            {
                throw new ArgumentException($"No camera {cameraId}");
            }
        }
    }

    /// <summary>
    /// What a camera is and can do.
    /// </summary>
    public sealed class CameraCharacteristics : Java.Lang.Object
    {
        public static readonly Key LensFacing = new Key();
        public static readonly Key ScalerStreamConfigurationMap = new Key();

        private readonly Dictionary<Key, Java.Lang.Object> values;

        internal CameraCharacteristics(StreamConfigurationMap map)
        {
            this.values = new Dictionary<Key, Java.Lang.Object> { [LensFacing] = (int)Camera2.LensFacing.Back, [ScalerStreamConfigurationMap] = map };
        }

        public Java.Lang.Object Get(Key key) => this.values.GetValueOrDefault(key);

        /// <summary>
        /// A characteristic.
        /// </summary>
        public sealed class Key : Java.Lang.Object
        {
            internal Key()
            {
            }
        }
    }

    /// <summary>
    /// An open camera, with its own thread that runs the captures.
    /// </summary>
    public class CameraDevice : Java.Lang.Object
    {
        private readonly HandlerThread thread = new HandlerThread("camera");
        private CameraCaptureSession session;
        private bool closed;

        internal CameraDevice()
        {
            this.thread.Start();
            this.Handler = new Handler(this.thread.Looper);
        }

        internal Handler Handler { get; }

        /// <summary>
        /// The camera's focus and exposure states, kept across sessions.
        /// </summary>
        internal ControlAFState AfState { get; set; }

        internal ControlAEState AeState { get; set; }

        /// <summary>
        /// A request builder with the template's settings: continuous focus, auto exposure, no flash.
        /// </summary>
        public CaptureRequest.Builder CreateCaptureRequest(CameraTemplate templateType)
        {
            this.Check();
            return new CaptureRequest.Builder();
        }

        /// <summary>
        /// Replaces the current session with one that outputs to these surfaces; the callback hears
        /// it configured on the handler's thread.
        /// </summary>
        public void CreateCaptureSession(IList<Surface> outputs, CameraCaptureSession.StateCallback callback, Handler handler)
        {
            this.Check();
            this.session?.Close();
            this.session = new CameraCaptureSession(this, outputs.ToList());
            CameraCaptureSession configured = this.session;
            handler.Post(() => callback.OnConfigured(configured));
        }

        public void Close()
        {
            this.closed = true;
            this.session?.Close();
            this.thread.QuitSafely();
        }

        private void Check()
        {
            if (this.closed)
            {
                throw new Java.Lang.IllegalStateException("CameraDevice was already closed");
            }
        }

        /// <summary>
        /// Hears the camera open, disconnect or fail.
        /// </summary>
        public abstract class StateCallback : Java.Lang.Object
        {
            public abstract void OnOpened(CameraDevice camera);

            public abstract void OnDisconnected(CameraDevice camera);

            public abstract void OnError(CameraDevice camera, CameraError error);
        }
    }

    /// <summary>
    /// A configured capture session of a camera: one-shot captures go first, else the repeating
    /// request runs.
    /// </summary>
    public class CameraCaptureSession : Java.Lang.Object
    {
        private readonly CameraDevice device;
        private readonly List<Surface> outputs;
        private readonly Queue<Job> captures = new Queue<Job>();
        private Job repeating;
        private int sequence;
        private bool streaming;
        private bool closed;

        internal CameraCaptureSession(CameraDevice device, List<Surface> outputs)
        {
            this.device = device;
            this.outputs = outputs;
        }

        /// <summary>
        /// Repeats the request until stopped; results go to the listener on the handler's thread.
        /// </summary>
        public int SetRepeatingRequest(CaptureRequest request, CaptureCallback listener, Handler handler)
        {
            lock (this.captures)
            {
                this.repeating = this.Accept(request, listener, handler);
                return this.sequence;
            }
        }

        /// <summary>
        /// Captures one frame with the request; its result goes to the listener on the handler's
        /// thread.
        /// </summary>
        public int Capture(CaptureRequest request, CaptureCallback listener, Handler handler)
        {
            lock (this.captures)
            {
                this.captures.Enqueue(this.Accept(request, listener, handler));
                return this.sequence;
            }
        }

        public void StopRepeating()
        {
            lock (this.captures)
            {
                this.Check();
                this.repeating = null;
            }
        }

        public void AbortCaptures()
        {
            lock (this.captures)
            {
                this.Check();
                this.captures.Clear();
            }
        }

        public void Close()
        {
            lock (this.captures)
            {
                this.closed = true;
                this.repeating = null;
                this.captures.Clear();
            }
        }

        private Job Accept(CaptureRequest request, CaptureCallback listener, Handler handler)
        {
            this.Check();
            if (request.Targets.Count == 0 || !request.Targets.All(this.outputs.Contains))
            {
                throw new ArgumentException("The request's targets must be outputs of the session");
            }

            if (!this.streaming)
            {
                this.streaming = this.device.Handler.Post(this.Frame);
            }

            this.sequence++;
            return new Job(request, listener, handler);
        }

        private void Check()
        {
            if (this.closed)
            {
                throw new Java.Lang.IllegalStateException("Session has been closed; further changes are illegal.");
            }
        }

        /// <summary>
        /// Runs one frame; the next follows while captures wait or focus or exposure still change.
        /// The result goes out before the image.
        /// </summary>
        private void Frame()
        {
            Job job;
            TotalCaptureResult result;
            lock (this.captures)
            {
                job = this.captures.Count > 0 ? this.captures.Dequeue() : this.repeating;
                bool changed = job != null && this.Meter(job.Request);
                this.streaming = (changed || this.captures.Count > 0) && this.device.Handler.Post(this.Frame);
                if (job == null)
                {
                    return;
                }

                result = new TotalCaptureResult(new Dictionary<CaptureResult.Key, Java.Lang.Object>
                {
                    [CaptureResult.ControlAfState] = (int)this.device.AfState,
                    [CaptureResult.ControlAeState] = (int)this.device.AeState
                });
            }

            job.Handler.Post(() => job.Listener.OnCaptureCompleted(this, job.Request, result));
            foreach (ImageReader reader in job.Request.Targets.Select(t => t.Reader).Where(r => r != null))
            {
                int flash = job.Request.Int(CaptureRequest.FlashMode);
                int ae = job.Request.Int(CaptureRequest.ControlAeMode);
                string fired = flash == (int)FlashMode.Torch ? "torch" : ae == (int)ControlAEMode.OnAlwaysFlash ? "fired" : "off";
                Console.Out.WriteLine($"camera: picture {reader.Width}x{reader.Height}, flash {fired}");
                reader.Deliver(Scene.Jpeg(reader.Width, reader.Height));
            }
        }

        /// <summary>
        /// Moves focus and exposure one step for the request; true when either changed. A focus
        /// trigger scans, then locks; continuous focus scans, then holds focus. A precapture
        /// trigger meters, then exposure converges (asking for the flash when it always fires).
        /// </summary>
        private bool Meter(CaptureRequest request)
        {
            (ControlAFState af, ControlAEState ae) = (this.device.AfState, this.device.AeState);
            int trigger = request.Int(CaptureRequest.ControlAfTrigger);
            this.device.AfState = trigger == (int)ControlAFTrigger.Start ? ControlAFState.ActiveScan
                : trigger == (int)ControlAFTrigger.Cancel ? ControlAFState.Inactive
                : af == ControlAFState.ActiveScan ? ControlAFState.FocusedLocked
                : af == ControlAFState.Inactive && request.Int(CaptureRequest.ControlAfMode) == (int)ControlAFMode.ContinuousPicture ? ControlAFState.PassiveScan
                : af == ControlAFState.PassiveScan ? ControlAFState.PassiveFocused
                : af;
            this.device.AeState = request.Int(CaptureRequest.ControlAePrecaptureTrigger) == (int)ControlAEPrecaptureTrigger.Start ? ControlAEState.Precapture
                : ae == ControlAEState.Inactive ? ControlAEState.Searching
                : request.Int(CaptureRequest.ControlAeMode) == (int)ControlAEMode.OnAlwaysFlash ? ControlAEState.FlashRequired
                : ControlAEState.Converged;
            return (af, ae) != (this.device.AfState, this.device.AeState);
        }

        private sealed record Job(CaptureRequest Request, CaptureCallback Listener, Handler Handler);

        /// <summary>
        /// Hears a session configure or fail.
        /// </summary>
        public abstract class StateCallback : Java.Lang.Object
        {
            public abstract void OnConfigured(CameraCaptureSession session);

            public abstract void OnConfigureFailed(CameraCaptureSession session);
        }

        /// <summary>
        /// Hears the progress and results of captures.
        /// </summary>
        public abstract class CaptureCallback : Java.Lang.Object
        {
            public virtual void OnCaptureProgressed(CameraCaptureSession session, CaptureRequest request, CaptureResult partialResult)
            {
            }

            public virtual void OnCaptureCompleted(CameraCaptureSession session, CaptureRequest request, TotalCaptureResult result)
            {
            }
        }
    }

    /// <summary>
    /// The settings of one capture and the surfaces it goes to.
    /// </summary>
    public sealed class CaptureRequest : Java.Lang.Object
    {
        public static readonly Key ControlAfMode = new Key("android.control.afMode");
        public static readonly Key ControlAfTrigger = new Key("android.control.afTrigger");
        public static readonly Key ControlAeMode = new Key("android.control.aeMode");
        public static readonly Key ControlAePrecaptureTrigger = new Key("android.control.aePrecaptureTrigger");
        public static readonly Key FlashMode = new Key("android.flash.mode");

        private CaptureRequest(Dictionary<Key, Java.Lang.Object> values, List<Surface> targets)
        {
            this.Values = values;
            this.Targets = targets;
        }

        internal IReadOnlyDictionary<Key, Java.Lang.Object> Values { get; }

        internal IReadOnlyList<Surface> Targets { get; }

        public Java.Lang.Object Get(Key key) => this.Values.GetValueOrDefault(key);

        /// <summary>
        /// The setting as an int, 0 when unset.
        /// </summary>
        internal int Int(Key key) => (this.Get(key) as Java.Lang.Integer)?.IntValue() ?? 0;

        /// <summary>
        /// A request setting.
        /// </summary>
        public sealed class Key : Java.Lang.Object
        {
            internal Key(string name)
            {
                this.Name = name;
            }

            public string Name { get; }
        }

        /// <summary>
        /// Builds requests, starting from a template's settings.
        /// </summary>
        public sealed class Builder : Java.Lang.Object
        {
            private readonly Dictionary<Key, Java.Lang.Object> values = new Dictionary<Key, Java.Lang.Object>
            {
                [ControlAfMode] = (int)ControlAFMode.ContinuousPicture,
                [ControlAeMode] = (int)ControlAEMode.On,
                [FlashMode] = (int)Camera2.FlashMode.Off
            };

            private readonly List<Surface> targets = new List<Surface>();

            internal Builder()
            {
            }

            public void Set(Key key, Java.Lang.Object value) => this.values[key] = value;

            public void AddTarget(Surface outputTarget) => this.targets.Add(outputTarget);

            public CaptureRequest Build() => new CaptureRequest(new Dictionary<Key, Java.Lang.Object>(this.values), this.targets.ToList());
        }
    }

    /// <summary>
    /// The state of the camera for one capture, as far as it is known.
    /// </summary>
    public class CaptureResult : Java.Lang.Object
    {
        public static readonly Key ControlAfState = new Key("android.control.afState");
        public static readonly Key ControlAeState = new Key("android.control.aeState");

        internal CaptureResult(Dictionary<Key, Java.Lang.Object> values)
        {
            this.Values = values;
        }

        internal Dictionary<Key, Java.Lang.Object> Values { get; }

        public Java.Lang.Object Get(Key key) => this.Values.GetValueOrDefault(key);

        /// <summary>
        /// A result field.
        /// </summary>
        public sealed class Key : Java.Lang.Object
        {
            internal Key(string name)
            {
                this.Name = name;
            }

            public string Name { get; }
        }
    }

    /// <summary>
    /// The complete result of a capture.
    /// </summary>
    public sealed class TotalCaptureResult : CaptureResult
    {
        internal TotalCaptureResult(Dictionary<Key, Java.Lang.Object> values) : base(values)
        {
        }
    }

    /// <summary>
    /// The scene in front of the camera: the image file that ANDROID_STANDIN_CAMERA_IMAGE names,
    /// else a plain grey 1600×1200 frame.
    /// </summary>
    internal static class Scene
    {
        private static readonly Lazy<byte[]> Encoded = new Lazy<byte[]>(() =>
        {
            string path = System.Environment.GetEnvironmentVariable("ANDROID_STANDIN_CAMERA_IMAGE");
            if (path != null)
            {
                return File.ReadAllBytes(path);
            }

            using var grey = new SKBitmap(1600, 1200);
            grey.Erase(new SKColor(128, 128, 128));
            return grey.Encode(SKEncodedImageFormat.Jpeg, 90).ToArray();
        });

        internal static SKSizeI Size
        {
            get
            {
                using var codec = SKCodec.Create(new SKMemoryStream(Encoded.Value));
                return codec.Info.Size;
            }
        }

        /// <summary>
        /// The scene as a JPEG of that size: the file's own bytes when it is a JPEG of that size.
        /// </summary>
        internal static byte[] Jpeg(int width, int height)
        {
            using (var codec = SKCodec.Create(new SKMemoryStream(Encoded.Value)))
            {
                if (codec.EncodedFormat == SKEncodedImageFormat.Jpeg && codec.Info.Width == width && codec.Info.Height == height)
                {
                    return Encoded.Value;
                }
            }

            using SKBitmap scene = SKBitmap.Decode(Encoded.Value);
            using SKBitmap sized = scene.Resize(new SKImageInfo(width, height), SKFilterQuality.High);
            return sized.Encode(SKEncodedImageFormat.Jpeg, 90).ToArray();
        }
    }

    public class CameraAccessException : Util.AndroidException
    {
        public CameraAccessException(string message = null) : base(message)
        {
        }
    }

    public enum CameraError
    {
        InUse = 1,
        MaxCamerasInUse = 2,
        Disabled = 3,
        Device = 4,
        Service = 5
    }

    public enum CameraTemplate
    {
        Preview = 1,
        StillCapture = 2
    }

    public enum LensFacing
    {
        Front = 0,
        Back = 1
    }

    public enum ControlAFMode
    {
        Off = 0,
        Auto = 1,
        Macro = 2,
        ContinuousVideo = 3,
        ContinuousPicture = 4,
        Edof = 5
    }

    public enum ControlAFTrigger
    {
        Idle = 0,
        Start = 1,
        Cancel = 2
    }

    public enum ControlAFState
    {
        Inactive = 0,
        PassiveScan = 1,
        PassiveFocused = 2,
        ActiveScan = 3,
        FocusedLocked = 4,
        NotFocusedLocked = 5,
        PassiveUnfocused = 6
    }

    public enum ControlAEMode
    {
        Off = 0,
        On = 1,
        OnAutoFlash = 2,
        OnAlwaysFlash = 3
    }

    public enum ControlAEPrecaptureTrigger
    {
        Idle = 0,
        Start = 1
    }

    public enum ControlAEState
    {
        Inactive = 0,
        Searching = 1,
        Converged = 2,
        Locked = 3,
        FlashRequired = 4,
        Precapture = 5
    }

    public enum FlashMode
    {
        Off = 0,
        Single = 1,
        Torch = 2
    }
}

namespace Android.Hardware.Camera2.Params
{
    /// <summary>
    /// The output sizes a camera offers.
    /// </summary>
    public sealed class StreamConfigurationMap : Java.Lang.Object
    {
        private readonly Util.Size[] jpeg;

        internal StreamConfigurationMap(Util.Size[] jpeg)
        {
            this.jpeg = jpeg;
        }

        /// <summary>
        /// The sizes for the format: the camera offers JPEG only.
        /// </summary>
        public Util.Size[] GetOutputSizes(int format) => format == (int)ImageFormatType.Jpeg ? this.jpeg.ToArray() : new Util.Size[0];
    }
}

namespace Android.Graphics
{
    /// <summary>
    /// Image formats of camera outputs.
    /// </summary>
    public enum ImageFormatType
    {
        Jpeg = 256
    }
}

namespace Android.Media
{
    /// <summary>
    /// Receives the images a camera produces, at one size.
    /// </summary>
    public class ImageReader : Java.Lang.Object
    {
        private readonly Queue<Image> images = new Queue<Image>();
        private IOnImageAvailableListener listener;
        private Handler handler;
        private bool closed;

        private ImageReader(int width, int height)
        {
            this.Width = width;
            this.Height = height;
            this.Surface = new Surface(this);
        }

        public int Width { get; }

        public int Height { get; }

        /// <summary>
        /// The surface that cameras write this reader's images to.
        /// </summary>
        public Surface Surface { get; }

        public static ImageReader NewInstance(int width, int height, ImageFormatType format, int maxImages) => new ImageReader(width, height);

        public void SetOnImageAvailableListener(IOnImageAvailableListener listener, Handler handler)
        {
            this.listener = listener;
            this.handler = handler;
        }

        /// <summary>
        /// The newest image, or null when none waits; older ones are dropped.
        /// </summary>
        public Image AcquireLatestImage()
        {
            lock (this.images)
            {
                while (this.images.Count > 1)
                {
                    this.images.Dequeue();
                }

                return this.images.Count > 0 ? this.images.Dequeue() : null;
            }
        }

        public void Close()
        {
            lock (this.images)
            {
                this.closed = true;
                this.images.Clear();
            }
        }

        /// <summary>
        /// Takes a JPEG from the camera and tells the listener; dropped when closed.
        /// </summary>
        internal void Deliver(byte[] jpeg)
        {
            lock (this.images)
            {
                if (this.closed)
                {
                    return;
                }

                this.images.Enqueue(new Image(jpeg));
            }

            this.handler?.Post(() => this.listener.OnImageAvailable(this));
        }

        /// <summary>
        /// Hears a new image arrive.
        /// </summary>
        public interface IOnImageAvailableListener
        {
            void OnImageAvailable(ImageReader reader);
        }
    }

    /// <summary>
    /// One image, as planes of bytes; a JPEG has one plane holding the whole compressed picture.
    /// </summary>
    public class Image : Java.Lang.Object
    {
        private readonly byte[] jpeg;

        internal Image(byte[] jpeg)
        {
            this.jpeg = jpeg;
        }

        public Plane[] GetPlanes() => new[] { new Plane(Java.Nio.ByteBuffer.Wrap(this.jpeg)) };

        public void Close()
        {
        }

        /// <summary>
        /// One plane of pixel data.
        /// </summary>
        public class Plane : Java.Lang.Object
        {
            internal Plane(Java.Nio.ByteBuffer buffer)
            {
                this.Buffer = buffer;
            }

            public Java.Nio.ByteBuffer Buffer { get; }
        }
    }
}

namespace Java.Nio
{
    /// <summary>
    /// Bytes with a read position.
    /// </summary>
    public sealed class ByteBuffer : Java.Lang.Object
    {
        private readonly byte[] bytes;
        private int position;

        private ByteBuffer(byte[] bytes)
        {
            this.bytes = bytes;
        }

        public static ByteBuffer Wrap(byte[] array) => new ByteBuffer(array);

        public int Remaining() => this.bytes.Length - this.position;

        /// <summary>
        /// Copies the next dst.Length bytes into dst.
        /// </summary>
        public ByteBuffer Get(byte[] dst)
        {
            if (dst.Length > this.Remaining())
            {
                throw new InvalidOperationException("Buffer underflow");
            }

            Array.Copy(this.bytes, this.position, dst, 0, dst.Length);
            this.position += dst.Length;
            return this;
        }
    }
}
