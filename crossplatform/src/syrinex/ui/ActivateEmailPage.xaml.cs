/*
 * Runs the account-activation step: it shows which email awaits activation and lets the user
 * confirm activation, resend the email, or start over with another account. The activation email
 * and token are static. On Android and iOS they are read from and written to the credential pair
 * in LocalSettingsStore; on other platforms they live in private static fields. Confirming runs
 * the activation request on a background thread. On success it starts session configuration on
 * another background thread and switches to the device info view; on failure it restores the
 * options panel and shows an error. Both restart buttons clear saved state, then show the intro
 * view and add an authorization view.
 */
using System;
using System.Reflection;
using syrinex.logger;
using syrinex.net.dto;
using syrinex.ui.helper;
using syrinex.util;
using syrinex.util.common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using syrinex.platform;
namespace syrinex.ui
{
    public sealed partial class ActivateEmailPage : StackLayout
    {
        private static string _emailForActivation = null;
        public static string EmailForActivation
        {
            get
            {
                if (PlatformSupport.CurrentPlatformKind == PlatformKind.ANDROID || PlatformSupport.CurrentPlatformKind == PlatformKind.IOS)
                {
                    (string email, string tk) = LocalSettingsStore.LoadCredentials();
                    return email;
                }
                else
                    return _emailForActivation;
            }
            set
            {
                if (PlatformSupport.CurrentPlatformKind == PlatformKind.ANDROID || PlatformSupport.CurrentPlatformKind == PlatformKind.IOS)
                {
                    // The stored token is loaded and saved back unchanged, so setting the email
                    // replaces only the email half of the pair.
                    string tk = LocalSettingsStore.LoadCredentials().Item2;
                    LocalSettingsStore.SaveCredentials(value, tk);
                }
                // The field is written on every platform, but on Android and iOS the getter reads
                // the store instead, so there the field is never read back.
                _emailForActivation = value;
            }
        }
        private static string _tokenForActivation = null;
        public static string TokenForActivation
        {
            get
            {
                if (PlatformSupport.CurrentPlatformKind == PlatformKind.ANDROID || PlatformSupport.CurrentPlatformKind == PlatformKind.IOS)
                {
                    (string email, string tk) = LocalSettingsStore.LoadCredentials();

                    return tk;
                }
                else
                    return _tokenForActivation;
            }
            set
            {
                if (PlatformSupport.CurrentPlatformKind == PlatformKind.ANDROID || PlatformSupport.CurrentPlatformKind == PlatformKind.IOS)
                {
                    (string email, string tk) = LocalSettingsStore.LoadCredentials();
                    // Mirrors the email setter: the stored email is reused so only the token
                    // changes.
                    LocalSettingsStore.SaveCredentials(email, value);
                }
                _tokenForActivation = value;
            }
        }
        public ActivateEmailPage()
        {
            InitializeComponent();
            // If EmailForActivation is null, string concatenation treats it as empty, so the label
            // still shows the two localized parts.
            lbInfoActivation.Text = Loc.strings["InfoActiveEmail"] + EmailForActivation + Loc.strings["On"];
            SyncStatePage.Current.Hide();
            SyncStatePage.Current.ShowMessage(Loc.strings["ActiveAccount"]);
        }
        
        private void ContinueBtn_Clicked(object sender, EventArgs e)
        {
            // Blocks repeat submissions while the request runs; only the failure branch turns the
            // button back on, because success navigates away.
            btnContinue.IsEnabled = false;
            LoadingLoaderPage(MethodBase.GetCurrentMethod().Name);
            ThreadUtils.StartBackgroundThread(Constant.ACTIVATE_ACCOUNT, 
                ()=>{   AccountService stc = new AccountService();
                        ResponseEnvelope result = stc.ActivateEmail();
                        // Only StatusCode 1 counts as success; every other code, including zero,
                        // takes the error branch.
                        if (result.StatusCode == 1)
                        {
                            SessionSetup sm = new SessionSetup();
                            // Session configuration runs on its own thread and is not awaited, so
                            // the device info view can appear before configuration finishes.
                            ThreadUtils.StartBackgroundThread("ConfigureSession", sm.ConfigureSession, result.Response, ViewMode.Icons, true);
                            // This lambda runs on a background thread, so every view change is
                            // sent to the main thread.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                View av = new DeviceInfoPage(true);
                                SyncStatePage.Current.ShowView(av, false);
                            });
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                // Stops the spinner started by LoadingLoaderPage and swaps the
                                // loader back for the options panel.
                                LoaderImage.CancelAnimations();
                                LoaderLayout.IsVisible = false;
                                slOptions.IsVisible = true;
                                // A non-empty Detail from the response replaces the generic retry
                                // text.
                                string info = Loc.strings["Retry"];
                                if (!string.IsNullOrEmpty(result.Detail))
                                {
                                    info = result.Detail;
                                }
                                lbInfoActivation.Text = info;
                                lbInfoActivation.TextColor = Color.Red;
                                btnContinue.IsEnabled = true;

                            });
                        }
                    });           

        }
        private void LoadingLoaderPage(string v)
        {
            Logger.Info3(Logger.GetLogPrefix(), Loc.strings["Step"] + v + Loc.strings["Click"]);
            // Rotates by 30 × 360 = 10800 degrees over 60 × 1000 = 60000 ms, which is one turn
            // every two seconds for a minute, unless CancelAnimations stops it sooner.
            LoaderImage.RelRotateTo(30 * 360,60 * 1000);
            slOptions.IsVisible = false;
            LoaderLayout.IsVisible = true;
            LoaderLayout.VerticalOptions = LayoutOptions.FillAndExpand;
            LoaderLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
        } 
        private void RepeatSendEmailBtn_Clicked(object sender, EventArgs e)
        {
            btnRepeatSendEmail.IsEnabled = false;
            AccountService stc = new AccountService();
            // The status check runs directly in the click handler on the UI thread, not on a
            // background thread.
            string error = stc.CheckAccountStatus(EmailForActivation);
            if (error == Constant.EMAIL_SENT)
            {
                lbInfoActivation.Text = Loc.strings["EmailSent"];
                lbInfoActivation.TextColor = Color.FromRgb(UIConstants.ACTIVATE_TEXT_COLOR_R
                                                 , UIConstants.ACTIVATE_TEXT_COLOR_G
                                                 , UIConstants.ACTIVATE_TEXT_COLOR_B);
            }else if (!string.IsNullOrEmpty(error) && !error.Equals(Constant.FAILED_RESULT, StringComparison.InvariantCulture))
            {
                lbInfoActivation.Text = error;
                lbInfoActivation.TextColor = Color.FromRgb(UIConstants.ACTIVATE_ERROR_TEXT_COLOR_R
                                                  , UIConstants.ACTIVATE_ERROR_TEXT_COLOR_G
                                                  , UIConstants.ACTIVATE_ERROR_TEXT_COLOR_B);
            }
            // The button is re-enabled on every outcome of the check.
            btnRepeatSendEmail.IsEnabled = true;
        }
        private void CreateAnotherBtn_Clicked(object sender, EventArgs e)
        {
            // Resets the saved log level and clears saved state before returning to the intro
            // flow.
            LocalSettingsStore.SaveSettings(LogLevel2.Verbose);
            LocalSettingsStore.ClearSavedState();
            SyncStatePage.Current.Show();
            // The only difference from AuthorizeAnotherBtn_Clicked is this argument: true here,
            // false there.
            AuthorizationPage av = new AuthorizationPage(true);
            IntroPage rp = new IntroPage();
            // The intro view is shown first, and the authorization view is added after it.
            SyncStatePage.Current.ShowView(rp,false);
            SyncStatePage.Current.AddView(av);
        }

        private void AuthorizeAnotherBtn_Clicked(object sender, EventArgs e)
        {
            LocalSettingsStore.SaveSettings(LogLevel2.Verbose);
            LocalSettingsStore.ClearSavedState();
            SyncStatePage.Current.Show();
            AuthorizationPage av = new AuthorizationPage(false);
            IntroPage rp = new IntroPage();
            SyncStatePage.Current.ShowView(rp,false);
            SyncStatePage.Current.AddView(av);
        }
    }
}
