/*
 * Reports interface orientation changes as events. The current orientation is computed from the
 * display rotation and the device's natural orientation, which is inferred from the window size. A
 * device orientation listener is enabled only while something listens for the orientation-changed
 * event. On each callback it recomputes the orientation and defers an event only when the value
 * differs from the last one reported. Listener-set changes from the dispatcher drive StartTracking
 * and StopTracking, and a started flag keeps them paired.
 */
using System;

using OpenTK;

using Millipede.Core;
using Android.Hardware;
using Android.Runtime;
using Android.Views;

namespace Millipede.Droid
{
    public class Orientation: Java.Lang.Object
	{
        IWindowManager windowManager;
        OrientationEventListenerWrapper orientationListener;

        /// <summary>
        /// Last orientation reported, used to drop callbacks that do not change it.
        /// </summary>
        InterfaceOrient.Orientations currentOrientation = InterfaceOrient.Orientations.Unknown;
        Millipede.Core.EventHandler eventHandler;

		public Orientation()
		{
            windowManager = global::Android.App.Application.Context.GetSystemService(global::Android.Content.Context.WindowService).JavaCast<Android.Views.IWindowManager>();
            // Seeded at construction, so the first callback fires an event only if the orientation
            // really differs.
            currentOrientation = GetInterfaceOrientation();

            orientationListener = new OrientationEventListenerWrapper(Android.App.Application.Context, SensorDelay.Ui, new OrientationEventListenerWrapper.OnOrientationChangedDelegate(
                (orientation) =>
                    {
						// The sensor angle passed in is ignored; only the display's rotation
						// decides the result.
						InterfaceOrient.Orientations checkOrientation = GetInterfaceOrientation();
                        if (currentOrientation != checkOrientation)
                        {
                            
                            currentOrientation = checkOrientation;
                            EventDispatch.SharedInstance().Defer(OrientationData.OrientationChanged, new OrientationData() { orientation = checkOrientation });

                        }


                    }
				
                )
			);

            // The listener starts disabled and is enabled only once someone listens for
            // orientation events.
            orientationListener.Disable();

			eventHandler = new Millipede.Core.EventHandler(null);
			eventHandler.Listen<ListenerEventData>(EventDispatchCore.EventNameListenersChanged, this.OnListenersChanged);
		}

        public InterfaceOrient.Orientations InterfaceOrientation
        {
            get
            {

                // Recomputed on each read rather than taken from currentOrientation, so it stays
                // correct even while tracking is stopped.
                return this.GetInterfaceOrientation();
                
            }
        }

		private void OnListenersChanged(ListenerEventData listenerEventData)
		{
			if (EventDispatch.SharedInstance().HasListener(OrientationData.OrientationChanged))
			{
                StartTracking();
			}
			else
			{
                StopTracking();
			}
		}

        bool started = false;
        void StartTracking()
		{
            if (started)
                return;

            started = true;

            // started becomes true even when the device cannot detect orientation, so no retry
            // happens until a stop resets it.
            if (orientationListener.CanDetectOrientation())
            {
                orientationListener.Enable();
            }
		}

        void StopTracking()
		{

            if (!started)
                return;

			started = false;

            orientationListener.Disable();
		}

        InterfaceOrient.Orientations GetInterfaceOrientation()
        {

            InterfaceOrient.Orientations interfaceOrientation = InterfaceOrient.Orientations.Unknown;

            // Square displays are handled like natural portrait in every case below.
            Android.Content.Res.Orientation naturalOrientation = GetNaturalOrientation();


            // A natural-portrait phone at Rotation90 yields UpsideUp|Landscape and at Rotation270
            // UpsideDown|Landscape. A natural-landscape tablet at Rotation90 yields
            // UpsideUp|Portrait. Any other rotation value leaves Unknown.
            switch (windowManager.DefaultDisplay.Rotation)
            {
                // Natural Portrait
                case SurfaceOrientation.Rotation0:

                    if (naturalOrientation == Android.Content.Res.Orientation.Portrait || naturalOrientation == Android.Content.Res.Orientation.Square)
                    {
                        interfaceOrientation = InterfaceOrient.Orientations.UpsideUp | InterfaceOrient.Orientations.Portrait;
                    }
                    else if (naturalOrientation == Android.Content.Res.Orientation.Landscape)
                    {
                        interfaceOrientation = InterfaceOrient.Orientations.UpsideUp | InterfaceOrient.Orientations.Landscape;
                    }
                    break;

                // 12am to 6am... actually = To the right natural portrait
                case SurfaceOrientation.Rotation90:

                    if (naturalOrientation == Android.Content.Res.Orientation.Portrait || naturalOrientation == Android.Content.Res.Orientation.Square)
                    {
                        interfaceOrientation = InterfaceOrient.Orientations.UpsideUp | InterfaceOrient.Orientations.Landscape;
                    }
                    else if (naturalOrientation == Android.Content.Res.Orientation.Landscape)
                    {
                        interfaceOrientation = InterfaceOrient.Orientations.UpsideUp | InterfaceOrient.Orientations.Portrait;
                    }
                    break;
                // 6am to 12pm... actually = Upside Down natural portrait
                case SurfaceOrientation.Rotation180:

                    if (naturalOrientation == Android.Content.Res.Orientation.Portrait || naturalOrientation == Android.Content.Res.Orientation.Square)
                    {
                        interfaceOrientation = InterfaceOrient.Orientations.UpsideDown | InterfaceOrient.Orientations.Portrait;
                    }
                    else if (naturalOrientation == Android.Content.Res.Orientation.Landscape)
                    {
                        interfaceOrientation = InterfaceOrient.Orientations.UpsideDown | InterfaceOrient.Orientations.Landscape;
                    }


                    break;
                case SurfaceOrientation.Rotation270:

                    if (naturalOrientation == Android.Content.Res.Orientation.Portrait || naturalOrientation == Android.Content.Res.Orientation.Square)
                    {
                        interfaceOrientation = InterfaceOrient.Orientations.UpsideDown | InterfaceOrient.Orientations.Landscape;
                    }
                    else if (naturalOrientation == Android.Content.Res.Orientation.Landscape)
                    {
                        interfaceOrientation = InterfaceOrient.Orientations.UpsideDown | InterfaceOrient.Orientations.Portrait;
                    }
                    break;
            }



            return interfaceOrientation;

        }

        /// <summary>
        /// Reads the current display size and calls it landscape when it is wider than tall at
        /// rotation 0 or 180, or taller than wide at 90 or 270.
        /// </summary>
        private Android.Content.Res.Orientation GetNaturalOrientation()
        {
            Android.Graphics.Point outPoint = new Android.Graphics.Point(0, 0);
            // The size reflects the current rotation, which is why the check below compares it
            // against the rotation.
            windowManager.DefaultDisplay.GetSize(outPoint);

            int width = outPoint.X;
            int height = outPoint.Y;



            if (width == height)
            {
                return Android.Content.Res.Orientation.Square;
            }
            else
            {
                // Example: 1920×1080 at Rotation90 gives true for wider and false for the 0/180
                // test, so they differ and the result is Portrait. The same size at Rotation0
                // matches, so the result is Landscape.
                if ((width > height) == ((windowManager.DefaultDisplay.Rotation != SurfaceOrientation.Rotation90) && (windowManager.DefaultDisplay.Rotation != SurfaceOrientation.Rotation270)))
                {
                    // if device width is greater than height, turned back to rotation 0, the
                    // natural orientation is landscape.
                    return Android.Content.Res.Orientation.Landscape;
                }
                else
                {
                    // else the natural orientation is portrait.
                    return Android.Content.Res.Orientation.Portrait;
                }
            }

        }

        /// <summary>
        /// Stops listening for listener changes and disables the orientation listener.
        /// </summary>
        public new virtual void Dispose()
        {
            if (eventHandler != null)
            {
                eventHandler.Dispose();
                eventHandler = null;
            }
            // A second call finds eventHandler null and started false, so it does nothing.
            StopTracking();
        }

      




    }
}
