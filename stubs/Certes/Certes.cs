// Stand-in for the Certes ACME client library, which is not served. Only the types and members the program names:
// the context types it names by type, and the HTTP client under its logging wrapper, which really speaks HTTP + JSON
// to the directory it is given (the ACME certificate authority itself is a server that can't be had here).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Certes
{
    /// <summary>The ACME session of an account with one directory.</summary>
    public class AcmeContext
    {
    }
}

namespace Certes.Acme
{
    public interface IOrderContext
    {
    }

    public interface IChallengeContext
    {
    }

    public interface IAcmeHttpClient
    {
        Task<AcmeHttpResponse<T>> Get<T>(Uri uri);
        Task<AcmeHttpResponse<T>> Post<T>(Uri uri, object payload);
        Task<string> ConsumeNonce();
    }

    /// <summary>A problem document (RFC 7807) the server answered with.</summary>
    public class AcmeError
    {
        public HttpStatusCode Status { get; set; }
        public string Type { get; set; }
        public string Detail { get; set; }
        public IList<AcmeError> Subproblems { get; set; }
    }

    public class AcmeHttpResponse<T>
    {
        public AcmeHttpResponse(Uri location, T resource, AcmeError error, int retryAfter)
        {
            Location = location;
            Resource = resource;
            Error = error;
            RetryAfter = retryAfter;
        }

        public Uri Location { get; }
        public T Resource { get; }
        public AcmeError Error { get; }
        public int RetryAfter { get; }
    }

    /// <summary>
    /// GETs and POSTs JSON, keeps the last Replay-Nonce the server sent, and reads Location, Retry-After and problem
    /// documents from the answers. With no nonce kept, ConsumeNonce asks the directory URI for one (HEAD).
    /// </summary>
    public class AcmeHttpClient : IAcmeHttpClient
    {
        private readonly Uri directoryUri;
        private readonly HttpClient http;
        private string nonce;

        public AcmeHttpClient(Uri directoryUri, HttpClient http = null)
        {
            this.directoryUri = directoryUri;
            this.http = http ?? new HttpClient();
        }

        public Task<AcmeHttpResponse<T>> Get<T>(Uri uri) => Send<T>(new HttpRequestMessage(HttpMethod.Get, uri));

        public Task<AcmeHttpResponse<T>> Post<T>(Uri uri, object payload)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, uri)
            {
                Content = new StringContent(JsonConvert.SerializeObject(payload), Encoding.UTF8, "application/jose+json")
            };
            return Send<T>(request);
        }

        public async Task<string> ConsumeNonce()
        {
            string current = nonce;
            nonce = null;
            if (current != null) return current;
            using (HttpResponseMessage response = await http.SendAsync(new HttpRequestMessage(HttpMethod.Head, directoryUri)))
            {
                return ReadNonce(response);
            }
        }

        private async Task<AcmeHttpResponse<T>> Send<T>(HttpRequestMessage request)
        {
            using (HttpResponseMessage response = await http.SendAsync(request))
            {
                nonce = ReadNonce(response) ?? nonce;
                string body = response.Content == null ? "" : await response.Content.ReadAsStringAsync();
                int retryAfter = response.Headers.RetryAfter?.Delta is TimeSpan delta ? (int)delta.TotalSeconds : 0;
                if (response.IsSuccessStatusCode)
                {
                    T resource = string.IsNullOrEmpty(body) ? default(T) : JsonConvert.DeserializeObject<T>(body);
                    return new AcmeHttpResponse<T>(response.Headers.Location, resource, null, retryAfter);
                }
                AcmeError error = string.IsNullOrEmpty(body) ? new AcmeError() : JsonConvert.DeserializeObject<AcmeError>(body);
                error.Status = response.StatusCode;
                return new AcmeHttpResponse<T>(response.Headers.Location, default(T), error, retryAfter);
            }
        }

        private static string ReadNonce(HttpResponseMessage response)
        {
            return response.Headers.TryGetValues("Replay-Nonce", out IEnumerable<string> values) ? values.FirstOrDefault() : null;
        }
    }
}
