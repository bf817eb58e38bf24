// Stand-in for Mono.Android (Android.Hardware): the device's sensor manager. Listeners registered for a sensor get
// the events a test pushes with Device.PushSensorEvent(SensorType, values) (test hook).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Runtime;

namespace Android.Hardware
{
    public enum SensorType
    {
        Accelerometer = 1,
        MagneticField = 2,
        Gyroscope = 4,
        Light = 5,
        Proximity = 8,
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

    public sealed class Sensor : Java.Lang.Object
    {
        internal Sensor(SensorType type)
        {
            Type = type;
        }

        public SensorType Type { get; }

        public string Name => "Stand-in " + Type;
    }

    public class SensorEvent : Java.Lang.Object
    {
        internal SensorEvent(Sensor sensor, IList<float> values)
        {
            Sensor = sensor;
            Values = values;
            // The clock here is wall-clock UTC in nanoseconds counted from the year 1; Android's
            // event timestamps use a different time base.
            Timestamp = DateTime.UtcNow.Ticks * 100;
        }

        public Sensor Sensor { get; }

        public IList<float> Values { get; }

        public long Timestamp { get; }

        /// <summary>
        /// Always high in this stub, and OnAccuracyChanged is never called.
        /// </summary>
        public SensorStatus Accuracy => SensorStatus.AccuracyHigh;
    }

    public interface ISensorEventListener : IJavaObject
    {
        void OnAccuracyChanged(Sensor sensor, [GeneratedEnum] SensorStatus accuracy);

        void OnSensorChanged(SensorEvent e);
    }

    public class SensorManager : Java.Lang.Object
    {
        public const float GravityEarth = 9.80665f;

        private readonly Dictionary<SensorType, Sensor> _sensors = new Dictionary<SensorType, Sensor>();
        private readonly List<(ISensorEventListener Listener, Sensor Sensor)> _registrations = new List<(ISensorEventListener, Sensor)>();

        internal SensorManager()
        {
        }

        /// <summary>
        /// A sensor is created for any type asked for; Android returns null when the device has no
        /// sensor of that type.
        /// </summary>
        public Sensor GetDefaultSensor(SensorType type)
        {
            lock (_sensors)
            {
                if (!_sensors.TryGetValue(type, out var sensor))
                {
                    sensor = new Sensor(type);
                    _sensors[type] = sensor;
                }

                return sensor;
            }
        }

        /// <summary>
        /// The sampling delay is ignored; events arrive only when a test pushes them.
        /// </summary>
        public bool RegisterListener(ISensorEventListener listener, Sensor sensor, SensorDelay samplingPeriodUs)
        {
            if (listener == null || sensor == null)
            {
                return false;
            }

            lock (_registrations)
            {
                if (!_registrations.Contains((listener, sensor)))
                {
                    _registrations.Add((listener, sensor));
                }
            }

            return true;
        }

        public void UnregisterListener(ISensorEventListener listener)
        {
            lock (_registrations)
            {
                _registrations.RemoveAll(r => r.Listener == listener);
            }
        }

        public void UnregisterListener(ISensorEventListener listener, Sensor sensor)
        {
            lock (_registrations)
            {
                _registrations.Remove((listener, sensor));
            }
        }

        // Stand-in: how many listeners are registered for a sensor type.
        public int ListenerCount(SensorType type)
        {
            lock (_registrations)
            {
                return _registrations.Count(r => r.Sensor.Type == type);
            }
        }

        internal void Deliver(SensorType type, float[] values)
        {
            List<(ISensorEventListener Listener, Sensor Sensor)> targets;
            lock (_registrations)
            {
                targets = _registrations.Where(r => r.Sensor.Type == type).ToList();
            }

            foreach (var (listener, sensor) in targets)
            {
                listener.OnSensorChanged(new SensorEvent(sensor, (float[])values.Clone()));
            }
        }
    }
}
