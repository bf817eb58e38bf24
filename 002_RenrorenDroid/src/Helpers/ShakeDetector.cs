/*
 * Sensor listener that reports a shake when the movement's total force goes past a g threshold,
 * and counts shakes that follow each other closely.
 */
using Android.Hardware;
using Android.Runtime;
using Java.Lang;

namespace Renroren.Droid.Helpers
{
    public class ShakeDetector : Java.Lang.Object, ISensorEventListener
    {
        /// <summary>
        /// A reading counts only when its force, measured in multiples of Earth gravity, is above
        /// 2.7; a device at rest is near 1.
        /// </summary>
        private const float ShakeThresholdGravity = 2.7f;
        /// <summary>
        /// Readings within 500 ms of the last counted shake are ignored, so one shake is not
        /// counted several times.
        /// </summary>
        private const int ShakeSlopTimeMilliseconds = 500;
        /// <summary>
        /// A gap of more than 3000 ms since the last counted shake starts the count again.
        /// </summary>
        private const int ShakeCountResetTimeMilliseconds = 3000;

        long _shakeTimestamp;
        int _shakeCount;

        public event OnShakeHandler Shaken;

        public void OnAccuracyChanged(Sensor sensor, [GeneratedEnum] SensorStatus accuracy)
        {
        }

        public void OnSensorChanged(SensorEvent e)
        {
            float gX = e.Values[0];
            float gY = e.Values[1];
            float gZ = e.Values[2];

            // Calculate the gForce on the three axis.
            float x = gX / SensorManager.GravityEarth;
            float y = gY / SensorManager.GravityEarth;
            float z = gZ / SensorManager.GravityEarth;

            // Ignore movements whose overall gForce stays within the threshold
            if (Java.Lang.Math.Sqrt(x * x + y * y + z * z) <= ShakeThresholdGravity)
            {
                return;
            }

            long now = JavaSystem.CurrentTimeMillis();

            if (_shakeTimestamp + ShakeSlopTimeMilliseconds > now)
            {
                return;
            }

            // Example: counted shakes at 0, 800 and 1600 ms give counts 1, 2 and 3; the next at
            // 5000 ms resets the count and reports 1.
            if (_shakeTimestamp + ShakeCountResetTimeMilliseconds < now)
            {
                _shakeCount = 0;
            }

            _shakeTimestamp = now;
            ++_shakeCount;

            // Subscribers receive the running count, so they can require several shakes in a row.
            Shaken?.Invoke(this, _shakeCount);
        }

        public delegate void OnShakeHandler(object sender, int shakeCount);
    }
}
