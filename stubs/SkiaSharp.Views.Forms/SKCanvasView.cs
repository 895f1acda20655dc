// Stand-in for SkiaSharp.Views.Forms' SKCanvasView (the Forms view that the platform renderer
// backs with a native Skia surface). Here it paints onto a SkiaSharp raster surface of its own.
using System;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    /// <summary>A view painted by its <see cref="PaintSurface"/> handlers onto a raster surface.</summary>
    public class SKCanvasView : View
    {
        /// <summary>Bindable property of <see cref="IgnorePixelScaling"/>.</summary>
        public static readonly BindableProperty IgnorePixelScalingProperty =
            BindableProperty.Create(nameof(IgnorePixelScaling), typeof(bool), typeof(SKCanvasView), false,
                propertyChanged: (b, o, n) => ((SKCanvasView)b).InvalidateSurface());

        SKSurface surface;
        bool painting, pending;

        /// <summary>Raised to draw the view; the surface is new, cleared to transparent.</summary>
        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        /// <summary>When true the surface is sized in units, not pixels.</summary>
        public bool IgnorePixelScaling { get => (bool)GetValue(IgnorePixelScalingProperty); set => SetValue(IgnorePixelScalingProperty, value); }

        /// <summary>The size of the last painted surface; empty until the view is laid out.</summary>
        public SKSize CanvasSize { get; private set; }

        /// <summary>
        /// Asks for a paint on the main thread's next turn, as the platform
        /// draws a view once a frame: asks before that paint, or during it, give one more paint.
        /// </summary>
        public void InvalidateSurface()
        {
            if (this.pending)
            {
                return;
            }

            this.pending = true;
            if (this.painting)
            {
                return; // a handler's own change (PropertyChanged): the running paint repaints
            }

            Device.BeginInvokeOnMainThread(this.PaintPending);
        }

        void PaintPending()
        {
            this.painting = true;
            try
            {
                while (this.pending)
                {
                    this.pending = false;
                    this.Paint();
                }
            }
            finally
            {
                this.painting = false;
            }
        }

        void Paint()
        {
            var scale = this.IgnorePixelScaling ? 1 : Device.Info.ScalingFactor;
            var info = new SKImageInfo((int)Math.Round(this.Width * scale), (int)Math.Round(this.Height * scale));
            if (info.Width <= 0 || info.Height <= 0)
            {
                return;
            }

            this.surface?.Dispose();
            this.surface = SKSurface.Create(info);
            this.CanvasSize = info.Size;
            this.PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(this.surface, info));
            this.surface.Canvas.Flush();
        }

        /// <summary>The last painted picture, or null before the first paint.</summary>
        public SKImage Snapshot() => this.surface?.Snapshot();

        /// <inheritdoc/>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            this.InvalidateSurface();
        }
    }

    /// <summary>What a <see cref="SKCanvasView.PaintSurface"/> handler draws on.</summary>
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        /// <summary>Creates the args for a surface and its description.</summary>
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info) => (this.Surface, this.Info) = (surface, info);

        /// <summary>The surface to draw on.</summary>
        public SKSurface Surface { get; }

        /// <summary>Its size and pixel format.</summary>
        public SKImageInfo Info { get; }
    }

    /// <summary>Conversions from Forms types to SkiaSharp types.</summary>
    public static class Extensions
    {
        /// <summary>The point as an SKPoint.</summary>
        public static SKPoint ToSKPoint(this Point point) => new SKPoint((float)point.X, (float)point.Y);

        /// <summary>The color as an SKColor (components 0..1 to bytes).</summary>
        public static SKColor ToSKColor(this Color color) =>
            new SKColor((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255));
    }
}
