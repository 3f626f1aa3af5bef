// Stand-in for the Android host: the platform side of Acr.UserDialogs; toasts are recorded.
using System;
using System.Collections.Concurrent;
using Android.App;
using Color = System.Drawing.Color;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        IDisposable Toast(ToastConfig cfg);
    }

    public static class UserDialogs
    {
        static IUserDialogs instance;

        // Host-facing: every toast shown, in order; the host may clear it.
        public static ConcurrentQueue<ToastConfig> Toasts { get; } = new ConcurrentQueue<ToastConfig>();

        public static void Init(Activity activity) => instance = new UserDialogsImpl();

        public static IUserDialogs Instance
        {
            get => instance ?? throw new ArgumentException("In android, you must call UserDialogs.Init(Activity) from your first activity");
            set => instance = value;
        }

        sealed class UserDialogsImpl : IUserDialogs, IDisposable
        {
            public IDisposable Toast(ToastConfig cfg)
            {
                // This stub only queues the toast and never shows it, and the returned disposable
                // does nothing. Acr.UserDialogs shows each toast on screen.
                Toasts.Enqueue(cfg);
                return this;
            }

            public void Dispose()
            {
            }
        }
    }

    public class ToastConfig
    {
        public ToastConfig(string message)
        {
            Message = message;
        }

        public string Message { get; set; }

        public TimeSpan Duration { get; set; } = TimeSpan.FromSeconds(2.5);

        public Color? MessageTextColor { get; set; }

        public Color? BackgroundColor { get; set; }

        public ToastConfig SetDuration(int millis)
        {
            Duration = TimeSpan.FromMilliseconds(millis);
            return this;
        }

        public ToastConfig SetMessageTextColor(Color color)
        {
            MessageTextColor = color;
            return this;
        }

        public ToastConfig SetBackgroundColor(Color color)
        {
            BackgroundColor = color;
            return this;
        }
    }
}
