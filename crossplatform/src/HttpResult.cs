using System.Net;

/// <summary>
/// A 2xx answer of the account service (WebHelpers.PostWithRetry): its status and its body as text. The callers read the
/// body under six names; all are ReadAsString.
/// </summary>
internal class HttpResult
{
    private readonly string body;

    internal HttpResult(HttpStatusCode statusCode, string body)
    {
        StatusCode = statusCode;
        this.body = body;
    }

    public HttpStatusCode StatusCode { get; }

    public string ReadAsString() => body;
    public string ReadContent() => ReadAsString();
    public string ReadBody() => ReadAsString();
    public string readAsString() => ReadAsString();
    public string GetOutputString() => ReadAsString();
    public string sync() => ReadAsString();
}
