/*
 * Drives the account pages end to end against a running site through Browser: registration, login,
 * logout and the password change. Each class gets its own fixture instance through IClassFixture,
 * so the two register classes each start on a site of their own with no user yet, LoginTests
 * starts with its user registered and logged out, and ManageTests starts with its user still
 * logged in on the fixture's Browser. A test that leaves a user logged in logs it out in a finally
 * block, because the site refuses a second login of the same user.
 */
using Xunit;

namespace SYRALIX.Tests
{
    /// <summary>
    /// Uses a plain Site, not RegisteredSite, because the test itself has to make the one
    /// registration the user limit allows.
    /// </summary>
    public class RegisterTests : IClassFixture<Site>
    {
        readonly Site site;

        public RegisterTests(Site site)
        {
            this.site = site;
        }

        [Fact]
        public void Register_RefusesABadEmail_LogsTheNewUserIn_ThenTheUserLimitClosesIt()
        {
            var browser = new Browser(site);
            Page register = browser.Get("/Account/Register.aspx?ReturnUrl=~/About.aspx");
            // Name/value pairs in the order Post takes them; the names read from the first
            // rendering are reused for the post from the refused page, so the second try differs
            // from the first only in the email.
            string[] user = { register.Name("UserName"), "operator", register.Name("Password"), "secret1", register.Name("ConfirmPassword"), "secret1" };

            Page refused = browser.Post(register, register.Name("CreateUserButton"), "Register", register.Name("Email"), "not an address", user[0], user[1], user[2], user[3], user[4], user[5]);
            Assert.Contains("The email address is not correct!", refused.Html);

            // Posting from the refused page carries its form fields, view state included, into the
            // second try.
            Page about = browser.Post(refused, refused.Name("CreateUserButton"), "Register", refused.Name("Email"), "operator@plant.example", user[0], user[1], user[2], user[3], user[4], user[5]);
            Assert.EndsWith("/About.aspx", about.Url.AbsolutePath);
            // Both counters at 1 show that the registration also logged the new user in, and the
            // URL shows that ReturnUrl was followed.
            Assert.Equal("1", about.Text("currentRegisteredLabel"));
            Assert.Equal("1", about.Text("currentLoggedLabel"));

            // A new Browser has no cookies, so this is an anonymous visitor; with the one allowed
            // user taken, the page shows the limit message and renders no register button.
            Page second = new Browser(site).Get("/Account/Register.aspx");
            Assert.Contains("the number of users is limited", second.Html);
            Assert.DoesNotContain("CreateUserButton", second.Html);
        }
    }

    /// <summary>
    /// A class of its own so that it gets a fresh site, since RegisterTests' site has already used
    /// up the only registration.
    /// </summary>
    public class RegisterReturnUrlTests : IClassFixture<Site>
    {
        readonly Site site;

        public RegisterReturnUrlTests(Site site)
        {
            this.site = site;
        }

        [Fact]
        public void Register_WithAReturnUrlOffTheSite_LandsOnTheSitesHomePage()
        {
            Page home = new Browser(site).Register(RegisteredSite.UserName, RegisteredSite.Password, "http://phish.example/");
            // Root has no trailing slash, so the site's home page reads as Root plus "/".
            Assert.Equal(site.Root + "/", home.Url.ToString());
            Assert.Contains("Logged in as " + RegisteredSite.UserName, home.Html);
        }
    }

    /// <summary>
    /// The fixture is kept as a Site because only its Root is needed; the user has to start logged
    /// out, or every login here would meet the limit.
    /// </summary>
    public class LoginTests : IClassFixture<RegisteredAndLoggedOut>
    {
        readonly Site site;

        public LoginTests(RegisteredAndLoggedOut site)
        {
            this.site = site;
        }

        [Fact]
        public void Login_WithTheRightPassword_ReachesReturnUrl_AndLogOutDropsTheLoggedCount()
        {
            var browser = new Browser(site);
            Page about = browser.LogIn(RegisteredSite.UserName, RegisteredSite.Password, "~/About.aspx");
            Assert.EndsWith("/About.aspx", about.Url.AbsolutePath);
            Assert.Equal("1", about.Text("currentLoggedLabel"));

            browser.LogOut();
            // A fresh Get shows the logged count back at 0, so the logout is counted by the server
            // and not just dropped from this browser's cookies.
            Assert.Equal("0", browser.Get("/About.aspx").Text("currentLoggedLabel"));

            // A return URL off the site is not followed: the user lands on the site's home page.
            try
            {
                Assert.Equal(site.Root + "/", browser.LogIn(RegisteredSite.UserName, RegisteredSite.Password, "http://phish.example/").Url.ToString());
            }
            finally
            {
                // Runs even when the assertion above fails, so later tests in this class do not
                // meet the "already logged in" refusal.
                browser.LogOut();
            }
        }

        [Fact]
        public void Login_WithAWrongPassword_IsRefused()
        {
            Page refused = new Browser(site).LogIn(RegisteredSite.UserName, "wrong-password");
            // A refused login leaves the browser on Login.aspx with no "Logged in as" banner.
            Assert.EndsWith("/Account/Login.aspx", refused.Url.AbsolutePath);
            Assert.DoesNotContain("Logged in as", refused.Html);
        }

        [Fact]
        public void Login_WhileTheUserIsLoggedInElsewhere_IsRefusedByTheLimit()
        {
            var first = new Browser(site);
            first.LogIn(RegisteredSite.UserName, RegisteredSite.Password);
            try
            {
                // The second Browser has its own cookies, so this is a separate session trying the
                // same user while the first still holds it.
                Page refused = new Browser(site).LogIn(RegisteredSite.UserName, RegisteredSite.Password);
                Assert.Contains("User is already logged in!", refused.Html);
                Assert.DoesNotContain("Logged in as", refused.Html);
            }
            finally
            {
                first.LogOut();
            }
        }
    }

    /// <summary>
    /// The fixture's Browser is still logged in, so Manage.aspx is reached without a login step;
    /// the test changes the stored password, so any later test on this fixture would have to use
    /// the new one.
    /// </summary>
    public class ManageTests : IClassFixture<RegisteredSite>
    {
        readonly RegisteredSite site;

        public ManageTests(RegisteredSite site)
        {
            this.site = site;
        }

        [Fact]
        public void ChangePassword_ThenTheNewPasswordLogsIn_AndTheOldDoesNot()
        {
            Browser browser = site.Browser;
            Page manage = browser.Get("/Account/Manage.aspx");
            Page changed = browser.Post(manage, manage.Name("ChangePasswordPushButton"), "Change Password", manage.Name("CurrentPassword"), RegisteredSite.Password,
                manage.Name("NewPassword"), "changed2", manage.Name("ConfirmNewPassword"), "changed2");
            // The change ends on a step with a Continue button; posting it brings back the manage
            // page that carries the confirmation text.
            Page manageAgain = browser.Post(changed, changed.Name("ContinuePushButton"), "Continue");
            Assert.Contains("Your password has been changed.", manageAgain.Html);
            // Logged out first, because with the user still logged in both logins below would be
            // refused by the limit whatever the password.
            browser.LogOut();

            Assert.DoesNotContain("Logged in as", new Browser(site).LogIn(RegisteredSite.UserName, RegisteredSite.Password).Html);
            Assert.Contains("Logged in as", new Browser(site).LogIn(RegisteredSite.UserName, "changed2").Html);
        }
    }
}
