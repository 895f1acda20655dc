// Stand-in for Mono.Android's Camera2 API, image readers and byte buffers, as far as the camera
// listeners of the Android app name them. Declarations for the compile; the camera device's part
// (camera manager, sessions answering requests, images of the picture taken) is completed by the
// camera work (issue 6).
using System;
using System.Collections.Generic;

namespace Android.Hardware.Camera2
{
    /// <summary>
    /// An open camera.
    /// </summary>
    public abstract class CameraDevice : Java.Lang.Object
    {
        public abstract void Close();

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
    /// A configured capture session of a camera.
    /// </summary>
    public abstract class CameraCaptureSession : Java.Lang.Object
    {
        /// <summary>
        /// Repeats the request until stopped; results go to the listener on the handler's thread.
        /// </summary>
        public abstract int SetRepeatingRequest(CaptureRequest request, CaptureCallback listener, OS.Handler handler);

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
    /// The settings of one capture.
    /// </summary>
    public sealed class CaptureRequest : Java.Lang.Object
    {
        public static readonly Key ControlAfMode = new Key("android.control.afMode");

        private CaptureRequest(Dictionary<Key, Java.Lang.Object> values)
        {
            this.Values = values;
        }

        internal IReadOnlyDictionary<Key, Java.Lang.Object> Values { get; }

        public Java.Lang.Object Get(Key key) => this.Values.GetValueOrDefault(key);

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
        /// Builds requests.
        /// </summary>
        public sealed class Builder : Java.Lang.Object
        {
            private readonly Dictionary<Key, Java.Lang.Object> values = new Dictionary<Key, Java.Lang.Object>();

            public void Set(Key key, Java.Lang.Object value) => this.values[key] = value;

            public CaptureRequest Build() => new CaptureRequest(new Dictionary<Key, Java.Lang.Object>(this.values));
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

    public enum ControlAFMode
    {
        Off = 0,
        Auto = 1,
        Macro = 2,
        ContinuousVideo = 3,
        ContinuousPicture = 4,
        Edof = 5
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

    public enum ControlAEState
    {
        Inactive = 0,
        Searching = 1,
        Converged = 2,
        Locked = 3,
        FlashRequired = 4,
        Precapture = 5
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
    /// Receives the images a camera produces.
    /// </summary>
    public abstract class ImageReader : Java.Lang.Object
    {
        /// <summary>
        /// The newest image, or null when none waits.
        /// </summary>
        public abstract Image AcquireLatestImage();

        /// <summary>
        /// Hears a new image arrive.
        /// </summary>
        public interface IOnImageAvailableListener
        {
            void OnImageAvailable(ImageReader reader);
        }
    }

    /// <summary>
    /// One image, as planes of bytes.
    /// </summary>
    public abstract class Image : Java.Lang.Object
    {
        public abstract Plane[] GetPlanes();

        public abstract void Close();

        /// <summary>
        /// One plane of pixel data; for JPEG the whole compressed picture.
        /// </summary>
        public abstract class Plane : Java.Lang.Object
        {
            public abstract Java.Nio.ByteBuffer Buffer { get; }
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
