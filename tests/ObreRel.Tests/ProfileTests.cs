/*
 * Drives the profile page and its settings sheet (password, phone number, company, statistics) and
 * the drawer behind them. Each test then checks both the rendered screen and the server's store,
 * read under its lock. OpenProfile must run from the home page, and Setting only while the profile
 * page is shown, because Setting taps that page's settings icon and then answers the sheet it
 * opens. The tests rely on the account data Owner signs up with, such as the password secret1, the
 * email and the company name checked below. Photo files are queued with the Host's file command
 * before the picker that returns them is opened.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace ObreRel.Tests
{
    /// <summary>J33–J37: my profile, password, phone number, the company, its subscription.</summary>
    public class ProfileTests : AppTest
    {
        public ProfileTests(ServerFixture server) : base(server) { }

        /// <summary>A picture file the phone's pickers return next.</summary>
        static string Photo(string text) =>
            TempFile("photo.jpg", new byte[] { 0xff, 0xd8 }.Concat(System.Text.Encoding.ASCII.GetBytes(text)).ToArray());

        /// <summary>From the home page: the drawer header's picture opens my profile (the drawer stays open behind it).</summary>
        static string OpenProfile(TestPhone phone) => Run(phone, "tap menu", "tap image");

        /// <summary>From my profile: the settings icon, then one of its choices.</summary>
        static string Setting(TestPhone phone, string choice) => Run(phone, "tap settings", "answer " + choice);

        [Fact]
        public void J33_EditMyProfileNameEmailAndPhotoShowInTheDrawer()
        {
            // A fixed folder lets StartPhone(folder) at the end open a second app over the same
            // kept data.
            var folder = NewFolder();
            var phone = StartPhone(folder);
            var owner = Owner(phone);
            var photo = Photo("my new face");
            var profile = OpenProfile(phone);
            Assert.Contains("== ProfilePage", profile);
            // The email is the one Owner signs up with, so this proves the page was filled from
            // the account.
            Assert.Contains("entry email: \"olga@acme.test\"", profile);

            Assert.Contains("[Camera] [Gallery]", Run(phone, "tap image"));
            Run(phone, "answer Camera", "tap image"); // cancelled, then the same choice again
            // The file command queues the photo before the sheet is answered, so the Camera choice
            // returns it. All three fields are then saved in one request.
            Run(phone, "file " + photo, "answer Camera",
                "type NameEntry Olga Petrova", "type ownerNameEntry Director", "type email olga.p@acme.test", "tap Update profile");
            Assert.Contains("Profile saved", phone.AnswerAll());

            // After a successful save the profile page is closed, leaving the drawer that
            // OpenProfile opened.
            var drawer = phone.Render();
            Assert.DoesNotContain("ProfilePage", drawer);
            Assert.Contains("menu label username: \"User name: Olga Petrova\"", drawer);
            // The drawer shows the picture by its byte count, so a match with the file's length
            // proves the same bytes came back.
            Assert.Contains("menu image image: \"picture " + new FileInfo(photo).Length + " bytes", drawer);
            lock (Server.Store.Lock)
            {
                Assert.Equal("Olga Petrova", owner.Name);
                Assert.Equal("olga.p@acme.test", owner.Email);
                Assert.Equal("Director", owner.JobTitle);
                Assert.NotNull(owner.PicPath);
            }
            // Tapping the drawer picture again reopens the profile, now filled from the saved
            // values rather than the sign-up ones.
            var again = Run(phone, "tap image");
            Assert.Contains("entry email: \"olga.p@acme.test\"", again);
            Assert.Contains("entry ownerNameEntry: \"Director\"", again);

            // the app started again shows them from what it keeps
            drawer = Run(StartPhone(folder), "tap menu");
            Assert.Contains("menu label username: \"Owner: Olga Petrova\"", drawer);
            Assert.Contains("menu image image: \"picture " + new FileInfo(photo).Length + " bytes", drawer);
        }

        [Fact]
        public void J34_ChangePasswordRefusesAWrongOldOneThenLogsInWithTheNewOne()
        {
            var phone = StartPhone();
            // The number is kept so the second phone below can log in to the same account.
            var number = NewNumber();
            var owner = Owner(phone, number);
            OpenProfile(phone);
            var overlay = Setting(phone, "Change password");
            Assert.Contains("Save New Password", overlay);

            // a change the server refuses keeps the stored password: secret1 still passes below
            Run(phone, "type entry#1 secret1", "tap Save New Password");
            // Only entry#1 was typed, so the new password is empty and the refusal arrives before
            // anything changes.
            Assert.Contains("أدخل كلمة المرور الجديدة", phone.AnswerAll());
            // The overlay is gone after that refusal, so it is opened again before the next
            // attempt.
            Setting(phone, "Change password");

            // The new password and its confirmation match, so only the wrong old password can
            // cause the refusal checked next.
            Run(phone, "type entry#1 wrong1", "type entry#2 newpass2", "type entry#3 newpass2", "tap Save New Password");
            Assert.Contains("old password is incorrect", phone.AnswerAll());
            // The busy indicator must be cleared after a refusal, or the page would stay locked.
            Assert.DoesNotContain("busy", phone.Render());
            lock (Server.Store.Lock)
                Assert.Equal("secret1", owner.Password);

            // The overlay stayed open after the wrong old password, so entries 2 and 3 still hold
            // newpass2 and only the old password is retyped.
            Run(phone, "type entry#1 secret1", "tap Save New Password");
            Assert.Contains("تم تغيير كلمة المرور", phone.AnswerAll());
            lock (Server.Store.Lock)
                Assert.Equal("newpass2", owner.Password);
            // A successful change closes the overlay.
            Assert.DoesNotContain("Save New Password", phone.Render());

            // the same account on another phone
            var other = StartPhone();
            // A fresh phone holds no session, so the login goes to the server: the old password is
            // refused and only the new one reaches RootPage.
            Run(other, "type usernameEntry " + number, "type passwordEntry secret1", "tap login");
            Assert.Contains("كلمة المرور غير صحيحة", other.AnswerAll());
            var home = Run(other, "type passwordEntry newpass2", "tap login");
            Assert.Contains("RootPage", home);
        }

        [Fact]
        public void J35_ChangePhoneNumberThenActivateAgain()
        {
            var phone = StartPhone();
            var owner = Owner(phone);
            var newNumber = NewNumber();
            OpenProfile(phone);
            Assert.Contains("== ChangePhoneNumber", Setting(phone, "Change phone number"));
            // With a wrong password the number must not change and the busy indicator must be
            // cleared.
            Run(phone, "type usernameEntry " + newNumber, "type passwordEntry wrong1", "tap Change phone number");
            Assert.Contains("كلمة المرور غير صحيحة", phone.AnswerAll());
            Assert.DoesNotContain("busy", phone.Render());

            Run(phone, "type usernameEntry " + newNumber, "type passwordEntry secret1", "tap Change phone number");
            phone.AnswerAll();
            // A changed number sends the user to activation. The store holds the new number and
            // marks the account not activated until Activate succeeds.
            Assert.Contains("== ActivationPage", phone.Render());
            lock (Server.Store.Lock)
            {
                Assert.Equal(newNumber, owner.Phone);
                Assert.False(owner.IsActivated);
            }

            Assert.Contains("RootPage", Activate(phone, newNumber));
            lock (Server.Store.Lock)
                Assert.True(owner.IsActivated);
        }

        [Fact]
        public void J36_OwnerEditsTheCompany()
        {
            var phone = StartPhone();
            var owner = Owner(phone);
            var logo = Photo("company logo");
            OpenProfile(phone);
            var page = Setting(phone, "Edit company");
            // Every field shown here is the value Owner registered with, which proves the page
            // loads the stored company.
            Assert.Contains("== EditCompanyProfile", page);
            Assert.Contains("entry enCompanyNameEntry: \"Acme\"", page);
            Assert.Contains("picker NumberOfEmployeePkr: \"From 1 to 5\"", page);
            Assert.Contains("picker country: \"Egypt\"", page);
            Assert.Contains("picker companyFieldPkr: \"Information Technology\"", page);

            // The logo is queued and then taken by tapping the image; no camera or gallery answer
            // is given on this page.
            Run(phone, "type enCompanyNameEntry Acme Works", "type arCompanyNameEntry أكمي للأعمال", "type hremail people@acme.test",
                "pick country Jordan", "pick companyFieldPkr Trade", "pick daily on", "file " + logo, "tap image", "tap Edit company");
            Assert.Contains("Company saved", phone.AnswerAll());
            Assert.DoesNotContain("EditCompanyProfile", phone.Render());
            lock (Server.Store.Lock)
            {
                var c = Server.Store.CompanyOf(owner);
                Assert.Equal("Acme Works", c.EnName);
                Assert.Equal("أكمي للأعمال", c.ArName);
                Assert.Equal("people@acme.test", c.HREmail);
                // The store keeps the ids behind the picker choices, not their text. The employee
                // count was not touched, so it keeps its sign-up value.
                Assert.Equal(4, c.CountryId);
                Assert.Equal(2, c.CategoryId);
                Assert.Equal(1, c.NumberOfEmployee);
                Assert.True(c.IsAutomatedDailyReport);
                Assert.NotNull(c.LogoPath);
            }
            // Going back shows the drawer, whose company label must already carry the new English
            // name.
            Assert.Contains("menu label cmpName: \"Company name: Acme Works\"", Run(phone, "back"));
        }

        [Fact]
        public void J37_StatisticsShowTheSubscriptionAndAPackageRequestReachesTheServer()
        {
            var phone = StartPhone();
            var owner = Owner(phone);
            OpenProfile(phone);
            Setting(phone, "Edit company");
            var stats = Run(phone, "tap Statistics");
            // Used users counts only the owner, and remaining is total minus used: 5 − 1 = 4.
            Assert.Contains("Totla number of Users: 5", stats);
            Assert.Contains("Number of used Users: 1", stats);
            Assert.Contains("Number of remaining Users: 4", stats);
            // The pattern accepts either 364 or 365 remaining days.
            Assert.Matches("Remaing Days: 36[45]", stats);

            // The notes go into entry#1 of the request form, and sending it closes the statistics
            // page.
            Run(phone, "tap order", "pick package Advanced", "type entry#1 Call us after 5pm", "tap Send Request");
            Assert.Contains("Your request was sent", phone.AnswerAll());
            Assert.DoesNotContain("StatisticsPage", phone.Render());
            lock (Server.Store.Lock)
            {
                // Assert.Single fails on zero or on several orders, so exactly one request from
                // this company reached the store. The "Advanced" choice arrives as PackageID 3.
                var order = Assert.Single(Server.Store.Orders, o => o.CompanyId == owner.CompanyId);
                Assert.Equal(3, order.PackageID);
                Assert.Equal("Call us after 5pm", order.Notes);
                // The company name comes from the company record, not from the form, so it is the
                // sign-up name.
                Assert.Equal("Acme", order.EnCompany);
            }
        }

        [Fact]
        public void AStaffMembersPhotoShowsInTheDrawerAndTheirSettingsLeaveTheCompanyOut()
        {
            // The owner's phone is not kept, because only the member's phone is used below.
            var owner = Owner(StartPhone());
            var phone = StartPhone();
            var sam = Staff(phone, owner, "Sam Staff");
            var photo = Photo("sam's face");
            OpenProfile(phone);
            var settings = Run(phone, "tap settings");
            // A member's settings sheet has no company choice; Cancel then closes it without
            // effect.
            Assert.Contains("[Change password] [Change phone number] [Cancel]", settings);
            Assert.DoesNotContain("Edit company", settings);

            // Unlike the owner's test, the photo is taken through the Gallery choice.
            Run(phone, "answer Cancel", "tap image", "file " + photo, "answer Gallery", "tap Update profile");
            Assert.Contains("Profile saved", phone.AnswerAll());
            Assert.Contains("menu image image: \"picture " + new FileInfo(photo).Length + " bytes", phone.Render());
            lock (Server.Store.Lock)
                Assert.NotNull(UserOf(sam.Phone).PicPath);
        }

        [Fact]
        public void ProfileAndPasswordChecksRefuseBadInputAndNoNetworkBeforeTheServer()
        {
            var phone = StartPhone();
            var owner = Owner(phone);
            OpenProfile(phone);
            Run(phone, "type NameEntry Someone Else", "type email not-an-email", "tap Update profile");
            // A malformed email is refused on the phone, so no request is made.
            Assert.Contains("correct email", phone.AnswerAll());
            Run(phone, "type email someone@acme.test", "net off", "tap Update profile");
            // A valid email sent without a network is refused as well. The stored email staying
            // the sign-up value proves neither attempt reached the server.
            Assert.Contains("No Internet connection", phone.AnswerAll());
            Run(phone, "net on");
            lock (Server.Store.Lock)
                Assert.Equal("olga@acme.test", owner.Email);

            Setting(phone, "Change password");
            // The new password and its confirmation differ, so the phone refuses before sending
            // and the stored password stays secret1.
            Run(phone, "type entry#1 secret1", "type entry#2 newpass2", "type entry#3 newpass3", "tap Save New Password");
            Assert.Contains("not match the confirm password", phone.AnswerAll());
            lock (Server.Store.Lock)
                Assert.Equal("secret1", owner.Password);
        }

        [Fact]
        public void ChangePhoneNumberRefusesEmptyFieldsAndAWrongPassword()
        {
            var phone = StartPhone();
            var number = NewNumber();
            var owner = Owner(phone, number);
            OpenProfile(phone);
            Setting(phone, "Change phone number");
            // With both fields empty the page refuses before any request is made.
            Run(phone, "tap Change phone number");
            Assert.Contains("Please Enter your Data", phone.AnswerAll());

            Run(phone, "type usernameEntry " + NewNumber(), "type passwordEntry wrong1", "tap Change phone number");
            Assert.Contains("كلمة المرور غير صحيحة", phone.AnswerAll());
            // After the refusal the page stays open, and the store keeps the old number and its
            // activated state.
            Assert.Contains("== ChangePhoneNumber", phone.Render());
            lock (Server.Store.Lock)
            {
                Assert.Equal(number, owner.Phone);
                Assert.True(owner.IsActivated);
            }
        }
    }
}
