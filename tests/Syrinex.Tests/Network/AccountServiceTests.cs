using System.Linq;
using syrinex.ui;
using syrinex.util.slim;
using Xunit;

namespace Syrinex.Tests.Network
{
    [Collection(StandInServer.Collection)]
    public class AccountServiceTests
    {
        [Fact]
        public void RegisterActivateLogInWrongPasswordTempGuidResumeAndPasswordReset()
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

            Assert.Null(service.RequestPasswordReset(email).ErrorCode);
            Record recovering = service.LogInWithPassword(email, "first secret");
            Assert.Equal(MenuCommand.Properties, recovering.Priority);
            Assert.True(service.LogInWithTempGuid(recovering.ThirdNote, email).IsVisible);

            service.RequestPasswordReset(email);
            AppServices.AppServices.Preferences.ResetToken = server.Mails.Last(m => m.To == email && m.Kind == "reset").Token;
            Assert.Equal((true, ""), service.ResetPassword(email, "second secret"));
            Assert.Equal(MenuCommand.Open, service.LogInWithPassword(email, "first secret").Priority);
            Assert.True(service.LogInWithPassword(email, "second secret").IsVisible);
        }
    }
}
