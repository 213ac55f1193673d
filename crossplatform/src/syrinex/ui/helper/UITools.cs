namespace syrinex.ui.helper
{
    internal static class UITools
    {
        /// <summary>
        /// The prefix of a file-type icon's name before the extension, the one FolderLoader builds the file list's
        /// icons with.
        /// </summary>
        internal static readonly string FolderImgPath = Module.ad<string>(-469465050);
    }
}
