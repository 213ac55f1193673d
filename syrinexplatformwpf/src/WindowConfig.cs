namespace syrinex.platform.wpf
{
    /// <summary>
    /// The window settings read from windowconfig.txt (MainWindow.ParseWindowConfig). Zero sizes mean the key was
    /// absent; the screenshot scale only takes values above zero, so it starts at 1.
    /// </summary>
    internal class WindowConfig
    {
        internal int Width;
        internal int Height;
        internal bool maximize;
        internal bool takeScreenshots;
        internal double screenshotScale = 1;
    }
}
