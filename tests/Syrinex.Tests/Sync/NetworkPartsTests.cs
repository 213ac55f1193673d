using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Open.Nat;
using syrinex.logger;
using syrinex.util.common;
using Syrinex.Tests.Foundation;
using Xunit;

namespace Syrinex.Tests.Sync
{
    /// <summary>The certificate request's HTTP steps (the log is read back: LoggerTests starts new logs, so not in parallel).</summary>
    [Collection(nameof(LoggerCollection))]
    public class CertificateTests
    {
        private static string LogText()
        {
            var writer = (StreamWriter)typeof(Logger).GetField("logWriter", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            using (var file = new FileStream(((FileStream)writer.BaseStream).Name, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                return new StreamReader(file).ReadToEnd();
        }

        /// <summary>
        /// The request's state lives in the file index (CertificateManager: hidden SQL); its HTTP steps run through the
        /// program's logging client over the Certes stand-in, against the ACME stand-in.
        /// </summary>
        [Fact]
        public async Task A_certificate_request_runs_its_steps_against_the_ACME_stand_in_and_a_failed_step_is_reported()
        {
            _ = TestEnvironment.Platform;
            ThreadUtils.CurrentFlowName.Value = "acme-" + Guid.NewGuid().ToString("N");
            using (var acme = new AcmeStandIn())
            {
                var directoryUri = new Uri(acme.Url + "directory");
                var client = new LoggingAcmeHttpClient(directoryUri);

                Assert.Equal("nonce-1", await client.ConsumeNonce());
                var directory = (await client.Get<JObject>(directoryUri)).Resource;
                var order = await client.Post<JObject>(new Uri((string)directory["newOrder"]), new { identifiers = new[] { new { type = "dns", value = "device.example" } } });
                Assert.Equal(new Uri(acme.Url + "order/1"), order.Location);
                var authorization = await client.Post<JObject>(new Uri((string)order.Resource["authorizations"][0]), null);
                var challenge = authorization.Resource["challenges"][0];
                Assert.Equal("dns-01", (string)challenge["type"]);

                // The DNS challenge can't be validated: the step fails, and its problem comes back and goes to the log.
                var validation = await client.Post<JObject>(new Uri((string)challenge["url"]), new { });
                Assert.Null(validation.Resource);
                Assert.Equal((HttpStatusCode.BadRequest, "urn:ietf:params:acme:error:dns"), (validation.Error.Status, validation.Error.Type));
                string log = LogText();
                int step = log.IndexOf(ThreadUtils.CurrentFlowName.Value + " _teclFJ5a1qKh8hKaTlIGbJDiLLeA.Post:RSP:" + challenge["url"], StringComparison.Ordinal);
                Assert.True(step >= 0);
                Assert.StartsWith("loc:\nerr: {status:400,type:urn:ietf:params:acme:error:dns,detail:No TXT record found at _acme-challenge.device.example}\n:body:null",
                    log.Substring(log.IndexOf('\n', step) + 1));
            }
        }
    }

    public class UpnpTests
    {
        private static object Call(UpnpManager manager, string method, params object[] args) =>
            typeof(UpnpManager).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(manager, args);

        /// <summary>
        /// The mapping pass reads the port to map from the preferences (over the file index: hidden SQL), so the steps
        /// after that read are driven here, on a router placed on the Open.NAT stand-in's network.
        /// </summary>
        [Fact]
        public void The_port_mapping_is_made_over_a_conflicting_entry_and_removed_on_the_router()
        {
            _ = TestEnvironment.Platform;
            var router = new StandInNatDevice();
            NatDiscoverer.PlaceDevice(router);
            try
            {
                router.CreatePortMapAsync(new Mapping(Protocol.Tcp, 1234, 40000, 0, "someone else")).Wait();
                router.CreatePortMapAsync(new Mapping(Protocol.Tcp, 22, 2222, 0, "ssh")).Wait();
                var manager = new UpnpManager(null, new ListenPortFinder());
                const string desc = "UdpPortForwarder/p2pid_blockviewer/5000/40000";

                // The router refuses the mapping of a public port it holds (718): the old entry goes and the mapping is made.
                Assert.Null(Call(manager, "CreatePortMapAndCheckConflict", "", router, 5000, 40000, desc));
                var made = router.GetAllMappingsAsync().Result.Single(m => m.PublicPort == 40000);
                Assert.Equal((Protocol.Tcp, 5000, desc), (made.Protocol, made.PrivatePort, made.Description));

                // Forwarding off removes this program's mappings from every router found, and only those.
                Call(manager, "ForwardingOff");
                Assert.Equal(new[] { "ssh" }, router.GetAllMappingsAsync().Result.Select(m => m.Description));
            }
            finally
            {
                NatDiscoverer.PlaceDevice(null);
            }
        }
    }
}
