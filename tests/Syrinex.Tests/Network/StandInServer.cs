using System;
using System.Net;
using System.Net.Http;
using Xunit;

namespace Syrinex.Tests.Network
{
    /// <summary>
    /// The account-server stand-in, started once per test process on a free port of 127.0.0.1; the program finds it
    /// through the service URL setting (read once), so every test that calls the service runs in this collection.
    /// </summary>
    [CollectionDefinition(StandInServer.Collection)]
    public class StandInServer : ICollectionFixture<StandInServer>
    {
        public const string Collection = "account server";

        private static readonly Lazy<Syrinex.AccountServer.AccountServer> server = new Lazy<Syrinex.AccountServer.AccountServer>(() =>
        {
            var started = new Syrinex.AccountServer.AccountServer();
            started.Start();
            Environment.SetEnvironmentVariable(WebHelpers.ServiceUrlVariable, started.Url);
            return started;
        });

        public static Syrinex.AccountServer.AccountServer Instance
        {
            get
            {
                _ = TestEnvironment.Platform;
                return server.Value;
            }
        }

        /// <summary>Signs in at the stand-in's provider page as a browser would, and returns the code it redirects with.</summary>
        public static string ProviderCode(string provider, string email, string codeChallenge)
        {
            string url = Instance.Url + "signin/" + provider + "?login_hint=" + Uri.EscapeDataString(email) + "&state=s&redirect_uri="
                + Uri.EscapeDataString("http://127.0.0.1:1/back") + (codeChallenge == null ? "" : "&code_challenge=" + codeChallenge);
            using (var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
            {
                HttpResponseMessage answer = http.GetAsync(url).Result;
                Assert.Equal(HttpStatusCode.Found, answer.StatusCode);
                return WebHelpers.ParseQueryString(answer.Headers.Location.ToString())["code"];
            }
        }
    }
}
