/*
 * Signs a user in through one of three HTTP endpoints and, on success, stores the returned
 * identity and connection settings and starts session setup on a background thread. Each sign-in
 * posts a code and verifier, or a temporary id, together with the local listen addresses,
 * platform, client version and API range. Each returns a Record: IsVisible marks success, and
 * Priority, Title, Label and the note fields carry error details taken either from the JSON body
 * or from the response headers of a failed HTTP call. SignIn chooses the interactive or background
 * path; the interactive path can fall back to the background one, and a background body error
 * hands back a temporary id for SignInWithTempGuid. Two smaller calls exchange a token for a code
 * and verify a social sign-in, reporting failure as null or as a false flag with a message key.
 * ResponseEnvelope and ErrorInfo are plain property holders with no logic.
 */
using System;
using System.Linq;
using System.Net;
using syrinex.logger;
using syrinex.platform;
using syrinex.util.common;

/// <summary>
/// Pairs a deserialized sign-in response with a status code and detail text; the setters store
/// values as given, with no checks, so unset members stay null or zero.
/// </summary>
internal class ResponseEnvelope
{
    private AuthorizeResponseByEmailOrCode _response;
    /// <summary>
    /// Holds 0 until StatusCode is assigned; nothing in this class maps it to an HTTP status.
    /// </summary>
    private int _statusCode;
    private string _detail;
    public AuthorizeResponseByEmailOrCode Response
    {
        get
        {
            return _response;
        }

        set
        {
            _response = value;
        }
    }
    public int StatusCode
    {
        get
        {
            return _statusCode;
        }

        set
        {
            _statusCode = value;
        }
    }
    public string Detail
    {
        get
        {
            return _detail;
        }

        set
        {
            _detail = value;
        }
    }
}

/// <summary>
/// Groups an error description, an optional numeric code and an email; the setters store values as
/// given.
/// </summary>
internal class ErrorInfo
{
    private string _description;
    /// <summary>
    /// Nullable, so "no code" stays distinct from a code of 0.
    /// </summary>
    private int? _errorCode;
    private string _email;
    public string Description
    {
        get
        {
            return _description;
        }

        set
        {
            _description = value;
        }
    }
    public int? ErrorCode
    {
        get
        {
            return _errorCode;
        }

        set
        {
            _errorCode = value;
        }
    }
    public string Email
    {
        get
        {
            return _email;
        }

        set
        {
            _email = value;
        }
    }
}

/// <summary>
/// Holds no fields; every method works only through LocalSettingsStore, WebHelpers and the
/// background thread it starts, so instances can be created freely.
/// </summary>
internal class AuthService
{
    /// <summary>
    /// Dispatches on interactive only; both paths post the same code and verifier to different
    /// endpoints, and the interactive one may still end in the background path.
    /// </summary>
    public Record SignIn(string code, bool interactive, string codeVerifier)
    {
        if (interactive)
        {
            return SignInInteractive(code, codeVerifier);
        }
        else
        {
            return SignInBackground(code, codeVerifier);
        }
    }

    /// <summary>
    /// Interactive sign-in. The attribute keeps the method in its own stack frame. A body error
    /// code of 6 hands off to SignInBackground; other body errors and all exceptions return a
    /// failed Record with IsEnabled true; a clean response saves settings and starts the session
    /// thread.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public Record SignInInteractive(string code, string codeVerifier)
    {
        // Taken before the try so the catch block can log with the same prefix.
        var logPrefix = Logger.GetLogPrefix();
        // Starts with all flags false and all text null; each return path below fills in only the
        // fields it needs.
        Record output = new Record();
        try
        {
            // Only the config is loaded here, while SignInBackground also loads settings before
            // building its request.
            LocalSettingsStore.LoadConfig();

            var port = LocalSettingsStore.GetListenPort();

            // The client version is a fixed string, and the API range comes from PackageParser's
            // MaxItemCount and DefaultItemCount. Serialization runs inside the try, so a failure
            // there also ends in the catch with the default key.
            var requestJson = WebHelpers.SerializeJson(
                        new CodeVerifierSessionRequest()
                        {
                            code = code,
                            codeVerifier = codeVerifier,
                            tcpListeners = WebHelpers.JoinLocalAddresses(port),
                            guids = LocalSettingsStore.ListProfiles(),
                            platform = (int)PlatformSupport.CurrentPlatformKind,
                            softwareVersion = "319.3.0-beta2",
                            currentApiVersion = PackageParser.MaxItemCount,
                            minimumApiVersion = PackageParser.DefaultItemCount
                        });

            // Network, HTTP error and JSON failures all throw into the catch below. A body of JSON
            // null gives a null result, and reading errorCode from it then throws into the same
            // catch.
            AuthorizeResponseByEmailOrCode loginResultFromResponse = WebHelpers.
                    DeserializeJson<AuthorizeResponseByEmailOrCode>(
                        WebHelpers.PostWithRetry("<sign-in-interactive-endpoint>", requestJson).ReadContent()
                    );

            // A response with an error code is a failed sign-in even though the HTTP call
            // succeeded, so nothing is stored and no session is started.
            if (loginResultFromResponse.errorCode != null)
            {
                if (loginResultFromResponse.errorCode.Value == 6)
                {
                    // Server error code 6 from the interactive endpoint is not reported to the
                    // caller; the same code and verifier are retried once through the background
                    // path, and that call's result is returned as is.
                    return SignInBackground(code, codeVerifier);
                }

                // The body error code is cast straight to MenuCommand, and Title is left null. A
                // null Title with a set Priority therefore marks an error reported in the body,
                // while every catch path sets Title.
                output.Priority = (MenuCommand)loginResultFromResponse.errorCode.Value;
                output.Label = loginResultFromResponse.email;
                output.IsVisible = false;
                output.IsEnabled = true;
                return output;
            }

            // The returned guid is saved before the config. If a later step throws, the catch
            // reports failure, but the guid write has already happened.
            LocalSettingsStore.SaveNote(
                    loginResultFromResponse.guid
                    );

            // Settings are written in this order before the session thread starts, so the
            // background setup reads the new node and DNS values. startDate is kept only as a flag
            // for whether it exists.
            LocalSettingsStore.SaveConfig(
                    loginResultFromResponse.nodeId,
                    loginResultFromResponse.listOfDns.ToArray(),
                    loginResultFromResponse.connectorUrl,
                    loginResultFromResponse.startDate.HasValue
                    );

            // Success records Information, and an error code parsed from a header records Verbose.
            // Body-error returns and failures with no parsable code leave the saved settings
            // untouched.
            LocalSettingsStore.SaveSettings(LogLevel2.Information);

            // Each sign-in gets a new SessionSetup, whose ConfigureSession runs on the started
            // thread with the full response object.
            var sessionSetup = new SessionSetup();

            // The session is set up on a background thread, so a successful return means only that
            // the credentials were accepted and saved, not that the session is up. The last
            // argument is false only on this interactive path.
            ThreadUtils.StartBackgroundThread<AuthorizeResponseByEmailOrCode, ViewMode, bool>(
                    "<sign-in-interactive-thread>",
                    new Action<AuthorizeResponseByEmailOrCode, ViewMode, bool>(sessionSetup.ConfigureSession),
                    loginResultFromResponse,
                    ViewMode.Details,
                    false);

            // On success IsVisible is true; on every failure it is false. IsEnabled is true on all
            // interactive outcomes and false on all outcomes of the other sign-in methods, so
            // callers can use it to tell which path produced the result.
            output.IsVisible = true;
            output.IsEnabled = true;

            return output;
        }
        catch (Exception e)
        {
            // Logs the failure, then turns the exception into a message key for the caller rather
            // than rethrowing it.
            Logger.Info2(logPrefix, "Failed to login with new key", e);

            // Default key for any failure that carries no parsable error code, including JSON or
            // local storage exceptions thrown inside the try.
            string errorMessage = "failed.new.key";

            {
                // Only a WebException is examined; any other exception type keeps the default key
                // and leaves Priority and the note fields null.
                if (e is WebException webEx)
                {
                    // Disposing the error response releases its connection; the headers are read
                    // before the using block ends, and nothing reads the body.
                    using (var response = webEx.Response)
                    {
                        // A WebException without a response, such as a timeout or DNS failure,
                        // yields null here, and the null check below keeps those cases on the
                        // default message.
                        var httpResponse = (HttpWebResponse)response;

                        if (httpResponse != null)
                        {
                            // The numeric error code comes from the header named by
                            // ServiceConstants.ProfilesFolderName and is parsed below.
                            var errorCodeString = httpResponse.GetResponseHeader(ServiceConstants.ProfilesFolderName);

                            // Both note headers are copied as soon as an HTTP response exists,
                            // even when the error code header fails to parse.
                            output.FirstNote = httpResponse.GetResponseHeader(ServiceConstants.ConfigFileName);
                            output.SecondNote = httpResponse.GetResponseHeader("<error-message-header>");

                            int errorCodeNumber;

                            // NumberStyles.None accepts only plain digits, so a missing header, an
                            // empty value, a sign, spaces or a value above int.MaxValue fail the
                            // parse; the result then keeps the default key and Priority is left
                            // unset.
                            if (int.TryParse(errorCodeString, System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out errorCodeNumber))
                            {
                                // Verbose is saved only when the server sent a readable error
                                // code; a network failure with no HTTP response leaves the saved
                                // settings as they were.
                                LocalSettingsStore.SaveSettings(LogLevel2.Verbose);

                                // The header value is cast straight to MenuCommand, so any parsed
                                // number is accepted; numbers with no case here fall to
                                // "unknown.error" but are still copied into Priority below.
                                switch ((MenuCommand)errorCodeNumber)
                                {
                                    // For example, a header value of "abc" fails the parse and the
                                    // result keeps "failed.new.key". A parsed number matching none
                                    // of these four cases gives "unknown.error" while still
                                    // setting Priority.
                                    case MenuCommand.Open:
                                        {
                                            errorMessage = "too.many.device";
                                            break;
                                        }
                                    case MenuCommand.NewFolder:
                                        {
                                            errorMessage = "too.many.wireguard.key";
                                            break;
                                        }
                                    case MenuCommand.Cut:
                                        {
                                            errorMessage = "too.many.request";
                                            break;
                                        }
                                    case MenuCommand.SelectAll:
                                        {
                                            errorMessage = "update.needed";
                                            break;
                                        }
                                    default:
                                        {
                                            errorMessage = "unknown.error";
                                            break;
                                        }
                                }

                                // Priority is set only for a parsed code, so a null Priority in a
                                // catch result means no usable header code arrived.
                                output.Priority = (MenuCommand)errorCodeNumber;
                            }
                        }
                    }
                }
            }

            // Set on every catch path, either to the default key or to the key chosen by the
            // switch.
            output.Title = errorMessage;
            output.IsVisible = false;
            output.IsEnabled = true;

            return output;
        }
    }

    /// <summary>
    /// Background sign-in: the same flow as SignInInteractive with a different endpoint and request
    /// type. Results always carry IsEnabled false, body errors also return tempUserGuid in
    /// ThirdNote, and the default failure key is "unknown.error".
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public Record SignInBackground(string code, string codeVerifier)
    {
        var logPrefix = Logger.GetLogPrefix();
        Record output = new Record();
        try
        {
            // Loads settings as well as config before the request is built, unlike the interactive
            // path.
            LocalSettingsStore.LoadConfig();
            LocalSettingsStore.LoadSettings();

            var port = LocalSettingsStore.GetListenPort();

            // Carries the same fields as the interactive request, including the stored profile
            // list.
            var requestJson = WebHelpers.SerializeJson(
                        new TokenCodeVerifierRequest()
                        {
                            code = code,
                            codeVerifier = codeVerifier,
                            tcpListeners = WebHelpers.JoinLocalAddresses(port),
                            guids = LocalSettingsStore.ListProfiles(),
                            platform = (int)PlatformSupport.CurrentPlatformKind,
                            softwareVersion = "319.3.0-beta2",
                            currentApiVersion = PackageParser.MaxItemCount,
                            minimumApiVersion = PackageParser.DefaultItemCount
                        });

            // Any exception from posting, reading or parsing is handled by the catch below.
            AuthorizeResponseByEmailOrCode loginResultFromResponse = WebHelpers.
                    DeserializeJson<AuthorizeResponseByEmailOrCode>(
                        WebHelpers.PostWithRetry("<sign-in-background-endpoint>", requestJson).ReadContent()
                    );

            // No error code is treated specially here, so the handoff from SignInInteractive ends
            // at this point.
            if (loginResultFromResponse.errorCode != null)
            {
                // The temporary user id is passed back only from this path, so the caller can go
                // on with SignInWithTempGuid.
                output.ThirdNote = loginResultFromResponse.tempUserGuid;
                output.Priority = (MenuCommand)loginResultFromResponse.errorCode.Value;
                output.Label = loginResultFromResponse.email;
                output.IsVisible = false;
                output.IsEnabled = false;
                return output;
            }

            // Same persistence order as the interactive path: guid first, then config, then the
            // Information level.
            LocalSettingsStore.SaveNote(
                    loginResultFromResponse.guid
                    );

            // A null listOfDns makes ToArray throw, which sends control to the catch with the
            // default key after the guid has been saved.
            LocalSettingsStore.SaveConfig(
                    loginResultFromResponse.nodeId,
                    loginResultFromResponse.listOfDns.ToArray(),
                    loginResultFromResponse.connectorUrl,
                    loginResultFromResponse.startDate.HasValue
                    );

            LocalSettingsStore.SaveSettings(LogLevel2.Information);

            var sessionSetup = new SessionSetup();

            // Passes true as the last argument, unlike the interactive path's false, and otherwise
            // hands ConfigureSession the same kind of response.
            ThreadUtils.StartBackgroundThread<AuthorizeResponseByEmailOrCode, ViewMode, bool>(
                    "<sign-in-background-thread>",
                    new Action<AuthorizeResponseByEmailOrCode, ViewMode, bool>(sessionSetup.ConfigureSession),
                    loginResultFromResponse,
                    ViewMode.Details,
                    true);

            output.IsVisible = true;
            // IsEnabled false marks a result from this path or from the temp-guid path, including
            // a result that SignInInteractive returns unchanged after a code-6 fallback.
            output.IsEnabled = false;

            return output;
        }
        catch (Exception e)
        {
            // Logs under a different message from the interactive path so the two failures can be
            // told apart in logs.
            Logger.Info2(logPrefix, "Failed to login with existing key", e);

            // A failure with no parsable code gets the same key as an unmatched parsed code, and
            // the two differ only in whether Priority is set.
            string errorMessage = "unknown.error";

            {
                if (e is WebException webEx)
                {
                    // The using block disposes the error response once its headers have been read;
                    // a null response is skipped by the null check below.
                    using (var response = webEx.Response)
                    {
                        var httpResponse = (HttpWebResponse)response;

                        if (httpResponse != null)
                        {
                            // Reads the same header as the interactive path.
                            var errorCodeString = httpResponse.GetResponseHeader(ServiceConstants.ProfilesFolderName);

                            output.FirstNote = httpResponse.GetResponseHeader(ServiceConstants.ConfigFileName);
                            output.SecondNote = httpResponse.GetResponseHeader("<error-message-header>");

                            int errorCodeNumber;

                            if (int.TryParse(errorCodeString, System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out errorCodeNumber))
                            {
                                // Saving Verbose here matches the interactive path, so any
                                // readable header code changes the stored level.
                                LocalSettingsStore.SaveSettings(LogLevel2.Verbose);

                                // Uses the same four-case mapping as SignInInteractive.
                                switch ((MenuCommand)errorCodeNumber)
                                {
                                    case MenuCommand.Open:
                                        {
                                            errorMessage = "too.many.device";
                                            break;
                                        }
                                    case MenuCommand.NewFolder:
                                        {
                                            errorMessage = "too.many.wireguard.key";
                                            break;
                                        }
                                    case MenuCommand.Cut:
                                        {
                                            errorMessage = "too.many.request";
                                            break;
                                        }
                                    case MenuCommand.SelectAll:
                                        {
                                            errorMessage = "update.needed";
                                            break;
                                        }
                                    default:
                                        {
                                            errorMessage = "unknown.error";
                                            break;
                                        }
                                }

                                // Priority takes any parsed number, including one with no case
                                // above.
                                output.Priority = (MenuCommand)errorCodeNumber;
                            }
                        }
                    }
                }
            }

            // Title is always set on this path, so callers can tell exception failures from
            // body-error results, which leave Title null.
            output.Title = errorMessage;
            output.IsVisible = false;
            output.IsEnabled = false;

            return output;
        }
    }

    /// <summary>
    /// Completes a sign-in with the temporary id returned in ThirdNote by SignInBackground. It
    /// persists and starts a session exactly as the other paths do, and reports every outcome with
    /// IsEnabled false.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public Record SignInWithTempGuid(string tempGuid)
    {
        var logPrefix = Logger.GetLogPrefix();
        Record output = new Record();
        try
        {
            // Only the config is loaded, the same as the interactive path.
            LocalSettingsStore.LoadConfig();

            var port = LocalSettingsStore.GetListenPort();

            // Sends no code, verifier or profile list; the temporary id alone identifies the
            // pending sign-in.
            var requestJson = WebHelpers.SerializeJson(
                        new TempGuidRegistrationRequest()
                        {
                            tempGuid = tempGuid,
                            tcpListeners = WebHelpers.JoinLocalAddresses(port),
                            platform = (int)PlatformSupport.CurrentPlatformKind,
                            softwareVersion = "319.3.0-beta2",
                            currentApiVersion = PackageParser.MaxItemCount,
                            minimumApiVersion = PackageParser.DefaultItemCount
                        });

            AuthorizeResponseByEmailOrCode loginResultFromResponse = WebHelpers.
                    DeserializeJson<AuthorizeResponseByEmailOrCode>(
                        WebHelpers.PostWithRetry("<sign-in-temp-guid-endpoint>", requestJson).ReadContent()
                    );

            // A body error returns no temporary id, unlike SignInBackground, so a failure here
            // gives the caller nothing to retry with.
            if (loginResultFromResponse.errorCode != null)
            {
                output.Priority = (MenuCommand)loginResultFromResponse.errorCode.Value;
                output.Label = loginResultFromResponse.email;
                output.IsVisible = false;
                output.IsEnabled = false;
                return output;
            }

            // Persistence and session startup match SignInBackground, including true as the last
            // thread argument.
            LocalSettingsStore.SaveNote(
                    loginResultFromResponse.guid
                    );

            LocalSettingsStore.SaveConfig(
                    loginResultFromResponse.nodeId,
                    loginResultFromResponse.listOfDns.ToArray(),
                    loginResultFromResponse.connectorUrl,
                    loginResultFromResponse.startDate.HasValue
                    );

            LocalSettingsStore.SaveSettings(LogLevel2.Information);

            var sessionSetup = new SessionSetup();

            // A successful return means only that the settings were saved and the thread was
            // started.
            ThreadUtils.StartBackgroundThread<AuthorizeResponseByEmailOrCode, ViewMode, bool>(
                    "<sign-in-temp-guid-thread>",
                    new Action<AuthorizeResponseByEmailOrCode, ViewMode, bool>(sessionSetup.ConfigureSession),
                    loginResultFromResponse,
                    ViewMode.Details,
                    true);

            output.IsVisible = true;
            output.IsEnabled = false;

            return output;
        }
        catch (Exception e)
        {
            // Logged with its own message so failures of this path can be told apart from the two
            // code-based sign-ins.
            Logger.Info2(logPrefix, "Failed to confirm email and login", e);

            // This default key appears only on this path and covers non-HTTP failures and
            // unreadable header codes.
            string errorMessage = "email.verification.failed";

            {
                if (e is WebException webEx)
                {
                    using (var response = webEx.Response)
                    {
                        var httpResponse = (HttpWebResponse)response;

                        if (httpResponse != null)
                        {
                            // The header parse and the four-case mapping below are identical to
                            // the other two sign-in methods.
                            var errorCodeString = httpResponse.GetResponseHeader(ServiceConstants.ProfilesFolderName);

                            output.FirstNote = httpResponse.GetResponseHeader(ServiceConstants.ConfigFileName);
                            output.SecondNote = httpResponse.GetResponseHeader("<error-message-header>");

                            int errorCodeNumber;

                            if (int.TryParse(errorCodeString, System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out errorCodeNumber))
                            {
                                // A parsed header code saves the Verbose level here as well.
                                LocalSettingsStore.SaveSettings(LogLevel2.Verbose);

                                switch ((MenuCommand)errorCodeNumber)
                                {
                                    case MenuCommand.Open:
                                        {
                                            errorMessage = "too.many.device";
                                            break;
                                        }
                                    case MenuCommand.NewFolder:
                                        {
                                            errorMessage = "too.many.wireguard.key";
                                            break;
                                        }
                                    case MenuCommand.Cut:
                                        {
                                            errorMessage = "too.many.request";
                                            break;
                                        }
                                    case MenuCommand.SelectAll:
                                        {
                                            errorMessage = "update.needed";
                                            break;
                                        }
                                    default:
                                        {
                                            errorMessage = "unknown.error";
                                            break;
                                        }
                                }

                                // Any parsed number is stored in Priority, whether or not a case
                                // above matched it.
                                output.Priority = (MenuCommand)errorCodeNumber;
                            }
                        }
                    }
                }
            }

            // Every failure caught here sets Title and leaves IsVisible and IsEnabled false.
            output.Title = errorMessage;
            output.IsVisible = false;
            output.IsEnabled = false;

            return output;
        }
    }

    /// <summary>
    /// Exchanges a token for a code.
    /// </summary>
    /// <returns>the code, or null if the exchange did not succeed.</returns>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public string ExchangeTokenForCode(string token)
    {
        // Taken outside the try so the catch block can log with it.
        var logPrefix = Logger.GetLogPrefix();

        try
        {
            // The request holds only the token and needs no local config, so nothing is loaded
            // first.
            string requestJson = WebHelpers.SerializeJson(new TokenOnlyRequest() { token = token });

            CodeResultResponse codeResult = WebHelpers.DeserializeJson<CodeResultResponse>(
                WebHelpers.PostWithRetry("<exchange-token-endpoint>", requestJson).ReadContent()
            );

            // A false success flag discards any code the body may hold.
            if (!codeResult.success)
            {
                return null;
            }

            // Returned as deserialized, so a successful response without a code also returns null.
            return codeResult.code;
        }
        catch (Exception e)
        {
            // Every exception, whether from the network, an HTTP error or JSON, becomes null, so
            // callers cannot tell it apart from a false success flag.
            Logger.Info2(logPrefix, "Exception when calling GetSocialToken", e);

            return null;
        }
    }

    /// <summary>
    /// Verifies a social sign-in with its verification code.
    /// </summary>
    /// <returns>success state, error message </returns>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal (bool, string) VerifySocialLogin(string socialToken, string verificationCode)
    {
        // This method logs nothing and has no log prefix, so failures show up only through the
        // returned tuple.
        try
        {
            // The unified token is read from preferences rather than passed in, and it accompanies
            // the social token and verification code.
            string unifiedToken = AppServices.AppServices.Preferences.UnifiedToken;
            string requestJson = WebHelpers.SerializeJson(
                        new SocialVerificationRequest()
                        {
                            token = unifiedToken,
                            socialToken = socialToken,
                            verificationCode = verificationCode
                        });
            // The response body is read and then ignored, so success means only that no exception
            // was thrown.
            WebHelpers.PostWithRetry("<social-verification-endpoint>", requestJson).ReadContent();
            // Success returns an empty string, while failures return a key or null, so callers
            // should test the flag rather than the message.
            return (true, "");

        }
        catch (Exception e)
        {
            // Stays null when the failure is not a WebException or carries no readable error code,
            // so callers must handle a false result with a null message.
            string errorMessage = null;

            {
                // Only a WebException that has an HTTP response is examined for a header code.
                if (e is WebException webEx)
                {
                    using (var response = webEx.Response)
                    {
                        var httpResponse = (HttpWebResponse)response;

                        int errorCodeNumber;

                        // The null check and the parse are combined here; unlike the sign-in
                        // methods, no note headers are copied and the saved settings are not
                        // changed.
                        if (httpResponse != null && int.TryParse(httpResponse.GetResponseHeader(ServiceConstants.ProfilesFolderName), System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out errorCodeNumber))
                        {
                            // This mapping differs from the sign-in methods: Resume, not
                            // NewFolder, maps to the key limit, Close maps to the support message
                            // limit, and there is no "update.needed" case.
                            switch ((MenuCommand)errorCodeNumber)
                            {
                                case MenuCommand.Open:
                                    {
                                        errorMessage = "too.many.device";
                                        break;
                                    }
                                case MenuCommand.Resume:
                                    {
                                        errorMessage = "too.many.wireguard.key";
                                        break;
                                    }
                                case MenuCommand.Close:
                                    {
                                        errorMessage = "too.many.support.message";
                                        break;
                                    }
                                default:
                                    {
                                        errorMessage = "unknown.error";
                                        break;
                                    }
                            }
                        }
                    }
                }
            }

            // Returns false with a key from the switch above, or with null when no header code
            // could be read.
            return (false, errorMessage);
        }
    }
}
