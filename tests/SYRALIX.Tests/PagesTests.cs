/*
 * Exercises the pages under /Auth (logs, alarms, the OPC tree view and the database tables)
 * against one site shared by every class in the "Pages" collection. PagesCollection makes xUnit
 * create one RegisteredSite for all four classes, and they drive it through the fixture's
 * logged-in Browser, so the session and what the pages store, such as a written OPC value or a
 * saved history query, carry from one test to the next. A page is fetched with Get and then
 * changed by postbacks through Browser.Event and Browser.Post, each built from the previous
 * response so that its form fields and view state go along.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Xunit;

namespace SYRALIX.Tests
{
    /// <summary>
    /// Every class marked [Collection("Pages")] receives this same RegisteredSite in its
    /// constructor; it is created before the first of them runs and disposed after the last.
    /// </summary>
    [CollectionDefinition("Pages")]
    public class PagesCollection : ICollectionFixture<RegisteredSite> { }

    [Collection("Pages")]
    public class LogsTests
    {
        /// <summary>
        /// Kept besides the Browser so that the redirect test can open an anonymous Browser on the
        /// same site.
        /// </summary>
        readonly RegisteredSite site;
        readonly Browser browser;

        public LogsTests(RegisteredSite site)
        {
            this.site = site;
            browser = site.Browser;
        }

        [Fact]
        public void Logs_ShowTheNewestFileFirst_WithItsDescriptionRecordsAndColours()
        {
            Page logs = browser.Get("/Auth/LogsPage.aspx");
            // Options returns the option texts; the newer file comes first and is the one shown on
            // arrival, which the description line confirms.
            Assert.Equal(new[] { "OpcDbGateway_20261201.log", "OpcDbGateway_20261130.log" }, logs.Options("ddlFiles"));
            Assert.Contains("service log of 2026-12-01", logs.Html);
            // 4 is the grid's column count; DataRows drops the header and every row with a
            // different number of cells, such as a pager row.
            var rows = logs.DataRows("gridViewLog", 4);
            Assert.Equal(9, rows.Count);
            Assert.Equal(new[] { "3", "Error", "2026-12-01 08:20:45", "Boiler pressure over limit, trip requested" }, rows.Single(r => r[0] == "3"));
            // A record the page cannot classify keeps its text with the type Unknown; only the
            // type and text columns are compared.
            Assert.Equal(new[] { "Unknown", "--- controller restarted by watchdog ---" }, rows.Where(r => r[1] == "Unknown").Select(r => new[] { r[1], r[3] }).Single());
            var styles = logs.RowStyles("gridViewLog");
            // RowStyles also skips the header, so an index found in rows picks the matching row's
            // style attribute; an Info row has none, hence the empty string.
            Assert.Contains("MistyRose", styles[rows.FindIndex(r => r[1] == "Error")]);
            Assert.Contains("DarkOrange", styles[rows.FindIndex(r => r[1] == "Warning")]);
            Assert.Equal("", styles[rows.FindIndex(r => r[1] == "Info")]);
        }

        [Fact]
        public void Logs_ChoosingTheOtherFile_ShowsItsRecords()
        {
            Page logs = browser.Get("/Auth/LogsPage.aspx");
            // Posting with the drop-down as event target and its new value stands in for the
            // change event that the list raises in a browser.
            Page older = browser.Event(logs, logs.Name("ddlFiles"), "", logs.Name("ddlFiles"), "OpcDbGateway_20261130.log");
            Assert.Contains("service log of 2026-11-30", older.Html);
            // Only the text column is compared, in the order the grid shows the older file's
            // records.
            Assert.Equal(new[] { "Log closed", "Alarm Boiler temperature high raised", "Connected to ProcessDB", "Service started" },
                older.DataRows("gridViewLog", 4).Select(r => r[3]));
        }

        [Fact]
        public void Logs_SortByTypeAndPaging_ChangeTheRows_AndAPageSizeBelowFiveBecomesFive_AndAnEmptyOneKeepsIt()
        {
            Page logs = browser.Get("/Auth/LogsPage.aspx");
            // Sort$Type is the argument a GridView header link posts for the Type column.
            Page sorted = browser.Event(logs, logs.Target("gridViewLog"), "Sort$Type");
            var types = sorted.DataRows("gridViewLog", 4).Select(r => r[1]).ToList();
            // Checks the shown rows only: they must already be in ordinal order of their type.
            Assert.Equal(types.OrderBy(t => t, StringComparer.Ordinal), types);

            // A page size of 2 is raised to the minimum of 5, and the grid then shows 5 rows.
            Page small = browser.Event(sorted, sorted.Name("tbPageSize"), "", sorted.Name("tbPageSize"), "2");
            Assert.Equal("5", small.Value("tbPageSize"));
            var first = small.DataRows("gridViewLog", 4);
            Assert.Equal(5, first.Count);
            Page empty = browser.Event(small, small.Name("tbPageSize"), "", small.Name("tbPageSize"), "");
            Assert.Equal("5", empty.Value("tbPageSize"));
            Assert.Equal(5, empty.DataRows("gridViewLog", 4).Count);
            // Starts again from the page-size-5 state: the first file has 9 records, so page 1
            // holds 5 and page 2 the remaining 9 − 5 = 4, and no record number appears on both.
            Page second = browser.Event(small, small.Target("gridViewLog"), "Page$2");
            var next = second.DataRows("gridViewLog", 4);
            Assert.Equal(4, next.Count);
            Assert.Empty(next.Select(r => r[0]).Intersect(first.Select(r => r[0])));
        }

        [Fact]
        public void AuthPages_NotLoggedIn_SendToLoginWithThePagesReturnUrl()
        {
            var anonymous = new Browser(site);
            // HttpClient follows the redirect, so Url is the login page; the return address keeps
            // its app-relative "~/" form.
            Assert.Equal("/Account/Login.aspx?ReturnUrl=~/Auth/LogsPage.aspx", anonymous.Get("/Auth/LogsPage.aspx").Url.PathAndQuery);
            Assert.Equal("/Account/Login.aspx?ReturnUrl=~/Auth/Alarms.aspx", anonymous.Get("/Auth/Alarms.aspx").Url.PathAndQuery);
        }
    }

    [Collection("Pages")]
    public class AlarmsTests
    {
        readonly Browser browser;

        public AlarmsTests(RegisteredSite site)
        {
            browser = site.Browser;
        }

        /// <summary>
        /// GridView1 has 9 columns and the alarm id is in column 1.
        /// </summary>
        static string[] Ids(Page page)
        {
            return page.DataRows("GridView1", 9).Select(r => r[1]).ToArray();
        }

        [Fact]
        public void Alarms_ListTheActualAlarmsWithTheirColours_AndAcknowledgeOnlyOnBlinkingOnes()
        {
            Page alarms = browser.Get("/Auth/Alarms.aspx");
            // The five actual alarms in the order shown; the styles below are indexed by the same
            // row positions.
            Assert.Equal(new[] { "11", "12", "13", "14", "15" }, Ids(alarms));
            var styles = alarms.RowStyles("GridView1");
            Assert.Contains("color:Red", styles[0]);
            Assert.Contains("color:DarkOrange", styles[1]);
            Assert.Contains("color:DarkGreen", styles[2]);
            Assert.Contains("color:Yellow", styles[3]);
            Assert.Contains("color:DarkOliveGreen", styles[4]);
            // A GridView names its header row ctl01 and its data rows ctl02 onward, so acknowledge
            // buttons appear on the first row (alarm 11) and the fourth (alarm 14) only.
            Assert.Equal(new[] { "ctl02", "ctl05" }, System.Text.RegularExpressions.Regex.Matches(alarms.Html, "GridView1\\$(ctl\\d+)\\$buttonAck").Cast<System.Text.RegularExpressions.Match>().Select(m => m.Groups[1].Value));
        }

        [Fact]
        public void Alarms_FilterByStatusGroupAndSourceName_AndAllRestoresThem()
        {
            Page alarms = browser.Get("/Auth/Alarms.aspx");
            Assert.Equal(new[] { "All", "ACTIVE", "ACKNOWLEDGED", "GONE", "NOT ACTIVE" }, alarms.Options("DropDownListStatus"));
            // Each filter change posts from the previous page, so the filters combine: ACTIVE
            // gives 11 and 14, adding the Boiler group leaves 11.
            Page active = browser.Event(alarms, alarms.Name("DropDownListStatus"), "", alarms.Name("DropDownListStatus"), "ACTIVE");
            Assert.Equal(new[] { "11", "14" }, Ids(active));
            Page boiler = browser.Event(active, active.Name("DropDownListGroup"), "", active.Name("DropDownListGroup"), "Boiler");
            Assert.Equal(new[] { "11" }, Ids(boiler));
            Page allStatus = browser.Event(boiler, boiler.Name("DropDownListStatus"), "", boiler.Name("DropDownListStatus"), "All");
            // Both drop-downs have to go back to All before the full list returns.
            Page all = browser.Event(allStatus, allStatus.Name("DropDownListGroup"), "", allStatus.Name("DropDownListGroup"), "All");
            Assert.Equal(new[] { "11", "12", "13", "14", "15" }, Ids(all));
            // The source-name box filters on its own as well: "Conveyor" keeps alarms 13 and 14.
            Page conveyor = browser.Event(all, all.Name("tbAlarmSourceName"), "", all.Name("tbAlarmSourceName"), "Conveyor");
            Assert.Equal(new[] { "13", "14" }, Ids(conveyor));
        }

        [Fact]
        public void Alarms_SwitchToTheHistoryAndBack_ChangesTableAndCaption()
        {
            Page alarms = browser.Get("/Auth/Alarms.aspx");
            // The link buttons post back with no argument; the history lists alarms 4 down to 1
            // and has no acknowledge buttons.
            Page history = browser.Event(alarms, alarms.Target("lbShowHistory"));
            Assert.Equal("Alarms History:", history.Text("LabelActalTableDesc"));
            Assert.Equal(new[] { "4", "3", "2", "1" }, Ids(history));
            Assert.DoesNotContain("buttonAck", history.Html);
            Page actual = browser.Event(history, history.Target("lbShowActual"));
            Assert.Equal("Actual Alarms:", actual.Text("LabelActalTableDesc"));
            Assert.Equal(new[] { "11", "12", "13", "14", "15" }, Ids(actual));
        }

        [Fact]
        public void Alarms_APageSizeOver1000_Becomes1000_AndAnEmptyPageSizeOrRefreshKeepsItsValue()
        {
            Page alarms = browser.Get("/Auth/Alarms.aspx");
            // A page size of 5000 is lowered to the maximum of 1000, and an empty box afterwards
            // leaves 1000 in place.
            Page big = browser.Event(alarms, alarms.Name("tbPageSize"), "", alarms.Name("tbPageSize"), "5000");
            Assert.Equal("1000", big.Value("tbPageSize"));
            Assert.Equal("1000", browser.Event(big, big.Name("tbPageSize"), "", big.Name("tbPageSize"), "").Value("tbPageSize"));
            // Starts from the first page, not from big, so the refresh interval is checked on its
            // own.
            Page fast = browser.Event(alarms, alarms.Name("UpdateInterval"), "", alarms.Name("UpdateInterval"), "1500");
            Assert.Equal("1500", browser.Event(fast, fast.Name("UpdateInterval"), "", fast.Name("UpdateInterval"), "").Value("UpdateInterval"));
        }

        [Fact]
        public void Acknowledge_WritesTheAlarmToOpc_AndTheOpenOpcPageShowsItOnTheNextTick()
        {
            Page opc = browser.Get("/Auth/OpcTreeView.aspx");
            // Selecting this node lists the three alarm-acknowledge items; the page stays open in
            // opc for the tick below.
            opc = browser.Event(opc, opc.Target("TreeView1"), "sel|0_1_0");
            Assert.Equal(new[] { "ActualAlarmAck", "ActualAlarmCommentary", "ActualAlarmIndex" }, opc.DataRows("opcItemsGridView", 7).Select(r => r[0]));

            Page alarms = browser.Get("/Auth/Alarms.aspx");
            // The rendered name of the acknowledge button on the fourth data row, alarm 14.
            string ack = System.Text.RegularExpressions.Regex.Match(alarms.Html, "name=\"([^\"]*GridView1\\$ctl05\\$buttonAck)\"").Groups[1].Value;
            // The button's name and value go in as a submitted field, together with the comment
            // text.
            browser.Post(alarms, ack, "Acknowledge", alarms.Name("tbAckComment"), "jam cleared");

            // The timer's name is written out in full because Page.Target only finds controls that
            // post back through __doPostBack.
            Page tick = browser.Event(opc, "ctl00$MainContent$Timer1");
            // On the next tick the items show the acknowledgement: the flag, the comment prefixed
            // with the user's name, and the index.
            Assert.Equal(new[] { "True", RegisteredSite.UserName + ": jam cleared", "4" }, tick.DataRows("opcItemsGridView", 7).Select(r => r[1]));
        }
    }

    [Collection("Pages")]
    public class OpcTreeViewTests
    {
        readonly Browser browser;

        public OpcTreeViewTests(RegisteredSite site)
        {
            browser = site.Browser;
        }

        /// <summary>
        /// Each call starts from a fresh Get, so earlier postbacks in a test do not affect the
        /// tree's state.
        /// </summary>
        Page Boiler()
        {
            Page opc = browser.Get("/Auth/OpcTreeView.aspx");
            return browser.Event(opc, opc.Target("TreeView1"), "sel|0_0_0");
        }

        [Fact]
        public void Tree_ListsTheServersBranches_AndABranchListsItsItems()
        {
            Page opc = browser.Get("/Auth/OpcTreeView.aspx");
            // The > and < around each name match only a node's own text, not a longer dotted item
            // name.
            foreach (string branch in new[] { ">SYRALIX.OpcDbGateway<", ">Plant<", ">Boiler<", ">Conveyor<", ">System<", ">Alarms<", ">Status<" })
                Assert.Contains(branch, opc.Html);
            var items = Boiler().DataRows("opcItemsGridView", 7);
            Assert.Equal(new[] { "BurnerOn", "Description", "Pressure", "Temperature" }, items.Select(r => r[0]));
            // Column 4, the time stamp, is left out because it changes; a read-only item has an
            // empty last cell.
            Assert.Equal(new[] { "Pressure", "2.25", "Double", "good", "readable", "" }, items[2].Take(4).Concat(items[2].Skip(5)));
            Assert.Equal(new[] { "Temperature", "Double", "readWritable", "Write" }, new[] { items[3][0], items[3][2], items[3][5], items[3][6] });
        }

        [Fact]
        public void Write_ANumberChangesTheValue_AndABadValueShowsTheError()
        {
            Page boiler = Boiler();
            // Temperature is the fourth data row, rendered as ctl05, and its Write button posts
            // back by script.
            string temperature = System.Text.RegularExpressions.Regex.Match(boiler.Html, "__doPostBack\\(&#39;([^&]*ctl05\\$buttonEdit)&#39;").Groups[1].Value;
            Page written = browser.Event(boiler, temperature, "", boiler.Name("item_value"), "88.5");
            Assert.Equal("88.5", written.DataRows("opcItemsGridView", 7)[3][1]);
            // A fresh Boiler() shows the value stored, not only echoed in the postback's response;
            // the site keeps 88.5 for later tests.
            Assert.Equal("88.5", Boiler().DataRows("opcItemsGridView", 7)[3][1]);

            // A value that is not a number shows the write error and leaves the stored value as it
            // was.
            Page bad = browser.Event(written, temperature, "", written.Name("item_value"), "hot");
            Assert.Contains("Error by writting the new value for OPC item!", bad.Html);
            Assert.Equal("88.5", Boiler().DataRows("opcItemsGridView", 7)[3][1]);
        }

        [Fact]
        public void PageSizeAndRefresh_AnEmptyBoxKeepsItsValue()
        {
            Page boiler = Boiler();
            Page size = browser.Event(boiler, boiler.Name("tbPageSize"), "", boiler.Name("tbPageSize"), "");
            // The default page size of 10 holds all four Boiler items; an empty box keeps 10, and
            // an empty refresh box keeps this page's 5000.
            Assert.Equal("10", size.Value("tbPageSize"));
            Assert.Equal(4, size.DataRows("opcItemsGridView", 7).Count);
            Assert.Equal("5000", browser.Event(size, size.Name("UpdateInterval"), "", size.Name("UpdateInterval"), "").Value("UpdateInterval"));
        }

        [Fact]
        public void Exports_CsvExcelAndPdf()
        {
            Page boiler = Boiler();
            // The export's body comes back as Html; split on CRLF with empty lines dropped, it is
            // the header plus the four items.
            string[] csv = browser.Event(boiler, boiler.Target("buttonExportCSVComma")).Html.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal("Name,Value,DataType,Quality,TimeStamp,Access,ItemName,", csv[0]);
            Assert.Equal(5, csv.Length);
            // Each field is followed by a comma, and a value that holds a comma is quoted.
            Assert.StartsWith("Description,\"Boiler 1, north hall\",String,good,", csv[2]);

            Page excel = browser.Event(boiler, boiler.Target("buttonExportExcel"));
            // The Excel export is an xlsx package, a zip whose shared strings hold the item's full
            // dotted name.
            using (var zip = new ZipArchive(new MemoryStream(excel.Bytes)))
            using (var strings = new StreamReader(zip.GetEntry("xl/sharedStrings.xml").Open()))
                Assert.Contains("Plant.Boiler.Temperature", strings.ReadToEnd());

            Page pdf = browser.Event(boiler, boiler.Target("LinkButtonPDFA4Landscape"));
            Assert.Equal("application/pdf", pdf.ContentType);
            // The PDF is recognized by its content type and by the "%PDF" signature in its first
            // four bytes.
            Assert.StartsWith("%PDF", Encoding.ASCII.GetString(pdf.Bytes, 0, 4));
        }
    }

    [Collection("Pages")]
    public class DBTablesTests
    {
        /// <summary>
        /// The value the database list gives ArchiveDB; it serves both as the drop-down value and
        /// inside the context key.
        /// </summary>
        const string Archive = "provider=Microsoft.Jet.OLEDB.4.0;data source=|DataDirectory|ArchiveDB.sqlite;persist security info=False";
        readonly Browser browser;

        public DBTablesTests(RegisteredSite site)
        {
            browser = site.Browser;
        }

        /// <summary>
        /// Calls the cascading lists' page method; knownCategoryValues takes the form
        /// "Databases:&lt;value&gt;;", and the context key is a JSON string nested inside the JSON
        /// body, so its quotes are sent escaped.
        /// </summary>
        string DropDown(string knownCategoryValues, string category, bool windows = false)
        {
            // windows only switches UseWindowsAutenth; user name, password and table name stay
            // empty.
            string settings = "{\\\"UseWindowsAutenth\\\":" + (windows ? "true" : "false") + ",\\\"UserName\\\":\\\"\\\",\\\"UserPassword\\\":\\\"\\\",\\\"DatabaseName\\\":\\\"ArchiveDB\\\",\\\"DatabaseStr\\\":\\\"" + Archive + "\\\",\\\"TableName\\\":\\\"\\\"}";
            return browser.PageMethod("/Auth/DBTables.aspx/GetDropDownContentsPageMethod",
                "{\"knownCategoryValues\":\"" + knownCategoryValues + "\",\"category\":\"" + category + "\",\"contextKey\":\"" + settings + "\"}");
        }

        // The page as the browser posts it back once ArchiveDB is chosen (the cascading list's state included).
        Page Query(string query, params string[] fields)
        {
            Page page = browser.Get("/Auth/DBTables.aspx");
            // The cascading list's client state takes the form value:::text:::, and without it the
            // chosen database is not posted; extra fields follow and can override these.
            return browser.Post(page, new[] { page.Name("ddlDatabases"), Archive, page.Name("CascadingDropDown1"), Archive + ":::ArchiveDB:::",
                page.Name("tbSqlQuery"), query, page.Name("buttonQuery"), "Query" }.Concat(fields).ToArray());
        }

        [Fact]
        public void PageMethods_ListTheDatabases_TheirTables_AndBuildASelect()
        {
            string databases = DropDown("", "Databases");
            Assert.Contains("\"name\":\"ProcessDB\"", databases);
            // Database entries map a name to its connection string.
            Assert.Contains("\"name\":\"ArchiveDB\",\"value\":\"" + Archive + "\"", databases);
            string tables = DropDown("Databases:" + Archive + ";", "Tables");
            Assert.Contains("{\"name\":\"TagData\",\"value\":\"TagData\"", tables);
            Assert.Contains("{\"name\":\"Tags\",\"value\":\"Tags\"", tables);
            // Page methods wrap their result in "d"; the select lists all four TagData columns.
            Assert.Equal("{\"d\":\"SELECT AccessID, TagName, Value, QualityTime FROM TagData\"}", browser.PageMethod("/Auth/DBTables.aspx/GetSelect",
                "{\"DatabaseStr\":\"" + Archive + "\",\"TableName\":\"TagData\",\"UseWindowsAutenth\":false,\"UserName\":\"\",\"UserPassword\":\"\"}"));
        }

        [Fact]
        public void Query_FillsTheGrid_AndSortingAndPagingReorderAndPageIt_AndAnEmptyPageSizeOrRefreshKeepsItsValue()
        {
            Page result = Query("SELECT AccessID, TagName FROM TagData");
            // The first page holds rows 1 to 10, the default page size of 10.
            Assert.Equal(Enumerable.Range(1, 10).Select(i => i.ToString()), result.DataRows("TableGridView", 2).Select(r => r[0]));
            Page empty = browser.Event(result, result.Name("tbPageSize"), "", result.Name("tbPageSize"), "");
            Assert.Equal("10", empty.Value("tbPageSize"));
            Assert.Equal(10, empty.DataRows("TableGridView", 2).Count);
            // An empty refresh box keeps this page's 60000.
            Assert.Equal("60000", browser.Event(empty, empty.Name("UpdateInterval"), "", empty.Name("UpdateInterval"), "").Value("UpdateInterval"));
            Page third = browser.Event(result, result.Target("TableGridView"), "Page$3");
            // With 25 rows and 10 per page, page 3 holds rows 21 to 25.
            Assert.Equal(new[] { "21", "22", "23", "24", "25" }, third.DataRows("TableGridView", 2).Select(r => r[0]));
            // Sorting keeps the grid on page 3.
            Page sorted = browser.Event(third, third.Target("TableGridView"), "Sort$TagName");
            // The third page of the rows in TagName order: the last five, all of the conveyor's speed.
            Assert.Equal(Enumerable.Repeat("Plant.Conveyor.Speed", 5), sorted.DataRows("TableGridView", 2).Select(r => r[1]));
        }

        [Fact]
        public void Errors_ABadQueryShowsTheSqlError_AndWindowsAuthenticationWithoutAnIdentityIsRefused()
        {
            Page bad = Query("SELECT * FROM NoSuchTable");
            // The database's own error text is shown and no grid is rendered.
            Assert.Contains("no such table: NoSuchTable", bad.Html);
            Assert.DoesNotContain("TableGridView", bad.Html);
            Assert.Contains("Can\\u0027t get windows identity.", DropDown("Databases:" + Archive + ";", "Tables", true));
        }

        [Fact]
        public void History_ASavedQueryIsListedForTheUserAndDatabase_AndAnEmptyQueryRemovesIt()
        {
            Page page = Query("SELECT TagName FROM Tags");
            browser.Post(page, page.Name("buttonSaveToHistory"), "Save to history", page.Name("tbHistoryName"), "all tags");
            // The stored query may be preceded by tabs, escaped as \t in JSON, hence the repeated
            // group.
            Assert.Matches("\\{\"name\":\"all tags\",\"value\":\"(\\\\t)*SELECT TagName FROM Tags\"", DropDown("Databases:" + Archive + ";", "History"));

            // Saving an empty query under a chosen history entry, selected through the third
            // cascading list's state, removes that entry.
            browser.Post(page, page.Name("buttonSaveToHistory"), "Save to history", page.Name("tbSqlQuery"), "",
                page.Name("ddlHistory"), "SELECT TagName FROM Tags", page.Name("CascadingDropDown3"), "SELECT TagName FROM Tags:::all tags:::");
            Assert.DoesNotContain("all tags", DropDown("Databases:" + Archive + ";", "History"));
        }

        [Fact]
        public void CsvExport_OfTheQueryResult_AndBeforeAQueryNothingIsExported()
        {
            Page page = browser.Get("/Auth/DBTables.aspx");
            Page nothing = browser.Event(page, page.Target("buttonExportCSVTabs"));
            // Before any query there is nothing to export: the page comes back normally, still
            // offering the query button.
            Assert.DoesNotContain("An error occurred", nothing.Html);
            Assert.Contains("buttonQuery", nothing.Html);

            Page result = Query("SELECT TagName, Unit FROM Tags");
            Page csv = browser.Event(result, result.Target("buttonExportCSVTabs"));
            // Tab-separated like the comma export: each field is followed by a tab and each line
            // ends with CRLF.
            Assert.Equal("TagName\tUnit\t\r\nPlant.Boiler.Temperature\tdegC\t\r\nPlant.Boiler.Pressure\tbar\t\r\nPlant.Conveyor.Speed\tpieces/h\t\r\n", csv.Html);
        }
    }
}
