/*
 * Handles three settings page actions: exporting logs, importing a theme archive and logging out.
 * GetLogs branches on platform kind, archiving and sharing logs on Android and iOS and opening a
 * folder elsewhere; any exception is logged, not rethrown. LoadThemeInfo resets the theme info UI
 * before picking a file. Logout switches connection state and saves settings before showing the
 * logged-out page.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading.Tasks;
using syrinex.logger;
using syrinex.net;
using syrinex.util;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.SfDataGrid.XForms;
using syrinex.platform;
using Xamarin.Essentials;
using Device = Xamarin.Forms.Device;

namespace syrinex.ui
{
    public sealed partial class SettingsPage
    {
        internal async void GetLogs()
        {
            String prefix = Logger.GetLogPrefix();

            try
            {
                if( syrinex.platform.PlatformSupport.CurrentPlatformKind==PlatformKind.ANDROID|| syrinex.platform.PlatformSupport.CurrentPlatformKind == PlatformKind.IOS )
                {
                    DateTime now= DateTime.Now;
                    Logger.Info3(prefix, ""+now.ToString( PlatformSupport.TimestampFormat )+" _iof2Y5b0bOdwCSWzJMhnXxtFa4n");

                    // The same captured time is passed to the archive and formatted into the share
                    // title, so both refer to one moment.
                    String logFile=global::AppServices.AppServices.Logging.CreateArchive( now );
                    ShareFileRequest request = new ShareFileRequest("syrinex-log-" + now.ToString("yyyyMMdd-HHmmss-fff"), new ShareFile(logFile));
                    Logger.Info3(prefix, "Log file " + logFile + " is shared.");
                    await Share.RequestAsync(request);

                    await Task.Delay(1000);
                }
                else
                {
                    PlatformSupport.OpenFolder(Path.Combine(PlatformSupport.LocalAppDataFolder, "src/transport/syrinex_.ui/SettingsPage.xaml.cs"));
                }
            }
            catch (Exception ex)
            {
                Logger.error(prefix, "_9gK987rX9yghC7UTRBMohhunDmM", ex);
            }
        }

        internal async void LoadThemeInfo()
        {
            lbDeviceThemeInfo.Text = "";
            slRemoveTheme.IsVisible = false;

            // An empty or null path skips the import and refresh, leaving the info label cleared
            // and the remove option hidden.
            String themeFile = await PlatformSupport.PickFileAsync();
            if (!string.IsNullOrEmpty(themeFile))
            {
                this._importThemeByZip(themeFile);
                // Refreshing after the import lets the list include the newly imported theme.
                this.RefreshThemeList();
            }
        }


        async void Logout()
        {
            global::AppServices.AppServices.ConnectionManager.SetState(ConnectionMode.Online);

            LocalSettingsStore.SaveSettings(LogLevel2.Verbose);

            // Queued onto the main thread so the page change runs there whichever thread calls
            // Logout.
            Device.BeginInvokeOnMainThread(() => EntryNameCache.Instance.ShowLoggedOutPage());
        }

    }
}
