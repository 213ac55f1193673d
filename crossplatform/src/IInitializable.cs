/// <summary>
/// A page the shell (MainShellLayout) shows: Initialize runs each time it comes on top of the stack; while
/// IsInitialized is false the shell neither leaves it nor pushes another page over it.
/// </summary>
internal interface IInitializable
{
    bool IsInitialized();
    void Initialize();
}
