/*
 * Declares state holders for hand-built integer sequences that implement iteration through
 * IIterable, IIterator and IStateStore. Each one records an initial state value and the managed
 * thread id of its creator, and exposes a public Limit next to a private limit. StringResources
 * creates SequenceStateC with Limit set, walks it with IsActive and GetCurrent, and calls
 * Initialize when finished.
 */
using System.Diagnostics;
using System.Threading;

internal static partial class SequenceStates
{
    internal sealed partial class SequenceStateA : IIterable<int>, IIterationState, IIterator<int>, IInitializable, IStateStore
    {
        private int state;
        private int current;
        private int initialThreadId;
        private int limit;
        /// <summary>
        /// Shared holder whose index field lets this sequence and related code work on one counter.
        /// </summary>
        private SequenceStates.ScopeState scope;
        public int Limit;
        private int position;
        private int step;
        private IIterator<int> source;
        private int value;

        [System.Diagnostics.DebuggerHidden]
        public SequenceStateA(int state)
        {
            this.state = state;
            // Records the creating thread so the object can tell whether it is still on that
            // thread.
            this.initialThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
        }
    }

    private sealed class ScopeState
    {
        public int index;
    }

    internal sealed partial class SequenceStateB : IIterable<int>, IIterationState, IIterator<int>, IInitializable, IStateStore
    {
        private int state;
        private int current;
        private int initialThreadId;
        private SequenceStates.ItemAction<int> action;
        private int limit;
        public int Limit;
        private int counter;

        [System.Diagnostics.DebuggerHidden]
        public SequenceStateB(int state)
        {
            this.state = state;
            this.initialThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
        }
    }

    internal sealed partial class SequenceStateC : IIterable<int>, IIterationState, IIterator<int>, IInitializable, IStateStore
    {
        private int state;
        private int current;
        private int initialThreadId;
        private int value;
        public int Limit;
        private int limit;
        private IIterator<int> source;

        [System.Diagnostics.DebuggerHidden]
        public SequenceStateC(int state)
        {
            this.state = state;
            this.initialThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
        }
    }

    /// <summary>
    /// Callback that SequenceStateB holds and applies to each integer item.
    /// </summary>
    private delegate void ItemAction<T>(T item);
}
