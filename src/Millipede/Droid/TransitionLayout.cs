/*
 * A LinearLayout that exposes its position as a fraction of its own size, through getters and
 * setters exported to Java. Property animators can then animate "xFraction" and "yFraction" by
 * name. For example, setting yFraction to 1.0 on a layout 500 pixels tall moves it to y = 500.
 */
using Android.Content;
using Android.Util;
using Android.Widget;

namespace Millipede.Droid
{
    /// <summary>
    /// Gives the class a fixed Java name, so Java code and layouts can refer to it.
    /// </summary>
    [global::Android.Runtime.Register("com.millipede.TransitionLayout")]
    public class TransitionLayout : LinearLayout
    {
        public TransitionLayout(Context context)
            : base(context)
        {
        }

        public TransitionLayout(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);
        }

        [Java.Interop.Export("getYFraction")]
        public float getYFraction()
        {
            var height = this.Height;

            // While Height is still 0, this float division returns infinity or NaN rather than
            // throwing.
            return this.GetY() / height;
        }

        [Java.Interop.Export("setYFraction")]
        public void setYFraction(float yFraction)
        {
            var height = this.Height;

            var yOffset = yFraction * height;
            this.SetY(yOffset);
        }

        [Java.Interop.Export("getXFraction")]
        public float getXFraction()
        {
            var width = this.Width;

            return this.GetX() / width;
        }

        [Java.Interop.Export("setXFraction")]
        public void setXFraction(float xFraction)
        {
            var width = this.Width;

            var xOffset = xFraction * width;
            this.SetX(xOffset);
        }
    }
}
