using Xamarin.Forms;

namespace syrinex.ui
{
    public partial class AuthorizationPage : Grid
    {
        /// <summary>
        /// Static, so these values are shared by every AuthorizationPage instance for the life of
        /// the process.
        /// </summary>
        private static ViewMode lastMessageKind = ViewMode.Icons;
        private static string resourceKey = AppConstants2.AccountKey;
        private static bool isAuthInProgress = false;
    }
}
