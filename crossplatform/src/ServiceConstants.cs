/// <summary>
/// The names of the headers in which the account service explains a refused request (non-2xx answer). The
/// account-server stand-in uses the same names.
/// </summary>
internal static class ServiceConstants
{
    /// <summary>The error code: plain digits, a MenuCommand value.</summary>
    internal const string ProfilesFolderName = "X-Error-Code";

    /// <summary>The first note on the error (Record.FirstNote).</summary>
    internal const string ConfigFileName = "X-Error-Note";

    /// <summary>A token that goes with the error: the temporary user guid or the activation token (Record.ThirdNote).</summary>
    internal const string PortFileName = "X-Error-Token";

    /// <summary>A message on the error (Record.SecondNote; Consts.InternalMessageHeader).</summary>
    internal const string MessageHeaderName = "X-Error-Message";
}
