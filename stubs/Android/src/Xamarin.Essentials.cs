// Stand-in for the Android host: the platform side of Xamarin.Essentials (app info, main thread).
using System;
using Android;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        // From the app manifest: package and android:versionName.
        public static string PackageName => AppPackage.PackageName;

        public static string VersionString => AppPackage.VersionName;
    }

    public static class MainThread
    {
        // There is no UI thread here: the action runs at once.
        public static void BeginInvokeOnMainThread(Action action) => action();
    }
}
