// Stand-in for the Android host: Context, Intent and the content-side types (PM, Res, Manifest).
using System;
using System.Collections.Generic;
using System.IO;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.OS;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string VibratorService = "vibrator";

        static readonly Vibrator vibrator = new Vibrator();
        static readonly Resources resources = new Resources();

        public virtual Context BaseContext => this;

        public virtual Resources Resources => resources;

        /// <summary>
        /// Only the vibrator name gives a service here, and every other name gives null. Android
        /// returns services for many other names.
        /// </summary>
        public virtual Java.Lang.Object GetSystemService(string name) => name == VibratorService ? vibrator : null;

        // Granted when the app manifest declares the permission.
        public virtual Permission CheckCallingOrSelfPermission(string permission) =>
            AppPackage.UsesPermission(permission) ? Permission.Granted : Permission.Denied;

        public Drawable GetDrawable(int id) =>
            new Drawable(AppPackage.Name("Drawable", id) ?? throw new Resources.NotFoundException(id));

        /// <summary>
        /// The service is created and started inside this call. Android does this after the call
        /// returns, on the main thread.
        /// </summary>
        public virtual void StartService(Intent service) => Service.Start(service);

        // Host-facing: stops a started service (OnDestroy); false when it was not running.
        public virtual bool StopService(Intent service) => Service.Stop(service);
    }

    [Flags]
    public enum ActivityFlags
    {
        SingleTop = 0x20000000
    }

    public class Intent : Java.Lang.Object
    {
        readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent()
        {
        }

        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        // The class the intent names (activity or service).
        internal Type Component { get; }

        public ActivityFlags Flags { get; set; }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, bool value) => Put(name, value);
        public Intent PutExtra(string name, int value) => Put(name, value);
        public Intent PutExtra(string name, byte[] value) => Put(name, value);
        public Intent PutExtra(string name, IParcelable[] value) => Put(name, value);

        Intent Put(string name, object value)
        {
            extras[name] = value;
            return this;
        }

        // As on Android, an extra of another type reads as the default.
        public string GetStringExtra(string name) => Get(name) as string;
        public bool GetBooleanExtra(string name, bool defaultValue) => Get(name) is bool value ? value : defaultValue;
        public int GetIntExtra(string name, int defaultValue) => Get(name) is int value ? value : defaultValue;
        public byte[] GetByteArrayExtra(string name) => Get(name) as byte[];
        public IParcelable[] GetParcelableArrayExtra(string name) => Get(name) as IParcelable[];

        object Get(string name) => extras.TryGetValue(name, out object value) ? value : null;

        // A copy of the extras; null when there are none.
        public Bundle Extras => extras.Count == 0 ? null : new Bundle(extras);
    }

    public class IntentFilter : Java.Lang.Object
    {
        public IntentFilter(string action)
        {
            Action = action;
        }

        internal string Action { get; }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }
}

namespace Android.Content.Res
{
    public class ColorStateList : Java.Lang.Object
    {
        readonly int[][] states;

        public ColorStateList(int[][] states, int[] colors)
        {
            this.states = states;
            Colors = colors;
        }

        // Host-facing: the colours, one per state set.
        public int[] Colors { get; }

        // The colour of the first empty state set, else the first colour.
        public int DefaultColor => Colors[Math.Max(0, Array.FindIndex(states, s => s.Length == 0))];
    }

    public class Resources : Java.Lang.Object
    {
        public virtual Stream OpenRawResource(int id) => AppPackage.OpenRaw(id);

        public class NotFoundException : Exception
        {
            public NotFoundException(int id) : base($"Resource ID #0x{id:x}")
            {
            }
        }
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string Nfc = "android.permission.NFC";
        }
    }
}
