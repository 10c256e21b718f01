// Stand-in for the Android host: the views, touch events, display and orientation listener of
// Mono.Android that src/Millipede/Droid calls. The host lays views out, sends touches, turns the
// display and reports the device's orientation.
using System;
using System.Collections.Generic;

namespace Android.Views
{
    public enum SurfaceOrientation
    {
        Rotation0 = 0,
        Rotation90 = 1,
        Rotation180 = 2,
        Rotation270 = 3,
    }

    public class Display : Java.Lang.Object
    {
        public SurfaceOrientation Rotation { get; set; }

        /// <summary>
        /// Fixed at 1920 by 1080 until the host sets them. On Android the size comes from the
        /// device's screen.
        /// </summary>
        public int Width { get; set; } = 1920;

        public int Height { get; set; } = 1080;

        public void GetSize(Android.Graphics.Point outSize)
        {
            outSize.X = Width;
            outSize.Y = Height;
        }
    }

    public interface IWindowManager : Android.Runtime.IJavaObject
    {
        Display DefaultDisplay { get; }
    }

    /// <summary>
    /// One display.
    /// </summary>
    public class WindowManager : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay { get; } = new Display();
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
        Outside = 4,
        PointerDown = 5,
        PointerUp = 6,
        Mask = 255,
        PointerIndexMask = 65280,
    }

    /// <summary>
    /// A touch of one or more pointers, each with its id and place.
    /// </summary>
    public class MotionEvent : Java.Lang.Object
    {
        public class PointerCoords
        {
            public float X { get; set; }

            public float Y { get; set; }
        }

        MotionEventActions action;
        int[] pointerIds;
        PointerCoords[] pointerCoords;

        /// <summary>
        /// One pointer, id 0.
        /// </summary>
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState)
        {
            return Obtain(downTime, eventTime, action, 1, new[] { 0 }, new[] { new PointerCoords { X = x, Y = y } }, metaState, 1, 1, 0, 0, 0, 0);
        }

        /// <summary>
        /// Only the action, pointers and event time are kept. Android also records the down time,
        /// meta state, precision, device, edge flags, source and flags.
        /// </summary>
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, int pointerCount, int[] pointerIds, PointerCoords[] pointerCoords, int metaState, float xPrecision, float yPrecision, int deviceId, int edgeFlags, int source, int flags)
        {
            return new MotionEvent { action = action, PointerCount = pointerCount, pointerIds = pointerIds, pointerCoords = pointerCoords, EventTime = eventTime };
        }

        public MotionEventActions ActionMasked
        {
            get { return action & MotionEventActions.Mask; }
        }

        public int ActionIndex
        {
            get { return (int)(action & MotionEventActions.PointerIndexMask) >> 8; }
        }

        public int PointerCount { get; private set; }

        public long EventTime { get; private set; }

        public float GetX(int pointerIndex)
        {
            return pointerCoords[pointerIndex].X;
        }

        public float GetY(int pointerIndex)
        {
            return pointerCoords[pointerIndex].Y;
        }

        public int GetPointerId(int pointerIndex)
        {
            return pointerIds[pointerIndex];
        }
    }

    public class View : Java.Lang.Object
    {
        float x, y;

        public View(Android.Content.Context context)
        {
        }

        public int Width { get; private set; }

        public int Height { get; private set; }

        /// <summary>
        /// The host's part: gives the view its place and size.
        /// </summary>
        public void Layout(int l, int t, int r, int b)
        {
            int oldw = Width, oldh = Height;
            x = l;
            y = t;
            Width = r - l;
            Height = b - t;
            if (oldw != Width || oldh != Height)
                OnSizeChanged(Width, Height, oldw, oldh);
        }

        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
        }

        public virtual bool OnTouchEvent(MotionEvent e)
        {
            return false;
        }

        public float GetX()
        {
            return x;
        }

        /// <summary>
        /// Stores the position itself, and the next Layout overwrites it. Android's SetX moves the
        /// view through its translation and leaves the layout position as it was.
        /// </summary>
        public void SetX(float x)
        {
            this.x = x;
        }

        public float GetY()
        {
            return y;
        }

        public void SetY(float y)
        {
            this.y = y;
        }
    }

    /// <summary>
    /// Enabled listeners hear the orientation that the host reports.
    /// </summary>
    public abstract class OrientationEventListener : Java.Lang.Object
    {
        static readonly List<OrientationEventListener> enabled = new List<OrientationEventListener>();

        protected OrientationEventListener(Android.Content.Context context, Android.Hardware.SensorDelay rate)
        {
        }

        /// <summary>
        /// Always true here. Android answers false when the device has no sensor that can give its
        /// orientation.
        /// </summary>
        public bool CanDetectOrientation()
        {
            return true;
        }

        public void Enable()
        {
            lock (enabled)
            {
                if (!enabled.Contains(this))
                    enabled.Add(this);
            }
        }

        public void Disable()
        {
            lock (enabled)
                enabled.Remove(this);
        }

        public abstract void OnOrientationChanged(int orientation);

        public static void ReportOrientation(int degrees)
        {
            OrientationEventListener[] listeners;
            lock (enabled)
                listeners = enabled.ToArray();
            foreach (var listener in listeners)
                listener.OnOrientationChanged(degrees);
        }
    }
}

namespace Android.Widget
{
    public class LinearLayout : Android.Views.View
    {
        public LinearLayout(Android.Content.Context context) : base(context)
        {
        }

        public LinearLayout(Android.Content.Context context, Android.Util.IAttributeSet attrs) : base(context)
        {
        }
    }
}
