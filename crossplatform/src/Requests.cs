/// <summary>
/// Declares plain data shapes for the program's requests and responses, covering device and account
/// identity, login and registration, DNS records, update checks, device lists and shared files. No
/// type has behavior; each holds only auto-properties with public getters and setters, so an unset
/// string, array or list is null, a number is zero and a bool is false. Many request types repeat
/// one block of client fields: listener string, guid array, platform, software version, and current
/// and minimum API version. Some types nest others, for example AuthorizeStateResponse wrapping
/// AuthorizeResponseByEmailOrCode and the list responses holding entry types.
/// </summary>
internal class DeviceNameCodeRequest
{
    public string deviceId { get; set; }
    public string name { get; set; }
    public string code { get; set; }
}

/// <summary>
/// Has the same status, flag and goodUntil members as LicenseStatusResponse, plus dashboard and
/// errorText. FullStatusResponse has all five of these plus name and code, so a field added here is
/// not added to the other two.
/// </summary>
internal class DashboardStatusResponse
{
    public int status { get; set; }
    public int flag { get; set; }
    /// <summary>
    /// goodUntil is held as a string rather than a date type, so no format is checked when it is
    /// set.
    /// </summary>
    public string goodUntil { get; set; }
    public string dashboard { get; set; }
    public string errorText { get; set; }
}

internal class DeviceIdRequest
{
    public string deviceId { get; set; }
}

internal class LicenseStatusResponse
{
    public int status { get; set; }
    public int flag { get; set; }
    public string goodUntil { get; set; }
}

/// <summary>
/// Matches RegistrationCodeRequest field for field, but the two are separate classes, so a change
/// to one does not reach the other.
/// </summary>
internal class RegistrationRequest
{
    /// <summary>
    /// A bool that is never set reads as false.
    /// </summary>
    public bool isRegistration { get; set; }
    public string code { get; set; }
    public string tcpListeners { get; set; }
    /// <summary>
    /// The guid array has no fixed length and stays null unless assigned.
    /// </summary>
    public string[] guids { get; set; }
    public long platform { get; set; }
    public string softwareVersion { get; set; }
    public int currentApiVersion { get; set; }
    public int minimumApiVersion { get; set; }
}

/// <summary>
/// hashPassword and password are independent strings, and either one can be set, both, or neither.
/// </summary>
internal class AccountLoginRequest
{
    public string email { get; set; }
    public string hashPassword { get; set; }
    public string password { get; set; }
    public string tcpListeners { get; set; }
    public string[] guids { get; set; }
    public long platform { get; set; }
    public string softwareVersion { get; set; }
    public int currentApiVersion { get; set; }
    public int minimumApiVersion { get; set; }
}

/// <summary>
/// Unlike the login and registration requests, this one carries no guid array or platform value,
/// only the listener string and version fields.
/// </summary>
internal class AccountRegistrationRequest
{
    public string email { get; set; }
    public string hashPassword { get; set; }
    public string tcpListeners { get; set; }
    public string softwareVersion { get; set; }
    public int currentApiVersion { get; set; }
    public int minimumApiVersion { get; set; }
}

internal class TokenCodeVerifierRequest
{
    public string token { get; set; }
    public string code { get; set; }
    public string codeVerifier { get; set; }
    public string tcpListeners { get; set; }
    public string[] guids { get; set; }
    public long platform { get; set; }
    public string softwareVersion { get; set; }
    public int currentApiVersion { get; set; }
    public int minimumApiVersion { get; set; }
}

/// <summary>
/// Has the same nine members as TokenCodeVerifierRequest. Because they are distinct types, one
/// cannot be assigned to the other without copying each property.
/// </summary>
internal class CodeVerifierSessionRequest
{
    public string token { get; set; }
    public string code { get; set; }
    public string codeVerifier { get; set; }
    public string tcpListeners { get; set; }
    public string[] guids { get; set; }
    public long platform { get; set; }
    public string softwareVersion { get; set; }
    public int currentApiVersion { get; set; }
    public int minimumApiVersion { get; set; }
}

internal class AuthorizeResponseByEmailOrCode
{
    /// <summary>
    /// Being nullable, errorCode tells "no error code given" (null) apart from an explicit 0.
    /// </summary>
    public int? errorCode { get; set; }
    public string email { get; set; }
    public int nodeId { get; set; }
    public string guid { get; set; }
    public string connectorUrl { get; set; }
    /// <summary>
    /// The DNS list is null until assigned, not empty, so reading Count on an unset instance throws
    /// NullReferenceException.
    /// </summary>
    public System.Collections.Generic.List<string> listOfDns { get; set; }
    public string tempUserGuid { get; set; }
    /// <summary>
    /// startDate is nullable, so an absent value stays null instead of 0.
    /// </summary>
    public long? startDate { get; set; }
}

internal class AuthorizeStateResponse
{
    /// <summary>
    /// active is an int rather than a bool, so it can hold values other than 0 and 1.
    /// </summary>
    public int active { get; set; }
    public AuthorizeResponseByEmailOrCode authorizeResponse { get; set; }
}

internal class TokenEmailRequest
{
    public string token { get; set; }
    public string email { get; set; }
    public string[] guids { get; set; }
    public string tcpListeners { get; set; }
    public long platform { get; set; }
    public string softwareVersion { get; set; }
    public int currentApiVersion { get; set; }
    public int minimumApiVersion { get; set; }
}

internal class TempGuidRegistrationRequest
{
    public string tempGuid { get; set; }
    public string tcpListeners { get; set; }
    public long platform { get; set; }
    public string softwareVersion { get; set; }
    public int currentApiVersion { get; set; }
    public int minimumApiVersion { get; set; }
}

internal class TokenOnlyRequest
{
    public string token { get; set; }
}

internal class CodeResultResponse
{
    public string code { get; set; }
    public bool success { get; set; }
}

/// <summary>
/// Matches RegistrationRequest member for member.
/// </summary>
internal class RegistrationCodeRequest
{
    public bool isRegistration { get; set; }
    public string code { get; set; }
    public string tcpListeners { get; set; }
    public string[] guids { get; set; }
    public long platform { get; set; }
    public string softwareVersion { get; set; }
    public int currentApiVersion { get; set; }
    public int minimumApiVersion { get; set; }
}

/// <summary>
/// This type and the ones that follow it use PascalCase property names, while the earlier request
/// types use camelCase. Renaming across that boundary changes the member name any name-based
/// mapping sees.
/// </summary>
internal class LoginMethodInfo
{
    public string Email { get; set; }
    public long Method { get; set; }
    public bool Active { get; set; }
}

internal class AccountProfile
{
    public string WikiLogin { get; set; }
    public string ContactEmail { get; set; }
    public string PendingEmail { get; set; }
    /// <summary>
    /// LoginMethods is null when unset, so callers must check it before enumerating.
    /// </summary>
    public System.Collections.Generic.List<LoginMethodInfo> LoginMethods { get; set; }
}

internal class EmailTokenRequest
{
    public string email { get; set; }
    public string token { get; set; }
}

internal class PasswordResetRequest
{
    public string email { get; set; }
    public string passwordHash { get; set; }
    public string token { get; set; }
}

internal class SocialVerificationRequest
{
    public string token { get; set; }
    public string socialToken { get; set; }
    public string verificationCode { get; set; }
}

internal class DeviceEmailRequest
{
    public string deviceId { get; set; }
    public string email { get; set; }
}

internal class ShareFileInfo
{
    /// <summary>
    /// nameAndPath is a plain array with no enforced length or order of parts.
    /// </summary>
    public string[] nameAndPath { get; set; }
    public string shareToken { get; set; }
    public string hash { get; set; }
}

internal class DeviceRegistrationInfo
{
    public string DeviceId { get; set; }
    public string Version { get; set; }
    public string TcpListeners { get; set; }
    public string ConnectorUrl { get; set; }
    /// <summary>
    /// ExternalPortNum is nullable, so "no port given" stays null and is distinct from port 0.
    /// </summary>
    public int? ExternalPortNum { get; set; }
}

internal class ExternalIpResponse
{
    public string ExternalIp { get; set; }
}

internal class DeviceIdInfo
{
    public string DeviceId { get; set; }
}

internal class DeviceEntry
{
    public string DeviceId { get; set; }
    public int NodeId { get; set; }
    /// <summary>
    /// LastSeen is a long with no unit stated on the type.
    /// </summary>
    public long LastSeen { get; set; }
    public string TcpListeners { get; set; }
    public string ConnectorUrl { get; set; }
}

internal class DeviceListResponse
{
    public System.Collections.Generic.List<DeviceEntry> Devices { get; set; }
}

internal class ClientDeviceInfo
{
    public string Guid { get; set; }
    public string Name { get; set; }
    public string UrlImage { get; set; }
    public string Platform { get; set; }
    public long LastSeen { get; set; }
    public bool Active { get; set; }
    public string SoftwareVersion { get; set; }
    public int CurrentApiVersion { get; set; }
    public int MimimumApiVersion { get; set; }
}

/// <summary>
/// Devices and Error are independent, so one response can carry a list, an error, both or neither.
/// </summary>
internal class ClientDevicesResponse
{
    public System.Collections.Generic.List<ClientDeviceInfo> Devices { get; set; }
    public string Error { get; set; }
}

internal class DeviceDnsNames
{
    public string deviceId { get; set; }
    public string[] dnsNames { get; set; }
}

internal class DnsIpMapping
{
    public string dns { get; set; }
    public string ip { get; set; }
}

internal class DnsEntry
{
    public string dns { get; set; }
}

internal class DnsRecordUpdate
{
    public string domain { get; set; }
    public string recordName { get; set; }
    public string recordContent { get; set; }
}

internal class DnsRecordId
{
    public int idDns { get; set; }
}

/// <summary>
/// Has DnsRecordId's idDns plus domain, but does not inherit from it.
/// </summary>
internal class DnsRecordReference
{
    public int idDns { get; set; }
    public string domain { get; set; }
}

internal class ReadyStatus
{
    public bool ready { get; set; }
}

/// <summary>
/// IsFirst and IsLast are separate bools, so one chunk can have both set and be the only chunk.
/// Neither flag is checked against QueryNumber.
/// </summary>
internal class TxtRecordChunk
{
    public string RecordName { get; set; }
    public string RecordValue { get; set; }
    public bool IsTxtRecord { get; set; }
    public bool IsFirst { get; set; }
    public bool IsLast { get; set; }
    /// <summary>
    /// The client version is split into three ints here, while VersionQuery carries its current
    /// version as one string.
    /// </summary>
    public int ClientVerMajor { get; set; }
    public int ClientVerMinor { get; set; }
    public int ClientVerPatch { get; set; }
    public int QueryNumber { get; set; }
    public int ElapsedSeconds { get; set; }
}

internal class OperationBatch
{
    public System.Collections.Generic.List<OperationItem> Operations { get; set; }
}

internal class OperationItem
{
    /// <summary>
    /// Opcode is a bare int with no enum, so any integer value can be stored.
    /// </summary>
    public int Opcode { get; set; }
    public int Seconds { get; set; }
    public string StringParams { get; set; }
}

internal class VersionQuery
{
    public string CurrentVersion { get; set; }
    /// <summary>
    /// Platform is an int here, while the request types use long. Copying a long into it needs an
    /// explicit cast, which can overflow silently in an unchecked context.
    /// </summary>
    public int Platform { get; set; }
}

internal class UpdateCheckResult
{
    public bool HasNewVersion { get; set; }
    public string NewVersion { get; set; }
    public string DescriptionUrl { get; set; }
    public string DownloadingUrl { get; set; }
    public string Content { get; set; }
}

internal class ImageInfo
{
    public string Guid { get; set; }
    public string Name { get; set; }
    public long ImageNum { get; set; }
    public long Platform { get; set; }
}

internal class GuidActiveState
{
    public string Guid { get; set; }
    public bool Active { get; set; }
}

internal class ClientVersionInfo
{
    public string Guid { get; set; }
    public string SoftwareVersion { get; set; }
    public int CurrentApiVersion { get; set; }
    public int MimimumApiVersion { get; set; }
}

internal class LinkProblemResponse
{
    public string link { get; set; }
    public bool isInternetProblem { get; set; }
    public string Error { get; set; }
}

internal class RepoFileInfo
{
    public string[] nameAndPath { get; set; }
    public string guid { get; set; }
    public string repoGuid { get; set; }
}

internal class IconMapping
{
    public System.Collections.Generic.List<string> extensions { get; set; }
    public string icon { get; set; }
    /// <summary>
    /// flag is a string in this type, unlike the int flag fields on the status responses.
    /// </summary>
    public string flag { get; set; }
}

internal class IconSetResponse
{
    public System.Collections.Generic.List<IconMapping> icons { get; set; }
}

/// <summary>
/// Has the same single Token string as TokenHolder, but the two are unrelated types.
/// </summary>
internal class RegistrationOperationResult
{
    public string Token { get; set; }
}

internal class TokenHolder
{
    public string Token { get; set; }
}

internal class DeviceTypeRequest
{
    public string deviceId { get; set; }
    /// <summary>
    /// System.Nullable&lt;long&gt; is the same type as long?, so type stays null unless set.
    /// </summary>
    public System.Nullable<long> type { get; set; }
}

/// <summary>
/// Adds name and code to the five members that DashboardStatusResponse also carries.
/// </summary>
internal class FullStatusResponse
{
    public int status { get; set; }
    public int flag { get; set; }
    public string goodUntil { get; set; }
    public string dashboard { get; set; }
    public string errorText { get; set; }
    public string name { get; set; }
    public string code { get; set; }
}
