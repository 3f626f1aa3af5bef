// Stand-in for the Android host: the NFC adapter, tags and NDEF over an in-memory message.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;

namespace Android.Nfc
{
    [Flags]
    public enum NfcReaderFlags
    {
        NfcA = 1
    }

    public sealed class NfcAdapter : Java.Lang.Object
    {
        public const string ActionTagDiscovered = "android.nfc.action.TAG_DISCOVERED";
        public const string ExtraNdefMessages = "android.nfc.extra.NDEF_MESSAGES";
        public const string ExtraTag = "android.nfc.extra.TAG";

        static readonly NfcAdapter adapter = new NfcAdapter();

        NfcAdapter()
        {
        }

        public interface IReaderCallback : Runtime.IJavaObject
        {
            void OnTagDiscovered(Tag tag);
        }

        public static NfcAdapter GetDefaultAdapter(Context context) => adapter;

        public bool IsEnabled => true;

        // Host-facing: the reader-mode callback kept by EnableReaderMode (null when disabled).
        public IReaderCallback ReaderCallback { get; private set; }

        // Host-facing: the activity that enabled foreground dispatch (null when disabled).
        public Activity ForegroundDispatchActivity { get; private set; }

        public void EnableReaderMode(Activity activity, IReaderCallback callback, NfcReaderFlags flags, Bundle extras)
        {
            ReaderCallback = callback;
        }

        public void DisableReaderMode(Activity activity)
        {
            ReaderCallback = null;
        }

        public void EnableForegroundDispatch(Activity activity, PendingIntent intent, IntentFilter[] filters, string[][] techLists)
        {
            ForegroundDispatchActivity = activity;
        }

        public void DisableForegroundDispatch(Activity activity)
        {
            ForegroundDispatchActivity = null;
        }

        // Host-facing: hands the tag to the reader callback on another thread, as Android does; the task
        // ends when all the work the callback started has ended, and faults with an exception that escaped.
        public Task DiscoverTag(Tag tag)
        {
            IReaderCallback callback = ReaderCallback ?? throw new InvalidOperationException("Reader mode is not enabled.");
            var work = new TagWork();
            work.OperationStarted();
            var thread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(work);
                try
                {
                    callback.OnTagDiscovered(tag);
                }
                catch (Exception ex)
                {
                    work.Fail(ex);
                }
                finally
                {
                    work.OperationCompleted();
                }
            });
            thread.IsBackground = true;
            thread.Name = "NFC reader";
            thread.Start();
            return work.Completion;
        }

        // Counts the work of one tag: async void methods (OperationStarted/Completed) and the
        // continuations posted to it, which run on the thread pool under the same context.
        sealed class TagWork : SynchronizationContext
        {
            readonly TaskCompletionSource completion = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            int pending;
            Exception error;

            public Task Completion => completion.Task;

            public override void OperationStarted() => Interlocked.Increment(ref pending);

            public override void OperationCompleted()
            {
                if (Interlocked.Decrement(ref pending) == 0)
                {
                    if (error == null)
                    {
                        completion.TrySetResult();
                    }
                    else
                    {
                        completion.TrySetException(error);
                    }
                }
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                OperationStarted();
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    SynchronizationContext.SetSynchronizationContext(this);
                    try
                    {
                        d(state);
                    }
                    catch (Exception ex)
                    {
                        // async void rethrows its exception through Post
                        Fail(ex);
                    }
                    finally
                    {
                        SynchronizationContext.SetSynchronizationContext(null);
                        OperationCompleted();
                    }
                });
            }

            public override SynchronizationContext CreateCopy() => this;

            internal void Fail(Exception ex) => Interlocked.CompareExchange(ref error, ex, null);
        }
    }

    public sealed class Tag : Java.Lang.Object, IParcelable
    {
        // Host-facing: a tag whose memory holds the message.
        public Tag(NdefMessage message)
        {
            Message = message;
        }

        // Host-facing: the tag's memory; what the app writes replaces it.
        public NdefMessage Message { get; internal set; }
    }

    public sealed class NdefMessage : Java.Lang.Object, IParcelable
    {
        readonly NdefRecord[] records;

        public NdefMessage(params NdefRecord[] records)
        {
            this.records = records;
        }

        public NdefRecord[] GetRecords() => (NdefRecord[])records.Clone();
    }

    public sealed class NdefRecord : Java.Lang.Object, IParcelable
    {
        public const short TnfWellKnown = 1;

        readonly byte[] type;
        readonly byte[] payload;

        // Null arrays are taken as empty, as on Android.
        public NdefRecord(short tnf, byte[] type, byte[] id, byte[] payload)
        {
            this.type = type ?? new byte[0];
            this.payload = payload ?? new byte[0];
        }

        public byte[] GetTypeInfo() => (byte[])type.Clone();

        public byte[] GetPayload() => (byte[])payload.Clone();
    }
}

namespace Android.Nfc.Tech
{
    public sealed class Ndef : Java.Lang.Object
    {
        readonly Tag tag;

        Ndef(Tag tag)
        {
            this.tag = tag;
            CachedNdefMessage = tag.Message;
        }

        public static Ndef Get(Tag tag) => new Ndef(tag);

        // The tag's message when Get was called.
        public NdefMessage CachedNdefMessage { get; }

        public bool IsConnected { get; private set; }

        public bool IsWritable => true;

        public void Connect() => IsConnected = true;

        public Task ConnectAsync() => Task.Run(Connect);

        public void Close() => IsConnected = false;

        // Replaces the tag's message.
        public void WriteNdefMessage(NdefMessage msg)
        {
            if (!IsConnected)
            {
                throw new IOException("Ndef is not connected.");
            }
            tag.Message = msg;
        }

        public Task WriteNdefMessageAsync(NdefMessage msg) => Task.Run(() => WriteNdefMessage(msg));
    }
}
