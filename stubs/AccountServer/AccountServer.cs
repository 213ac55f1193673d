// Stand-in for the account service, which can't be had: a small HTTP server on 127.0.0.1 that does the work of each
// route the client calls, on state it keeps in memory: accounts (e-mail, Argon2id over the client's password hash with a
// salt of their own, active flag, activation and reset tokens, login methods, contact and pending e-mail), devices (guid,
// node id, listeners, platform, versions, name and icon, folders), temporary user guids (a sign-in that needs one more step), PKCE codes, share
// links. Refusals come in the client's two styles: a non-2xx answer with the code and note headers named by the client's
// ServiceConstants, or a 200 answer whose body carries errorCode; the codes are the client's MenuCommand values.
// Requests may come twice (the client resends when an answer is lost), so each route answers a repeat as the first time.
// No e-mail is sent: the mails are kept (Mails) and the activation token handed back at registration stands for the
// link in the mail. In the same server, as plain stand-ins: the web sign-in providers (GET signin/{google|apple|
// microsoft}?login_hint=E-MAIL&redirect_uri=..&state=..&code_challenge=..&nonce=.. redirects back with code, state and
// id_token), the icon store (GET icons/...), and the licence server (license/...), which always refuses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Konscious.Security.Cryptography;
using Newtonsoft.Json;

namespace Syrinex.AccountServer
{
    public sealed class AccountServer : IDisposable
    {
        private sealed class Account
        {
            public string Email;
            public byte[] Salt;
            public byte[] Hash;
            public bool Active;
            public string ActivationToken;
            public string ResetToken;
            public string UsedResetToken;
            public string RecoveryGuid;
            public string ContactEmail;
            public string PendingEmail;
            public readonly List<LoginMethodInfo> Methods = new List<LoginMethodInfo>();
        }

        private sealed class Device
        {
            public string Guid;
            public int NodeId;
            public Account Account;
            public string TcpListeners;
            public long Platform;
            public string SoftwareVersion;
            public int CurrentApiVersion;
            public int MinimumApiVersion;
            public string Name;
            public long Image;
            public readonly Dictionary<string, string> Folders = new Dictionary<string, string>();
        }

        /// <summary>A temporary user guid: a password recovery of Account, or a registration of Email by Method.</summary>
        private sealed class Pending
        {
            public Account Account;
            public string Email;
            public long Method;
        }

        /// <summary>A code (and id_token) a sign-in provider gave: who signed in, the PKCE challenge, the nonce.</summary>
        private sealed class Grant
        {
            public string Email;
            public long Method;
            public string Challenge;
            public string Nonce;
            public Account Account;
            public string PendingGuid;
        }

        private sealed class Refusal : Exception
        {
            public readonly MenuCommand Code;
            public readonly string Note;
            public readonly string Token;

            public Refusal(MenuCommand code, string note, string token = null) : base(note)
            {
                Code = code;
                Note = note;
                Token = token;
            }
        }

        private sealed class Answer
        {
            public int Status = 200;
            public string Body = "";
            public string ContentType = "application/json";
            public string Location;
        }

        private enum CodeUse { DeviceRegister, DeviceLogin, Interactive, Background }

        public sealed class Mail
        {
            public string To;
            public string Kind;
            public string Token;
        }

        private const long PasswordMethod = 1;
        private static readonly Dictionary<string, long> Providers = new Dictionary<string, long> { ["google"] = 3, ["apple"] = 4, ["microsoft"] = 5 };

        private readonly object gate = new object();
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, Func<string, Answer>> routes;
        private readonly List<Account> accounts = new List<Account>();
        private readonly Dictionary<string, Device> devices = new Dictionary<string, Device>();
        private readonly Dictionary<string, Pending> pendings = new Dictionary<string, Pending>();
        private readonly Dictionary<string, Grant> grants = new Dictionary<string, Grant>();
        private readonly Dictionary<string, Grant> idTokens = new Dictionary<string, Grant>();
        private readonly Dictionary<string, string> codesByState = new Dictionary<string, string>();
        private readonly Dictionary<string, string> shareLinks = new Dictionary<string, string>();
        private readonly Dictionary<string, int> answersToDrop = new Dictionary<string, int>();
        private readonly List<Mail> mails = new List<Mail>();
        private int lastNodeId;

        public AccountServer()
        {
            routes = new Dictionary<string, Func<string, Answer>>
            {
                ["auth/passwordRecover2FA"] = b => Json(Register(Read<AccountRegistrationRequest>(b))),
                ["activate/CheckActivate2FA"] = b => ResendActivation(b.Trim()),
                ["auth/resendActivateToken"] = b => RequestReset(b.Trim()),
                ["auth/activate2FA"] = b => Json(Activate(Read<TokenEmailRequest>(b))),
                ["auth/login"] = b => Json(LogIn(Read<AccountLoginRequest>(b))),
                ["auth/activateRecoveredAccount"] = b => Json(ResumeTempGuid(Read<TempGuidRegistrationRequest>(b), true)),
                ["auth/confirmOTP"] = b => ConfirmReset(Read<PasswordResetRequest>(b)),
                [Module.ae<string>(-1524410003)] = b => Json(SignInWithCode(b, CodeUse.DeviceRegister)),
                [Module.w<string>(-421759152)] = b => Json(SignInWithCode(b, CodeUse.DeviceLogin)),
                [Module.aa<string>(-386651209)] = b => Json(ResumeTempGuid(Read<TempGuidRegistrationRequest>(b), false)),
                [Module.ae<string>(1648577293)] = b => AddSocialMethod(Read<SocialVerificationRequest>(b)),
                ["<sign-in-interactive-endpoint>"] = b => Json(SignInWithCode(b, CodeUse.Interactive)),
                ["<sign-in-background-endpoint>"] = b => Json(SignInWithCode(b, CodeUse.Background)),
                ["<sign-in-temp-guid-endpoint>"] = b => Json(ResumeTempGuid(Read<TempGuidRegistrationRequest>(b), false)),
                ["<exchange-token-endpoint>"] = b => Json(ExchangeState(Read<TokenOnlyRequest>(b).token)),
                ["<social-verification-endpoint>"] = b => AddSocialMethod(Read<SocialVerificationRequest>(b)),
                ["v2/user/"] = b => Json(Profile(DeviceOf(b.Trim()).Account)),
                ["v2/user/loginmethod"] = b => RemoveMethod(Read<EmailTokenRequest>(b)),
                ["UserLogout"] = b => LogOut(b.Trim()),
                ["LoginMethodConfirm"] = b => Json(ConfirmPendingEmail(b.Trim())),
                ["LoginMethodDelete"] = b => Json(DropPendingEmail(b.Trim())),
                ["UserAuthenticateAdd"] = b => Json(AddPendingEmail(Read<DeviceEmailRequest>(b))),
                ["contact"] = b => Json(Profile(DeviceOf(b.Trim()).Account)),
                ["token"] = b => Json(new TokenHolder { Token = DeviceOf(b.Trim()) == null ? null : Token() }),
                [Module.z<string>(-32199448)] = b => Json(ShareLink(Read<RepoFileInfo>(b))),
                ["device/profile"] = b => NameDevice(Read<ImageInfo>(b)),
                ["device/folder"] = b => AddFolder(Read<RepoFileInfo>(b)),
            };
        }

        /// <summary>The lowest API version (the client's currentApiVersion) the service still serves.</summary>
        public int MinimumApiVersion { get; set; } = 1;

        public int MaxDevicesPerAccount { get; set; } = 5;

        /// <summary>The base URL, "http://127.0.0.1:PORT/".</summary>
        public string Url { get; private set; }

        public int AccountCount { get { lock (gate) return accounts.Count; } }

        /// <summary>The name a device was given (device/profile), or null.</summary>
        public string DeviceName(string guid) { lock (gate) return devices.TryGetValue(guid, out Device device) ? device.Name : null; }

        /// <summary>What would have been e-mailed, in order.</summary>
        public IReadOnlyList<Mail> Mails { get { lock (gate) return mails.ToList(); } }

        /// <summary>The answers to the next <paramref name="count"/> requests to the route are lost: the work is done, the connection is cut before the body.</summary>
        public void DropAnswers(string route, int count)
        {
            lock (gate) answersToDrop[route] = count;
        }

        public void Start(int port = 0)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Url = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            Task.Run(AcceptLoop);
        }

        public void Dispose()
        {
            if (listener.IsListening) listener.Stop();
            listener.Close();
        }

        private async Task AcceptLoop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            HttpListenerResponse response = context.Response;
            string route = Uri.UnescapeDataString(request.Url.AbsolutePath).Substring(1);
            Answer answer;
            try
            {
                string body;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
                lock (gate)
                {
                    if (request.HttpMethod == "GET") answer = Get(route, request.QueryString);
                    else if (route.StartsWith("license/", StringComparison.Ordinal)) throw new Refusal(MenuCommand.Open, "licence-refused");
                    else if (routes.TryGetValue(route, out Func<string, Answer> handler)) answer = handler(body);
                    else answer = new Answer { Status = 404, ContentType = "text/plain", Body = "no route " + route };
                    if (answersToDrop.TryGetValue(route, out int drops) && drops > 0)
                    {
                        answersToDrop[route] = drops - 1;
                        response.ContentLength64 = 1;
                        response.Abort();
                        return;
                    }
                }
            }
            catch (Refusal refusal)
            {
                answer = new Answer { Status = 400, ContentType = "text/plain" };
                response.Headers[ServiceConstants.ProfilesFolderName] = ((int)refusal.Code).ToString();
                response.Headers[ServiceConstants.ConfigFileName] = refusal.Note;
                response.Headers[ServiceConstants.MessageHeaderName] = refusal.Code.ToString();
                if (refusal.Token != null) response.Headers[ServiceConstants.PortFileName] = refusal.Token;
            }
            catch (Exception e)
            {
                answer = new Answer { Status = 500, ContentType = "text/plain", Body = e.Message };
                response.Headers[ServiceConstants.ProfilesFolderName] = ((int)MenuCommand.Redo).ToString();
                response.Headers[ServiceConstants.ConfigFileName] = "internal-error";
            }
            response.StatusCode = answer.Status;
            response.ContentType = answer.ContentType;
            if (answer.Location != null) response.RedirectLocation = answer.Location;
            byte[] bytes = Encoding.UTF8.GetBytes(answer.Body);
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        private static T Read<T>(string body) => JsonConvert.DeserializeObject<T>(body) ?? throw new Refusal(MenuCommand.Refresh, "empty-request");

        private static Answer Json(object value) => new Answer { Body = JsonConvert.SerializeObject(value) };

        private static string Token() => Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();

        private void CheckVersion(int currentApiVersion)
        {
            if (currentApiVersion < MinimumApiVersion) throw new Refusal(MenuCommand.SelectAll, "api-version-too-old");
        }

        private Account Find(string email) => accounts.FirstOrDefault(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase));

        private Account FindByIdentity(string email, long method)
        {
            return accounts.FirstOrDefault(a => a.Methods.Any(m => m.Method == method && string.Equals(m.Email, email, StringComparison.OrdinalIgnoreCase)))
                ?? Find(email);
        }

        private Account NewAccount(string email, long method, bool active)
        {
            var account = new Account { Email = email, Active = active, ActivationToken = Token() };
            account.Methods.Add(new LoginMethodInfo { Email = email, Method = method, Active = true });
            accounts.Add(account);
            return account;
        }

        private static byte[] Argon(string clientHash, byte[] salt)
        {
            var argon = new Argon2id(Encoding.UTF8.GetBytes(clientHash)) { Salt = salt, DegreeOfParallelism = 1, Iterations = 2, MemorySize = 4096 };
            return argon.GetBytes(32);
        }

        private static void SetPassword(Account account, string clientHash)
        {
            account.Salt = RandomNumberGenerator.GetBytes(16);
            account.Hash = Argon(clientHash, account.Salt);
        }

        private static bool PasswordMatches(Account account, string clientHash)
        {
            return account.Hash != null && clientHash != null && CryptographicOperations.FixedTimeEquals(account.Hash, Argon(clientHash, account.Salt));
        }

        private void Send(string to, string kind, string token) => mails.Add(new Mail { To = to, Kind = kind, Token = token });

        private Device DeviceOf(string guid)
        {
            return guid != null && devices.TryGetValue(guid, out Device device) ? device : throw new Refusal(MenuCommand.Open, "unknown-device");
        }

        /// <summary>
        /// Signs the device in: the account's device named in guids, or with the same listeners, or a new one. The e-mail
        /// routes call a full account NewFolder, the code routes Open (each client's table).
        /// </summary>
        private AuthorizeResponseByEmailOrCode Session(Account account, string tcpListeners, string[] guids, long platform, string softwareVersion, int currentApiVersion, int minimumApiVersion, MenuCommand tooManyDevices)
        {
            List<Device> owned = devices.Values.Where(d => d.Account == account).ToList();
            Device device = owned.FirstOrDefault(d => guids != null && guids.Contains(d.Guid))
                ?? owned.FirstOrDefault(d => d.TcpListeners == tcpListeners && d.Platform == platform);
            if (device == null)
            {
                if (owned.Count >= MaxDevicesPerAccount) throw new Refusal(tooManyDevices, "too-many-devices");
                device = new Device { Guid = Guid.NewGuid().ToString(), NodeId = ++lastNodeId, Account = account };
                devices.Add(device.Guid, device);
            }
            device.TcpListeners = tcpListeners;
            device.Platform = platform;
            device.SoftwareVersion = softwareVersion;
            device.CurrentApiVersion = currentApiVersion;
            device.MinimumApiVersion = minimumApiVersion;
            return new AuthorizeResponseByEmailOrCode
            {
                email = account.Email,
                nodeId = device.NodeId,
                guid = device.Guid,
                connectorUrl = Url + "connector/" + device.NodeId,
                listOfDns = new List<string> { "node" + device.NodeId + ".localhost" },
            };
        }

        private RegistrationOperationResult Register(AccountRegistrationRequest r)
        {
            CheckVersion(r.currentApiVersion);
            if (string.IsNullOrEmpty(r.email) || string.IsNullOrEmpty(r.hashPassword)) throw new Refusal(MenuCommand.Refresh, "email-and-password-needed");
            Account account = Find(r.email);
            if (account != null && account.Active) throw new Refusal(MenuCommand.Delete, "account-exists");
            account = account ?? NewAccount(r.email, PasswordMethod, false);
            SetPassword(account, r.hashPassword);
            Send(account.Email, "activation", account.ActivationToken);
            return new RegistrationOperationResult { Token = account.ActivationToken };
        }

        private Answer ResendActivation(string email)
        {
            Account account = Find(email) ?? throw new Refusal(MenuCommand.Open, "unknown-email");
            if (account.Active) throw new Refusal(MenuCommand.Properties, "already-active");
            Send(account.Email, "activation", account.ActivationToken);
            return new Answer();
        }

        /// <summary>Starts (or, when one is going, mails again) a password recovery: a reset token and a temporary user guid.</summary>
        private Answer RequestReset(string email)
        {
            Account account = Find(email) ?? throw new Refusal(MenuCommand.Open, "unknown-email");
            if (account.ResetToken == null)
            {
                account.ResetToken = Token();
                account.RecoveryGuid = Guid.NewGuid().ToString();
                pendings[account.RecoveryGuid] = new Pending { Account = account };
            }
            Send(account.Email, "reset", account.ResetToken);
            return new Answer();
        }

        private AuthorizeStateResponse Activate(TokenEmailRequest r)
        {
            CheckVersion(r.currentApiVersion);
            Account account = Find(r.email) ?? throw new Refusal(MenuCommand.Open, "unknown-email");
            if (r.token != account.ActivationToken) return new AuthorizeStateResponse { active = 0 };
            account.Active = true;
            return new AuthorizeStateResponse { active = 1, authorizeResponse = Session(account, r.tcpListeners, r.guids, r.platform, r.softwareVersion, r.currentApiVersion, r.minimumApiVersion, MenuCommand.NewFolder) };
        }

        private AuthorizeResponseByEmailOrCode LogIn(AccountLoginRequest r)
        {
            CheckVersion(r.currentApiVersion);
            Account account = Find(r.email);
            if (account == null || !PasswordMatches(account, r.hashPassword)) throw new Refusal(MenuCommand.Open, "wrong-email-or-password");
            if (!account.Active) throw new Refusal(MenuCommand.NewFile, "not-activated", account.ActivationToken);
            if (account.RecoveryGuid != null) throw new Refusal(MenuCommand.Properties, "password-recovery-going", account.RecoveryGuid);
            return Session(account, r.tcpListeners, r.guids, r.platform, r.softwareVersion, r.currentApiVersion, r.minimumApiVersion, MenuCommand.NewFolder);
        }

        /// <summary>Finishes what a temporary user guid stands for: ends the recovery, or creates the account; a repeat signs in again.</summary>
        private AuthorizeResponseByEmailOrCode ResumeTempGuid(TempGuidRegistrationRequest r, bool emailRoute)
        {
            CheckVersion(r.currentApiVersion);
            if (r.tempGuid == null || !pendings.TryGetValue(r.tempGuid, out Pending pending))
                throw new Refusal(emailRoute ? MenuCommand.Open : MenuCommand.Resume, "unknown-temp-guid");
            if (pending.Account == null) pending.Account = FindByIdentity(pending.Email, pending.Method) ?? NewAccount(pending.Email, pending.Method, true);
            Account account = pending.Account;
            if (account.RecoveryGuid == r.tempGuid)
            {
                account.RecoveryGuid = null;
                account.ResetToken = null;
            }
            return Session(account, r.tcpListeners, null, r.platform, r.softwareVersion, r.currentApiVersion, r.minimumApiVersion,
                emailRoute ? MenuCommand.NewFolder : MenuCommand.Open);
        }

        private Answer ConfirmReset(PasswordResetRequest r)
        {
            Account account = Find(r.email) ?? throw new Refusal(MenuCommand.Open, "unknown-email");
            if (r.token != null && r.token == account.ResetToken)
            {
                SetPassword(account, r.passwordHash);
                pendings.Remove(account.RecoveryGuid ?? "");
                account.UsedResetToken = account.ResetToken;
                account.ResetToken = null;
                account.RecoveryGuid = null;
                return new Answer();
            }
            if (r.token != null && r.token == account.UsedResetToken && PasswordMatches(account, r.passwordHash)) return new Answer();
            throw new Refusal(MenuCommand.Resume, "reset-token-invalid");
        }

        private static string Challenge(string verifier)
        {
            if (verifier == null) return null;
            return Convert.ToBase64String(SHA256.HashData(Encoding.ASCII.GetBytes(verifier))).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        /// <summary>Signs in with a provider's code (checked against its PKCE challenge); a first sign-in of a new identity is answered in the body.</summary>
        private AuthorizeResponseByEmailOrCode SignInWithCode(string body, CodeUse use)
        {
            var r = Read<RegistrationRequest>(body);
            string verifier = Read<TokenCodeVerifierRequest>(body).codeVerifier;
            CheckVersion(r.currentApiVersion);
            if (r.code == null || !grants.TryGetValue(r.code, out Grant grant)) throw new Refusal(MenuCommand.Resume, "unknown-code");
            if (grant.Challenge != null && Challenge(verifier) != grant.Challenge)
            {
                grants.Remove(r.code);
                throw new Refusal(MenuCommand.Resume, "pkce-mismatch");
            }
            Account account = grant.Account ?? FindByIdentity(grant.Email, grant.Method);
            if (use == CodeUse.DeviceRegister && account != null && grant.Account == null)
                return new AuthorizeResponseByEmailOrCode { errorCode = (int)MenuCommand.Delete, email = grant.Email };
            if (account == null && use == CodeUse.Interactive)
                return new AuthorizeResponseByEmailOrCode { errorCode = (int)MenuCommand.Download, email = grant.Email };
            if (account == null && use != CodeUse.DeviceRegister)
            {
                if (grant.PendingGuid == null)
                {
                    grant.PendingGuid = Guid.NewGuid().ToString();
                    pendings[grant.PendingGuid] = new Pending { Email = grant.Email, Method = grant.Method };
                }
                return new AuthorizeResponseByEmailOrCode { errorCode = (int)MenuCommand.Properties, email = grant.Email, tempUserGuid = grant.PendingGuid };
            }
            grant.Account = account ?? NewAccount(grant.Email, grant.Method, true);
            return Session(grant.Account, r.tcpListeners, r.guids, r.platform, r.softwareVersion, r.currentApiVersion, r.minimumApiVersion, MenuCommand.Open);
        }

        private CodeResultResponse ExchangeState(string state)
        {
            string key = state == null ? null : codesByState.Keys.FirstOrDefault(k => k.EndsWith(state, StringComparison.Ordinal));
            return key == null ? new CodeResultResponse { success = false } : new CodeResultResponse { code = codesByState[key], success = true };
        }

        /// <summary>Adds the identity of a provider's id_token (its nonce checked when one is sent) to the device's account.</summary>
        private Answer AddSocialMethod(SocialVerificationRequest r)
        {
            Account account = DeviceOf(r.token).Account;
            if (r.socialToken == null || !idTokens.TryGetValue(r.socialToken, out Grant id)) throw new Refusal(MenuCommand.Resume, "unknown-id-token");
            if (r.verificationCode != null && r.verificationCode != id.Nonce) throw new Refusal(MenuCommand.Resume, "nonce-mismatch");
            if (!account.Methods.Any(m => m.Method == id.Method && string.Equals(m.Email, id.Email, StringComparison.OrdinalIgnoreCase)))
                account.Methods.Add(new LoginMethodInfo { Email = id.Email, Method = id.Method, Active = true });
            return new Answer();
        }

        private static AccountProfile Profile(Account account)
        {
            return new AccountProfile { ContactEmail = account.ContactEmail, PendingEmail = account.PendingEmail, LoginMethods = account.Methods.ToList() };
        }

        private Answer RemoveMethod(EmailTokenRequest r)
        {
            Account account = DeviceOf(r.token).Account;
            LoginMethodInfo method = account.Methods.FirstOrDefault(m => string.Equals(m.Email, r.email, StringComparison.OrdinalIgnoreCase))
                ?? throw new Refusal(MenuCommand.Open, "unknown-login-method");
            account.Methods.Remove(method);
            if (method.Method == PasswordMethod) account.Hash = null;
            return new Answer();
        }

        private Answer NameDevice(ImageInfo r)
        {
            Device device = DeviceOf(r.Guid);
            if (string.IsNullOrWhiteSpace(r.Name)) throw new Refusal(MenuCommand.Refresh, "device-name-needed");
            device.Name = r.Name;
            device.Image = r.ImageNum;
            return new Answer();
        }

        private Answer AddFolder(RepoFileInfo r)
        {
            DeviceOf(r.guid).Folders[r.repoGuid ?? ""] = r.nameAndPath?.FirstOrDefault();
            return new Answer();
        }

        private Answer LogOut(string guid)
        {
            devices.Remove(DeviceOf(guid).Guid);
            return new Answer();
        }

        private AccountProfile AddPendingEmail(DeviceEmailRequest r)
        {
            Account account = DeviceOf(r.deviceId).Account;
            account.PendingEmail = r.email;
            Send(r.email, "contact", Token());
            return Profile(account);
        }

        private AccountProfile ConfirmPendingEmail(string guid)
        {
            Account account = DeviceOf(guid).Account;
            if (account.PendingEmail == null) throw new Refusal(MenuCommand.Paste, "no-pending-email");
            account.ContactEmail = account.PendingEmail;
            account.PendingEmail = null;
            return Profile(account);
        }

        private AccountProfile DropPendingEmail(string guid)
        {
            Account account = DeviceOf(guid).Account;
            account.PendingEmail = null;
            return Profile(account);
        }

        private LinkProblemResponse ShareLink(RepoFileInfo r)
        {
            DeviceOf(r.guid);
            string key = r.repoGuid + "/" + string.Join("/", r.nameAndPath ?? new string[0]);
            if (!shareLinks.TryGetValue(key, out string link)) shareLinks[key] = link = Url + "share/" + Token();
            return new LinkProblemResponse { link = link, isInternetProblem = false };
        }

        private Answer Get(string route, System.Collections.Specialized.NameValueCollection query)
        {
            string[] parts = route.Split('/');
            if (parts.Length == 2 && parts[0] == "signin" && Providers.TryGetValue(parts[1], out long method))
            {
                string email = query["login_hint"] ?? throw new Refusal(MenuCommand.Open, "login-hint-needed");
                var grant = new Grant { Email = email, Method = method, Challenge = query["code_challenge"], Nonce = query["nonce"] };
                string code = Token(), idToken = Token(), state = query["state"] ?? "";
                grants[code] = grant;
                idTokens[idToken] = grant;
                codesByState[state] = code;
                string target = query["redirect_uri"] ?? Url + "signin/return";
                target += (target.Contains('?') ? "&" : "?") + "code=" + code + "&state=" + Uri.EscapeDataString(state) + "&id_token=" + idToken;
                return new Answer { Status = 302, ContentType = "text/plain", Location = target };
            }
            if (route == "signin/return") return new Answer { ContentType = "text/plain", Body = "signed in" };
            if (parts.Length == 2 && parts[0] == "icons")
            {
                if (parts[1].EndsWith(".svg", StringComparison.Ordinal))
                    return new Answer { ContentType = "image/svg+xml", Body = "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"64\" height=\"64\"><rect width=\"64\" height=\"64\"/></svg>" };
                return Json(new IconSetResponse { icons = new List<IconMapping> { new IconMapping { extensions = new List<string> { "txt" }, icon = "txt.svg", flag = "1" } } });
            }
            return new Answer { Status = 404, ContentType = "text/plain", Body = "no route " + route };
        }
    }
}
