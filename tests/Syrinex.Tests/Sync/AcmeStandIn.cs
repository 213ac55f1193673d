using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Syrinex.Tests.Sync
{
    /// <summary>
    /// Stands in for an ACME certificate authority (RFC 8555), which can't be had here: served in-process on a free port
    /// of 127.0.0.1. It answers the directory, a new nonce with every answer, new orders with their authorizations, and
    /// the DNS challenge, whose validation looks for the TXT record at _acme-challenge.&lt;name&gt;: there is no DNS
    /// here, so it answers the problem document of a record not found.
    /// </summary>
    internal sealed class AcmeStandIn : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly List<string> orders = new List<string>();
        private int nonceCount;

        public readonly string Url;

        public AcmeStandIn()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            listener.Prefixes.Add(Url);
            listener.Start();
            listener.BeginGetContext(Serve, null);
        }

        private void Serve(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(result);
                listener.BeginGetContext(Serve, null);
            }
            catch (Exception)
            {
                return;
            }
            HttpListenerRequest request = context.Request;
            HttpListenerResponse response = context.Response;
            string body = new StreamReader(request.InputStream).ReadToEnd();
            (int status, object answer, string location) = Answer(request.HttpMethod, request.Url.AbsolutePath.Trim('/'), body);
            response.Headers["Replay-Nonce"] = "nonce-" + System.Threading.Interlocked.Increment(ref nonceCount);
            if (location != null) response.Headers["Location"] = Url + location;
            response.StatusCode = status;
            if (answer != null)
            {
                response.ContentType = status < 300 ? "application/json" : "application/problem+json";
                byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            response.Close();
        }

        private (int, object, string) Answer(string method, string path, string body)
        {
            if (path == "directory")
                return method == "HEAD" ? (200, null, null) : (200, new { newNonce = Url + "directory", newOrder = Url + "new-order" }, null);
            if (method != "POST") return (405, Problem("malformed", "POST is needed for " + path), null);
            string[] parts = path.Split('/');
            JObject request = string.IsNullOrEmpty(body) || body == "null" ? new JObject() : JObject.Parse(body);
            if (path == "new-order")
            {
                string name = (string)request["identifiers"]?[0]?["value"];
                if (name == null) return (400, Problem("malformed", "an order needs a dns identifier"), null);
                int id;
                lock (orders) { orders.Add(name); id = orders.Count; }
                return (201, new { status = "pending", identifiers = new[] { new { type = "dns", value = name } }, authorizations = new[] { Url + "authz/" + id }, finalize = Url + "order/" + id + "/finalize" }, "order/" + id);
            }
            if (parts.Length == 2 && int.TryParse(parts[1], out int number) && number >= 1 && number <= orders.Count)
            {
                string name = orders[number - 1];
                string token = "token-" + number;
                if (parts[0] == "authz")
                    return (200, new { status = "pending", identifier = new { type = "dns", value = name }, challenges = new[] { new { type = "dns-01", url = Url + "challenge/" + number, token } } }, null);
                if (parts[0] == "challenge")
                    return (400, Problem("dns", "No TXT record found at _acme-challenge." + name), null);
            }
            return (404, Problem("malformed", "no resource " + path), null);
        }

        private static object Problem(string type, string detail) => new { type = "urn:ietf:params:acme:error:" + type, detail };

        public void Dispose() => listener.Close();
    }
}
