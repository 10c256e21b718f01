/*
 * Turns raw accelerometer readings into game events. It registers with the sensor service only
 * while something listens for the accelerometer-changed event, and OnListenersChanged starts or
 * stops tracking whenever the dispatcher's listener set changes. Each reading is converted to
 * units of g and turned to match the current screen rotation. It is then split into a slowly
 * tracked gravity estimate and the remaining user motion, and all three vectors go to the
 * dispatcher's Defer call. The started flag keeps registration and unregistration paired, so
 * repeated starts or stops do nothing.
 */
using System;
using OpenTK;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Hardware;
using Android.Graphics;
using Android.Content.Res;
using Millipede.Core;

namespace Millipede.Droid
{
    public class Accelerometer: Java.Lang.Object, ISensorEventListener
    {
        SensorManager sensorManager_;
        SensorManager sensorManager { get { if (sensorManager_ == null) sensorManager_ = (SensorManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.SensorService); return sensorManager_; } }
        Sensor accelSensor_;
        Sensor accelSensor { get { if (accelSensor_ == null) accelSensor_ = sensorManager.GetDefaultSensor(SensorType.Accelerometer); return accelSensor_; } }
		IWindowManager windowManager_;
        IWindowManager windowManager { get { if (windowManager_ == null) windowManager_ = Android.App.Application.Context.GetSystemService(Android.Content.Context.WindowService).JavaCast<IWindowManager>(); return windowManager_; } }
		Millipede.Core.EventHandler eventHandler;

        public Accelerometer() : base()
        {

            
            initialise();
        }

		public Accelerometer (IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
			initialise();
		}

        private void initialise() {
			// The handler exists only to hear listener-set changes; it must stay alive for
			// tracking to follow listeners, and Dispose releases it.
			eventHandler = new Millipede.Core.EventHandler(null);
            eventHandler.Listen<ListenerEventData>(EventDispatchCore.EventNameListenersChanged, this.OnListenersChanged);
			
            
        }

		private void OnListenersChanged(ListenerEventData listenerEventData)
		{
			if (EventDispatch.SharedInstance().HasListener(AccelerometerData.AccelerometerChanged))
			{
				StartTracking();
			}
			else
			{
				StopTracking();
			}
		}


		/// <summary>
		/// Guards StartTracking and StopTracking so the sensor is registered at most once and
		/// unregistered only when registered.
		/// </summary>
		bool started = false;

        /// <summary>
        /// Low-pass gravity estimate in g, carried across readings while tracking is active.
        /// </summary>
        Vector3 gravity;

		void StartTracking()
		{
			if (started)
				return;

			started = true;

            // Resetting at each start means the estimate climbs from zero again, so early user
            // values carry nearly the whole reading.
            gravity = new Vector3(0,0,0);

            sensorManager.RegisterListener(this, accelSensor, SensorDelay.Ui);
        }

		void StopTracking()
		{
			if (!started)
				return;

			started = false;

            sensorManager.UnregisterListener(this);
		}

		public void OnAccuracyChanged(Sensor sensor, SensorStatus accuracy)
		{
			// NOP
		}

        public void OnSensorChanged(SensorEvent e)
        {

			// Readings from any other sensor type are dropped before Values is read.
			if (e.Sensor.Type != SensorType.Accelerometer)
				return;

			Vector3 raw = new Vector3(e.Values[0], e.Values[1], e.Values[2]);
            // Android reports acceleration in m/s², so dividing by 9.81 gives g; a device lying
            // flat reads about 1 on its Z axis.
            raw /= 9.81f;


            // Axes are swapped and their signs flipped per screen rotation so game axes follow the
            // turned display.
            switch (windowManager.DefaultDisplay.Rotation)
			{
                case SurfaceOrientation.Rotation0:

					break;
				case SurfaceOrientation.Rotation90:
                    raw = new Vector3(-raw.Y, raw.X, raw.Z);

					break;
                case SurfaceOrientation.Rotation180:
                    raw.X = -raw.X;
                    raw.Y = -raw.Y;
					break;
				case SurfaceOrientation.Rotation270:
                    raw = new Vector3(raw.Y, -raw.X, raw.Z);
					break;

			}




            // Exponential filter: each reading moves the estimate 1% toward the raw value. From
            // zero under a steady 1 g, the first reading gives 0.01, and it takes on the order of
            // a hundred readings to settle.
            gravity *= (1 - 0.01f);
            gravity += raw * 0.01f;


            // Subtracting the slow gravity estimate leaves the fast-changing part, that is, what
            // the user's movement adds.
            Vector3 user = raw - gravity;


            EventDispatch.SharedInstance().Defer(AccelerometerData.AccelerometerChanged, new AccelerometerData()
            {
                gravity = this.gravity,
                user = user,
                total = raw
            }

            );
        }

		/// <summary>
		/// Stops listening for listener changes and removes an active sensor registration.
		/// </summary>
		public new virtual void Dispose()
		{
			if (eventHandler != null)
			{
				eventHandler.Dispose();
				eventHandler = null;
			}
			// The handler is nulled first, so a second Dispose only reaches StopTracking, which
			// returns at once when not started.
			StopTracking();
		}



    }
}
