using System;
using Xamarin.Forms;
using Xamarin.Essentials;
using syrinex.ui.style;
using Newtonsoft.Json;
using syrinex.logger;
using syrinex.util.common;

namespace syrinex.ui {
    public sealed partial class AboutPage : Grid, IInitializable {
        public AboutPage() {
            InitializeComponent();
            lbVersion.Text = "Version";
            lbCopyright.Text = "Copyright " + 2024.ToString();
        }
        public void UpdateSubscriptionState() {
            LicenseRefresher active = AppServices.AppServices.LicenseRefresher;
            DbBackedSettings agent = AppServices.AppServices.Preferences;

            // The record decides the display: a set Flag hides both panels, a non-empty expireAt
            // shows the subscribed panel, and anything else shows the trial panel.
            agent.ReadRecord(out var tick, out var expireAt, out var signature, out var hash);
            if (agent.Flag) {
                slNoSub.IsVisible = false;
                slSub.IsVisible = false;
            }
            else if (!String.IsNullOrEmpty(expireAt)) {
                slNoSub.IsVisible = false;
                slSub.IsVisible = true;
                // Any trial phase other than Completed counts as active.
                var isActive = active.GetTrialPhase(signature, tick) != DownloadPhase.Completed;
                lblSubStateActive.IsVisible = isActive;
                lblSubStateInactive.IsVisible = !isActive;
            }
            else {
                slNoSub.IsVisible = true;
                slSub.IsVisible = false;
                DateTime firstTime = agent.Stamp;
                // Fractional days are cut off by the int cast, so 2.9 elapsed days gives 7 - 2 = 5
                // days left. From day 7 on, leftDay is zero or negative, and the ended label shows
                // instead.
                double passDays = (DateTime.UtcNow.Subtract(firstTime)).TotalDays;
                int leftDay = 7 - (int)passDays;
                if (leftDay > 0) {
                    lblTrialRemain.Text = "Trial days remaining: " + leftDay.ToString("0");
                    lblTrialRemain.IsVisible = true;
                    lblTrialEnded.IsVisible = false;
                }
                else {
                    lblTrialRemain.IsVisible = false;
                    lblTrialEnded.IsVisible = true;
                }
            }
        }
        public bool CanClose() {
            return true;
        }
        /// <summary>
        /// Reports initialized whenever CanClose is true, which it always is here.
        /// </summary>
        bool IInitializable.IsInitialized() {
            return CanClose();
        }
        void IInitializable.Initialize() {
            UpdateSubscriptionState();
        }

        /// <summary>
        /// These hold the last values written. A padding is never computed below 0, so the starting
        /// -1 makes the first real pass write both paddings.
        /// </summary>
        double prevPaddingVertical = -1;
        double prevFontSize = -1;
        double prevPaddingHorizontal = -1;

        protected override void OnSizeAllocated(double width, double height) {
            base.OnSizeAllocated(width, height);
            // Xamarin reports -1 before a real size is known, and those passes are skipped.
            if (width < 0 || height < 0) return;

            // 最小値が 340 として、PC なら、だいたい 760 ? の想定
            if (ColumnDefinitions == null || ColumnDefinitions.Count < 2) return;
            // Content keeps 700 units, and the surplus is split between the two side columns. For
            // example, a width of 900 gives 100 each, and any width under 700 gives 0. The prev
            // value is recorded only when there are exactly three columns, so other layouts are
            // retried on every pass.
            var rightCol = width - 700;
            double horizontalPadding = rightCol / 2;
            if (horizontalPadding < 0) horizontalPadding = 0;
            if (horizontalPadding != prevPaddingHorizontal) {
                if (ColumnDefinitions != null && ColumnDefinitions.Count == 3) {
                    ColumnDefinitions[0].Width = new GridLength(horizontalPadding, GridUnitType.Absolute);
                    ColumnDefinitions[2].Width = new GridLength(horizontalPadding, GridUnitType.Absolute);
                    prevPaddingHorizontal = horizontalPadding;
                }
            }

            // The top margin is a tenth of the height, for example 76.8 at 768. Below 350 it is a
            // fixed 5.
            double verticalPadding;
            // 最小値が 350 として、PC なら、だいたい 768 ? の想定
            if (height < 350) verticalPadding = 5;
            else verticalPadding = height / 10;

            double fontSize;
            // The smaller size applies when either dimension is under its minimum.
            if (width < 340 || height < 350) fontSize = FontSizes.ApplyScale(15);
            else fontSize = FontSizes.ApplyScale(20);

            if (verticalPadding != prevPaddingVertical) {
                slSub.Margin = new Thickness(0, verticalPadding, 0, 0);
                slNoSub.Margin = new Thickness(0, verticalPadding, 0, 0);
                slCopyright.Margin = new Thickness(0, verticalPadding, 0, 0);
                prevPaddingVertical = verticalPadding;
            }
            if (fontSize != prevFontSize) {
                lblTrialRemain.FontSize = fontSize;
                lblTrialEnded.FontSize = fontSize;
                btnConvert.FontSize = fontSize;
                lblSubStateActive.FontSize = fontSize;
                lblSubStateInactive.FontSize = fontSize;
                btnSubChange.FontSize = fontSize;
                lbVersion.FontSize = fontSize;
                lbCopyright.FontSize = fontSize;
                lbReserved.FontSize = fontSize;
                btnLicense.FontSize = fontSize;
                btnThirdLicenses.FontSize = fontSize;

                // The browser notes are three quarters of the scaled body size.
                lbOpensInBrowser1.FontSize = fontSize * 0.75;
                lbOpensInBrowser2.FontSize = fontSize * 0.75;
                prevFontSize = fontSize;
            }
        }
        /// <summary>
        /// This runs on the background thread that made the request. The 1.5-second sleep keeps the
        /// button disabled briefly, and the UI changes are posted to the main thread.
        /// </summary>
        void EnableButtonLater(Button b) {
            System.Threading.Thread.Sleep(1500);
            Device.BeginInvokeOnMainThread(() => {
                b.IsEnabled = true;
                lbOpensInBrowser1.Text = "Opens in browser";
            });
        }
        /// <summary>
        /// The button is disabled before any work starts, so repeated taps cannot start another
        /// request. The status watch runs independently, even if the request fails.
        /// </summary>
        void Convert_Clicked(object sender, EventArgs e) {
            Button b = (Button)sender;
            b.IsEnabled = false;
            lbOpensInBrowser1.Text = "Opening browser...";
            ThreadUtils.StartBackgroundThread<Button>("Enable convert button", RequestConversion, b);
            ThreadUtils.StartBackgroundThread("Check account status", WatchAccountStatus);
        }
        /// <summary>
        /// Posts the stored title to get a token and opens the convert page with it. Any failure,
        /// including in deserializing, is logged, and the account page opens instead. In both cases
        /// the button is re-enabled afterwards.
        /// </summary>
        void RequestConversion(Button b) {
            try {
                string title = AppServices.AppServices.Preferences.Title;
                string str = WebHelpers.PostWithRetry("https://api.app.example/token", title).sync();
                TokenHolder t = JsonConvert.DeserializeObject<TokenHolder>(str);
                Device.BeginInvokeOnMainThread(() => {
                    Device.OpenUri(new Uri("https://app.example/convert?token=" + t.Token));
                });
            }
            catch (Exception ex) {
                Logger.Info3(Logger.GetLogPrefix(), String.Format("Convert request failed: {0}", ex.ToString()));
                Device.BeginInvokeOnMainThread(() => {
                    Device.OpenUri(new Uri("https://app.example/account"));
                });
            }
            EnableButtonLater(b);
        }
        /// <summary>
        /// Waits a minute, then up to 60 times reprocesses the stored license and checks it,
        /// sleeping a minute after each failed check. It gives up after about 61 minutes. On the
        /// first valid result it shows the subscribed panel marked active and returns.
        /// </summary>
        void WatchAccountStatus() {
            System.Threading.Thread.Sleep(60000);
            for (int cnt = 0; cnt < 60; cnt++) {
                AppServices.AppServices.LicenseRefresher.ProcessStoredLicense();
                if (AppServices.AppServices.LicenseRefresher.IsLicenseValid()) {
                    Device.BeginInvokeOnMainThread(() => {
                        SyncStatePage.Current.SetInteractive(true);

                        // 非Proボタン。無料期間中の経過日数の表示を隠す。
                        lblTrialRemain.IsVisible = false;
                        lblTrialEnded.IsVisible = false;

                        // Pro化ボタン
                        slNoSub.IsVisible = false;
                        slSub.IsVisible = true;
                        lblSubStateActive.IsVisible = true;
                        lblSubStateInactive.IsVisible = false;
                    });
                    return;
                }
                System.Threading.Thread.Sleep(60000);
            }
        }
        /// <summary>
        /// Each tap creates a new page and adds it to the current SyncStatePage.
        /// </summary>
        void License_Clicked(object sender, EventArgs e) {
            var licensePage = new LicensePage();
            SyncStatePage.Current.AddView(licensePage);
        }
        void ThirdLicense_Clicked(object sender, EventArgs e) {
            ThirdLicensePage thirdLicensePage = new ThirdLicensePage();
            SyncStatePage.Current.AddView(thirdLicensePage);
        }
    }
}
