/*
 * Lists, adds and removes the account's sign-in methods inside a StackLayout. Task1 fetches the
 * method list from the server, replaces every locally stored account row with it in one
 * RunInTransaction call, and then has Task2 rebuild the grid from those stored rows. OnAppearing
 * calls Task2 alone, so the grid shows stored data without a network call. Password methods are
 * created through AccountService; the three browser flows share one lazily built WebView, whose
 * navigation events reach HandleNavigation. HandleNavigation picks the matching token callback
 * from the static pendingAppleType, and each callback verifies the token and then refreshes
 * through Task1.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Net;
using System.Runtime.CompilerServices;
using syrinex.logger;
using Newtonsoft.Json;
using syrinex.ui.helper;
using syrinex.ui.style;
using syrinex.orm.dbinterface;
using static syrinex.logger.Logger;


namespace syrinex.ui
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginMethodPage : StackLayout, IInitializable
    {
        /// <summary>
        /// Nonce returned by StartAuthentication in the Google-button flow and later passed to
        /// VerifySocialLogin, so a new flow must start before OnGoogleTokenReceived can check a
        /// token.
        /// </summary>
        private static string authNonce;
        private static string authState;
        /// <summary>
        /// Created by the first flow button pressed and then reused by every later flow, so its
        /// event handlers are attached only once.
        /// </summary>
        private WebView webView;
        private static string pendingWebUrl;
        private static string authEndpoint;
        /// <summary>
        /// URL prefix that HandleNavigation and Wb_Navigate_End treat as the end of a flow; each
        /// flow button overwrites it with the value its AuthenticationFlow call returns.
        /// </summary>
        private static string returnUrlPrefix = AppConstants2.SignInReturnUrl;
        /// <summary>
        /// Set once a flow has produced a token, so Wb_Navigate_End stops making the browser
        /// visible again; each flow button clears it.
        /// </summary>
        private static bool isWebFlowCompleted = false;
        /// <summary>
        /// Chooses which token callback HandleNavigation runs: Details for Google, Thumbnails for
        /// Microsoft, Tiles for Apple. The initial Icons value matches no case, so a token seen
        /// before any flow starts is ignored.
        /// </summary>
        private static ViewMode pendingAppleType = ViewMode.Icons;

        /// <summary>
        /// Tap recognizers and delete buttons made by the last Task2 run; Task2 empties both lists
        /// before it builds the next set of rows.
        /// </summary>
        private List<TapGestureRecognizer> tapRecognizers = new List<TapGestureRecognizer>();

        private List<Button> deleteButtons = new List<Button>();

        public LoginMethodPage()
        {
            // Loads the XAML, which creates the named controls (slMethodsMain, lbLoginError and
            // the rest) that every other method uses.
            InitializeComponent();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnAppearing()
        {
            // Passes a fixed identifier to the shared SyncStatePage, then renders only what is
            // already stored, with no server call.
            SyncStatePage.Current.ShowMessage("70e5aaaef1f74ae793daba2d57510b8b");
            Task2();
        }

        /// <summary>
        /// Always true, and IsInitialized returns this value, so the page always reports itself as
        /// initialized.
        /// </summary>
        public bool CanGoBack() => true;

        void IInitializable.Initialize() => OnAppearing();

        bool IInitializable.IsInitialized() => CanGoBack();

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Task1()
        {
            try
            {
                // Queued on the main thread because Task1 may run off it, and controls must only
                // be changed from the UI thread.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => { ResetMessages(); });

                var token = AppServices.AppServices.Preferences.AuthToken;

                // Posts the stored auth token and blocks until the response string arrives. A
                // failure here is caught below and leaves the stored rows unchanged.
                string response = WebHelpers.PostWithRetry(("https://api.example/v2/user/"), token)
                    .ReadAsString();
                AccountProfile profile = WebHelpers.DeserializeJson<AccountProfile>(response);
                var db = AppServices.AppServices.FileIndex;
                // Every stored account is deleted and then one row is inserted per server login
                // method, all with the same dbConn and dbTxn, so the local table ends up a copy of
                // the server list.
                db.GetTransactionRunner().RunInTransaction((dbConn, dbTxn) =>
                {
                    foreach (var storedMethod in db.GetTransactionRunner().Bookmarks.ListAccounts(dbConn, dbTxn))
                    {
                        db.GetTransactionRunner().Bookmarks.DeleteAccount(dbConn, dbTxn, storedMethod.Id);
                    }
                    foreach (LoginMethodInfo methodInfo in profile.LoginMethods)
                    {
                        // Email goes into Token, the numeric method kind into ExpiresAt, and the
                        // active flag into IsActive. Task2 reads these fields back as email,
                        // method kind and active state.
                        UserGroup userGroup = new UserGroup();
                        userGroup.Token = methodInfo.Email;
                        userGroup.ExpiresAt = methodInfo.Method;
                        userGroup.IsActive = methodInfo.Active;
                        db.GetTransactionRunner().Bookmarks.InsertAccount(dbConn, dbTxn, userGroup);
                    }
                });

                // Rebuilds the grid only after the transaction has returned, so the new rows are
                // drawn.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => { Task2(); });
            }
            catch (Exception ex)
            {
                bool showError = true;
                // A WebException whose response has a header (named by
                // ServiceConstants.ProfilesFolderName) that parses as an unsigned integer is
                // mapped to a MenuCommand. NumberStyles.None accepts digits only, so a sign or
                // spaces make the parse fail and the generic error is shown.
                if (ex is System.Net.WebException webException)
                {
                    using (var webResponse = webException.Response)
                    {
                        var httpResponse = (HttpWebResponse)webResponse;
                        if (httpResponse != null && int.TryParse(httpResponse.GetResponseHeader(ServiceConstants.ProfilesFolderName), NumberStyles.None,
                                CultureInfo.InvariantCulture, out int statusCode))
                        {
                            MenuCommand status = (MenuCommand)statusCode;
                            if (status != MenuCommand.Open)
                            {
                            }
                            // Only the Open code stays silent; any other parsed code, a missing
                            // header or a non-web exception shows DefaultErrorText.
                            showError = status != MenuCommand.Open;
                        }
                    }
                }
                if (showError)
                {
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        lbLoginError.Text = UiResource.DefaultErrorText;
                        lbLoginError.IsVisible = true;
                    });
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Task2()
        {
            // Filled inside the transaction callback and read after it returns, so the rows are
            // fully loaded before any control is built.
            List<UserGroup> loginMethods_local = new List<UserGroup>();
            VfsStorage db = AppServices.AppServices.FileIndex;
            db.GetTransactionRunner().RunInTransaction((dbConn, dbTxn) =>
            {

                loginMethods_local = db.GetTransactionRunner().Bookmarks.ListAccounts(dbConn, dbTxn);

            });

            foreach (TapGestureRecognizer tapRecognizer in tapRecognizers)
            {
                tapRecognizer.Tapped -= (sender, args) =>
                {
                    OnDetailsTapped(sender, args, null);
                };
            }
            foreach (Button deleteButton in deleteButtons)
            {
                deleteButton.Clicked -= (sender, args) =>
                {
                    OnDeleteMethodClicked(sender, args, null);
                };
            }

            // Old rows, recognizers and buttons are dropped so that each call draws the list once,
            // with no duplicated rows.
            tapRecognizers.Clear();
            deleteButtons.Clear();
            slMethodsMain.Children.Clear();


            // Grid row index. Each account fills one row across three columns: method name in
            // column 0, email in column 1, actions in column 2.
            int row = 0;
            foreach (var el in loginMethods_local)
            {
                // Method kinds 1, 3, 4 and 5 map to their resource texts; any other value, for
                // example 2, gives an empty label.
                Label lbMethod = new Label
                    {
                        Text = el.ExpiresAt == 1 ? UiResource.LoginMethod1Text :
                            el.ExpiresAt == 3 ? UiResource.LoginMethod3Text :
                            el.ExpiresAt == 4 ? UiResource.LoginMethod4Text :
                            el.ExpiresAt == 5 ? UiResource.LoginMethod5Text :
                            "",
                        ClassId = "lbMethod", Margin = 2, Padding = 5, FontSize = FontSizes.ScaledSize14, FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.CenterAndExpand
                    };
                slMethodsMain.Children.Add(lbMethod, 0, row);
                ThemeManager.Instance.ApplyToElement(lbMethod);
                Label lbEmail = new Label
                    {
                        ClassId = "lbEmail", Text = el.Token, Margin = 2, Padding = 5, FontSize = FontSizes.ScaledSize14, VerticalOptions = LayoutOptions.CenterAndExpand
                    };
                slMethodsMain.Children.Add(lbEmail, 1, row);
                ThemeManager.Instance.ApplyToElement(lbEmail);
                StackLayout slHolder = new StackLayout {Orientation = StackOrientation.Horizontal};
                // Only an inactive method of kind 1 gets a delete button; for example, ExpiresAt 1
                // with IsActive true shows only the details frame.
                if (el.ExpiresAt == 1 && !el.IsActive)
                {
                    Button btnDelete = new Button {Text = UiResource.DeleteText, Padding = 4, Margin = 2, FontSize = FontSizes.ScaledSize12, ClassId = "btnDelete", VerticalOptions = LayoutOptions.Center};
                    // Each handler captures its own el, because a foreach variable is new on every
                    // pass, so each button passes its row's email.
                    btnDelete.Clicked += (sender, args) =>
                    {
                        OnDeleteMethodClicked(sender, args, el.Token);
                    };
                    btnDelete.HorizontalOptions = LayoutOptions.Start;
                    deleteButtons.Add(btnDelete);
                    slHolder.Children.Add(btnDelete);
                    ThemeManager.Instance.ApplyToElement(btnDelete);
                }
                // Details frame with the more-options image; tapping it opens the remove
                // confirmation for this row's email.
                Frame frDetails = new Frame
                {
                    HasShadow = false, ClassId = "frDetails", Padding = 2, Margin = 2, BorderColor = Color.Gray, CornerRadius = 0, VerticalOptions = LayoutOptions.Center, Effects = {new RoutingEffectTwo()},
                    Content = new Image
                    {
                        Source = ImageProviderExtension.MakeImageSource("opt_more"), WidthRequest = 25
                    },
                };
                TapGestureRecognizer tapRecognizer = new TapGestureRecognizer();
                tapRecognizer.Tapped += (sender, args) =>
                {
                    OnDetailsTapped(sender, args, el.Token);
                };
                frDetails.GestureRecognizers.Add(tapRecognizer);
                frDetails.HorizontalOptions = LayoutOptions.Start;
                tapRecognizers.Add(tapRecognizer);
                slHolder.Children.Add(frDetails);
                slMethodsMain.Children.Add(slHolder, 2, row);
                ThemeManager.Instance.ApplyToElement(frDetails);
                row++;
            }
        }

        private void btnCreateMethod_Clicked(object sender, EventArgs e)
        {
            // Opens the creation panel on the password tab with empty fields.
            slNewMethodBtns.IsVisible = true;
            btnCancelCreateMethod.IsVisible = true;
            frCustomForm.IsVisible = true;
            SetTabFontAttributes(true, false, false, false);
            ClearCustomForm();
        }

        private void btnCancelCreateMethod_Clicked(object sender, EventArgs e)
        {
            HideCreateForms();
        }

        private void btnShowCustom_Clicked(object sender, EventArgs e)
        {
            // Each tab handler makes exactly one of the four forms visible and bolds the matching
            // tab through SetTabFontAttributes.
            frGoogleForm.IsVisible = false;
            frMicrosoftForm.IsVisible = false;
            frAppleForm.IsVisible = false;
            frCustomForm.IsVisible = true;
            ClearCustomForm();
            SetTabFontAttributes(true, false, false, false);
        }

        private void btnShowGoogle_Clicked(object sender, EventArgs e)
        {
            frGoogleForm.IsVisible = true;
            frMicrosoftForm.IsVisible = false;
            frAppleForm.IsVisible = false;
            frCustomForm.IsVisible = false;
            SetTabFontAttributes(false, true, false, false);
        }

        private void btnShowMicrosoft_Clicked(object sender, EventArgs e)
        {
            frGoogleForm.IsVisible = false;
            frMicrosoftForm.IsVisible = true;
            frAppleForm.IsVisible = false;
            frCustomForm.IsVisible = false;
            SetTabFontAttributes(false, false, true, false);
        }

        private void btnShowApple_Clicked(object sender, EventArgs e)
        {
            frGoogleForm.IsVisible = false;
            frMicrosoftForm.IsVisible = false;
            frAppleForm.IsVisible = true;
            frCustomForm.IsVisible = false;
            SetTabFontAttributes(false, false, false, true);
        }

        /// <summary>
        /// Each flag bolds its own tab button and clears bold from it otherwise, so calling with
        /// one true flag leaves a single tab highlighted.
        /// </summary>
        private void SetTabFontAttributes(bool custom, bool google, bool microsoft, bool apple)
        {
            if (custom)
            {
                btnShowCustom.FontAttributes = FontAttributes.Bold;
            }
            else
            {
                btnShowCustom.FontAttributes = FontAttributes.None;
            }
            if (google)
            {
                btnShowGoogle.FontAttributes = FontAttributes.Bold;
            }
            else
            {
                btnShowGoogle.FontAttributes = FontAttributes.None;
            }
            if (microsoft)
            {
                btnShowMicrosoft.FontAttributes = FontAttributes.Bold;
            }
            else
            {
                btnShowMicrosoft.FontAttributes = FontAttributes.None;
            }
            if (apple)
            {
                btnShowApple.FontAttributes = FontAttributes.Bold;
            }
            else
            {
                btnShowApple.FontAttributes = FontAttributes.None;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnDeleteMethodClicked(object sender, EventArgs e, string email)
        {
            AccountService accountService = new AccountService();
            var status = accountService.CheckAccountStatus(email);
            if (status == "reload")
            {
                // Task1 runs on the calling thread here, so the server fetch and database rewrite
                // finish before the confirmation text is queued.
                Task1();
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    lbLoginInfo.Text = "Method was deleted successfully.";
                    lbLoginInfo.IsVisible = true;
                });
            }
            else if (!string.IsNullOrEmpty(status))
            {
                lbLoginError.Text = status;
                lbLoginError.IsVisible = true;
            }
        }

        /// <summary>
        /// Stores the tapped row's email in lbEmailForRemoving, where btnRemoveMethod_Clicked reads
        /// it back when the user confirms.
        /// </summary>
        private void OnDetailsTapped(object sender, EventArgs e, string email)
        {
            lbEmailForRemoving.Text = email;
            slConfirmRemove.IsVisible = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void btnRemoveMethod_Clicked(object sender, EventArgs e)
        {
            try
            {
                var token = AppServices.AppServices.Preferences.AuthToken;

                // Request body holds the email saved by OnDetailsTapped and the current auth
                // token.
                var body = WebHelpers.SerializeJson(new EmailTokenRequest() {email = lbEmailForRemoving.Text, token = token}
                    );
                string response = WebHelpers.PostWithRetry(("https://api.example/v2/user/loginmethod"), body)
                    .ReadAsString();
                // Reloads the method list so the removed entry disappears, then closes the
                // confirmation panel.
                Task1();
                slConfirmRemove.IsVisible = false;

            }
            catch (Exception ex)
            {
                // Only a WebException with a parseable status header is reported, and it also
                // closes the panel and clears the email. Any other failure shows no message and
                // leaves the confirmation open.
                if (ex is System.Net.WebException webException)
                {
                    using (var webResponse = webException.Response)
                    {
                        var httpResponse = (HttpWebResponse)webResponse;
                        if (httpResponse != null && int.TryParse(httpResponse.GetResponseHeader(ServiceConstants.ProfilesFolderName), NumberStyles.None,
                                CultureInfo.InvariantCulture, out int statusCode))
                        {
                            string status_message = null;
                            // Maps the numeric header value onto MenuCommand. Open reads as a
                            // missing method, four other codes have their own resource texts, and
                            // any other number gets DefaultErrorText.
                            switch ((MenuCommand)statusCode)
                            {
                                case MenuCommand.Open:
                                    status_message = ("Login method doesn't exists.");
                                    break;
                                case MenuCommand.Resume:
                                    status_message = UiResource.ResumeErrorText;
                                    break;
                                case MenuCommand.Download:
                                    status_message = UiResource.DownloadErrorText;
                                    break;
                                case MenuCommand.Help:
                                    status_message = UiResource.HelpErrorText;
                                    break;
                                case MenuCommand.Settings:
                                    status_message = UiResource.SettingsErrorText;
                                    break;
                                default:
                                    status_message = UiResource.DefaultErrorText;
                                    break;
                            }
                            lbLoginError.Text = status_message;
                            lbLoginError.IsVisible = true;
                            lbEmailForRemoving.Text = "";
                            slConfirmRemove.IsVisible = false;
                        }
                    }
                }
            }
        }

        private void btnCancelRemove_Clicked(object sender, EventArgs e)
        {
            // Clears the stored email together with hiding the panel, so a later confirmation
            // cannot reuse it.
            lbEmailForRemoving.Text = "";
            slConfirmRemove.IsVisible = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void btnCreateCustom_Clicked(object sender, EventArgs e)
        {
            // The email is lowercased and trimmed before the checks and the service call; the
            // passwords are used exactly as typed.
            var email = enrEmail.Text.ToLower().Trim();
            var password = enrPassword.Text;
            var repeatPassword = enrRepeatPassword.Text;

            // Checks stop at the first failure, in order: empty field, invalid email, passwords
            // that differ. Each failure shows its own message and skips the service call.
            if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password) || string.IsNullOrEmpty(repeatPassword))
            {
                lbLoginError.Text = UiResource.FillAllFieldsText;
                lbLoginError.IsVisible = true;
                return;
            }

            if (!TextSanitizer.IsValidEmail(email))
            {
                lbLoginError.Text = UiResource.InvalidEmailText;
                lbLoginError.IsVisible = true;
                return;
            }

            if (!password.Equals(repeatPassword, StringComparison.InvariantCulture))
            {
                lbLoginError.Text = UiResource.PasswordsDifferText;
                lbLoginError.IsVisible = true;
                return;
            }

            lbLoginError.Text = "";
            lbLoginError.IsVisible = false;

            // ResetPassword returns a success flag and a message. On success the list is reloaded
            // and the create forms closed; on failure the message is shown.
            AccountService accountService = new AccountService();
            (bool success, string message) = accountService.ResetPassword(email, password);

            if (success)
            {
                Task1();
                HideCreateForms();
            }
            else
            {
                lbLoginError.Text = message;
                lbLoginError.IsVisible = true;
            }
        }

        private void btnGoogleMethod_Clicked(object sender, EventArgs e)
        {

            // Details routes the token found by HandleNavigation to OnGoogleTokenReceived. The
            // completed flag is cleared so Wb_Navigate_End can show the browser again.
            pendingAppleType = ViewMode.Details;
            isWebFlowCompleted = false;


            // The WebView is built and added to WebBrowserModule only once. Later flows reuse it,
            // and the Navigating and Navigated handlers are not attached twice.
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

            // StartAuthentication returns the nonce, state, start URL and return-URL prefix, and
            // is given OnGoogleTokenReceived and HandleNavigation as its callbacks.
            AuthenticationFlow webLoginFlow = new AuthenticationFlow();
            (authNonce, authState, pendingWebUrl, returnUrlPrefix) = webLoginFlow.StartAuthentication(
                OnGoogleTokenReceived, HandleNavigation, webView, WebBrowserModule, LoaderLayout, LoaderImage, null);
        }

        private void OnGoogleTokenReceived(string idToken)
        {
            // Hides the browser and marks the flow complete before verifying, so a later Navigated
            // event does not bring the browser back.
            WebBrowserModule.IsVisible = false;
            isWebFlowCompleted = true;

            AuthenticationFlow webLoginFlow = new AuthenticationFlow();
            // RevealContent is given this method's own name, read at run time through reflection.
            webLoginFlow.RevealContent(System.Reflection.MethodBase.GetCurrentMethod().Name, LoaderLayout, LoaderImage, null);

            AuthService authService = new AuthService();
            (bool success, string message) = authService.VerifySocialLogin(idToken, authNonce);
            if (success)
            {
                Task1();
            }
            else
            {
                lbLoginError.Text = message;
                lbLoginError.IsVisible = true;
            }
            LoaderImage.CancelAnimations();
            LoaderLayout.IsVisible = false;
            HideCreateForms();
        }

        private void btnMicrosoftMethod_Clicked(object sender, EventArgs e)
        {
            // Resets the prefix to the default before the flow begins; BeginLoginFlow then
            // replaces it along with the start URL.
            returnUrlPrefix = AppConstants2.SignInReturnUrl;
            slNewMethodBtns.IsVisible = false;
            // Thumbnails routes the token to OnMicrosoftTokenReceived. The main list panel is
            // hidden while the browser flow runs.
            pendingAppleType = ViewMode.Thumbnails;
            isWebFlowCompleted = false;
            slLoginMethodMain.IsVisible = false;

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

            AuthenticationFlow webLoginFlow = new AuthenticationFlow();
            (pendingWebUrl, returnUrlPrefix) = webLoginFlow.BeginLoginFlow(
                webView, WebBrowserModule, LoaderLayout, LoaderImage);
        }

        private void OnMicrosoftTokenReceived(string idToken)
        {
            WebBrowserModule.IsVisible = false;
            isWebFlowCompleted = true;

            DeviceAuthService authenticationClient = new DeviceAuthService();
            (bool success, string message) = authenticationClient.VerifySocialToken(idToken);
            if (success)
            {
                Task1();
            }
            else
            {
                lbLoginError.Text = message;
                lbLoginError.IsVisible = true;
            }
            LoaderImage.CancelAnimations();
            LoaderLayout.IsVisible = false;
            slLoginMethodMain.IsVisible = true;
            HideCreateForms();
        }


        private void btnAppleMethod_Clicked(object sender, EventArgs e)
        {
            returnUrlPrefix = AppConstants2.SignInReturnUrl;
            slNewMethodBtns.IsVisible = false;
            isWebFlowCompleted = false;
            // Tiles routes the token to OnAppleTokenReceived. Like the Microsoft flow, this hides
            // the method buttons and the main panel.
            pendingAppleType = ViewMode.Tiles;
            slLoginMethodMain.IsVisible = false;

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

            // Adds an EffectRoute only when the shared WebView has no effects yet, so repeated use
            // adds just one. The effect then stays on the WebView for every later flow.
            if (webView.Effects.Count == 0)
            {
                EffectRoute effectRoute = new EffectRoute();
                webView.Effects.Add(effectRoute);
            }

            AuthenticationFlow webLoginFlow = new AuthenticationFlow();
            (pendingWebUrl, returnUrlPrefix) = webLoginFlow.BeginFallbackLogin(
                webView, WebBrowserModule, LoaderLayout, LoaderImage);
        }

        private void OnAppleTokenReceived(string idToken)
        {
            // Same verification path as the Microsoft callback: hide the browser, mark the flow
            // complete, verify with DeviceAuthService, then restore the main panel and close the
            // forms.
            WebBrowserModule.IsVisible = false;
            isWebFlowCompleted = true;

            DeviceAuthService deviceAuthService = new DeviceAuthService();
            (bool success, string message) = deviceAuthService.VerifySocialToken(idToken);
            if (success)
            {
                Task1();
            }
            else
            {
                lbLoginError.Text = message;
                lbLoginError.IsVisible = true;
            }

            LoaderImage.CancelAnimations();
            LoaderLayout.IsVisible = false;
            slLoginMethodMain.IsVisible = true;
            HideCreateForms();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleNavigation(string url)
        {
            // Logs only the part before the first '?' or '#', so the query and fragment, which may
            // carry an id_token, stay out of the log.
            Logger.Info3(Logger.GetLogPrefix(), $"Start_Navigate: Url = {url.Split('?', '#')[0]}");

            // Only URLs starting with the fixed login-host path or with the current
            // returnUrlPrefix are examined (ordinal comparison); any other navigation returns at
            // once.
            if (!url.StartsWith("https://login.example/auth/app1", StringComparison.Ordinal)
                && !url.StartsWith(returnUrlPrefix, StringComparison.Ordinal))
            {
                return;
            }

            var parts = WebHelpers.ParseQueryString(url);
            // A matching URL with no id_token parameter is ignored; the flow goes on until a URL
            // that carries one.
            var idToken = parts["id_token"];
            if (idToken == null)
            {
                return;
            }

            // The token callback is chosen by the flow type set when the button was pressed.
            // Icons, the start value, matches no case and drops the token.
            switch (pendingAppleType)
            {
                case ViewMode.Details:
                    OnGoogleTokenReceived(idToken);
                    return;
                case ViewMode.Tiles:
                    OnAppleTokenReceived(idToken);
                    return;
                case ViewMode.Thumbnails:
                    OnMicrosoftTokenReceived(idToken);
                    return;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void Wb_Navigate_Start(object sender, Xamarin.Forms.WebNavigatingEventArgs e)
        {
            // A null URL becomes an empty string, which matches neither prefix, so
            // HandleNavigation returns without doing anything.
            Logger.Info3(Logger.GetLogPrefix(), $"Wb_Navigate_Start: Url = {(e.Url ?? "").Split('?', '#')[0]}");

            HandleNavigation(e.Url ?? "");
        }

       [MethodImpl(MethodImplOptions.NoInlining)]
        void Wb_Navigate_End(object sender, Xamarin.Forms.WebNavigatedEventArgs e)
        {
            var parts = WebHelpers.ParseQueryString(e.Url);

            // A loaded page on either prefix that carries an id_token marks the flow complete and
            // hides the browser, which stops the final check below from showing it again.
            if (e.Url.StartsWith("https://login.example/auth/app1") || e.Url.StartsWith(returnUrlPrefix))
            {
                if (parts["id_token"] != null)
                {
                    isWebFlowCompleted = true;
                    WebBrowserModule.IsVisible = false;
                }
            }

            if (LoaderLayout.IsVisible)
            {
                // While the loader is showing, a loaded page that is neither an inline base64 HTML
                // page nor the return URL stops the loader and calls SyncStatePage.Current.Show().
                if (!e.Url.StartsWith("data:text/html;charset=utf-8;base64") && !e.Url.StartsWith(returnUrlPrefix))
                {
                    LoaderImage.CancelAnimations();
                    LoaderLayout.IsVisible = false;
                    SyncStatePage.Current.Show();
                }
            }

            // After the first real page loads, the browser is made visible unless a token has
            // already completed the flow.
            if (!WebBrowserModule.IsVisible && !isWebFlowCompleted)
            {
                WebBrowserModule.IsVisible = true;
            }

        }

        /// <summary>
        /// Empties the password-form entries; used when the form opens and by ResetMessages.
        /// </summary>
        private void ClearCustomForm()
        {
            enrEmail.Text = "";
            enrPassword.Text = "";
            enrRepeatPassword.Text = "";
        }

        /// <summary>
        /// Closes every create form, the tab buttons and the cancel button, and returns the page to
        /// the plain list view.
        /// </summary>
        private void HideCreateForms()
        {
            btnCancelCreateMethod.IsVisible = false;
            frGoogleForm.IsVisible = false;
            frMicrosoftForm.IsVisible = false;
            frAppleForm.IsVisible = false;
            frCustomForm.IsVisible = false;
            slNewMethodBtns.IsVisible = false;
        }

        /// <summary>
        /// Clears both message labels, the pending email for removal and the password form; Task1
        /// runs this first on each refresh.
        /// </summary>
        private void ResetMessages()
        {
            lbLoginError.Text = "";
            lbLoginInfo.Text = "";
            lbLoginInfo.IsVisible = false;
            lbLoginError.IsVisible = false;
            lbEmailForRemoving.Text = "";
            ClearCustomForm();
        }
    }
}
