/*
 * Turns touch events from a TouchArea into gesture events: Begin on touch down, Drag once movement
 * passes a tolerance, Tap when a release is quick and near its start, End on release, and Cancel
 * on cancel. Setting TouchArea moves the four event subscriptions from the old area to the new
 * one. Instances are built through Create, which adds them under a parent node. Touch down records
 * the start position and resets the accumulated movement and drag state that the move handler
 * reads. Disabling the handler resets that state, so moves are ignored until the next touch down.
 */
using System;
using System.Drawing;

namespace Millipede.Core
{
    public class GestureHandler : AppNode
    {
#region Public Delegates

        public delegate void GestureHandlerDelegate(GestureHandler gestureHandler, PointF point);

#endregion

#region Private Members

        private TouchArea touchArea;

        private PointF touchDownPosition;

        private PointF touchAccumulativeMove;

        private float dragTolleranceMinDistance;

        private float dragTolleranceMinDistanceSquared;

        private bool dragStarted;

        /// <summary>
        /// Sentinel coordinates that mark "no active touch" after Enabled is set to false.
        /// </summary>
        private PointF PointFReset = new PointF(float.MinValue, float.MinValue);

        private bool enabled = true;

#endregion

#region Constructors

        /// <summary>
        /// Defaults: a tap must last under 0.5 time units and end within 20 units of where it
        /// started. The drag tolerance starts at 0, so any nonzero movement starts a drag.
        /// </summary>
        private GestureHandler()
        {
            TapTolleranceMaxDuration = 0.5;
            TapTolleranceMaxDistance = 20f;
        }

        private GestureHandler(TouchArea touchArea)
            : this()
        {
            TouchArea = touchArea;
        }

#endregion

#region Events

        public event GestureHandlerDelegate Begin;

        public event GestureHandlerDelegate Tap;

        public event GestureHandlerDelegate Drag;

        public event GestureHandlerDelegate End;

        public event GestureHandlerDelegate Cancel;

#endregion

#region Factory

        public static GestureHandler Create(AppNode parent, TouchArea touchArea)
        {
            GestureHandler gestureHandler = new GestureHandler(touchArea);
            parent.Add(gestureHandler);

            return gestureHandler;
        }

#endregion

#region Overrides

        /// <summary>
        /// Setting TouchArea to null unsubscribes from the area's events. Only the Tap and Drag
        /// handlers are cleared before base disposal.
        /// </summary>
        public override void Dispose()
        {
            TouchArea = null;
            Tap = null;
            Drag = null;

            base.Dispose();
        }

#endregion

#region Touch methods

        private void HandleOnTouchDown(TouchArea touchArea)
        {
			if (!enabled)
			    return;

            // With no touch position available, GetValueOrDefault gives (0,0).
            touchDownPosition = touchArea.TouchPosition.GetValueOrDefault();
            touchAccumulativeMove = PointF.Empty;
            dragStarted = false;

            if (Begin != null)
            {
                Begin(this, touchDownPosition);
            }
        }

        private void HandleOnTouchMove(TouchArea touchArea)
        {
			if (!enabled || touchDownPosition == PointFReset)
			    return;

            PointF moveDist = touchArea.MoveDistance.GetValueOrDefault();
            // Absolute per-axis movement is summed, so back-and-forth motion still counts. Moves
            // of +5 and then -5 in X add 10 here while the net drag distance stays 0.
            touchAccumulativeMove.X += Math.Abs(moveDist.X);
            touchAccumulativeMove.Y += Math.Abs(moveDist.Y);

            if (Drag != null)
            {
                // if we haven't started yet, check to see if we exceed our tollerance and now can
                if (!dragStarted)
                {
                    // Both the net displacement and the total path must exceed the tolerance, and
                    // squared lengths are compared to avoid a square root. With a tolerance of 10
                    // (squared 100), a net drag of (6,8) has squared length 100, which is not
                    // greater than 100, so the drag has not started yet.
                    if (MilliMath.LengthSquared(touchArea.DragDistance.GetValueOrDefault()) >
                        dragTolleranceMinDistanceSquared
                        && MilliMath.LengthSquared(touchAccumulativeMove) > dragTolleranceMinDistanceSquared)
                    {
                        dragStarted = true;
                    }
                }

                // if we have been dragging, continue :)
                if (dragStarted)
                {
                    Drag(this, touchArea.TouchPosition.GetValueOrDefault());
                }
            }
        }

        /// <summary>
        /// Tap depends only on duration and on the distance from the area's start position to the
        /// release position, not on whether a drag started. Tap reports the recorded touch-down
        /// position, while End reports the release position.
        /// </summary>
        private void HandleOnTouchUp(TouchArea touchArea)
        {
            if (!enabled) return;

            // check if we are in the tollerance for our start to finish duration
            double tapDuration = touchArea.TouchTime - touchArea.TouchStartTime;

            // and our start to finish distance
            float tapDist = MilliMath.Distance(touchArea.TouchStartPosition.GetValueOrDefault(),
                touchArea.TouchPosition.GetValueOrDefault());

            // in both cases, if we are within our tollerance, then dispatch the tap!
            if (Tap != null && tapDuration < TapTolleranceMaxDuration && tapDist < TapTolleranceMaxDistance)
            {
                Tap(this, touchDownPosition);
            }

            // if we have any end handler, dispatch it
            if (End != null)
            {
                End(this, touchArea.TouchPosition.GetValueOrDefault());
            }
        }

        private void HandleOnTouchCancel(TouchArea touchArea)
        {
            if (!enabled) return;

            if (Cancel != null)
            {
                Cancel(this, touchDownPosition);
            }
        }

#endregion

#region Properties

        public bool Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                enabled = value;

                // Resetting touchDownPosition to the sentinel makes HandleOnTouchMove return early
                // until a new touch down records a real position.
                if (!enabled)
                {
                    // reset any processes underway!
                    touchDownPosition = PointFReset;
                    touchAccumulativeMove = PointF.Empty;
                }
            }
        }

        public TouchArea TouchArea
        {
            get
            {
                return touchArea;
            }
            set
            {
                if (touchArea != null)
                {
                    touchArea.OnTouchCancel -= HandleOnTouchCancel;
                    touchArea.OnTouchDown -= HandleOnTouchDown;
                    touchArea.OnTouchMove -= HandleOnTouchMove;
                    touchArea.OnTouchUp -= HandleOnTouchUp;
                }

                touchArea = value;

                if (touchArea != null)
                {
                    touchArea.OnTouchCancel += HandleOnTouchCancel;
                    touchArea.OnTouchDown += HandleOnTouchDown;
                    touchArea.OnTouchMove += HandleOnTouchMove;
                    touchArea.OnTouchUp += HandleOnTouchUp;
                }
            }
        }

        public PointF TouchDownPosition
        {
            get { return touchDownPosition; }
        }

        public double TapTolleranceMaxDuration { get; set; }

        public float TapTolleranceMaxDistance { get; set; }

        public float DragTolleranceMinDistance
        {
            get
            {
                return dragTolleranceMinDistance;
            }
            set
            {
                dragTolleranceMinDistance = value;
                // The squared value is cached for the move handler's comparison; for example,
                // setting 12 stores 144.
                dragTolleranceMinDistanceSquared = value * value;
            }
        }
#endregion
    }
}
