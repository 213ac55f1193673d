/*
 * Shows an error screen and lets the user export the app logs. The constructor chooses between a
 * one-line coded error and a crash notice that puts the title in a read-only editor. The button
 * handler either archives the logs and opens the system share sheet on Android and iOS, or opens
 * the log folder on other platforms.
 */
using syrinex.logger;
using syrinex.platform;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace syrinex.ui
{
    public sealed partial class ErrorPage : ScrollView
    {
        public ErrorPage(string title, string errorClass, string errorText)
        {
            InitializeComponent();
            // Both values must be non-empty; an error class "X" with empty text still falls
            // through to the crash layout.
            if (!string.IsNullOrEmpty(errorClass) && !string.IsNullOrEmpty(errorText))
            {
                lbCodeError.Text = TextKey.common_error + errorClass + " => " + errorText;
            }
            else
            {
                lbCodeError.Text = TextKey.errors_AppCrashed + System.DateTime.Now.ToString();
                // The title goes into the editor only in the crash case; otherwise the editor
                // keeps its default state.
                edtCodeText.Text = title;
                edtCodeText.IsReadOnly = true;
                edtCodeText.IsVisible = true;
            }
            lbCodeError.IsVisible = true;
        }

        /// <summary>
        /// Exceptions are caught inside because an async void handler has no task for callers to
        /// observe.
        /// </summary>
        async void GetLogs_Clicked(object sender, System.EventArgs e)
        {
            string LogPrefix = Logger.GetLogPrefix();
            try
            {
                if (PlatformSupport.CurrentPlatformKind == PlatformKind.ANDROID || PlatformSupport.CurrentPlatformKind == PlatformKind.IOS)
                {
                    System.DateTime dt = System.DateTime.Now;
                    Logger.Info3(LogPrefix, "Saving log at " + dt.ToString("F") + " START");
                    // The same timestamp feeds the archive call and the share title, so both refer
                    // to one snapshot.
                    var path = AppServices.AppServices.Logging.CreateArchive(dt);
                    var shareRequest = new ShareFileRequest("Last logs " + dt.ToString("yyyy-MM-dd HH:mm:ss"),
                        new ShareFile(path));
                    Logger.Info3(LogPrefix, "Log saved in " + path);

                    await Share.RequestAsync(shareRequest);
                    await System.Threading.Tasks.Task.Delay(1000);
                }
                else
                {
                    // Other platforms skip archiving and show the raw log folder under local app
                    // data.
                    PlatformSupport.OpenFolder(System.IO.Path.Combine(PlatformSupport.LocalAppDataFolder, TextKey.app_logs));
                }
            }
            catch (System.Exception exception)
            {
                Logger.error(LogPrefix, TextKey.error_UnexpectedException, exception);
            }
        }
    }
}
