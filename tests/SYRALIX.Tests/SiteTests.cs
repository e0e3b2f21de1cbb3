/*
 * Exercises the site end to end: xUnit shares one Site fixture across these tests, each test class
 * instance wraps it in a new Browser, and tests fetch or post back pages, then check label text or
 * raw HTML.
 */
using Xunit;

namespace SYRALIX.Tests
{
    public class SiteTests : IClassFixture<Site>
    {
        readonly Browser browser;

        public SiteTests(Site site)
        {
            browser = new Browser(site);
        }

        [Fact]
        public void About_ShowsRegisteredAndLoggedInCounts()
        {
            Page about = browser.Get("/About.aspx");
            // Zero counts hold only while nothing registers or logs in a user on the shared Site.
            Assert.Equal("0", about.Text("currentRegisteredLabel"));
            Assert.Equal("0", about.Text("currentLoggedLabel"));
        }

        [Fact]
        public void UnhandledError_IsShownByTheErrorPageWithItsMessage()
        {
            Page about = browser.Get("/About.aspx");
            // Non-Base-64 view state makes the postback fail, so the error page must show that
            // exception's message rather than its generic fallback.
            Page error = browser.Post(about, "__VIEWSTATE", "not a view state");
            Assert.Contains("An error occurred while processing your request.", error.Html);
            Assert.Contains("Base-64", error.Html);
            Assert.DoesNotContain("Unknown error.", error.Html);

            Page script = browser.Post(about, "note", "<script>alert(1)</script>");
            // Posted markup must come back HTML-encoded, never raw.
            Assert.Contains("&lt;script&gt;alert(1", script.Html);
            Assert.DoesNotContain("<script>alert(1", script.Html);
        }

        [Fact]
        public void FriendlyUrl_ServesThePageWithoutItsExtension()
        {
            Assert.Contains("Registered users", browser.Get("/About").Html);
            Assert.Contains("LoginButton", browser.Get("/Account/Login").Html);
        }
    }
}
