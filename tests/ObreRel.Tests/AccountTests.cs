using Xunit;

namespace ObreRel.Tests
{
    /// <summary>J1–J8: start-up, language, log in, sign up, join, activate, forgot password, log out.</summary>
    public class AccountTests : AppTest
    {
        public AccountTests(ServerFixture server) : base(server) { }

        [Fact]
        public void J1_NoStoredUserStartsOnTheLoginPage()
        {
            var screen = StartPhone().Render();
            Assert.Contains("== MainPage", screen);
            Assert.Contains("entry usernameEntry", screen);
        }

        [Fact]
        public void J4_J6_SignUpCompanyThenActivateReachesHome()
        {
            var phone = StartPhone();
            var number = NewNumber();
            var owner = SignUpCompany(phone, number);
            Assert.Equal(1, owner.AccountType);
            Assert.False(owner.IsActivated);
            Assert.Contains("ActivationPage", phone.Render());

            var screen = Activate(phone, number);
            Assert.True(UserOf(number).IsActivated);
            Assert.Contains("RootPage", screen);
        }
    }
}
