/*
 * Authenticates this device against a remote service in three ways: a code for registration, a
 * code for login, or a temporary guid. A separate method checks a social token. Each of the three
 * authentication methods builds a JSON request from stored settings and the local listening
 * addresses, posts it with retry, and reads back an AuthorizeResponseByEmailOrCode. If the
 * response carries errorCode, it becomes a Record with Priority set and nothing is persisted.
 * Otherwise the guid, node, DNS list and connector URL are saved to LocalSettingsStore and a
 * background thread configures the session. Exceptions become a Record whose Title is a fallback
 * message, or a message chosen by a numeric status header when an HTTP error response carries one.
 */
using syrinex.logger;
using syrinex.platform;
using syrinex.util.common;
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
internal class DeviceAuthService {
	public DeviceAuthService () {
	}
	/// <summary>
	/// Dispatches on isRegistration. In both branches IsVisible reports success, and IsEnabled is
	/// true only on the registration path, on every one of its returns.
	/// </summary>
	internal Record Connect (string code, bool isRegistration) {
		if (isRegistration) {
			return RegisterDevice (code);
		}
		return LoginDevice (code);
	}
	[MethodImpl (MethodImplOptions.NoInlining)]
	private Record RegisterDevice (string code) {
		string logPrefix = Logger.GetLogPrefix ();
		Record result = new Record ();
		try {
			// Config and settings are loaded first, so the port and profile list read below
			// reflect the stored state.
			LocalSettingsStore.LoadConfig ();
			LocalSettingsStore.LoadSettings ();
			// The port is combined with the local addresses by JoinLocalAddresses, so the server
			// receives where this device listens.
			int port = LocalSettingsStore.GetListenPort ();
			string requestJson = WebHelpers.SerializeJson (new RegistrationRequest () {
				code = code,tcpListeners = WebHelpers.JoinLocalAddresses (port),guids = LocalSettingsStore.ListProfiles (),isRegistration = true,platform = (int)PlatformSupport.CurrentPlatformKind,softwareVersion = Module.ac<string> (- 2018403326),currentApiVersion = PackageParser.MaxItemCount,minimumApiVersion = PackageParser.DefaultItemCount
			});
			// Any exception from the post, the body read or deserialization falls to the catch
			// below.
			AuthorizeResponseByEmailOrCode response = WebHelpers.DeserializeJson<AuthorizeResponseByEmailOrCode> (WebHelpers.PostWithRetry (Module.ae<string> (- 1524410003),requestJson).ReadBody ());
			int? errorCode = response.errorCode;
			// An HTTP exchange that completes can still report failure through errorCode. In that
			// case nothing is saved and no session thread starts.
			if (errorCode.HasValue) {
				Record target = result;
				errorCode = response.errorCode;
				// The enum cast does not validate, so an error code with no matching MenuCommand
				// member is kept as its raw number.
				target.Priority = new Nullable<MenuCommand> ((MenuCommand)errorCode.Value);
				// The email from the response is returned in Label even on this error path.
				result.Label = response.email;
				result.IsVisible = false;
				result.IsEnabled = true;
				return result;
			}
			// All three saves finish before the thread starts, so ConfigureSession runs after the
			// new guid and config are stored.
			LocalSettingsStore.SaveNote (response.guid);
			// Only whether startDate has a value is passed on; the date itself is not stored here.
			LocalSettingsStore.SaveConfig (response.nodeId,response.listOfDns.ToArray (),response.connectorUrl,response.startDate.HasValue);
			LocalSettingsStore.SaveSettings (LogLevel2.Information);
			SessionSetup configurator = new SessionSetup ();
			// The last argument is false here and true in the login and temp-guid paths. The
			// method returns without waiting for the thread.
			ThreadUtils.StartBackgroundThread<AuthorizeResponseByEmailOrCode,ViewMode,bool> (Module.z<string> (-618083803),new Action<AuthorizeResponseByEmailOrCode,ViewMode,bool> (configurator.ConfigureSession),response,ViewMode.Tiles,false);
			result.IsVisible = true;
			result.IsEnabled = true;
			return result;
		} catch (Exception exception) {
			Logger.Info2 (logPrefix,Module.q<string> (1400774686),exception);
			// This fallback message stays unless an HTTP error response carries a status header
			// that parses.
			string message = Module.ab<string> (- 1920897203);
			WebException webException = exception as WebException;
			if (webException != null) {
				// The using disposes the error response. A null Response is allowed, because using
				// skips disposal of null.
				using (WebResponse webResponse = webException.Response) {
					HttpWebResponse httpResponse = webResponse as HttpWebResponse;
					if (httpResponse != null) {
						string statusHeader = httpResponse.GetResponseHeader (ServiceConstants.ProfilesFolderName);
						// FirstNote and SecondNote are copied from response headers whether or not
						// the status header parses below.
						result.FirstNote = httpResponse.GetResponseHeader (ServiceConstants.ConfigFileName);
						result.SecondNote = httpResponse.GetResponseHeader (Module.v<string> (- 836793643));
						int statusCode;
						// NumberStyles.None accepts digits only. For example "403" parses to 403,
						// while "-1", " 7" or an empty value fail, which leaves the fallback
						// message and no Priority.
						if (int.TryParse (statusHeader,NumberStyles.None,CultureInfo.InvariantCulture,out statusCode)) {
							// Settings are saved at Verbose only when the status header parsed.
							LocalSettingsStore.SaveSettings (LogLevel2.Verbose);
							// Five members get their own message. Any other number, including one
							// outside MenuCommand, takes the default branch but is still stored in
							// Priority.
							switch ((MenuCommand)statusCode) {
							case MenuCommand.Open:
								message = Module.ac<string> (1850546655);
								break;
							case MenuCommand.Pause:
								message = Module.z<string> (- 1172297086);
								break;
							case MenuCommand.NewFolder:
								message = Module.v<string> (- 1569825294);
								break;
							case MenuCommand.Cut:
								message = Module.ae<string> (- 1004767011);
								break;
							case MenuCommand.SelectAll:
								message = Module.aa<string> (1105168527);
								break;
							default:
								message = Module.ac<string> (1320443369);
								break;
							}
							result.Priority = new Nullable<MenuCommand> ((MenuCommand)statusCode);
						}
					}
				}
			}
			// Title carries the error text, while Priority is set only if the header parsed.
			result.Title = message;
			result.IsVisible = false;
			result.IsEnabled = true;
			return result;
		}
	}
	/// <summary>
	/// Follows the same flow as RegisterDevice with isRegistration false. It differs in its
	/// endpoint and message strings, sets ThirdNote on a server error, sets Label on success,
	/// passes true to ConfigureSession, and sets IsEnabled false on every return.
	/// </summary>
	[MethodImpl (MethodImplOptions.NoInlining)]
	private Record LoginDevice (string code) {
		string logPrefix = Logger.GetLogPrefix ();
		Record result = new Record ();
		try {
			LocalSettingsStore.LoadConfig ();
			LocalSettingsStore.LoadSettings ();
			int port = LocalSettingsStore.GetListenPort ();
			string requestJson = WebHelpers.SerializeJson (new RegistrationRequest () {
				code = code,tcpListeners = WebHelpers.JoinLocalAddresses (port),guids = LocalSettingsStore.ListProfiles (),isRegistration = false,platform = (int)PlatformSupport.CurrentPlatformKind,softwareVersion = Module.aa<string> (1442352479),currentApiVersion = PackageParser.MaxItemCount,minimumApiVersion = PackageParser.DefaultItemCount
			});
			AuthorizeResponseByEmailOrCode response = WebHelpers.DeserializeJson<AuthorizeResponseByEmailOrCode> (WebHelpers.PostWithRetry (Module.w<string> (- 421759152),requestJson).ReadBody ());
			int? errorCode = response.errorCode;
			if (errorCode.HasValue) {
				// tempUserGuid is exposed to the caller through ThirdNote only when the server
				// returns errorCode.
				result.ThirdNote = response.tempUserGuid;
				Record target = result;
				errorCode = response.errorCode;
				target.Priority = new Nullable<MenuCommand> ((MenuCommand)errorCode.Value);
				result.Label = response.email;
				result.IsVisible = false;
				result.IsEnabled = false;
				return result;
			}
			LocalSettingsStore.SaveNote (response.guid);
			LocalSettingsStore.SaveConfig (response.nodeId,response.listOfDns.ToArray (),response.connectorUrl,response.startDate.HasValue);
			LocalSettingsStore.SaveSettings (LogLevel2.Information);
			SessionSetup configurator = new SessionSetup ();
			ThreadUtils.StartBackgroundThread<AuthorizeResponseByEmailOrCode,ViewMode,bool> (Module.v<string> (- 1161170100),new Action<AuthorizeResponseByEmailOrCode,ViewMode,bool> (configurator.ConfigureSession),response,ViewMode.Tiles,true);
			// Unlike RegisterDevice, success also returns the account email in Label.
			result.Label = response.email;
			result.IsVisible = true;
			result.IsEnabled = false;
			return result;
		} catch (Exception exception) {
			Logger.Info2 (logPrefix,Module.ae<string> (- 660784068),exception);
			string message = Module.u<string> (1705964790);
			WebException webException = exception as WebException;
			if (webException != null) {
				using (WebResponse webResponse = webException.Response) {
					HttpWebResponse httpResponse = webResponse as HttpWebResponse;
					if (httpResponse != null) {
						string statusHeader = httpResponse.GetResponseHeader (ServiceConstants.ProfilesFolderName);
						result.FirstNote = httpResponse.GetResponseHeader (ServiceConstants.ConfigFileName);
						result.SecondNote = httpResponse.GetResponseHeader (Module.r<string> (2075808220));
						int statusCode;
						if (int.TryParse (statusHeader,NumberStyles.None,CultureInfo.InvariantCulture,out statusCode)) {
							// As in registration, settings switch to Verbose only after a parsable
							// status header.
							LocalSettingsStore.SaveSettings (LogLevel2.Verbose);
							switch ((MenuCommand)statusCode) {
							case MenuCommand.Open:
								message = Module.ab<string> (171344107);
								break;
							case MenuCommand.Pause:
								message = Module.z<string> (- 1172297086);
								break;
							case MenuCommand.NewFolder:
								message = Module.u<string> (173282449);
								break;
							case MenuCommand.Cut:
								message = Module.ae<string> (1443885141);
								break;
							case MenuCommand.SelectAll:
								message = Module.ad<string> (- 1785495559);
								break;
							default:
								message = Module.w<string> (296937297);
								break;
							}
							result.Priority = new Nullable<MenuCommand> ((MenuCommand)statusCode);
						}
					}
				}
			}
			result.Title = message;
			result.IsVisible = false;
			result.IsEnabled = false;
			return result;
		}
	}
	/// <summary>
	/// Identifies the device by tempGuid instead of a code. It loads config but not settings, and
	/// the request omits the profile guids and isRegistration. Otherwise results follow the login
	/// pattern: IsEnabled is false on every return and IsVisible marks success.
	/// </summary>
	[MethodImpl (MethodImplOptions.NoInlining)]
	internal Record RegisterWithTempGuid (string tempGuid) {
		string logPrefix = Logger.GetLogPrefix ();
		Record result = new Record ();
		try {
			LocalSettingsStore.LoadConfig ();
			int port = LocalSettingsStore.GetListenPort ();
			string requestJson = WebHelpers.SerializeJson (new TempGuidRegistrationRequest () {
				tempGuid = tempGuid,tcpListeners = WebHelpers.JoinLocalAddresses (port),platform = (int)PlatformSupport.CurrentPlatformKind,softwareVersion = Module.z<string> (834689658),currentApiVersion = PackageParser.MaxItemCount,minimumApiVersion = PackageParser.DefaultItemCount
			});
			AuthorizeResponseByEmailOrCode response = WebHelpers.DeserializeJson<AuthorizeResponseByEmailOrCode> (WebHelpers.PostWithRetry (Module.aa<string> (- 386651209),requestJson).ReadBody ());
			int? errorCode = response.errorCode;
			// A server errorCode returns Priority and Label without saving anything locally.
			if (errorCode.HasValue) {
				Record target = result;
				errorCode = response.errorCode;
				target.Priority = new Nullable<MenuCommand> ((MenuCommand)errorCode.Value);
				result.Label = response.email;
				result.IsVisible = false;
				result.IsEnabled = false;
				return result;
			}
			LocalSettingsStore.SaveNote (response.guid);
			LocalSettingsStore.SaveConfig (response.nodeId,response.listOfDns.ToArray (),response.connectorUrl,response.startDate.HasValue);
			LocalSettingsStore.SaveSettings (LogLevel2.Information);
			SessionSetup configurator = new SessionSetup ();
			// The session is configured with true as the last argument, the same as the login
			// path.
			ThreadUtils.StartBackgroundThread<AuthorizeResponseByEmailOrCode,ViewMode,bool> (Module.ad<string> (1594580940),new Action<AuthorizeResponseByEmailOrCode,ViewMode,bool> (configurator.ConfigureSession),response,ViewMode.Tiles,true);
			result.Label = response.email;
			result.IsVisible = true;
			result.IsEnabled = false;
			return result;
		} catch (Exception exception) {
			Logger.Info2 (logPrefix,Module.ab<string> (403086783),exception);
			// This fallback applies to non-web exceptions and to error responses whose status
			// header does not parse.
			string message = Module.ac<string> (1320443369);
			WebException webException = exception as WebException;
			if (webException != null) {
				using (WebResponse webResponse = webException.Response) {
					HttpWebResponse httpResponse = webResponse as HttpWebResponse;
					if (httpResponse != null) {
						string statusHeader = httpResponse.GetResponseHeader (ServiceConstants.ProfilesFolderName);
						result.FirstNote = httpResponse.GetResponseHeader (ServiceConstants.ConfigFileName);
						result.SecondNote = httpResponse.GetResponseHeader (Module.ab<string> (- 1496090382));
						int statusCode;
						if (int.TryParse (statusHeader,NumberStyles.None,CultureInfo.InvariantCulture,out statusCode)) {
							LocalSettingsStore.SaveSettings (LogLevel2.Verbose);
							// The message set differs per case, but Priority is stored the same
							// way as in the other two methods.
							switch ((MenuCommand)statusCode) {
							case MenuCommand.Open:
								message = Module.r<string> (- 1117067347);
								break;
							case MenuCommand.Pause:
								message = Module.ab<string> (- 637647210);
								break;
							case MenuCommand.NewFolder:
								message = Module.q<string> (1126319345);
								break;
							case MenuCommand.Cut:
								message = Module.u<string> (1810719445);
								break;
							case MenuCommand.SelectAll:
								message = Module.ac<string> (- 64293006);
								break;
							default:
								message = Module.r<string> (2052921803);
								break;
							}
							result.Priority = new Nullable<MenuCommand> ((MenuCommand)statusCode);
						}
					}
				}
			}
			result.Title = message;
			result.IsVisible = false;
			result.IsEnabled = false;
			return result;
		}
	}
	/// <summary>
	/// Sends the stored AuthToken together with the social token. The response body is read but
	/// ignored, so any request that completes without an exception counts as success, returned as
	/// (true, "").
	/// </summary>
	[MethodImpl (MethodImplOptions.NoInlining)]
	public (bool,string) VerifySocialToken (string socialToken) {
		try {
			// The token is read from Preferences at call time, so it must already be stored before
			// this method is called.
			string token = AppServices.AppServices.Preferences.AuthToken;
			string requestJson = WebHelpers.SerializeJson (new SocialVerificationRequest () {
				token = token,socialToken = socialToken
			});
			WebHelpers.PostWithRetry (Module.ae<string> (1648577293),requestJson).ReadBody ();
			return (true,"");
		} catch (Exception exception) {
			// message stays null for non-web exceptions or when no status header parses, so
			// callers can receive (false, null).
			string message = null;
			WebException webException = exception as WebException;
			if (webException != null) {
				using (WebResponse webResponse = webException.Response) {
					HttpWebResponse httpResponse = webResponse as HttpWebResponse;
					int statusCode;
					// The null check comes first, so GetResponseHeader is never called when the
					// error carries no HTTP response.
					if (httpResponse != null && int.TryParse (httpResponse.GetResponseHeader (ServiceConstants.ProfilesFolderName),NumberStyles.None,CultureInfo.InvariantCulture,out statusCode)) {
						// Only Open, Resume and Close get distinct messages here, a different set
						// from the authentication methods. Unlike those methods, no settings are
						// saved and no Priority is returned.
						switch ((MenuCommand)statusCode) {
						case MenuCommand.Open:
							message = Module.ab<string> (171344107);
							break;
						case MenuCommand.Resume:
							message = Module.u<string> (- 1153799389);
							break;
						case MenuCommand.Close:
							message = Module.ab<string> (- 43745818);
							break;
						default:
							message = Module.r<string> (2052921803);
							break;
						}
					}
				}
			}
			return (false,message);
		}
	}
}
