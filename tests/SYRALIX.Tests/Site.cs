/*
 * Starts the web site in a child process and drives it as a browser would. Site starts the site
 * and waits until it answers; the registered fixtures add the one user on top of it; Browser keeps
 * its own cookies, so each new Browser is a separate, initially anonymous session. Each request
 * returns a Page holding the response body, from which names, postback targets, texts, grid rows
 * and form fields are read with regular expressions. A postback takes the previous Page's fields,
 * overrides some and posts them to that page's URL, so calls have to chain from the page that the
 * change applies to.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SYRALIX.Tests
{
    /// <summary>
    /// The site started by start.sh --fresh (as the README does) on a free loopback port, stopped on Dispose.
    /// </summary>
    public class Site : IDisposable
    {
        /// <summary>
        /// No trailing slash; paths given to Browser begin with one.
        /// </summary>
        public readonly string Root;
        readonly Process process;
        /// <summary>
        /// Written from the two data handlers, which run on other threads, hence the lock around
        /// every append.
        /// </summary>
        readonly StringBuilder output = new StringBuilder();

        public Site()
        {
            // Port 0 makes the system pick a free loopback port, which is freed again at once so
            // the site can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Root = "http://127.0.0.1:" + port;

            string repo = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test binaries' folder to the folder holding start.sh; TrimEnd is
            // needed because GetDirectoryName of a path with a trailing slash returns that same
            // path.
            while (!File.Exists(Path.Combine(repo, "start.sh")))
                repo = Path.GetDirectoryName(repo.TrimEnd('/'));
            var start = new ProcessStartInfo("bash", "start.sh --fresh") { WorkingDirectory = repo, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            start.EnvironmentVariables["PORT"] = port.ToString();
            // Drops every MSBUILD* variable so that the MSBuild settings of the process running
            // the tests are not inherited by start.sh.
            foreach (string name in start.EnvironmentVariables.Keys.Cast<string>().Where(n => n.StartsWith("MSBUILD", StringComparison.OrdinalIgnoreCase)).ToList())
                start.EnvironmentVariables.Remove(name);
            process = Process.Start(start);
            // The handlers are attached before reading starts, so no early line is lost.
            process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            process.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();

            var browser = new Browser(this);
            // Polls every 500 ms for up to 4 minutes; the site counts as started once About.aspx
            // renders its "Registered users" text.
            for (DateTime until = DateTime.Now.AddMinutes(4); ; Thread.Sleep(500))
            {
                try
                {
                    if (browser.Get("/About.aspx").Html.Contains("Registered users"))
                        return;
                }
                catch (Exception) when (DateTime.Now < until && !process.HasExited)
                {
                }
                catch (Exception e)
                {
                    // Reached once the deadline has passed or the process has exited; the captured
                    // output goes into the message.
                    Dispose();
                    throw new Exception("The site did not start: " + output, e);
                }
            }
        }

        public void Dispose()
        {
            // Sends SIGTERM through kill, then waits up to 30 s for the process to end.
            Process.Start("kill", "-TERM " + process.Id).WaitForExit();
            process.WaitForExit(30000);
        }
    }

    /// <summary>
    /// A site with the one user the licence allows registered through the Register page: the user stays logged
    /// in on Browser; RegisteredAndLoggedOut logs it out again.
    /// </summary>
    public class RegisteredSite : Site
    {
        public const string UserName = "operator";
        public const string Password = "secret1";
        public readonly Browser Browser;

        public RegisteredSite()
        {
            Browser = new Browser(this);
            // Registration also logs the user in, so this Browser stays logged in for the
            // fixture's users.
            Assert.Contains("Logged in as " + UserName, Browser.Register(UserName, Password).Html);
        }
    }

    public class RegisteredAndLoggedOut : RegisteredSite
    {
        public RegisteredAndLoggedOut()
        {
            // Logs out on the same Browser that registered, the only one holding the user's
            // session.
            Browser.LogOut();
        }
    }

    /// <summary>
    /// A browser of the site: cookies, GET, and postbacks that send the page's form fields back.
    /// </summary>
    public class Browser
    {
        readonly HttpClient client;

        public Browser(Site site)
        {
            // HttpClient follows redirects, so a Page's Url is where the request ended; the long
            // timeout allows for slow first requests.
            client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = new Uri(site.Root), Timeout = TimeSpan.FromMinutes(3) };
        }

        public Page Get(string path)
        {
            return new Page(client.GetAsync(path).Result);
        }

        // A postback from page: fields are name/value pairs over the page's own fields; "__EVENTTARGET" and
        // "__EVENTARGUMENT" among them raise a control's event as __doPostBack does.
        public Page Post(Page page, params string[] fields)
        {
            // Starts from every field the page would post, so view state and other hidden inputs
            // go back unchanged.
            Dictionary<string, string> form = page.Fields();
            form["__EVENTTARGET"] = "";
            // Cleared so that a plain post never carries an event from the fields; Event sets both
            // through the pairs below.
            form["__EVENTARGUMENT"] = "";
            // Pairs are read two at a time, so fields must hold an even count; a later pair
            // overrides an earlier one.
            for (int i = 0; i < fields.Length; i += 2)
                form[fields[i]] = fields[i + 1];
            // Posted to page.Url, the address the page was finally served from.
            return new Page(client.PostAsync(page.Url, new FormUrlEncodedContent(form)).Result);
        }

        public Page Event(Page page, string target, string argument = "", params string[] fields)
        {
            // Target and argument come first, so a field given after them can still override them.
            return Post(page, new[] { "__EVENTTARGET", target, "__EVENTARGUMENT", argument }.Concat(fields).ToArray());
        }

        public string PageMethod(string path, string json)
        {
            HttpResponseMessage response = client.PostAsync(path, new StringContent(json, Encoding.UTF8, "application/json")).Result;
            // A failed page method fails the test right here rather than returning an error body.
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return response.Content.ReadAsStringAsync().Result;
        }

        public Page Register(string userName, string password, string returnUrl = null)
        {
            // The return address is URL-encoded into the query string; without one the page is
            // opened plain.
            Page register = Get("/Account/Register.aspx" + (returnUrl == null ? "" : "?ReturnUrl=" + HttpUtility.UrlEncode(returnUrl)));
            // Every registration uses the same email address.
            return Post(register, register.Name("CreateUserButton"), "Register", register.Name("UserName"), userName, register.Name("Email"), "operator@plant.example",
                register.Name("Password"), password, register.Name("ConfirmPassword"), password);
        }

        public Page LogIn(string userName, string password, string returnUrl = null)
        {
            Page login = Get("/Account/Login.aspx" + (returnUrl == null ? "" : "?ReturnUrl=" + HttpUtility.UrlEncode(returnUrl)));
            return Post(login, login.Name("LoginButton"), "Log in", login.Name("UserName"), userName, login.Name("Password"), password);
        }

        public Page LogOut()
        {
            Page home = Get("/");
            // Logs out through the home page's logout link, which posts back by script.
            return Event(home, home.Target("lbLogout"));
        }
    }

    public class Page
    {
        public readonly Uri Url;
        public readonly byte[] Bytes;
        public readonly string ContentType;
        public readonly string Html;

        public Page(HttpResponseMessage response)
        {
            // The URI of the last request, after any redirect.
            Url = response.RequestMessage.RequestUri;
            Bytes = response.Content.ReadAsByteArrayAsync().Result;
            // Only the media type, without charset; empty when the response has no content type.
            ContentType = response.Content.Headers.ContentType == null ? "" : response.Content.Headers.ContentType.MediaType;
            Html = Encoding.UTF8.GetString(Bytes);
            // Checked after the body is read, so a failure message carries the whole response.
            Assert.True(response.IsSuccessStatusCode, Url + ": " + response.StatusCode + "\n" + Html);
        }

        // The rendered name of the control whose ID is id.
        public string Name(string id)
        {
            // The first name attribute ending in "$" and the ID, the separator ASP.NET puts
            // between a control and its containers.
            Match match = Regex.Match(Html, "name=\"([^\"]*\\$" + id + ")\"");
            Assert.True(match.Success, "No control " + id + " in " + Url);
            return match.Groups[1].Value;
        }

        // The postback target of a control that posts back by script (link buttons, grids, tree views).
        public string Target(string id)
        {
            // The onclick script is HTML-encoded, so the quotes around the target appear as &#39;.
            Match match = Regex.Match(Html, "__doPostBack\\(&#39;([^&]*\\$" + id + ")&#39;");
            Assert.True(match.Success, "No postback of " + id + " in " + Url);
            return match.Groups[1].Value;
        }

        public string Text(string id)
        {
            // The text up to the first tag inside the element whose id ends in "_" and the ID;
            // empty when there is no such element.
            return HttpUtility.HtmlDecode(Regex.Match(Html, "id=\"[^\"]*_" + id + "\"[^>]*>([^<]*)<").Groups[1].Value);
        }

        public string Value(string id)
        {
            // Read through Fields, so it is the value the form would post, such as a text box's
            // current content.
            return Fields()[Name(id)];
        }

        public List<string> Options(string id)
        {
            // The option texts of the select whose name ends in "$" and the ID, HTML-decoded.
            string select = Regex.Match(Html, "<select[^>]*\\$" + id + "\"[^>]*>(.*?)</select>", RegexOptions.Singleline).Groups[1].Value;
            return Regex.Matches(select, "<option[^>]*>([^<]*)</option>").Cast<Match>().Select(m => HttpUtility.HtmlDecode(m.Groups[1].Value)).ToList();
        }

        string Table(string gridId)
        {
            // The inside of the first table whose id ends in "_" and the grid's ID, up to the
            // first closing </table> after it.
            return Regex.Match(Html, "<table[^>]*id=\"[^\"]*_" + gridId + "\"[^>]*>(.*?)</table>", RegexOptions.Singleline).Groups[1].Value;
        }

        // The rows of a grid, each row its cells' text; rows[0] is the header.
        public List<string[]> Rows(string gridId)
        {
            // Each row's th and td cells with inner tags stripped, HTML-decoded and trimmed.
            return Regex.Matches(Table(gridId), "<tr[^>]*>(.*?)</tr>", RegexOptions.Singleline).Cast<Match>()
                .Select(row => Regex.Matches(row.Groups[1].Value, "<t[dh][^>]*>(.*?)</t[dh]>", RegexOptions.Singleline).Cast<Match>()
                    .Select(cell => HttpUtility.HtmlDecode(Regex.Replace(cell.Groups[1].Value, "<[^>]+>", "")).Trim()).ToArray())
                .ToList();
        }

        // The data rows of a grid: without the header and the pager.
        public List<string[]> DataRows(string gridId, int columns)
        {
            return Rows(gridId).Skip(1).Where(r => r.Length == columns).ToList();
        }

        public List<string> RowStyles(string gridId)
        {
            // Only tr tags with no attribute or just a style attribute are counted; each entry is
            // the style attribute with its leading space, or "" for none.
            return Regex.Matches(Table(gridId), "<tr( style=\"[^\"]*\")?>").Cast<Match>().Skip(1).Select(m => m.Groups[1].Value).ToList();
        }

        // The values the form would post: inputs (checked boxes only), chosen options and text areas.
        public Dictionary<string, string> Fields()
        {
            var fields = new Dictionary<string, string>();
            foreach (Match input in Regex.Matches(Html, "<input[^>]*>"))
            {
                string tag = input.Value, type = Attribute(tag, "type");
                // Only named inputs; submit and plain buttons are left out, as a browser posts
                // only the button clicked, and a checkbox counts only when its tag contains
                // "checked".
                if (Attribute(tag, "name") != null && type != "submit" && type != "button" && (type != "checkbox" || tag.Contains("checked")))
                    fields[Attribute(tag, "name")] = Attribute(tag, "value") ?? "";
            }
            foreach (Match select in Regex.Matches(Html, "<select[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
            {
                // Matches only this exact attribute order; without a selected option the first
                // option is taken, as a browser posts it.
                Match option = Regex.Match(select.Groups[2].Value, "<option selected=\"selected\" value=\"([^\"]*)\"");
                if (!option.Success)
                    option = Regex.Match(select.Groups[2].Value, "<option[^>]*value=\"([^\"]*)\"");
                if (option.Success)
                    fields[HttpUtility.HtmlDecode(select.Groups[1].Value)] = HttpUtility.HtmlDecode(option.Groups[1].Value);
            }
            foreach (Match area in Regex.Matches(Html, "<textarea[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</textarea>", RegexOptions.Singleline))
                fields[HttpUtility.HtmlDecode(area.Groups[1].Value)] = Regex.Replace(HttpUtility.HtmlDecode(area.Groups[2].Value), "^\r?\n", "");
            return fields;
        }

        static string Attribute(string tag, string name)
        {
            // The whitespace before the name keeps a longer attribute ending in the same letters
            // from matching; a missing attribute returns null.
            Match match = Regex.Match(tag, "\\s" + name + "=\"([^\"]*)\"");
            return match.Success ? HttpUtility.HtmlDecode(match.Groups[1].Value) : null;
        }
    }
}
