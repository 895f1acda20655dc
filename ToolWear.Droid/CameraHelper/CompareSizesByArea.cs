/*
 * Orders Android sizes by pixel area for Java sorting and min/max searches; for example, 640x480
 * against 800x600 compares 307200 with 480000 and returns -1.
 */
namespace ToolWear.Droid.CameraHelper
{
	using System;

	using Android.Hardware.Camera2;
	using Android.Util;
	using Camera = Android.Hardware.Camera2;
	using Java.Util;
	using Java.Lang;

	public class CompareSizesByArea : Java.Lang.Object, IComparator
	{
		public int Compare(Java.Lang.Object lhs, Java.Lang.Object rhs)
		{
			// We cast here to ensure the multiplications won't overflow
			Android.Util.Size lhsSize = (Android.Util.Size)lhs;
			Android.Util.Size rhsSize = (Android.Util.Size)rhs;
			return Long.Signum((long)lhsSize.Width * lhsSize.Height -
					(long)rhsSize.Width * rhsSize.Height);
		}
	}
}
