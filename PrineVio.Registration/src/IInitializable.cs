/// <summary>
/// Contract for an object that needs a parameterless setup call.
/// </summary>
internal interface IInitializable
{
    void Initialize();
}
