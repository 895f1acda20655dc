// Stand-in for Mono.Android's camera preview view (TextureView with its SurfaceTexture), surfaces and
// buttons. A texture view's surface becomes available once the main thread has run the message that
// created the view (its first draw on the phone); a button is pressed through PerformClick.
using System;
using Android.Content;
using Android.OS;

namespace Android.Graphics
{
    /// <summary>
    /// Frames streamed to a view.
    /// </summary>
    public class SurfaceTexture : Java.Lang.Object
    {
        internal SurfaceTexture()
        {
        }
    }
}

namespace Android.Views
{
    /// <summary>
    /// Where a producer such as a camera draws: a view's texture or an image reader.
    /// </summary>
    public class Surface : Java.Lang.Object
    {
        public Surface(Graphics.SurfaceTexture surfaceTexture)
        {
        }

        internal Surface(Media.ImageReader reader)
        {
            this.Reader = reader;
        }

        /// <summary>
        /// The image reader this surface feeds, or null for a view's texture.
        /// </summary>
        internal Media.ImageReader Reader { get; }
    }

    /// <summary>
    /// A view that shows a stream of frames, such as a camera preview.
    /// </summary>
    public class TextureView : View
    {
        public TextureView(Context context) : base(context)
        {
            new Handler(Looper.MainLooper).Post(() =>
            {
                this.SurfaceTexture = new Graphics.SurfaceTexture();
                this.SurfaceTextureAvailable?.Invoke(this, new SurfaceTextureAvailableEventArgs(this.SurfaceTexture));
            });
        }

        public event EventHandler<SurfaceTextureAvailableEventArgs> SurfaceTextureAvailable;

        /// <summary>
        /// The view's texture, once available.
        /// </summary>
        public Graphics.SurfaceTexture SurfaceTexture { get; private set; }

        /// <summary>
        /// The texture that became available.
        /// </summary>
        public class SurfaceTextureAvailableEventArgs : EventArgs
        {
            public SurfaceTextureAvailableEventArgs(Graphics.SurfaceTexture surface)
            {
                this.Surface = surface;
            }

            public Graphics.SurfaceTexture Surface { get; }
        }
    }
}

namespace Android.Widget
{
    /// <summary>
    /// A push button.
    /// </summary>
    public class Button : Views.View
    {
        public Button(Context context) : base(context)
        {
        }

        public event EventHandler Click;

        /// <summary>
        /// Presses the button, as the user's tap does; true when a handler ran.
        /// </summary>
        public bool PerformClick()
        {
            this.Click?.Invoke(this, EventArgs.Empty);
            return this.Click != null;
        }
    }
}
