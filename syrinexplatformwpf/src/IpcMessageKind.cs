namespace syrinex.platform.wpf
{
    /// <summary>What a WM_CUSTOM_IPC message asks of the running instance, in its lParam.</summary>
    internal static class IpcMessageKind
    {
        internal const uint QUIT_APP = 1;
        internal const uint REACTIVATE_INSTANCE = 2;
        internal const uint SCREENSHOT = 3;
        internal const uint QUIT_APP_NO_PROMPT = 4;
    }
}
