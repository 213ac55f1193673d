using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

/// <summary>
/// The calls to the account service and the small helpers around them. Every endpoint (relative, placeholder, hidden key
/// or absolute URL) goes to the service's base URL: the environment variable SYRINEX_SERVICE_URL, read once, else the
/// "serviceUrl" entry of LocalSettingsStore's file.
/// </summary>
internal static class WebHelpers
{
    internal const string ServiceUrlVariable = "SYRINEX_SERVICE_URL";
    private static readonly Lazy<string> serviceUrlFromEnvironment = new Lazy<string>(() => Environment.GetEnvironmentVariable(ServiceUrlVariable));
    private const int Attempts = 3;

    /// <summary>The service's base URL, ending in '/', or null when no setting gives one.</summary>
    internal static string ServiceUrl
    {
        get
        {
            string url = serviceUrlFromEnvironment.Value;
            if (string.IsNullOrEmpty(url)) url = LocalSettingsStore.GetServiceUrl();
            if (string.IsNullOrEmpty(url)) return null;
            return url.EndsWith("/", StringComparison.Ordinal) ? url : url + "/";
        }
    }

    internal static Uri ResolveEndpoint(string endpoint)
    {
        string serviceUrl = ServiceUrl ?? throw new InvalidOperationException("no service URL: set " + ServiceUrlVariable + " or serviceUrl in " + LocalSettingsStore.FileName);
        var baseUri = new Uri(serviceUrl);
        if (Uri.TryCreate(endpoint, UriKind.Absolute, out Uri absolute) && (absolute.Scheme == Uri.UriSchemeHttp || absolute.Scheme == Uri.UriSchemeHttps))
        {
            return new Uri(baseUri, absolute.PathAndQuery.TrimStart('/'));
        }
        return new Uri(baseUri, Uri.EscapeDataString(endpoint).Replace("%2F", "/"));
    }

    internal static string SerializeJson(object value) => JsonConvert.SerializeObject(value);

    internal static T DeserializeJson<T>(string json) => JsonConvert.DeserializeObject<T>(json);

    /// <summary>
    /// Posts the body (JSON when it looks like JSON, else plain text). A request that got no answer, or one cut short, is
    /// sent again, up to three times; an answer outside 2xx throws WebException with its HttpWebResponse, as HttpWebRequest does.
    /// </summary>
    internal static HttpResult PostWithRetry(string endpoint, string body)
    {
        Uri uri = ResolveEndpoint(endpoint);
        byte[] content = Encoding.UTF8.GetBytes(body ?? "");
        string trimmed = (body ?? "").TrimStart();
        string contentType = trimmed.StartsWith("{", StringComparison.Ordinal) || trimmed.StartsWith("[", StringComparison.Ordinal)
            ? "application/json; charset=utf-8" : "text/plain; charset=utf-8";
        for (int attempt = 1; ; attempt++)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(uri);
                request.Method = "POST";
                request.ContentType = contentType;
                request.Timeout = 30000;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(content, 0, content.Length);
                }
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    return new HttpResult(response.StatusCode, reader.ReadToEnd());
                }
            }
            catch (Exception e) when ((e is WebException w ? w.Response == null && w.Status != WebExceptionStatus.NameResolutionFailure : e is IOException) && attempt < Attempts)
            {
                Thread.Sleep(200 * attempt);
            }
        }
    }

    /// <summary>"address:port" for each IPv4 address of this machine's interfaces that are up, joined by ','.</summary>
    internal static string JoinLocalAddresses(int port)
    {
        var addresses = NetworkInterface.GetAllNetworkInterfaces()
            .Where(ni => ni.OperationalStatus == OperationalStatus.Up && ni.NetworkInterfaceType != NetworkInterfaceType.Loopback)
            .SelectMany(ni => ni.GetIPProperties().UnicastAddresses)
            .Select(a => a.Address)
            .Where(a => a.AddressFamily == AddressFamily.InterNetwork)
            .ToList();
        if (addresses.Count == 0) addresses.Add(IPAddress.Loopback);
        return string.Join(",", addresses.Select(a => a + ":" + port));
    }

    /// <summary>The parameters of a URL's query and fragment; a missing name reads as null.</summary>
    internal static NameValueCollection ParseQueryString(string url)
    {
        var values = new NameValueCollection();
        int start = url.IndexOfAny(new[] { '?', '#' });
        if (start < 0) return values;
        foreach (string pair in url.Substring(start + 1).Split('&', '?', '#'))
        {
            if (pair.Length == 0) continue;
            int eq = pair.IndexOf('=');
            string name = eq < 0 ? pair : pair.Substring(0, eq);
            string value = eq < 0 ? "" : pair.Substring(eq + 1);
            values.Add(Uri.UnescapeDataString(name.Replace('+', ' ')), Uri.UnescapeDataString(value.Replace('+', ' ')));
        }
        return values;
    }

    /// <summary>A random id of the given length, lower-case letters and digits.</summary>
    internal static string GenerateId(int length)
    {
        const string alphabet = "abcdefghijklmnopqrstuvwxyz0123456789";
        var bytes = new byte[length];
        using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(bytes);
        var id = new StringBuilder(length);
        foreach (byte b in bytes) id.Append(alphabet[b % alphabet.Length]);
        return id.ToString();
    }

    internal static void AddIfNotNull<T>(ICollection<T> list, T item) where T : class
    {
        if (item != null) list.Add(item);
    }

    internal static IEnumerable<T> WhereNotEqual<T>(IEnumerable<T> items, T value)
    {
        return items.Where(item => !EqualityComparer<T>.Default.Equals(item, value));
    }
}
