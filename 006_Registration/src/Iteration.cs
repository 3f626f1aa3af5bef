/// <summary>
/// The iteration contracts that SequenceStates implements for StringResources; only what the
/// compiler needs: no string table ships, so nothing is decoded through them.
/// </summary>
internal interface IIterable<T>
{
    IIterator<T> GetEnumerator();
}

internal interface IIterator<T> : IInitializable
{
    T GetCurrent();
}

internal interface IIterationState
{
}

internal static partial class SequenceStates
{
    internal sealed partial class SequenceStateA
    {
        public IIterator<int> GetEnumerator() => this;
        public int GetCurrent() => current;
        public void Initialize() => state = -1;
        public bool IsActive() => false;
        public object GetState() => state;
        public void Reset() => state = 0;
    }

    internal sealed partial class SequenceStateB
    {
        public IIterator<int> GetEnumerator() => this;
        public int GetCurrent() => current;
        public void Initialize() => state = -1;
        public bool IsActive() => false;
        public object GetState() => state;
        public void Reset() => state = 0;
    }

    internal sealed partial class SequenceStateC
    {
        public IIterator<int> GetEnumerator() => this;
        public int GetCurrent() => current;
        public void Initialize() => state = -1;
        public bool IsActive() => false;
        public object GetState() => state;
        public void Reset() => state = 0;
    }
}
