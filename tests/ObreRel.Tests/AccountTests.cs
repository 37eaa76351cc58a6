/*
 * Drives the account flows end to end on phones started by AppTest against the shared server. Each
 * test types and taps through Host commands, then checks three things: the rendered screen, the
 * alert texts that AnswerAll returns, and the server's Store read under its Lock. Phones started
 * again on the same data folder keep what the app stored there, and the restart tests rely on
 * this. LogIn and LogOut are the local helpers; sign-up, activation and owner set-up come from
 * AppTest.
 */
using System.Linq;
using Xunit;

namespace ObreRel.Tests
{
    /// <summary>J1–J8: start-up, language, log in, sign up, join, activate, forgot password, log out.</summary>
    public class AccountTests : AppTest
    {
        public AccountTests(ServerFixture server) : base(server) { }

        /// <summary>Logs in from the login page; returns the alerts it raised and the screen after them.</summary>
        static string LogIn(TestPhone phone, string number, string password)
        {
            // The alerts are answered before rendering, so the returned text is the alert texts
            // followed by whatever page the answers left on screen.
            Run(phone, "type usernameEntry " + number, "type passwordEntry " + password, "tap login");
            return phone.AnswerAll() + phone.Render();
        }

        static string LogOut(TestPhone phone)
        {
            // Row 8 of the side menu is the log-out entry, as J2 shows with "[8] Log out".
            Run(phone, "tap menu", "item navigationList 8");
            // The confirmation must be on screen before it is answered; otherwise "answer Yes"
            // would have nothing to answer.
            Assert.Contains("Do you wan't to exit the App?", phone.Render());
            return Run(phone, "answer Yes");
        }

        [Fact]
        public void J1_NoStoredUserStartsOnTheLoginPage()
        {
            // A new folder has no stored user, so the app opens on the login page.
            var screen = StartPhone().Render();
            Assert.Contains("== MainPage", screen);
            Assert.Contains("entry usernameEntry", screen);
        }

        [Fact]
        public void J1_RestartOpensActivationOrHomeAsStoredWithTheStoredLanguage()
        {
            var folder = NewFolder();
            var number = NewNumber();
            // The sign-up leaves a stored, not yet activated user in this folder.
            SignUpCompany(StartPhone(folder), number);

            // stored, not activated: the activation page again
            var phone = StartPhone(folder);
            Assert.StartsWith("== ActivationPage", phone.Render());
            Activate(phone, number);

            // Arabic chosen on the login page is kept with the user who then logs in
            folder = NewFolder();
            phone = StartPhone(folder);
            Run(phone, "tap arb");
            Assert.StartsWith("== RootPage", LogIn(phone, number, "secret1"));
            // A restart on the folder where the Arabic login happened must open home directly,
            // with Arabic text and no modal page left over.
            var screen = StartPhone(folder).Render();
            Assert.StartsWith("== RootPage", screen);
            Assert.Contains("جهات الاتصال", screen);
            Assert.DoesNotContain("(modal", screen);
        }

        [Fact]
        public void J2_LanguageSwitchesOnTheLoginPageAndFromTheSideMenu()
        {
            var phone = StartPhone();
            // The Arabic button relabels the login page in place without changing page.
            var screen = Run(phone, "tap arb");
            Assert.Contains("button login: \"تسجيل الدخول\"", screen);
            Assert.Contains("label registerNewComapany: \"شركة جديدة\"", screen);
            screen = Run(phone, "tap eng");
            Assert.Contains("button login: \"Log in\"", screen);

            // Owner leaves this phone signed in on the home page, so the side menu is reachable.
            Owner(phone);
            // Row 4 of the side menu opens the language page.
            Run(phone, "tap menu", "item navigationList 4");
            Assert.Contains("LanguagePage \"Language\"", phone.Render());
            // Choosing Arabic on the language page, then opening the menu, shows the menu rows and
            // the home tabs in Arabic.
            screen = Run(phone, "tap العربية", "tap menu");
            Assert.Contains("[8] تسجيل الخروج", screen);
            Assert.Contains("*جهات الاتصال*", screen);
            // The first tap closes the open menu and the second opens it again before row 4 is
            // chosen.
            Run(phone, "tap menu", "tap menu", "item navigationList 4");
            Assert.Contains("LanguagePage \"اللغة\"", phone.Render());
            screen = Run(phone, "tap English", "tap menu");
            Assert.Contains("[8] Log out", screen);
        }

        [Fact]
        public void J3_LogInRefusesAWrongPasswordThenOpensActivationOrHome()
        {
            var number = NewNumber();
            SignUpCompany(StartPhone(), number);

            var phone = StartPhone();
            // Tapping login with empty fields raises an alert before any network use.
            Run(phone, "tap login");
            Assert.Contains("Please Enter your Data", phone.AnswerAll());
            // With the network off the login is refused locally, even for correct credentials.
            Run(phone, "net off");
            Assert.Contains("There is no Internet connection", LogIn(phone, number, "secret1"));
            Run(phone, "net on");
            var screen = LogIn(phone, number, "wrong");
            // The server's Arabic refusal text reaches the alert unchanged, and the phone stays on
            // the login page.
            Assert.Contains("كلمة المرور غير صحيحة", screen);
            Assert.Contains("== MainPage", screen);
            // This number is never handed out by NewNumber, because those all start with "05".
            Assert.Contains("رقم الهاتف غير مسجل", LogIn(phone, "0000000", "secret1"));

            // not activated yet: the activation page
            Assert.Contains("== ActivationPage", LogIn(phone, number, "secret1"));
            Activate(phone, number);

            // A different phone logging in after activation goes straight to home.
            var other = StartPhone();
            screen = LogIn(other, number, "secret1");
            Assert.StartsWith("== RootPage", screen);
            Assert.Contains("*Contacts*", screen);
            lock (Server.Store.Lock)
                Assert.NotNull(UserOf(number).Token);
        }

        [Fact]
        public void J4_SignUpIsRefusedOnABadEmailOrAPhoneAlreadyRegistered()
        {
            var number = NewNumber();
            var phone = StartPhone();
            // The email check fails before anything is sent, so no user with this number exists
            // afterwards.
            Run(phone, "tap registerNewComapany", "type email not-an-email", "type usernameEntry " + number, "tap CreateCompanyBtn");
            Assert.Contains("Please enter correct email formate", phone.AnswerAll());
            lock (Server.Store.Lock)
                Assert.DoesNotContain(Server.Store.Users, u => u.Phone == number);

            // The first sign-up succeeds; the company count is read once it has been stored.
            SignUpCompany(StartPhone(), number);
            int companies;
            lock (Server.Store.Lock)
                companies = Server.Store.Companies.Count;
            phone = StartPhone();
            // A second sign-up with the same phone keeps the phone on the sign-up page and adds no
            // company.
            SignUpCompany(phone, number, name: "Other");
            Assert.StartsWith("== CreateNewCompanyPage", phone.Render());
            lock (Server.Store.Lock)
                Assert.Equal(companies, Server.Store.Companies.Count);
        }

        [Fact]
        public void J4_J6_SignUpCompanyThenActivateReachesHome()
        {
            var phone = StartPhone();
            var number = NewNumber();
            var owner = SignUpCompany(phone, number);
            // Account type 1 is what a company sign-up creates; J5 shows that staff get 2.
            Assert.Equal(1, owner.AccountType);
            Assert.False(owner.IsActivated);
            Assert.Contains("ActivationPage", phone.Render());

            var screen = Activate(phone, number);
            Assert.True(UserOf(number).IsActivated);
            Assert.Contains("RootPage", screen);
            // The side menu shows the company name given at sign-up.
            Assert.Contains("Company name: Acme", Run(phone, "tap menu"));
        }

        [Fact]
        public void J5_StaffJoinsWithTheOwnersMemberCode()
        {
            var owner = Owner(StartPhone());
            var number = NewNumber();
            var phone = StartPhone();
            // Every field is filled except the manager code, so the form is refused as incomplete.
            Run(phone, "tap registerNewStuff", "type enCompanyNameEntry Sam Staff", "type Postion Clerk",
                "type usernameEntry " + number, "type email sam@acme.test", "type passwordEntry pw2", "type RpasswordEntry pw2",
                "tap CreateCompanyBtn");
            Assert.Contains("Please Enter all the Data", phone.AnswerAll());
            // Code "1" is not the owner's member code, so the server refuses it and no user is
            // made.
            Run(phone, "type mangcode 1", "tap CreateCompanyBtn");
            Assert.Contains("كود المدير غير صحيح", phone.AnswerAll());
            lock (Server.Store.Lock)
                Assert.DoesNotContain(Server.Store.Users, u => u.Phone == number);

            // With the owner's member code the staff user is made and linked to the owner's
            // company and to the owner as manager.
            Run(phone, "type mangcode " + owner.MemberCode, "tap CreateCompanyBtn");
            Assert.Contains("Logged in successfully", phone.AnswerAll());
            Assert.StartsWith("== ActivationPage", phone.Render());
            var staff = UserOf(number);
            Assert.Equal(2, staff.AccountType);
            Assert.Equal(owner.CompanyId, staff.CompanyId);
            Assert.Equal(owner.Id, staff.ManagerId);
            Assert.Equal("Sam Staff", staff.Name);

            // The code is read from the server's record, because there is no real SMS to read it
            // from.
            var screen = Run(phone, "type ActivationCode " + staff.ActivationCode, "tap ActivateButton", "tap menu");
            Assert.Contains("User name: Sam Staff", screen);
        }

        [Fact]
        public void J6_WrongCodeIsRefusedAndResendSendsANewCode()
        {
            var number = NewNumber();
            var phone = StartPhone();
            var first = SignUpCompany(phone, number).ActivationCode;

            Run(phone, "type ActivationCode 1", "tap ActivateButton");
            Assert.Contains("كود التفعيل غير صحيح", phone.AnswerAll());
            // An empty code is refused before it reaches the server.
            Run(phone, "type ActivationCode", "tap ActivateButton");
            Assert.Contains("Enter the activation Code", phone.AnswerAll());

            // Resending stores a new code on the user and leaves the user unactivated.
            Run(phone, "tap RActivateButton");
            Assert.Contains("The activation code was sent again", phone.AnswerAll());
            string code;
            lock (Server.Store.Lock)
            {
                code = UserOf(number).ActivationCode;
                Assert.False(UserOf(number).IsActivated);
            }
            // The resent code may equal the first one; only when it differs can the old code be
            // checked as refused.
            if (code != first)
            {
                Run(phone, "type ActivationCode " + first, "tap ActivateButton");
                Assert.Contains("كود التفعيل غير صحيح", phone.AnswerAll());
            }
            Assert.StartsWith("== RootPage", Run(phone, "type ActivationCode " + code, "tap ActivateButton"));
            Assert.True(UserOf(number).IsActivated);
        }

        [Fact]
        public void J7_ForgotPasswordSendsANewOne()
        {
            var number = NewNumber();
            Owner(StartPhone(), number);

            var phone = StartPhone();
            // The forgot-password link opens its own page.
            Assert.StartsWith("== ForgetPassword", Run(phone, "tap forgetpassword"));
            Run(phone, "type phone 0000000", "tap Send Password");
            Assert.Contains("رقم الهاتف غير مسجل", phone.AnswerAll());
            Run(phone, "type phone " + number, "tap Send Password");
            Assert.Contains("A new password was sent to your phone", phone.AnswerAll());
            // The new password is read from the server's store and must differ from the one given
            // at sign-up.
            var password = UserOf(number).Password;
            Assert.NotEqual("secret1", password);

            // Going back from the forgot-password page returns to the login page.
            Assert.StartsWith("== MainPage", Run(phone, "back"));
            // The old password is refused and the new one is accepted.
            Assert.Contains("كلمة المرور غير صحيحة", LogIn(phone, number, "secret1"));
            Assert.StartsWith("== RootPage", LogIn(phone, number, password));
        }

        [Fact]
        public void J8_LogOutClearsTheUserAndShowsTheLoginPage()
        {
            var folder = NewFolder();
            var number = NewNumber();
            Owner(StartPhone(), number);

            // logged in over the login page: home is a modal page, gone once the main page changes
            var phone = StartPhone(folder);
            // A login from the login page shows home as one modal page over it.
            Assert.Contains("(modal 1)", LogIn(phone, number, "secret1"));
            var screen = LogOut(phone);
            // Logging out replaces the main page with a navigation page holding the login page,
            // and the modal home is gone.
            Assert.StartsWith("== NavigationPage > MainPage", screen);
            Assert.DoesNotContain("(modal", screen);
            Assert.StartsWith("== RootPage", LogIn(phone, number, "secret1"));

            // started on home (stored user), out again, and the next start has no user
            phone = StartPhone(folder);
            // The earlier login stored the user in this folder, so a restart opens home.
            Assert.StartsWith("== RootPage", phone.Render());
            Assert.StartsWith("== NavigationPage > MainPage", LogOut(phone));
            // After logging out from home, the next start on the folder finds no user and opens
            // the login page.
            Assert.StartsWith("== MainPage", StartPhone(folder).Render());
        }
    }
}
