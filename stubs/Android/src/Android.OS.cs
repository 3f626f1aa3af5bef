// Stand-in for the Android host: Bundle, vibration, build info, external storage and Handler.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Android.OS
{
    public interface IParcelable : Runtime.IJavaObject
    {
    }

    public interface IBinder : Runtime.IJavaObject
    {
    }

    public sealed class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> map;

        public Bundle()
        {
            map = new Dictionary<string, object>();
        }

        internal Bundle(IDictionary<string, object> values)
        {
            map = new Dictionary<string, object>(values);
        }

        public ICollection<string> KeySet() => map.Keys;

        // The value as it was put (string, bool, int, byte[], IParcelable[]); null when absent.
        public object Get(string key) => map.TryGetValue(key, out object value) ? value : null;
    }

    public class Vibrator : Java.Lang.Object
    {
        internal Vibrator()
        {
        }

        // Host-facing: the duration in milliseconds of each vibration, in order.
        public ConcurrentQueue<long> Vibrations { get; } = new ConcurrentQueue<long>();

        public void Vibrate(long milliseconds) => Vibrations.Enqueue(milliseconds);

        public void Vibrate(VibrationEffect vibe) => Vibrations.Enqueue(vibe.Duration);
    }

    public class VibrationEffect : Java.Lang.Object
    {
        public const int DefaultAmplitude = -1;

        VibrationEffect(long milliseconds)
        {
            Duration = milliseconds;
        }

        internal long Duration { get; }

        public static VibrationEffect CreateOneShot(long milliseconds, int amplitude) => new VibrationEffect(milliseconds);
    }

    public enum BuildVersionCodes
    {
        M = 23,
        N = 24,
        O = 26,
        OMr1 = 27,
        P = 28,
        Q = 29
    }

    public static class Build
    {
        public static string Serial => "unknown";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
        }
    }

    public static class Environment
    {
        // EXTERNAL_STORAGE when set (as on Android), else ./sdcard; created if missing.
        public static Java.IO.File ExternalStorageDirectory
        {
            get
            {
                string path = System.Environment.GetEnvironmentVariable("EXTERNAL_STORAGE");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Directory.GetCurrentDirectory(), "sdcard");
                }
                Directory.CreateDirectory(path);
                return new Java.IO.File(path);
            }
        }
    }

    public class Handler : Java.Lang.Object
    {
        // Runs the action on another thread once the delay has passed.
        public bool PostDelayed(Action action, long delayMillis)
        {
            Task.Delay(TimeSpan.FromMilliseconds(delayMillis)).ContinueWith(_ => action(), TaskScheduler.Default);
            return true;
        }
    }
}
