// Stand-in for MR.Gestures' gesture event args (what a gesture reports to its command).
using System;
using System.Linq;
using Xamarin.Forms;

namespace MR.Gestures
{
    /// <summary>The fingers of a gesture, in device-independent units relative to the view.</summary>
    public class GestureEventArgs : EventArgs
    {
        /// <summary>Creates the args for the given finger positions.</summary>
        public GestureEventArgs(params Point[] touches) => this.Touches = touches;

        /// <summary>Where each finger is.</summary>
        public Point[] Touches { get; }

        /// <summary>How many fingers touch the view.</summary>
        public int NumberOfTouches => this.Touches.Length;

        /// <summary>The midpoint of the fingers.</summary>
        public Point Center => this.Touches.Length == 0 ? Point.Zero
            : new Point(this.Touches.Average(t => t.X), this.Touches.Average(t => t.Y));

        /// <summary>Whether the gesture is consumed; cleared, other gestures still receive the touch.</summary>
        public bool Handled { get; set; }
    }

    /// <summary>A pan: fingers moved by <see cref="DeltaDistance"/> since the last report.</summary>
    public class PanEventArgs : GestureEventArgs
    {
        /// <summary>Creates the args of a pan step.</summary>
        public PanEventArgs(Point deltaDistance, params Point[] touches) : base(touches) => this.DeltaDistance = deltaDistance;

        /// <summary>The move since the last report.</summary>
        public Point DeltaDistance { get; }
    }

    /// <summary>A pinch: the fingers' spread changed by <see cref="DeltaScale"/> since the last report.</summary>
    public class PinchEventArgs : GestureEventArgs
    {
        /// <summary>Creates the args of a pinch step.</summary>
        public PinchEventArgs(double deltaScale, params Point[] touches) : base(touches) => this.DeltaScale = deltaScale;

        /// <summary>The scale change since the last report (1 is none).</summary>
        public double DeltaScale { get; }
    }

    /// <summary>A finger went down or up.</summary>
    public class DownUpEventArgs : GestureEventArgs
    {
        /// <summary>Creates the args for the given finger positions.</summary>
        public DownUpEventArgs(params Point[] touches) : base(touches) { }
    }

    /// <summary>A tap.</summary>
    public class TapEventArgs : GestureEventArgs
    {
        /// <summary>Creates the args for the given finger positions.</summary>
        public TapEventArgs(params Point[] touches) : base(touches) { }
    }
}
