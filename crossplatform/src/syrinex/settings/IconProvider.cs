namespace syrinex.settings
{
    /// <summary>
    /// The device icons the user picks from on the device page; the choice is kept in the preferences (Path) and sent to
    /// the account service as the icon's number (CloudSyncClient.Authenticate).
    /// </summary>
    internal static class IconProvider
    {
        internal const string IMG_CHOICE_COMPUTER = "1";
        internal const string IMG_CHOICE_LAPTOP = "2";
        internal const string IMG_CHOICE_TABLET = "3";
        internal const string IMG_CHOICE_SMARTPHONE = "4";
    }
}
