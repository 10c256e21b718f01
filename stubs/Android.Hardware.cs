// Stand-in for the Android host: the sensors and the one camera of Mono.Android that
// src/Millipede/Droid calls. The host delivers sensor readings and camera frames.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Hardware
{
    public enum SensorType
    {
        Accelerometer = 1,
    }

    public enum SensorDelay
    {
        Fastest = 0,
        Game = 1,
        Ui = 2,
        Normal = 3,
    }

    public enum SensorStatus
    {
        Unreliable = 0,
        AccuracyLow = 1,
        AccuracyMedium = 2,
        AccuracyHigh = 3,
    }

    public class Sensor : Java.Lang.Object
    {
        internal Sensor(SensorType type)
        {
            Type = type;
        }

        public SensorType Type { get; private set; }
    }

    public class SensorEvent : Java.Lang.Object
    {
        public SensorEvent(Sensor sensor, IList<float> values)
        {
            Sensor = sensor;
            Values = values;
        }

        public Sensor Sensor { get; private set; }

        public IList<float> Values { get; private set; }
    }

    public interface ISensorEventListener : Android.Runtime.IJavaObject
    {
        void OnAccuracyChanged(Sensor sensor, SensorStatus accuracy);
        void OnSensorChanged(SensorEvent e);
    }

    /// <summary>
    /// Keeps its listeners; the host hands readings to them with DeliverReading.
    /// </summary>
    public class SensorManager : Java.Lang.Object
    {
        readonly Dictionary<SensorType, Sensor> sensors = new Dictionary<SensorType, Sensor>();
        readonly List<KeyValuePair<ISensorEventListener, Sensor>> listeners = new List<KeyValuePair<ISensorEventListener, Sensor>>();

        /// <summary>
        /// Always hands back a sensor, made on the first request and reused after that. Android's
        /// GetDefaultSensor gives null when the device has no sensor of that type.
        /// </summary>
        public Sensor GetDefaultSensor(SensorType type)
        {
            lock (sensors)
            {
                if (!sensors.ContainsKey(type))
                    sensors[type] = new Sensor(type);
                return sensors[type];
            }
        }

        /// <summary>
        /// The sampling delay is ignored and true is always returned, whereas Android returns false
        /// when the sensor can't be enabled. Readings arrive only when the host calls
        /// DeliverReading.
        /// </summary>
        public bool RegisterListener(ISensorEventListener listener, Sensor sensor, SensorDelay samplingPeriodUs)
        {
            lock (listeners)
                listeners.Add(new KeyValuePair<ISensorEventListener, Sensor>(listener, sensor));
            return true;
        }

        public void UnregisterListener(ISensorEventListener listener)
        {
            lock (listeners)
                listeners.RemoveAll(l => l.Key == listener);
        }

        public void DeliverReading(SensorType type, params float[] values)
        {
            KeyValuePair<ISensorEventListener, Sensor>[] registered;
            lock (listeners)
                registered = listeners.Where(l => l.Value.Type == type).ToArray();
            foreach (var listener in registered)
                listener.Key.OnSensorChanged(new SensorEvent(listener.Value, values));
        }
    }

    /// <summary>
    /// The device has one camera; its preview texture gets a frame when the host posts one.
    /// </summary>
    public class Camera : Java.Lang.Object
    {
        public class Size : Java.Lang.Object
        {
            internal Size(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; private set; }
            public int Height { get; private set; }
        }

        public class Parameters : Java.Lang.Object
        {
            public Size PreferredPreviewSizeForVideo { get; } = new Size(640, 480);

            public Size PreviewSize { get; private set; } = new Size(640, 480);

            public void SetPreviewSize(int width, int height)
            {
                PreviewSize = new Size(width, height);
            }
        }

        Parameters parameters = new Parameters();

        public static int NumberOfCameras
        {
            get { return 1; }
        }

        public static Camera LastOpened { get; private set; }

        public static Camera Open(int cameraId)
        {
            if (cameraId != 0)
                throw new ArgumentOutOfRangeException("cameraId");
            return LastOpened = new Camera();
        }

        /// <summary>
        /// Returns the same object on every call, so changes to it take effect without
        /// SetParameters. Android's GetParameters gives a fresh copy each time.
        /// </summary>
        public Parameters GetParameters()
        {
            return parameters;
        }

        public void SetParameters(Parameters @params)
        {
            parameters = @params;
        }

        public Android.Graphics.SurfaceTexture PreviewTexture { get; private set; }

        bool Previewing;

        public void SetPreviewTexture(Android.Graphics.SurfaceTexture surfaceTexture)
        {
            PreviewTexture = surfaceTexture;
        }

        public void StartPreview()
        {
            Previewing = true;
        }

        public void StopPreview()
        {
            Previewing = false;
        }

        public void Release()
        {
            Previewing = false;
            PreviewTexture = null;
        }

        /// <summary>
        /// The host's part: the camera produces a preview frame.
        /// </summary>
        public void PostPreviewFrame()
        {
            if (Previewing && PreviewTexture != null)
                PreviewTexture.PostFrame();
        }
    }
}
