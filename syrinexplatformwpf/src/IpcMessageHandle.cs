namespace syrinex.platform.wpf
{
    /// <summary>
    /// Who sends a WM_CUSTOM_IPC message, in its wParam: a further start of the program (App.Main), or the
    /// background side.
    /// </summary>
    internal static class IpcMessageHandle
    {
        internal const uint LOGIN_WINDOW = 1;
        internal const uint BACKEND = 2;
    }
}
