using System;
using System.Collections.Specialized;
using Xamarin.Forms;
using syrinex.logger;
using syrinex.platform;
using syrinex.ui.helper;
using syrinex.util.common;

namespace syrinex.ui
{
    public partial class AuthorizationPage:Grid
    {
        private void Wb_Navigate_End(object sender, WebNavigatedEventArgs e)
        {
            String logPrefix = Logger.GetLogPrefix();
            Logger.Info3(logPrefix, "Wb_Navigate_End::Url=" + e.Url);
            NameValueCollection navValues = WebHelpers.ParseQueryString(e.Url);
            // The embedded browser hides and the register panel returns only when the final URL
            // carries an id_token and matches one of the two sign-up prefixes. returnUrlPrefix is the
            // second URL from BeginFallbackLogin.
            if ((e.Url.StartsWith("https://signup.example/app2/auth/") || e.Url.StartsWith(returnUrlPrefix)) && navValues["id_token"] != null)
            {
                // Set before the visibility check below, so that check cannot show the browser
                // again once the token has arrived.
                isAuthInProgress = true;
                WebBrowserModule.IsVisible = false;
                registerPanel.IsVisible = true;

            }

            if (LoaderLayout.IsVisible)
            {
                // The loader stays visible while the browser is still on one of the sign-up pages,
                // and is dismissed on any other URL.
                if (!e.Url.StartsWith("https://signup.example/app2/signup/windows/") && !e.Url.StartsWith(returnUrlPrefix))
                {
                    LoaderImage.CancelAnimations();
                    Logger.Info3(logPrefix, "Wb_Navigate_End::LoaderLayout.IsVisible=false");
                    LoaderLayout.IsVisible = false;
                }
            }
            // Any other finished navigation makes the browser visible, as long as no token has
            // ended the flow since AppleRegister_Clicked reset the flag.
            if ((!WebBrowserModule.IsVisible) && (!isAuthInProgress))
            {

                Logger.Info3(logPrefix, "Wb_Navigate_End::WebBrowser.IsVisible=true");
                WebBrowserModule.IsVisible = true;

            }

        }
        
        
        /// <summary>
        /// A navigation to the sign-in's return address carries the provider's code: Google's is
        /// redeemed with the PKCE verifier, Microsoft's and Apple's by the device sign-in.
        /// </summary>
        private void Wb_Navigate_Start(object sender, WebNavigatingEventArgs e)
        {
            Logger.Info3(Logger.GetLogPrefix(), "Wb_Navigate_Start::Url=" + e.Url.Split('?', '#')[0]);
            string code = WebHelpers.ParseQueryString(e.Url)["code"];
            if (!e.Url.StartsWith(returnUrlPrefix) || code == null)
                return;
            if (lastMessageKind == ViewMode.Details)
                OnGoogleCodeReceived(code);
            else
                StartGoogleAuth(code);
        }

        private void AuthorizeBtn_Clicked(object sender, EventArgs e)
        {
            // Both panels are reset to screen type 0 before the form is switched to login mode.
            providerPanel.TypeScreen = 0;
            registerPanel.TypeScreen = 0;
            
            ResetFormView(false);


            // isInteractive is false for login and true for registration; otherwise the two
            // buttons do the same thing.
            isInteractive = false;
            SyncStatePage.Current.ShowMessage(ImuManager.auth_scr_name);
        }
        
        
        private void RegisterBtn_Clicked(object sender, EventArgs e)
        {
            providerPanel.TypeScreen = 0;
            registerPanel.TypeScreen = 0;           
            ResetFormView(true);

            isInteractive = true;
            SyncStatePage.Current.ShowMessage(ImuManager.auth_scr_name);
        }


        private void OnAuthEnterPressed(object sender, EventArgs e)
        {
            CustomLogin();
        }

        private void OnRegEnterPressed(object sender, EventArgs e)
        {
            CustomRegister();
        }

        private void OnForgotEnterPressed(object sender, EventArgs e)
        {
            SendForgot();
        }

        private void CustomLogin_Clicked(object sender, EventArgs e)
        {
            CustomLogin();
        }

        private void CustomLogin()
        {
            // The button is disabled while validation runs, and every early return below enables
            // it again. After a successful start it stays disabled.
            this.btnSignIn.IsEnabled = false;

            frmSend.IsVisible = false;
            lbTempUserGuid.Text = "";
            String emailAddress = (entrEmailLogin.Text ?? "").ToLower().Trim();
            String passwordText = entrPasswordLogin.Text;

            if ((String.IsNullOrEmpty(emailAddress)) || (String.IsNullOrEmpty(passwordText)))
            {
                lbInfoLogin.Text = "Enter email and password.";
                this.btnSignIn.IsEnabled = true;
                return;
            }
            else if (!TextSanitizer.IsEmailValid(emailAddress))
            {
                lbInfoLogin.Text = "Invalid email address.";
                this.btnSignIn.IsEnabled = true;
                return;
            }

            pendingEmail = emailAddress.ToLower();
            providerPanel.IsVisible = false;

            AuthenticationFlow gAuth = new AuthenticationFlow();
            gAuth.RevealContent(System.Reflection.MethodBase.GetCurrentMethod().Name, LoaderLayout, LoaderImage, lbGoogleAuthInfo);
             
            // The e-mail is lowercased before the worker starts, so the service, the worker and
            // pendingEmail all see the same form; false selects login rather than registration in
            // AutenhicationProcess.
            ThreadUtils.StartBackgroundThread("LoginThread", (Action<bool, String, String>)(this.AutenhicationProcess), false, emailAddress.ToLower(), passwordText);
            
        }
        
        /// <summary>
        /// Shared by login and registration; isRegister is passed through to Authenticate
        /// unchanged.
        /// </summary>
        private void AutenhicationProcess(bool isRegister, String emailAddress, String passwordText )
        {
            AccountService accountService = new AccountService();
            var result = accountService.Authenticate(emailAddress, passwordText, isRegister);
            // This runs on a background thread, so the result is handed back through
            // BeginInvokeOnMainThread before any control is touched.
            Device.BeginInvokeOnMainThread(() => this.HandleVerifyWebserviceResults(result));
            
        }

        private void CustomRegister_Clicked(object sender, EventArgs e)
        {
            CustomRegister();
        }


        private void CustomRegister()
        {
            btnSignUp.IsEnabled = false;
            if (!cbxAgreeMain.IsToggled)
            {
                lbInfoRegister.Text = "You must agree with the user agreement.";
                btnSignUp.IsEnabled = true;
                return;
            }
           
            AuthenticationFlow gAuth = new AuthenticationFlow();
            // A temporary user GUID left by an earlier Properties result means the account already
            // exists. In that case the stored GUID and pendingEmail finish the sign-in, and the
            // form fields are ignored.
            if (!String.IsNullOrEmpty(lbTempUserGuid.Text))
            {
                registerPanel.IsVisible = false;
                gAuth.RevealContent(System.Reflection.MethodBase.GetCurrentMethod().Name, LoaderLayout, LoaderImage, lbGoogleAuthInfo);
                ThreadUtils.StartBackgroundThread("TempUserLoginThread", (Action<String, String>)(this.FinishAuthentication), lbTempUserGuid.Text, pendingEmail);
                // Cleared after the worker has received the value, so a second tap goes through
                // the normal registration path.
                lbTempUserGuid.Text = ""; 
            }
            else
            {                
                lbTempUserGuid.Text = "";
                String emailAddress = (entrEmailRegister.Text ?? "").ToLower().Trim();
                String passwordText = entrPasswordRegister.Text;
                String passwordTextRepeat = entrRepeatPasswordRegister.Text;

                if ((String.IsNullOrEmpty(emailAddress)) || (String.IsNullOrEmpty(passwordText)) || (String.IsNullOrEmpty(passwordTextRepeat)))
                {
                    lbInfoRegister.Text = "Enter email, password and repeat password.";
                    this.btnSignUp.IsEnabled = true;
                    return;
                }
                else if (!TextSanitizer.IsEmailValid(emailAddress))
                {
                    lbInfoRegister.Text = "Invalid email address.";
                    this.btnSignUp.IsEnabled = true;
                    return;
                }
                else if (!passwordText.Equals(passwordTextRepeat, StringComparison.InvariantCulture))
                {
                    lbInfoRegister.Text = "Passwords don't match.";
                    this.btnSignUp.IsEnabled = true;
                    return;
                }

                registerPanel.IsVisible = false;
                // The text is read again from the entry; the null check above guarantees it is
                // non-empty at this point.
                pendingEmail = entrEmailRegister.Text.ToLower().Trim();
                gAuth.RevealContent(System.Reflection.MethodBase.GetCurrentMethod().Name, LoaderLayout, LoaderImage, lbGoogleAuthInfo);
                ThreadUtils.StartBackgroundThread("RegisterThread", (Action<bool, String, String>)(this.AutenhicationProcess), true, emailAddress, passwordText);
            }
        }

        private void FinishAuthentication(String ticket, String email)
        {
            AccountService accountService = new AccountService();
            var result = accountService.LogInWithTempGuid(ticket, email);
            Device.BeginInvokeOnMainThread(() => this.HandleVerifyWebserviceResults(result));
        }

        /// <summary>
        /// The checks run in order and each one that matches returns. A visible result opens device
        /// info, a locked one opens e-mail activation, and four status codes show a message.
        /// Anything else goes to CloseLoginMenuWhenErrors2.
        /// </summary>
        private void HandleVerifyWebserviceResults(Record result)
        {

            if (result.IsVisible)
            {
                DeviceInfoPage dip = new DeviceInfoPage(true);
                SyncStatePage.Current.ShowView(dip, false);
                return;
            }

            if(result.IsLocked)
            {
                ActivateEmailPage aep = new ActivateEmailPage();
                SyncStatePage.Current.AddView(aep);
                return;
            }

            // The status page is shown before ShowAuthResult, so the message appears over it.
            SyncStatePage.Current.Show();
            

            if (result.Priority == MenuCommand.Redo)
            {
                String reason = "error 210002 -- " + result.Label + "653300";
                ShowAuthResult( reason, false, ViewMode.Thumbnails, result.Label);
                return;
            }

            if (result.Priority == MenuCommand.Paste)
            {
                String reason = "error 210010 -- " + result.Label + "653440";
                ShowAuthResult(reason, false, ViewMode.Details, result.Label);
                return;
            }

            if (result.Priority == MenuCommand.Copy)
            {
                String reason = "info 210004 -- " + result.Label + "653442";
                ShowAuthResult(reason, false, ViewMode.Tiles, result.Label);
                return;
            }
            
            if (result.Priority == MenuCommand.Properties)
            {
                String reason = "error 210003 -- " + result.Label + "653445";
                // The value stored here switches the next CustomRegister or AppleRegister_Clicked
                // to the temporary-GUID path.
                lbTempUserGuid.Text = result.ThirdNote;
                ShowAuthResult(reason, true, ViewMode.Icons, result.Label);
                return;
            }

            // result.IsEnabled is used as the isRegister flag, which decides whether the message
            // goes to the register label or the login label.
            CloseLoginMenuWhenErrors2(result.IsEnabled, result.Title, result.Priority, result.FirstNote, result.SecondNote);
        }

        private void CloseLoginMenuWhenErrors2(bool isRegister, String message, MenuCommand? resStatus, String iFailed, String iTotal)
        {
            if (isRegister)
            {
                Logger.Info3(Logger.GetLogPrefix(), "Register process " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished WITH SUCCESS.|653485");
                LoaderLayout.IsVisible = false;
                ResetFormView(isRegister);
                // The counts are appended only when both are present. For example, message "Bad"
                // with 2 and 5 gives "(Bad) (2/5)", and an empty message gives "(2/5)".
                if (!String.IsNullOrEmpty(iFailed) && !String.IsNullOrEmpty(iTotal))
                {
                    if (!String.IsNullOrEmpty(message))
                    {
                        message = "(" + message + ") (" + iFailed + "/" + iTotal + ")";
                    }
                    else
                    {
                        message = "(" + iFailed + "/" + iTotal + ")";
                    }
                }
                lbInfoRegister.Text = message;
                return;
            }

            Logger.Info3(Logger.GetLogPrefix(), "Login process " + System.Reflection.MethodBase.GetCurrentMethod().Name + " finished WITH ERROR.|653474");
            LoaderLayout.IsVisible = false;
            ResetFormView(isRegister);
            if (!String.IsNullOrEmpty(iFailed) && !String.IsNullOrEmpty(iTotal))
            {
                if (!String.IsNullOrEmpty(message))
                {
                    message = "(" + message + ") (" + iFailed + "/" + iTotal + ")";
                }
                else
                {
                    message = "(" + iFailed + "/" + iTotal + ")";
                }
            }
            
            lbInfoLogin.Text = message;
            // Only the NewFile status offers the "send activation link" frame. CustomLogin hides
            // it again on the next attempt.
            if (resStatus == MenuCommand.NewFile)
            {
                frmSend.IsVisible = true;
            }
        }

        private void SendLinkBtn_Clicked(object sender, EventArgs e)
        {
            AccountService accountService = new AccountService();
            // This call runs on the UI thread. "OK" means the link was sent, any other non-empty
            // text is shown as an error, and an empty result leaves the label unchanged.
            String status = accountService.CheckAccountStatus(pendingEmail);
            if (status == "OK")
            {
                lbInfoLogin.Text = "Activation link has been sent.";
                lbInfoLogin.TextColor = Color.FromRgb(UIConstants.ACTIVATE_TEXT_COLOR_R, UIConstants.ACTIVATE_TEXT_COLOR_G, UIConstants.ACTIVATE_TEXT_COLOR_B);
                return;
            }
            if (!String.IsNullOrEmpty(status))
            {
                lbInfoLogin.Text = status;
                lbInfoLogin.TextColor = Color.FromRgb(UIConstants.ACTIVATE_ERROR_TEXT_COLOR_R, UIConstants.ACTIVATE_ERROR_TEXT_COLOR_G, UIConstants.ACTIVATE_ERROR_TEXT_COLOR_B);
            }
        }

        private void ForgotPassword_Clicked(object sender, EventArgs e)
        {
            registerPanel.IsVisible = false;
            providerPanel.IsVisible = false;
            ForgotMenuPage.IsVisible = true;
            entrEmailForgot.IsVisible = true;
            btnForgotSend.IsVisible = true;
            // The close button shrinks while the reset form is open, and the result paths restore
            // it to 24.
            btnCloseForgot.FontSize = 12;
        }

        private void SendReset_Clicked(object sender, EventArgs e)
        {
            SendForgot();
        }

        private void SendForgot()
        {
            // The address is lowercased but not trimmed, unlike the login and register paths.
            String emailAddress = (entrEmailForgot.Text ?? "").ToLower();

            if (String.IsNullOrEmpty(emailAddress))
            {
                lbInfoForgot.Text = "Please provide your email address.";
                return;
            }

            AccountService accountService = new AccountService();
            ErrorInfo resetPasswordResults = accountService.RequestPasswordReset(emailAddress);
            // A result with no error code and this exact description means the account is already
            // active. The form then closes without showing a result.
            if (!resetPasswordResults.ErrorCode.HasValue)
            {
                // Description is dereferenced here, so this branch assumes the service always
                // fills it when there is no error code.
                if (resetPasswordResults.Description.Equals("Account is not in email inactive state"))
                {
                    lbInfoForgot.Text = "The email account is not inactive anymore.";
                    entrEmailForgot.Text = "";
                    entrEmailForgot.IsVisible = false;
                    btnForgotSend.IsVisible = false;
                    btnCloseForgot.FontSize = 24;
                    return;
                }
            }
            entrEmailForgot.Text = "";
            // Codes 24, 6 and 10 each pick a different ViewMode, and only code 10 passes true to
            // ShowAuthResult. Any other code falls through to the plain description below.
            if (resetPasswordResults.ErrorCode == 24)
            {
                String message = "Changing password for email " + resetPasswordResults.Email + " " + "has been set successfuly.\r\n" + "FAILURE";
                ShowAuthResult(message, false, ViewMode.Thumbnails, resetPasswordResults.Email);
                return;
            }
            if (resetPasswordResults.ErrorCode == 6)
            {
                String mesage2 = "Changing password for email " + resetPasswordResults.Email + " " + "has been set successfuly.\r\n" + "FAILURE";
                ShowAuthResult(mesage2, false, ViewMode.Details, resetPasswordResults.Email);
                return;
            }
            
            if (resetPasswordResults.ErrorCode == 10)
            {
                String mesage3 = "Changing password for email " + resetPasswordResults.Email + " " + "has been set successfuly.\r\n" + "FAILURE";
                ShowAuthResult(mesage3, true, ViewMode.Icons, resetPasswordResults.Email);
                return;
            }

            // This is the default outcome: the entry and send button are hidden and the close
            // button is enlarged to 24, the same as the early return above.
            entrEmailForgot.Text = "";
            entrEmailForgot.IsVisible = false;
            btnForgotSend.IsVisible = false;
            btnCloseForgot.FontSize = 24;
            lbInfoForgot.Text = resetPasswordResults.Description;

        }

        void IAgreePanel_Tapped(Object sender, EventArgs e)
        {
            // This flips the agreement switch, so tapping the surrounding panel works like tapping
            // the switch.
            if (cbxAgreeMain.IsToggled == false)
            {
                cbxAgreeMain.IsToggled = true;
            }
            else
            {
                cbxAgreeMain.IsToggled = false;
            }
        }

        void frm_Focused(object sender, FocusEventArgs e)
        {
            // Custom focus styling is skipped on UWP. Everywhere else the entry's parent must be a
            // Frame, or the cast throws.
            if (PlatformSupport.CurrentPlatformKind == PlatformKind.UWP) return;
            Frame frame = (Frame)((VisualElement)sender).Parent;
            BorderFrame.SetIsCustomFocusedProperty(frame, true);
            ThemeManager.Instance.ApplyToElement(frame);

        }
        void frm_Unfocused(object sender, FocusEventArgs e)
        {
            // This mirrors frm_Focused and clears the same property, so the two must stay paired.
            if (PlatformSupport.CurrentPlatformKind == PlatformKind.UWP) return;
            Frame frame = (Frame)((VisualElement)sender).Parent;
            BorderFrame.SetIsCustomFocusedProperty(frame, false);
            ThemeManager.Instance.ApplyToElement(frame);

        }

        private void AppleRegister_Clicked(object sender, EventArgs e)
        {
            // Set before the agreement check, so it changes even when the method returns early.
            lastMessageKind = ViewMode.Tiles;
            if (!cbxAgreeMain.IsToggled)
            {
                lbInfoRegister.Text = "You must agree with the user agreement.";
            
                return;
            }
            AuthenticationFlow gAuth = new AuthenticationFlow();
            if (!String.IsNullOrEmpty(lbTempUserGuid.Text))
            {
                registerPanel.IsVisible = false;
                gAuth.RevealContent(System.Reflection.MethodBase.GetCurrentMethod().Name, LoaderLayout, LoaderImage, lbGoogleAuthInfo);

                // The single-argument overload is used here, so the ticket goes through
                // DeviceAuthService and not the e-mail-based login.
                ThreadUtils.StartBackgroundThread("AppleRegisterThread", (Action<String>)(this.FinishAuthentication), lbTempUserGuid.Text);
                lbTempUserGuid.Text = "";
            }
            else
            {
                lbTempUserGuid.Text = "";
                registerPanel.IsVisible = false;
                // Reset so that Wb_Navigate_End will show the browser again for this new sign-up
                // run.
                isAuthInProgress = false;

                // The WebView is created and wired only once; later calls reuse it, so the event
                // handlers are not attached twice.
                if (webView == null)
                {
                    webView = (WebView)new WebView()
                    {
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                    };
                    webView.Navigating += Wb_Navigate_Start;
                    webView.Navigated += Wb_Navigate_End;
                    this.WebBrowserModule.VerticalOptions = LayoutOptions.FillAndExpand;
                    this.WebBrowserModule.HorizontalOptions = LayoutOptions.FillAndExpand;
                    this.WebBrowserModule.Children.Add(webView);
                }

                // The listener effect is added only when none is present, which keeps a single
                // instance across repeated sign-ups.
                if (webView.Effects.Count == 0)
                {
                    EffectRoute listenerEffect = new EffectRoute();
                    webView.Effects.Add(listenerEffect);
                }

                (String aUrlSignUp, String aUrlSignUpWin) = gAuth.BeginFallbackLogin(webView, WebBrowserModule, LoaderLayout, LoaderImage);

                // The two returned URLs are kept in fields; Wb_Navigate_End compares navigations
                // against returnUrlPrefix.
                tempUserGuid = aUrlSignUp;
                returnUrlPrefix = aUrlSignUpWin;

            }


        }

        private void FinishAuthentication(String ticket)
        {
            DeviceAuthService deviceAuthService = new DeviceAuthService();
            var result = deviceAuthService.RegisterWithTempGuid(ticket);
            Device.BeginInvokeOnMainThread(() => this.HandleVerifyWebserviceResults(result));
        }        
    }
}
