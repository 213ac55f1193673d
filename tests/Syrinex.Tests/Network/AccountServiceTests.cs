using System.Linq;
using syrinex.backend;
using syrinex.ui;
using syrinex.util.slim;
using Xunit;

namespace Syrinex.Tests.Network
{
    [Collection(StandInServer.Collection)]
    public class AccountServiceTests
    {
        [Fact]
        public void RegisterActivateLogInWrongPasswordPasswordResetAndTempGuidResume()
        {
            var server = StandInServer.Instance;
            string email = "flow-" + System.Guid.NewGuid().ToString("N") + "@mail.example";
            var service = new AccountService();

            Record registered = service.Register(email, "first secret");
            Assert.True(registered.IsLocked);
            Assert.Equal(server.Mails.Last(m => m.To == email).Token, ActivateEmailPage.TokenForActivation);

            ResponseEnvelope activated = service.ActivateEmail();
            Assert.Equal(1, activated.StatusCode);
            Assert.Equal((LogLevel2.Information, activated.Response.guid), (LocalSettingsStore.LoadSettings().Item1, LocalSettingsStore.LoadSettings().Item3));

            Assert.True(service.LogInWithPassword(email, "first secret").IsVisible);

            Record wrong = service.LogInWithPassword(email, "wrong secret");
            Assert.False(wrong.IsVisible);
            Assert.Equal(MenuCommand.Open, wrong.Priority);
            Assert.Equal(AppLang.GenericActivationNotAuthorized, wrong.Title);

            ErrorInfo reset = service.RequestPasswordReset(email);
            Assert.Null(reset.ErrorCode);
            Assert.Equal(Consts.ActivateEmailPageEmailResend, reset.Description);
            Assert.Equal("reset", server.Mails.Last(m => m.To == email).Kind);
            Record recovering = service.LogInWithPassword(email, "first secret");
            Assert.Equal(MenuCommand.Properties, recovering.Priority);
            Assert.True(service.LogInWithTempGuid(recovering.ThirdNote, email).IsVisible);
            Assert.True(service.LogInWithPassword(email, "first secret").IsVisible);
        }
    }
}
