/// <summary>
/// A page told by the shell when its overlay (full-frame) mode turns on or off.
/// </summary>
internal interface IFlagListener
{
    void OnFlagChanged(bool value);
}
