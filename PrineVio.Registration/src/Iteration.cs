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
    /// <summary>
    /// The members that the iteration contracts ask of the sequence states; with no string table
    /// nothing is iterated.
    /// </summary>
    internal abstract class SequenceState
    {
        public IIterator<int> GetEnumerator() => (IIterator<int>)this;
        public int GetCurrent() => 0;
        public void Initialize() { }
        public bool IsActive() => false;
        public object GetState() => null;
        public void Reset() { }
    }

    internal sealed partial class SequenceStateA : SequenceState { }

    internal sealed partial class SequenceStateB : SequenceState { }

    internal sealed partial class SequenceStateC : SequenceState { }
}
