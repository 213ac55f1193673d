using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using syrinex.ui.helper;
using Xamarin.Forms;

namespace syrinex.ui
{
    public partial class AuthorizationPage : Grid
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ApplyAuthState(global::Record state)
        {
            // The loader is stopped and hidden before any branch, so every outcome, including the
            // early return to the device view, leaves no spinner running.
            ViewExtensions.CancelAnimations(LoaderImage);
            LoaderLayout.IsVisible = false;
            lbGoogleAuthInfo.IsVisible = false;
            // A visible state means sign-in succeeded, so the device details view replaces the
            // screen and no outcome message is shown.
            if (state.IsVisible)
            {
                View view = new DeviceInfoPage(true);
                global::SyncStatePage.Current.ShowView(view, false);
                return;
            }
            global::SyncStatePage.Current.Show();
            global::MenuCommand? priority = state.Priority;
            global::MenuCommand? status = global::MenuCommand.Delete;
            // Each branch compares GetValueOrDefault and HasValue, so a null Priority matches none
            // of them and falls through to CloseLoginMenuWhenErrors2, even when the enum default
            // equals the tested value.
            if (priority.GetValueOrDefault() == status & priority.HasValue)
            {
                // Delete, Redo and Rename each report on the login form (isRegister false),
                // differing only in the mode that picks which provider control is re-shown.
                ShowAuthResult(Module.v<string>(-1739222433) + state.Label + Module.z<string>(1374171), false, global::ViewMode.Icons, state.Label);
                return;
            }
            priority = state.Priority;
            status = global::MenuCommand.Redo;
            if (priority.GetValueOrDefault() == status & priority.HasValue)
            {
                ShowAuthResult(Module.aa<string>(1313559755) + state.Label + Module.v<string>(-739026870), false, global::ViewMode.Thumbnails, state.Label);
                return;
            }
            priority = state.Priority;
            status = global::MenuCommand.Rename;
            if (priority.GetValueOrDefault() == status & priority.HasValue)
            {
                ShowAuthResult(Module.w<string>(-123073380) + state.Label + Module.v<string>(-1306761448), false, global::ViewMode.Tiles, state.Label);
                return;
            }
            priority = state.Priority;
            status = global::MenuCommand.Properties;
            if (priority.GetValueOrDefault() == status & priority.HasValue)
            {
                // The temp guid is kept in a label so a later register click can resume this
                // pending registration without reopening the browser.
                lbTempUserGuid.Text = state.ThirdNote;
                // Properties is the only outcome that switches to the register form, and it uses
                // Details mode.
                ShowAuthResult(Module.w<string>(-1977788967), true, global::ViewMode.Details, state.Label);
                return;
            }
            // Any other Priority value, null included, is passed on unchanged to finish the
            // authorization.
            CloseLoginMenuWhenErrors2(state.IsEnabled, state.Title, state.Priority, state.FirstNote, state.SecondNote);
        }

        /// <summary>
        /// Hides the inputs of the form being left, so ShowAuthResult can re-show only the controls
        /// that fit the outcome. The panel that owns the form is hidden here only for login; for
        /// register, registerPanel stays as it was.
        /// </summary>
        private void SetFormVisibility(bool isRegister)
        {
            if (isRegister)
            {
                providerPanel.IsVisible = false;
                ForgotMenuPage.IsVisible = false;
                lbForSwitch.IsVisible = false;
                cbxAgreeMain.IsVisible = false;
                entrEmailRegister.IsVisible = false;
                entrPasswordRegister.IsVisible = false;
                entrRepeatPasswordRegister.IsVisible = false;
                btnSignUp.IsVisible = false;
                lbRegOr.IsVisible = false;
                btnGoogleReg.IsVisible = false;
                btnMicrosoftReg.IsVisible = false;
                btnAppleReg.IsVisible = false;
            }
            else
            {
                registerPanel.IsVisible = false;
                ForgotMenuPage.IsVisible = false;
                frmSend.IsVisible = false;
                entrEmailLogin.IsVisible = false;
                entrPasswordLogin.IsVisible = false;
                btnSignIn.IsVisible = false;
                lbAuthOr.IsVisible = false;
                btnMicrosoftAuth.IsVisible = false;
                btnGoogleAuth.IsVisible = false;
                btnForgot.IsVisible = false;
                btnAppleAuth.IsVisible = false;
            }
        }

        /// <summary>
        /// Restores one form to its first state: both sign buttons re-enabled, fields and info
        /// labels cleared, provider buttons back to icons with no text. The forgot-password fields
        /// are cleared in both branches.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ResetFormView(bool isRegister)
        {
            btnSignIn.IsEnabled = true;
            btnSignUp.IsEnabled = true;
            if (isRegister)
            {
                providerPanel.IsVisible = false;
                ForgotMenuPage.IsVisible = false;
                registerPanel.IsVisible = true;
                cbxAgreeMain.IsVisible = true;
                // The agreement toggle starts off, so the register click handlers stop at their
                // agreement check until the user turns it on.
                cbxAgreeMain.IsToggled = false;
                lbForSwitch.IsVisible = true;
                entrEmailRegister.IsVisible = true;
                entrPasswordRegister.IsVisible = true;
                entrEmailRegister.Text = "";
                entrPasswordRegister.Text = "";
                entrRepeatPasswordRegister.Text = "";
                entrRepeatPasswordRegister.IsVisible = true;
                btnSignUp.IsVisible = true;
                lbRegOr.IsVisible = true;
                btnGoogleReg.IsVisible = true;
                btnMicrosoftReg.IsVisible = true;
                btnAppleReg.IsVisible = true;
                lbInfoRegister.Text = "";
                entrEmailForgot.Text = "";
                lbInfoForgot.Text = "";
                // ShowAuthResult may have nulled the image and set text on one provider button, so
                // every button's image is restored and its text emptied.
                btnMicrosoftReg.ImageSource = ImageProviderExtension.MakeImageSource(Module.t<string>(-989432200));
                btnGoogleReg.ImageSource = ImageProviderExtension.MakeImageSource(Module.q<string>(1038762757));
                btnAppleReg.ImageSource = ImageProviderExtension.MakeImageSource(Module.r<string>(1916291611));
                btnMicrosoftReg.Text = "";
                btnGoogleReg.Text = "";
                btnAppleReg.Text = "";
            }
            else
            {
                registerPanel.IsVisible = false;
                ForgotMenuPage.IsVisible = false;
                providerPanel.IsVisible = true;
                entrEmailLogin.IsVisible = true;
                entrPasswordLogin.IsVisible = true;
                entrEmailLogin.Text = "";
                entrPasswordLogin.Text = "";
                btnSignIn.IsVisible = true;
                lbAuthOr.IsVisible = true;
                btnMicrosoftAuth.IsVisible = true;
                btnGoogleAuth.IsVisible = true;
                btnAppleAuth.IsVisible = true;
                // The label of the register switch button is reset here for login; the register
                // branch leaves it unchanged.
                btnRegister.Text = Module.ae<string>(1310550283);
                lbInfoLogin.Text = "";
                btnForgot.IsVisible = true;
                entrEmailForgot.Text = "";
                lbInfoForgot.Text = "";
                btnMicrosoftAuth.ImageSource = ImageProviderExtension.MakeImageSource(Module.t<string>(-989432200));
                btnGoogleAuth.ImageSource = ImageProviderExtension.MakeImageSource(Module.q<string>(1038762757));
                btnAppleAuth.ImageSource = ImageProviderExtension.MakeImageSource(Module.ae<string>(-130782850));
                btnMicrosoftAuth.Text = "";
                btnGoogleAuth.Text = "";
                btnAppleAuth.Text = "";
            }
        }

        /// <summary>
        /// Shows an outcome message on the login or register form and re-shows only the controls
        /// for the given mode. SetFormVisibility runs first, so controls this method does not set
        /// stay hidden.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ShowAuthResult(string message, bool isRegister, global::ViewMode mode, string email)
        {
            syrinex.logger.Logger.Info3(syrinex.logger.Logger.GetLogPrefix(), Module.ad<string>(-1716833080) + MethodBase.GetCurrentMethod().Name + Module.ab<string>(2043752217));
            btnSignIn.IsEnabled = true;
            btnSignUp.IsEnabled = true;
            LoaderLayout.IsVisible = false;
            SetFormVisibility(isRegister);
            if (isRegister)
            {
                global::SyncStatePage.Current.ShowMessage(Module.u<string>(-876720529));
                lbInfoRegister.Text = message;
                // isInteractive is true only while the register form shows a result, and false for
                // login.
                isInteractive = true;
                registerPanel.IsVisible = true;
                if (mode == global::ViewMode.Thumbnails)
                {
                    // TypeScreen is 3 for Thumbnails, 2 for Details, 1 for Tiles and 4 for Icons,
                    // on both panels. Any other mode sets no TypeScreen and shows no provider
                    // control.
                    registerPanel.TypeScreen = 3;
                    cbxAgreeMain.IsVisible = true;
                    lbForSwitch.IsVisible = true;
                    btnMicrosoftReg.IsVisible = true;
                    // The image is cleared so the button shows only its text; ResetFormView puts
                    // the icon back.
                    btnMicrosoftReg.ImageSource = null;
                    btnMicrosoftReg.Text = Module.ac<string>(2093379162);
                }
                else if (mode == global::ViewMode.Details)
                {
                    registerPanel.TypeScreen = 2;
                    cbxAgreeMain.IsVisible = true;
                    lbForSwitch.IsVisible = true;
                    btnGoogleReg.IsVisible = true;
                    btnGoogleReg.ImageSource = null;
                    btnGoogleReg.Text = Module.ac<string>(2093379162);
                }
                else if (mode == global::ViewMode.Tiles)
                {
                    registerPanel.TypeScreen = 1;
                    cbxAgreeMain.IsVisible = true;
                    lbForSwitch.IsVisible = true;
                    btnAppleReg.IsVisible = true;
                    btnAppleReg.ImageSource = null;
                    btnAppleReg.Text = Module.z<string>(708092914);
                }
                else if (mode == global::ViewMode.Icons)
                {
                    registerPanel.TypeScreen = 4;
                    cbxAgreeMain.IsVisible = true;
                    lbForSwitch.IsVisible = true;
                    // In Icons mode the e-mail field is filled with the returned address, and only
                    // one password field is shown because the repeat field stays hidden.
                    entrEmailRegister.Text = email;
                    entrPasswordRegister.IsVisible = true;
                    entrRepeatPasswordRegister.IsVisible = false;
                    btnSignUp.IsVisible = true;
                }
            }
            else
            {
                global::SyncStatePage.Current.ShowMessage(Module.v<string>(2120281530));
                lbInfoLogin.Text = message;
                isInteractive = false;
                providerPanel.IsVisible = true;
                if (mode == global::ViewMode.Thumbnails)
                {
                    providerPanel.TypeScreen = 3;
                    btnMicrosoftAuth.IsVisible = true;
                    btnMicrosoftAuth.ImageSource = null;
                    btnMicrosoftAuth.Text = Module.v<string>(1087441065);
                }
                else if (mode == global::ViewMode.Details)
                {
                    providerPanel.TypeScreen = 2;
                    btnGoogleAuth.IsVisible = true;
                    btnGoogleAuth.ImageSource = null;
                    btnGoogleAuth.Text = Module.t<string>(-1071426472);
                }
                else if (mode == global::ViewMode.Tiles)
                {
                    providerPanel.TypeScreen = 1;
                    btnAppleAuth.IsVisible = true;
                    btnAppleAuth.ImageSource = null;
                    btnAppleAuth.Text = Module.r<string>(-1162633688);
                }
                else if (mode == global::ViewMode.Icons)
                {
                    providerPanel.TypeScreen = 4;
                    entrEmailLogin.Text = email;
                    entrPasswordLogin.IsVisible = true;
                    btnSignIn.IsVisible = true;
                    btnSignIn.Text = Module.w<string>(524050344);
                    btnForgot.IsVisible = true;
                }
                // Only the login branch relabels the register switch button, so the user can move
                // to registration.
                btnRegister.Text = Module.v<string>(-306565885);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void MicrosoftRegister_Clicked(object sender, EventArgs e)
        {
            // lastMessageKind is set before the agreement check, so it changes even when the click
            // is rejected.
            lastMessageKind = global::ViewMode.Thumbnails;
            if (!cbxAgreeMain.IsToggled)
            {
                lbInfoRegister.Text = Module.v<string>(1897390986);
                return;
            }
            global::AuthenticationFlow authHelper = new global::AuthenticationFlow();
            // When a temp guid from an earlier outcome exists, the registration is resumed in the
            // background with that guid, and the browser flow is skipped.
            if (!string.IsNullOrEmpty(lbTempUserGuid.Text))
            {
                registerPanel.IsVisible = false;
                authHelper.RevealContent(MethodBase.GetCurrentMethod().Name, LoaderLayout, LoaderImage, lbGoogleAuthInfo);
                syrinex.util.common.ThreadUtils.StartBackgroundThread<string>(Module.r<string>(-1140238681), OnMicrosoftTokenReceived, lbTempUserGuid.Text);
                // The guid is cleared at once, so a second click starts a fresh browser flow and
                // does not resume again.
                lbTempUserGuid.Text = "";
                return;
            }
            lbTempUserGuid.Text = "";
            registerPanel.IsVisible = false;
            // isAuthInProgress is reset before each browser flow so the navigation handlers see a
            // new attempt.
            isAuthInProgress = false;
            // The WebView is made once and reused. Its navigation handlers are attached only here,
            // so they are never subscribed twice.
            if (webView == null)
            {
                webView = new WebView();
                webView.VerticalOptions = LayoutOptions.FillAndExpand;
                webView.HorizontalOptions = LayoutOptions.FillAndExpand;
                webView.Navigating += Wb_Navigate_Start;
                webView.Navigated += Wb_Navigate_End;
                WebBrowserModule.VerticalOptions = LayoutOptions.FillAndExpand;
                WebBrowserModule.HorizontalOptions = LayoutOptions.FillAndExpand;
                WebBrowserModule.Children.Add(webView);
            }
            (string Item1, string Item2) tuple = authHelper.BeginLoginFlow(webView, WebBrowserModule, LoaderLayout, LoaderImage);
            // The guid and resource key returned by the flow are stored for later steps of the
            // same attempt; each new flow overwrites them.
            tempUserGuid = tuple.Item1;
            returnUrlPrefix = tuple.Item2;
        }

        private void MicrosoftLogin_Clicked(object sender, EventArgs e)
        {
            // Login clears any pending registration guid, so a later register click opens the
            // browser and does not resume.
            frmSend.IsVisible = false;
            lbTempUserGuid.Text = "";
            lastMessageKind = global::ViewMode.Thumbnails;
            providerPanel.IsVisible = false;
            isAuthInProgress = false;
            if (webView == null)
            {
                webView = new WebView();
                webView.VerticalOptions = LayoutOptions.FillAndExpand;
                webView.HorizontalOptions = LayoutOptions.FillAndExpand;
                webView.Navigating += Wb_Navigate_Start;
                webView.Navigated += Wb_Navigate_End;
                WebBrowserModule.VerticalOptions = LayoutOptions.FillAndExpand;
                WebBrowserModule.HorizontalOptions = LayoutOptions.FillAndExpand;
                WebBrowserModule.Children.Add(webView);
            }
            global::AuthenticationFlow authHelper = new global::AuthenticationFlow();
            (string Item1, string Item2) tuple = authHelper.BeginLoginFlow(webView, WebBrowserModule, LoaderLayout, LoaderImage);
            tempUserGuid = tuple.Item1;
            returnUrlPrefix = tuple.Item2;
        }

        /// <summary>
        /// Runs on a background thread. The outcome is computed here, and showing it is posted to
        /// the main thread because UI controls must only be changed there.
        /// </summary>
        private void OnMicrosoftTokenReceived(string tempGuid)
        {
            AuthorizationPage.LoginClosureA callback = new AuthorizationPage.LoginClosureA
            {
                page = this
            };
            global::DeviceAuthService client = new global::DeviceAuthService();
            callback.outcome = client.RegisterWithTempGuid(tempGuid);
            Device.BeginInvokeOnMainThread(callback.ShowOutcome);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GoogleRegister_Clicked(object sender, EventArgs e)
        {
            lastMessageKind = global::ViewMode.Details;
            if (!cbxAgreeMain.IsToggled)
            {
                lbInfoRegister.Text = Module.ae<string>(1541339676);
                return;
            }
            global::AuthenticationFlow authHelper = new global::AuthenticationFlow();
            if (!string.IsNullOrEmpty(lbTempUserGuid.Text))
            {
                registerPanel.IsVisible = false;
                authHelper.RevealContent(MethodBase.GetCurrentMethod().Name, LoaderLayout, LoaderImage, lbGoogleAuthInfo);
                syrinex.util.common.ThreadUtils.StartBackgroundThread<string>(Module.z<string>(-2124533471), OnGoogleTokenReceived, lbTempUserGuid.Text);
                lbTempUserGuid.Text = "";
                return;
            }
            lbTempUserGuid.Text = "";
            registerPanel.IsVisible = false;
            isAuthInProgress = false;
            if (webView == null)
            {
                webView = new WebView();
                webView.VerticalOptions = LayoutOptions.FillAndExpand;
                webView.HorizontalOptions = LayoutOptions.FillAndExpand;
                webView.Navigating += Wb_Navigate_Start;
                webView.Navigated += Wb_Navigate_End;
                WebBrowserModule.VerticalOptions = LayoutOptions.FillAndExpand;
                WebBrowserModule.HorizontalOptions = LayoutOptions.FillAndExpand;
                WebBrowserModule.Children.Add(webView);
            }
            (string Item1, string Item2, string Item3, string Item4) tuple = authHelper.StartAuthentication(OnGoogleCodeReceived, OnGoogleAuthFailed, webView, WebBrowserModule, LoaderLayout, LoaderImage, lbGoogleAuthInfo);
            codeVerifier = tuple.Item1;
            authState = tuple.Item2;
            tempUserGuid = tuple.Item3;
            returnUrlPrefix = tuple.Item4;
        }

        /// <summary>
        /// Same pattern as the Microsoft resume, but it uses AuthService.SignInWithTempGuid and its
        /// own callback context.
        /// </summary>
        private void OnGoogleTokenReceived(string tempGuid)
        {
            AuthorizationPage.GoogleCallbackContext callback = new AuthorizationPage.GoogleCallbackContext
            {
                page = this
            };
            global::AuthService service = new global::AuthService();
            callback.outcome = service.SignInWithTempGuid(tempGuid);
            Device.BeginInvokeOnMainThread(callback.ShowOutcome);
        }

        private void GoogleLogin_Clicked(object sender, EventArgs e)
        {
            frmSend.IsVisible = false;
            lbTempUserGuid.Text = "";
            lastMessageKind = global::ViewMode.Details;
            providerPanel.IsVisible = false;
            isAuthInProgress = false;
            if (webView == null)
            {
                webView = new WebView();
                webView.VerticalOptions = LayoutOptions.FillAndExpand;
                webView.HorizontalOptions = LayoutOptions.FillAndExpand;
                webView.Navigating += Wb_Navigate_Start;
                webView.Navigated += Wb_Navigate_End;
                WebBrowserModule.VerticalOptions = LayoutOptions.FillAndExpand;
                WebBrowserModule.HorizontalOptions = LayoutOptions.FillAndExpand;
                WebBrowserModule.Children.Add(webView);
            }
            global::AuthenticationFlow authHelper = new global::AuthenticationFlow();
            (string Item1, string Item2, string Item3, string Item4) tuple = authHelper.StartAuthentication(OnGoogleCodeReceived, OnGoogleAuthFailed, webView, WebBrowserModule, LoaderLayout, LoaderImage, lbGoogleAuthInfo);
            codeVerifier = tuple.Item1;
            authState = tuple.Item2;
            tempUserGuid = tuple.Item3;
            returnUrlPrefix = tuple.Item4;
        }

        /// <summary>
        /// The code of the Google sign-in (polled on UWP, where it is null or empty once the poll
        /// timed out, or caught in the embedded browser): redeemed with this attempt's PKCE
        /// verifier on a worker thread, and the outcome shown on the main thread.
        /// </summary>
        private void OnGoogleCodeReceived(string code)
        {
            WebBrowserModule.IsVisible = false;
            isAuthInProgress = true;
            new global::AuthenticationFlow().RevealContent(MethodBase.GetCurrentMethod().Name, LoaderLayout, LoaderImage, lbGoogleAuthInfo);
            bool interactive = isInteractive;
            string verifier = codeVerifier;
            syrinex.util.common.ThreadUtils.StartBackgroundThread("GoogleSignInThread", () =>
            {
                AuthorizationPage.GoogleCallbackContext callback = new AuthorizationPage.GoogleCallbackContext { page = this };
                callback.outcome = new global::AuthService().SignIn(code, interactive, verifier);
                Device.BeginInvokeOnMainThread(callback.ShowOutcome);
            });
        }

        /// <summary>
        /// The code of the Google sign-in as the loopback redirect brings it (desktop and Android):
        /// redeemed as any other.
        /// </summary>
        private void OnGoogleAuthFailed(string code)
        {
            OnGoogleCodeReceived(code);
        }

        /// <summary>A sign-in outcome computed on a worker thread, shown on the main thread.</summary>
        private sealed class LoginClosureA
        {
            public AuthorizationPage page;
            public global::Record outcome;

            internal void ShowOutcome()
            {
                page.ApplyAuthState(outcome);
            }
        }

        private sealed class GoogleCallbackContext
        {
            public AuthorizationPage page;
            public global::Record outcome;

            internal void ShowOutcome()
            {
                page.ApplyAuthState(outcome);
            }
        }
    }
}
