/*
 * Adapts Android's OrientationEventListener to a plain delegate, so callers receive orientation
 * readings without subclassing.
 */
using Android.Content;
using Android.Hardware;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;

using Java.Lang;

namespace Millipede.Droid
{
	public class OrientationEventListenerWrapper : OrientationEventListener
	{
		public delegate void OnOrientationChangedDelegate(int orientation);

		private OnOrientationChangedDelegate del;

		public OrientationEventListenerWrapper (Context context, [GeneratedEnum] SensorDelay rate, OnOrientationChangedDelegate del) : base (context, rate)
		{
			this.del = del;
		}

		public override void OnOrientationChanged(int orientation)
		{
			// With a null delegate, readings are ignored.
			if (del != null) {
				del (orientation);
			}
		}
	}
}
