namespace syrinex.ui.helper
{
    /// <summary>
    /// Names of the images of the audio preview's play button (ImageProviderExtension), as FileTabPreviewAudio.xaml
    /// names its others.
    /// </summary>
    internal static class ImageIds
    {
        internal const string ID_BUTTON_PLAY = "ID_BUTTON_PLAY";
        internal const string ID_BUTTON_PAUSE = "ID_BUTTON_PAUSE";
    }
}
