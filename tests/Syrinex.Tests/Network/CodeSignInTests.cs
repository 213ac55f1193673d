using Xunit;

namespace Syrinex.Tests.Network
{
    [Collection(StandInServer.Collection)]
    public class CodeSignInTests
    {
        [Fact]
        public void AnErrorHeaderMapsToItsMenuCommandAndMessage()
        {
            var server = StandInServer.Instance;
            server.MinimumApiVersion = PackageParser.MaxItemCount + 1;
            try
            {
                Record refused = new AuthService().SignInWithTempGuid("any");
                Assert.Equal(MenuCommand.SelectAll, refused.Priority);
                Assert.Equal("update.needed", refused.Title);
                Assert.Equal(LogLevel2.Verbose, LocalSettingsStore.LoadSettings().Item1);
            }
            finally
            {
                server.MinimumApiVersion = 1;
            }
        }

        [Fact]
        public void ACodeWhoseVerifierDoesNotMatchItsChallengeIsRefused()
        {
            string email = "pkce-" + System.Guid.NewGuid().ToString("N") + "@mail.example";
            string verifier = PkceUtils.GenerateRandomToken(32u);
            string challenge = PkceUtils.ToUrlSafeBase64(PkceUtils.HashAscii(verifier));

            Record refused = new AuthService().SignInBackground(StandInServer.ProviderCode("google", email, challenge), PkceUtils.GenerateRandomToken(32u));
            Assert.False(refused.IsVisible);
            Assert.Equal(MenuCommand.Resume, refused.Priority);

            Record accepted = new AuthService().SignInInteractive(StandInServer.ProviderCode("google", email, challenge), verifier);
            Assert.Equal(MenuCommand.Properties, accepted.Priority);
            Assert.False(string.IsNullOrEmpty(accepted.ThirdNote));
        }

        [Fact]
        public void ARegistrationResentAfterALostAnswerMakesOneAccount()
        {
            var server = StandInServer.Instance;
            string code = StandInServer.ProviderCode("apple", "retry-" + System.Guid.NewGuid().ToString("N") + "@mail.example", null);
            int accounts = server.AccountCount;
            server.DropAnswers(Module.ae<string>(-1524410003), 1);

            Record registered = new DeviceAuthService().Connect(code, true);

            Assert.True(registered.IsVisible, registered.ToString());
            Assert.Equal(accounts + 1, server.AccountCount);
        }
    }
}
