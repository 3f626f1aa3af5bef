/// <summary>
/// Contract for reporting whether state is active, reading that state, and resetting it.
/// </summary>
internal interface IStateStore
{
    bool IsActive();

    object GetState();

    void Reset();
}
