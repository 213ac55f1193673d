/*
 * Client-side account flows that talk to a backend over HTTP: registration that returns an
 * activation token, activation-status checks, token resend, email activation, password login,
 * login by a temporary code, and password reset. The JSON requests for registration, activation
 * and both logins carry the local listen addresses and the version bounds. On success the
 * activation and login paths write node, DNS and connector data to LocalSettingsStore. Register
 * and the NewFile failure branch of both logins leave an email and token in ActivateEmailPage's
 * static fields, and ActivateEmail later reads them, so one of those calls must come first. Each
 * method that posts a request catches every exception and reports failure through its return
 * value, mapping a numeric response header, cast to MenuCommand, onto message constants.
 */
using syrinex.backend;
using syrinex.logger;
using syrinex.platform;
using syrinex.ui;
using syrinex.util.common;
using syrinex.util.slim;
using Konscious.Security.Cryptography;
using System;
using System.Globalization;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;

/// <summary>
/// Holds no instance fields; all shared state lives in the static ActivateEmailPage fields and in
/// LocalSettingsStore, so any instance behaves the same.
/// </summary>
internal class AccountService
{
    /// <summary>
    /// Chooses a path on is2fa: true sends the registration request through Register, false goes
    /// straight to LogInWithPassword. Register can itself fall back to LogInWithPassword when the
    /// server answers with code MenuCommand.Delete, so a true flag can still end in a password
    /// login.
    /// </summary>
    public Record Authenticate(string email, string password, bool is2fa)
    {
        if (is2fa)
        {
            return Register(email, password);
        }
        else
        {
            return LogInWithPassword(email, password);
        }
    }

    /// <summary>
    /// NoInlining stops the JIT from folding this method into its callers, so it keeps its own
    /// stack frame; every network method here carries the same attribute.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public Record Register(string email, string password)
    {
        string method = Logger.GetLogPrefix();
        // The password is hashed before the try, so an exception from HashPassword reaches the
        // caller instead of becoming an error Record.
        string passwordHash = HashPassword(password);

        Record result = new Record();
        try
        {
            // The listen port is turned into the tcpListeners value by
            // WebHelpers.JoinLocalAddresses; every request that carries listeners does this same
            // pairing.
            int tcpListeners = LocalSettingsStore.GetListenPort();

            // currentApiVersion and minimumApiVersion come from PackageParser.MaxItemCount and
            // DefaultItemCount, the same pair sent by ActivateEmail and both logins, so changing
            // either changes what the server sees from all four requests.
            string requestContent = WebHelpers.SerializeJson(
                new AccountRegistrationRequest
                {
                    email = email,
                    hashPassword = passwordHash,
                    tcpListeners = WebHelpers.JoinLocalAddresses(tcpListeners),
                    softwareVersion = Consts.Version,
                    currentApiVersion = PackageParser.MaxItemCount,
                    minimumApiVersion = PackageParser.DefaultItemCount
                }
            );

            // Posts to auth/passwordRecover2FA and reads the body as a
            // RegistrationOperationResult; only its Token is used afterwards.
            var response = WebHelpers.DeserializeJson<RegistrationOperationResult>(
                WebHelpers.PostWithRetry("auth/passwordRecover2FA", requestContent)
                       .ReadContent()
            );

            // These two static fields are exactly what ActivateEmail sends, so a later Register
            // call or a NewFile login failure overwrites the pending activation.
            ActivateEmailPage.EmailForActivation = email;
            ActivateEmailPage.TokenForActivation = response.Token;

            // Only Android and iOS persist the Debug settings level here; other platforms leave
            // stored settings untouched on a successful registration.
            if (PlatformSupport.CurrentPlatformKind == PlatformKind.ANDROID ||
                PlatformSupport.CurrentPlatformKind == PlatformKind.IOS)
            {
                LocalSettingsStore.SaveSettings(LogLevel2.Debug);
            }

            // The success Record has IsLocked true and IsVisible false. The catch path sets
            // IsLocked false with a message in Title, so IsLocked is what tells a sent email apart
            // from a failure.
            result.Title = "E-mail " + email + " sent";
            result.IsVisible = false;
            result.IsLocked = true;
            result.IsEnabled = true;
            result.Label = email;

            return result;
        }
        catch (Exception ex)
        {
            // Every exception ends up here, including a failed parse of the response body. Only a
            // WebException is inspected for server headers; anything else keeps the
            // EmailActivationFailed label.
            Logger.Info2(method, "Error while trying to authenticate", ex);
            string emailActivationLabel = Consts.EmailActivationFailed;
            if (ex is WebException webEx)
            {
                // WebException.Response is null when no HTTP response arrived, for example on a
                // connection failure. The using block disposes the response once its headers are
                // read, including on the early return below.
                using (WebResponse response = webEx.Response)
                {
                    var webResponse = (HttpWebResponse)response;
                    if (webResponse != null)
                    {
                        // Reads three headers. The numeric code comes from the header named by
                        // ServiceConstants.ProfilesFolderName, and two text notes go into
                        // FirstNote and SecondNote even when the code is missing or unparsable.
                        string errorCode = webResponse.GetResponseHeader(ServiceConstants.ProfilesFolderName);
                        result.FirstNote = webResponse.GetResponseHeader(ServiceConstants.ConfigFileName);
                        result.SecondNote = webResponse.GetResponseHeader(Consts.InternalMessageHeader);
                        // NumberStyles.None accepts plain digits only: "12" parses, while " 12",
                        // "-1" or "+12" fail and leave the default label with Priority unset.
                        if (Int32.TryParse(errorCode, NumberStyles.None, CultureInfo.InvariantCulture, out int hcode))
                        {
                            // Any parsable code, recognised or not, stores the Verbose settings
                            // level before the switch runs.
                            LocalSettingsStore.SaveSettings(LogLevel2.Verbose);
                            switch ((MenuCommand)hcode)
                            {
                                case MenuCommand.Open:
                                    emailActivationLabel = Consts.NotificationsPageRecoverSecretMasterKeyFailed;
                                    break;
                                case MenuCommand.Delete:
                                    // Delete abandons registration and retries as a password login
                                    // with the same credentials. The Record from LogInWithPassword
                                    // is returned as is, without the notes read above and without
                                    // this method's Priority.
                                    return LogInWithPassword(email, password);
                                case MenuCommand.Redo:
                                    emailActivationLabel = Consts.NotificationsPageRipCtrlBlocked;
                                    break;
                                case MenuCommand.Paste:
                                    emailActivationLabel = Consts.NotificationsPageDNSCancel;
                                    break;
                                case MenuCommand.Cut:
                                    emailActivationLabel = Consts.NotificationsPageDNSWaiting2H;
                                    break;
                                case MenuCommand.SelectAll:
                                    emailActivationLabel = Consts.NotificationsPageEmailTokenNotValid;
                                    break;
                                case MenuCommand.Refresh:
                                    emailActivationLabel = Consts.EmailActivationInternalError;
                                    break;
                                // Unknown codes still reach the Priority assignment, and an enum
                                // cast accepts any int, so Priority can hold a value outside the
                                // named MenuCommand members.
                                default:
                                    emailActivationLabel = Consts.NotificationsPageError;
                                    break;
                            }
                            result.Priority = (MenuCommand)hcode;
                        }
                    }
                }
            }
            // Failure result: the Title carries the chosen message and IsLocked is false. The
            // Label is the email in both the success and failure cases.
            result.Label = email;
            result.Title = emailActivationLabel;
            result.IsVisible = false;
            result.IsLocked = false;
            result.IsEnabled = true;
            return result;
        }
    }

    /// <summary>
    /// Returns Consts.CheckActivationTrue on HTTP 200 and a state constant for a parsable error
    /// code. It returns Consts.ErrorNoUserFound when no email is available off mobile, and null in
    /// every other case.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public string CheckAccountStatus(string email)
    {
        string method = Logger.GetLogPrefix();
        // On Android or iOS an empty email is replaced by the stored user, the first item of
        // LoadCredentials; that stored value is posted as is.
        if (string.IsNullOrEmpty(email))
        {
            if (PlatformSupport.CurrentPlatformKind == PlatformKind.ANDROID ||
                PlatformSupport.CurrentPlatformKind == PlatformKind.IOS)
            {
                (string, string) credentials = LocalSettingsStore.LoadCredentials();
                var user = credentials.Item1;
                email = user;
            }
            else
            {
                return Consts.ErrorNoUserFound;
            }
        }

        try
        {
            // The request body is the raw email string, not a JSON object.
            var response = WebHelpers.PostWithRetry("activate/CheckActivate2FA", email);

            // A non-OK status that does not throw gives null, the same as an error without a
            // parsable code, so callers see one result for both.
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return Consts.CheckActivationTrue;
            }
            else
            {
                return null;
            }
        }
        catch (Exception ex)
        {
            // Only a WebException with a response and a digits-only code header produces a state
            // string; every other failure falls through to the final null.
            Logger.Info2(method, "Error while trying to authenticate", ex);

            if (ex is WebException webEx)
            {
                using (WebResponse response = webEx.Response)
                {
                    var webResponse = (HttpWebResponse)response;
                    if (webResponse != null)
                    {
                        string errorCode = webResponse.GetResponseHeader(ServiceConstants.ProfilesFolderName);
                        if (Int32.TryParse(errorCode, NumberStyles.None, CultureInfo.InvariantCulture, out int hcode))
                        {
                            string emailActivationLabel = null;
                            // Only Open and Properties have their own states; every other parsable
                            // code maps to the internal-error state.
                            switch ((MenuCommand)hcode)
                            {
                                case MenuCommand.Open:
                                    emailActivationLabel = Consts.CheckActivationEmailNotRegisterState;
                                    break;
                                case MenuCommand.Properties:
                                    emailActivationLabel = Consts.CheckActivationAlreadyActiveState;
                                    break;
                                default:
                                    emailActivationLabel = Consts.CheckActivationInternalErrorState;
                                    break;
                            }
                            return emailActivationLabel;
                        }
                    }
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Posts the bare email to auth/resendActivateToken and ignores the response body; getting past
    /// the post without an exception counts as success.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public ErrorInfo RequestPasswordReset(string email)
    {
        string method = Logger.GetLogPrefix();
        ErrorInfo result = new ErrorInfo();
        try
        {
            WebHelpers.PostWithRetry("auth/resendActivateToken", email);

            result.Description = Consts.ActivateEmailPageEmailResend;
            result.Email = email;
            return result;
        }
        catch (Exception ex)
        {
            Logger.Info2(method, "Error while trying to authenticate", ex);
            // Default Description for non-web failures and for missing or unparsable codes;
            // ErrorCode stays at its default in those cases.
            string emailActivationLabel = Consts.NotificationsPageError;
            if (ex is WebException webEx)
            {
                using (WebResponse response = webEx.Response)
                {
                    HttpWebResponse webResponse = (HttpWebResponse)response;
                    if (webResponse != null)
                    {
                        string errorCode = webResponse.GetResponseHeader(ServiceConstants.ProfilesFolderName);
                        // The same digits-only parse as the other methods, so a code header such
                        // as "-3" is treated as absent.
                        if (Int32.TryParse(errorCode, NumberStyles.None, CultureInfo.InvariantCulture, out int hcode))
                        {
                            switch ((MenuCommand)hcode)
                            {
                                case MenuCommand.Open:
                                    emailActivationLabel = Consts.EmailResendEmailNotFoundState;
                                    break;
                                case MenuCommand.Properties:
                                    emailActivationLabel = AppLang.GenericActivationStatePasswordRecoveryFound;
                                    break;
                                case MenuCommand.Paste:
                                    emailActivationLabel = Consts.EmailActivationContentError;
                                    break;
                                case MenuCommand.Redo:
                                    emailActivationLabel = Consts.EmailResendAlreadyConfirmedState;
                                    break;
                                default:
                                    emailActivationLabel = Consts.EmailResendInternalErrorState;
                                    break;
                            }

                            // ErrorCode keeps the raw integer, including codes that fell into the
                            // default branch.
                            result.ErrorCode = hcode;
                        }
                    }
                }
            }

            // Email is echoed back on both success and failure so the caller can show which
            // address the result refers to.
            result.Description = emailActivationLabel;
            result.Email = email;
            return result;
        }
    }

    /*
     * Does not check Internet availability. It must be available to send a request.         
     */
    [MethodImpl(MethodImplOptions.NoInlining)]
    public ResponseEnvelope ActivateEmail()
    {
        // Reads the pending email and token left by Register or by a NewFile login failure; if
        // neither has run, whatever the static fields currently hold is sent.
        string userForActivation = ActivateEmailPage.EmailForActivation;
        string tokenForActivation = ActivateEmailPage.TokenForActivation;

        string method = Logger.GetLogPrefix();
        ResponseEnvelope result = new ResponseEnvelope();

        try
        {
            int tcpListeners = LocalSettingsStore.GetListenPort();

            // Unlike Register, this request also carries the stored profile ids from ListProfiles
            // and the numeric platform kind.
            string requeststring = WebHelpers.SerializeJson(
                new TokenEmailRequest
                {
                    token = tokenForActivation,
                    email = userForActivation,
                    guids = LocalSettingsStore.ListProfiles(),
                    tcpListeners = WebHelpers.JoinLocalAddresses(tcpListeners),
                    platform = (int)PlatformSupport.CurrentPlatformKind,
                    softwareVersion = Consts.Version,
                    currentApiVersion = PackageParser.MaxItemCount,
                    minimumApiVersion = PackageParser.DefaultItemCount
                });

            var response = WebHelpers.DeserializeJson<AuthorizeStateResponse>(
                   WebHelpers.PostWithRetry("auth/activate2FA", requeststring)
                          .ReadContent());
            // authorizeResponse may be null. The email is set on it only when it is present.
            result.Response = response.authorizeResponse;

            if (result.Response != null)
            {
                result.Response.email = userForActivation;
            }

            // The server's active value becomes StatusCode. Only 1 triggers persistence; any other
            // value returns the envelope without touching local settings.
            result.StatusCode = response.active;

            if (result.StatusCode == 1)
            {
                // Persists the guid note, then node id, DNS list, connector URL and whether
                // startDate has a value, then the Information level, then marks the session
                // active. An exception in any step goes to the catch, which returns the same
                // envelope with Response and StatusCode already filled.
                LocalSettingsStore.SaveNote(response.authorizeResponse.guid);
                LocalSettingsStore.SaveConfig(
                    response.authorizeResponse.nodeId,
                    response.authorizeResponse.listOfDns.ToArray(),
                    response.authorizeResponse.connectorUrl,
                   response.authorizeResponse.startDate.HasValue);
                LocalSettingsStore.SaveSettings(LogLevel2.Information);
                LocalSettingsStore.SetSessionIsActive();
            }

            return result;
        }
        catch (Exception ex)
        {
            // The envelope built so far is returned; Detail is added only when a parsable code
            // header is present.
            Logger.Info2(method, "Error WebException", ex);

            if (ex is WebException webEx)
            {
                using (WebResponse response = webEx.Response)
                {
                    var webResponse = (HttpWebResponse)response;
                    if (webResponse != null)
                    {
                        string errorCode = webResponse.GetResponseHeader(ServiceConstants.ProfilesFolderName);

                        if (Int32.TryParse(errorCode,
                                           NumberStyles.None,
                                           CultureInfo.InvariantCulture, out int hcode))
                        {
                            string emailActivationLabel = null;
                            // Open and Properties map to header and content errors; every other
                            // parsable code maps to EmailActivationInternalError.
                            switch ((MenuCommand)hcode)
                            {
                                case MenuCommand.Open:
                                    emailActivationLabel = Consts.EmailActivationHeaderError;
                                    break;
                                case MenuCommand.Properties:
                                    emailActivationLabel = Consts.EmailActivationContentError;
                                    break;
                                default:
                                    emailActivationLabel = Consts.EmailActivationInternalError;
                                    break;
                            }

                            result.Detail = emailActivationLabel;
                        }
                    }
                }
            }

            return result;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public Record LogInWithPassword(string email, string password)
    {
        // Password login: on success it persists the server's configuration and starts session
        // setup in the background. On failure it returns a Record whose Title holds a message
        // chosen from the error-code header.
        string method = Logger.GetLogPrefix();
        Record result = new Record();
        try
        {
            // Hashing happens inside the try, unlike Register, so a hashing failure becomes an
            // error Record here.
            string passwordHash = HashPassword(password);
            // Loads the stored config and settings first; the request below then reads the listen
            // port and profile list from the same store.
            LocalSettingsStore.LoadConfig();
            LocalSettingsStore.LoadSettings();
            int tcpListeners = LocalSettingsStore.GetListenPort();

            string requestContent = WebHelpers.SerializeJson(
                new AccountLoginRequest
                {
                    email = email,
                    hashPassword = passwordHash,
                    tcpListeners = WebHelpers.JoinLocalAddresses(tcpListeners),
                    guids = LocalSettingsStore.ListProfiles(),
                    platform = (int)PlatformSupport.CurrentPlatformKind,
                    softwareVersion = Consts.Version,
                    currentApiVersion = PackageParser.MaxItemCount,
                    minimumApiVersion = PackageParser.DefaultItemCount
                }
            );

            var response = WebHelpers.DeserializeJson<AuthorizeResponseByEmailOrCode>(
                WebHelpers.PostWithRetry("auth/login", requestContent)
                       .ReadContent()
            );

            // Persists the same values as ActivateEmail's status-1 path, but does not call
            // SetSessionIsActive; the rest of the setup is handed to
            // SessionSetup.ConfigureSession.
            LocalSettingsStore.SaveNote(response.guid);

            LocalSettingsStore.SaveConfig(
                response.nodeId,
                response.listOfDns.ToArray(),
                response.connectorUrl,
                response.startDate.HasValue);

            LocalSettingsStore.SaveSettings(LogLevel2.Information);

            var processor = new SessionSetup();
            // ConfigureSession runs on a background thread named LoginSessionSetup with the
            // response, ViewMode.Icons and true. This method returns without waiting, so the
            // Record only reports that the login request itself succeeded.
            ThreadUtils.StartBackgroundThread<AuthorizeResponseByEmailOrCode, ViewMode, bool>(
                "LoginSessionSetup",
                processor.ConfigureSession,
                response,
                ViewMode.Icons,
                true);

            // Success has IsEnabled false and IsVisible true and no Title; failure below sets both
            // flags false and fills Title.
            result.IsEnabled = false;
            result.IsVisible = true;
            result.Label = email;

            return result;
        }
        catch (Exception ex)
        {
            Logger.Info2(method, "Error while trying to authenticate", ex);
            // Default message for non-web failures and for responses without a parsable code.
            string ErrorMessage = AppLang.GenericActivationGeneric3;
            if (ex is WebException webEx)
            {
                using (WebResponse response = webEx.Response)
                {
                    HttpWebResponse webResponse = (HttpWebResponse)response;
                    if (webResponse != null)
                    {
                        string errorCode = webResponse.GetResponseHeader(ServiceConstants.ProfilesFolderName);
                        if (Int32.TryParse(errorCode, NumberStyles.None, CultureInfo.InvariantCulture, out int hcode))
                        {
                            // Any parsable code stores the Verbose level before the mapping.
                            LocalSettingsStore.SaveSettings(LogLevel2.Verbose);
                            switch ((MenuCommand)hcode)
                            {
                                case MenuCommand.Open:
                                    ErrorMessage = AppLang.GenericActivationNotAuthorized;
                                    break;
                                case MenuCommand.Properties:
                                    // Properties also copies the header named by
                                    // ServiceConstants.PortFileName into ThirdNote.
                                    result.ThirdNote = webResponse.GetResponseHeader(ServiceConstants.PortFileName);
                                    ErrorMessage = AppLang.GenericActivationStatePasswordRecoveryFound;
                                    break;
                                case MenuCommand.NewFolder:
                                    ErrorMessage = AppLang.NotificationsPageHWIdMaxed;
                                    break;
                                case MenuCommand.Redo:
                                    ErrorMessage = AppLang.GenericActivationStateServerInternalError;
                                    break;
                                case MenuCommand.Paste:
                                    ErrorMessage = AppLang.NotificationsPageRipCtrlBlocked;
                                    break;
                                case MenuCommand.Copy:
                                    ErrorMessage = AppLang.NotificationsPageDNSCancel;
                                    break;
                                case MenuCommand.NewFile:

                                    // NewFile reads that same header as an activation token. Empty
                                    // means activation is required but no token came back. A value
                                    // primes ActivateEmailPage so ActivateEmail can be called
                                    // next, and both cases set IsLocked true.
                                    string temp = webResponse.GetResponseHeader(ServiceConstants.PortFileName);
                                    if (string.IsNullOrEmpty(temp))
                                    {
                                        ErrorMessage = AppLang.GenericActivationRequiredEmailActivation;
                                        result.IsLocked = true;
                                    }
                                    else
                                    {
                                        ActivateEmailPage.EmailForActivation = email;
                                        ActivateEmailPage.TokenForActivation = temp;
                                        ErrorMessage = AppLang.GenericActivationActivateEmailPage;
                                        result.IsLocked = true;
                                    }
                                    break;
                                case MenuCommand.Cut:
                                    ErrorMessage = AppLang.NotificationsPageAccountBlocked;
                                    break;
                                case MenuCommand.SelectAll:
                                    ErrorMessage = AppLang.NotificationsPageLicenseSuspended;
                                    break;
                                default:
                                    ErrorMessage = AppLang.GenericActivationInternalError1;
                                    break;
                            }

                            // The raw code is kept as Priority even for unnamed values, so callers
                            // can branch on it beyond the message text.
                            result.Priority = (MenuCommand)hcode;
                        }
                    }
                }
            }
            // IsLocked stays false on failure unless the NewFile branch set it.
            result.Label = email;
            result.Title = ErrorMessage;
            result.IsVisible = false;
            result.IsEnabled = false;
            return result;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public Record LogInWithTempGuid(string authCode, string email)
    {
        // Same flow as LogInWithPassword, but it sends authCode as tempGuid to
        // auth/activateRecoveredAccount with no email, password hash or profile list. The email is
        // used only for the failure label and for ActivateEmailPage.
        string method = Logger.GetLogPrefix();
        Record result = new Record();
        try
        {
            // Only the config is loaded here; LoadSettings is not called, unlike the password
            // login.
            LocalSettingsStore.LoadConfig();

            int tcpListeners = LocalSettingsStore.GetListenPort();

            string requestContent = WebHelpers.SerializeJson(
                new TempGuidRegistrationRequest
                {
                    tempGuid = authCode,
                    tcpListeners = WebHelpers.JoinLocalAddresses(tcpListeners),
                    platform = (int)PlatformSupport.CurrentPlatformKind,
                    softwareVersion = Consts.Version,
                    currentApiVersion = PackageParser.MaxItemCount,
                    minimumApiVersion = PackageParser.DefaultItemCount
                }
            );

            var response = WebHelpers.DeserializeJson<AuthorizeResponseByEmailOrCode>(
                   WebHelpers.PostWithRetry("auth/activateRecoveredAccount", requestContent)
                          .ReadContent());

            LocalSettingsStore.SaveNote(response.guid);

            LocalSettingsStore.SaveConfig(
                    response.nodeId,
                    response.listOfDns.ToArray(),
                    response.connectorUrl,
                    response.startDate.HasValue);

            LocalSettingsStore.SaveSettings(LogLevel2.Information);

            var processor = new SessionSetup();
            // Session setup again runs detached, here on a thread named RecoveredSessionSetup;
            // success sets no Label.
            ThreadUtils.StartBackgroundThread<AuthorizeResponseByEmailOrCode, ViewMode, bool>(
                "RecoveredSessionSetup",
                processor.ConfigureSession,
                response,
                ViewMode.Icons,
                true);

            result.IsEnabled = false;
            result.IsVisible = true;

            return result;
        }
        catch (Exception ex)
        {
            Logger.Info2(method, "Error while trying to authenticate", ex);
            string ErrorMessage = AppLang.GenericActivationGeneric3;
            if (ex is WebException webEx)
            {
                using (WebResponse response = webEx.Response)
                {
                    HttpWebResponse webResponse = (HttpWebResponse)response;
                    if (webResponse != null)
                    {
                        string errorCode = webResponse.GetResponseHeader(ServiceConstants.ProfilesFolderName);
                        if (Int32.TryParse(errorCode, NumberStyles.None, CultureInfo.InvariantCulture, out int hcode))
                        {
                            // As in the password login, any parsable code stores the Verbose level
                            // before the switch.
                            LocalSettingsStore.SaveSettings(LogLevel2.Verbose);
                            switch ((MenuCommand)hcode)
                            {
                                case MenuCommand.Open:
                                    ErrorMessage = AppLang.GenericActivationNotAuthorized;
                                    break;
                                case MenuCommand.Properties:
                                    result.ThirdNote = webResponse.GetResponseHeader(ServiceConstants.PortFileName);
                                    // For Properties this path uses
                                    // Consts.CheckActivationAlreadyActiveState, while the password
                                    // login uses the password-recovery message for the same code.
                                    ErrorMessage = Consts.CheckActivationAlreadyActiveState;
                                    break;
                                case MenuCommand.NewFolder:
                                    ErrorMessage = AppLang.NotificationsPageHWIdMaxed;
                                    break;
                                case MenuCommand.NewFile:
                                    // Same token handling as the password login's NewFile branch,
                                    // only with the ClickActivateEmail messages.
                                    string temp = webResponse.GetResponseHeader(ServiceConstants.PortFileName);
                                    if (string.IsNullOrEmpty(temp))
                                    {
                                        ErrorMessage = AppLang.GenericActivationClickActivateEmail2;
                                        result.IsLocked = true;
                                    }
                                    else
                                    {
                                        ActivateEmailPage.EmailForActivation = email;
                                        ActivateEmailPage.TokenForActivation = temp;
                                        ErrorMessage = AppLang.GenericActivationClickActivateEmail;
                                        result.IsLocked = true;
                                    }
                                    break;
                                case MenuCommand.Cut:
                                    ErrorMessage = AppLang.NotificationsPageAccountBlocked;
                                    break;
                                case MenuCommand.Redo:
                                    ErrorMessage = AppLang.NotificationsPageInternalServerError;
                                    break;
                                case MenuCommand.Paste:
                                    ErrorMessage = AppLang.NotificationsPageRipCtrlBlocked;
                                    break;
                                case MenuCommand.Copy:
                                    ErrorMessage = AppLang.NotificationsPageDNSCancel;
                                    break;
                                case MenuCommand.SelectAll:
                                    ErrorMessage = AppLang.NotificationsPageLicenseSuspended;
                                    break;
                                default:
                                    // Unknown codes here get NotificationsPageError, while the
                                    // password login uses GenericActivationInternalError1 for the
                                    // same case.
                                    ErrorMessage = AppLang.NotificationsPageError;
                                    break;
                            }
                            result.Priority = (MenuCommand)hcode;
                        }
                    }
                }
            }
            // Failure fields match the password login: IsVisible and IsEnabled false, IsLocked
            // true only after NewFile.
            result.Label = email;
            result.Title = ErrorMessage;
            result.IsVisible = false;
            result.IsEnabled = false;
            return result;
        }
    }

    /// <summary>
    /// Returns (true, "") on success and (false, message) on failure. The message is null when the
    /// failure carried no parsable code.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public (bool, string) ResetPassword(string email, string password)
    {
        try
        {
            // The reset token comes from the app preferences, not from an argument, so it must be
            // stored there before this call.
            string otpTOKEN = AppServices.AppServices.Preferences.ResetToken;

            string requestContent = WebHelpers.SerializeJson(
                new PasswordResetRequest
                {
                    email = email,
                    passwordHash = HashPassword(password),
                    token = otpTOKEN
                }
            );

            // The response body is read and discarded; finishing the read without an exception
            // counts as success.
            WebHelpers.PostWithRetry("auth/confirmOTP", requestContent)
                   .ReadContent();

            return (true, "");
        }
        catch (Exception ex)
        {
            // Nothing is logged on this path; error starts null and stays null for non-web
            // failures.
            string error = null;
            if (ex is WebException webEx)
            {
                using (WebResponse response = webEx.Response)
                {
                    HttpWebResponse webResponse = (HttpWebResponse)response;
                    if (webResponse != null)
                    {
                        string errorCode = webResponse.GetResponseHeader(ServiceConstants.ProfilesFolderName);
                        if (Int32.TryParse(errorCode, NumberStyles.None, CultureInfo.InvariantCulture, out int hcode))
                        {
                            // Resume, Download and Close are handled only here; Open is the one
                            // code this method shares with the others.
                            switch ((MenuCommand)hcode)
                            {
                                case MenuCommand.Open:
                                    error = Consts.CheckActivationEmailNotRegisterState;
                                    break;
                                case MenuCommand.Resume:
                                    error = AppLang.GenericActivationEmailOTPTokenInvalid;
                                    break;
                                case MenuCommand.Download:
                                    error = AppLang.GenericActivationStatusEmailPasswordRecoverWait24h;
                                    break;
                                case MenuCommand.Close:
                                    error = AppLang.GenericActivationStatusEmailPasswordRecoverAlreadyGoing;
                                    break;
                                default:
                                    error = Consts.CheckActivationInternalErrorState;
                                    break;
                            }
                        }
                    }
                }
            }

            return (false, error);
        }
    }

    /// <summary>
    /// Argon2id over the UTF-8 bytes of the password, with salt, parallelism, iterations and memory
    /// size all taken from AppConstants2. Given those constants the same password always gives the
    /// same hash, and changing any of them changes every hash that Register, the password login and
    /// ResetPassword send.
    /// </summary>
    public static string HashPassword(string str)
    {
        var argon2 = new Argon2id(Encoding.UTF8.GetBytes(str))
        {
            Salt = Encoding.UTF8.GetBytes(AppConstants2.PasswordSalt),
            DegreeOfParallelism = AppConstants2.PasswordHashParallelism,
            Iterations = AppConstants2.PasswordHashIterations,
            MemorySize = AppConstants2.PasswordHashMemoryKiB
        };
        // Requests 16 bytes of output and hex-encodes them with SslCertificateHelper.ToHexString;
        // a null str throws from Encoding.UTF8.GetBytes before any hashing.
        var hash = argon2.GetBytes(16);
        return SslCertificateHelper.ToHexString(hash);
    }
}
