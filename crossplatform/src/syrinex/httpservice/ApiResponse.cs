namespace syrinex.httpservice
{
    /// <summary>The account service's answer to a device call (CloudSyncClient): its HTTP status and its message.</summary>
    internal class ApiResponse
    {
        internal int StatusCode { get; set; }
        internal string Message { get; set; }
    }
}
