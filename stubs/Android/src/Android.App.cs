// Stand-in for the Android host: activities, services, the application context and the lifecycle driver.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1,
        FirstUser = 1
    }

    public class Application : Content.Context
    {
        // The application context of the process.
        public static Content.Context Context { get; } = new Application();
    }

    public class Activity : Content.Context
    {
        View content;

        public Intent Intent { get; set; }

        public string Title { get; set; }

        public Window Window { get; } = new Window();

        public LayoutInflater LayoutInflater { get; } = new LayoutInflater();

        public bool IsFinishing { get; private set; }

        // Host-facing: what SetResult gave (Canceled until then).
        public Result ResultCode { get; private set; }
        public Intent ResultData { get; private set; }

        public void SetContentView(int layoutResID)
        {
            content = LayoutInflater.Inflate(layoutResID, null, false);
        }

        // Null for an id the content lacks.
        public T FindViewById<T>(int id) where T : View => content?.FindViewById<T>(id);

        public void SetResult(Result resultCode) => SetResult(resultCode, null);

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        public virtual void Finish()
        {
            // Finish only sets IsFinishing. Unlike Android, no onPause, onStop or onDestroy
            // follows.
            IsFinishing = true;
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnResume()
        {
        }

        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        internal void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);

        internal void PerformResume() => OnResume();
    }

    // Host-facing: runs an activity's lifecycle calls.
    public class Instrumentation : Java.Lang.Object
    {
        public virtual void CallActivityOnCreate(Activity activity, Bundle icicle) => activity.PerformCreate(icicle);

        public virtual void CallActivityOnResume(Activity activity) => activity.PerformResume();
    }

    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 0x08000000,
        Immutable = 0x04000000
    }

    public sealed class PendingIntent : Java.Lang.Object
    {
        PendingIntent(Intent intent)
        {
            Intent = intent;
        }

        internal Intent Intent { get; }

        /// <summary>
        /// The context, requestCode and flags are ignored, and every call makes a new
        /// PendingIntent. Android may instead return an existing one that matches.
        /// </summary>
        public static PendingIntent GetActivity(Content.Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new PendingIntent(intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public string Icon { get; set; }
        public string RoundIcon { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
    }

    [Flags]
    public enum StartCommandFlags
    {
        Redelivery = 1,
        Retry = 2
    }

    public enum StartCommandResult
    {
        StickyCompatibility = 0,
        Sticky = 1,
        NotSticky = 2,
        RedeliverIntent = 3
    }

    public abstract class Service : Content.Context
    {
        // The started services of the process, one per type.
        static readonly Dictionary<Type, Service> started = new Dictionary<Type, Service>();

        int lastStartId;

        public virtual void OnCreate()
        {
        }

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) =>
            StartCommandResult.Sticky;

        public abstract IBinder OnBind(Intent intent);

        public virtual void OnDestroy()
        {
        }

        // Created and OnCreate'd on the first start, OnStartCommand on every start.
        internal static void Start(Intent intent)
        {
            Type type = intent.Component ?? throw new ArgumentException("Service Intent must be explicit");
            lock (started)
            {
                if (!started.TryGetValue(type, out Service service))
                {
                    service = (Service)Activator.CreateInstance(type);
                    started[type] = service;
                    service.OnCreate();
                }
                // OnCreate and OnStartCommand run at once on the caller's thread, and the returned
                // StartCommandResult is ignored. Android runs them later on the main thread.
                service.OnStartCommand(intent, 0, ++service.lastStartId);
            }
        }

        internal static bool Stop(Intent intent)
        {
            Service service;
            lock (started)
            {
                if (!started.Remove(intent.Component, out service))
                {
                    return false;
                }
            }
            service.OnDestroy();
            return true;
        }
    }
}
