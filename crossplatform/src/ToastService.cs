/// <summary>
/// Short notices to the user. There is no toast view on this platform: the notice is the shell's title line.
/// </summary>
internal class ToastService
{
    internal static readonly ToastService Instance = new ToastService();

    /// <summary>
    /// Tells the user this device has been logged out: the logged-out page replaces every page and the title shows the
    /// notice.
    /// </summary>
    internal void CreateLogOutToast(string message)
    {
        SyncStatePage.Current.ShowView(new syrinex.ui.DeletedOrLoggedOutPage(false), false);
        SyncStatePage.Current.ShowMessage(message);
    }
}
