/*
 * Lets a logged-in user pick a configured database, write or recall an SQL text, run it, and
 * browse the result in a sortable, pageable grid that a timer re-queries, with export to Word,
 * Excel, CSV or PDF. GetDataView is the hub every handler calls: it reuses a DataView held in the
 * ASP.NET Cache under a hash kept in ViewState, or runs the query on a per-user cached connection,
 * and both cache entries use a sliding expiration derived from the refresh interval. Cache removal
 * callbacks close connections and dispose views. Static page methods feed the cascading drop-downs
 * and build a column-listing SELECT for a chosen table.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Web;
using System.Web.UI;
using System.Web.Security;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using SYRALIX.App_Code;
using System.Collections.Generic;
using System.Security.Principal;
using System.Web.Caching;
using System.Web.Configuration;
using AjaxControlToolkit;
using System.Web.Script.Services;
using System.Web.Script.Serialization;
using System.Web.Services;

using iTextSharp.text;
using iTextSharp.text.pdf;

namespace SYRALIX
{
    /// <summary>
    /// Page_Init runs before Page_Load here, so anonymous requests are redirected before any
    /// control or cache work happens.
    /// </summary>
    public class WebForm1 : System.Web.UI.Page
    {
        /// <summary>
        /// Settings sent by client script as the contextKey JSON of the cascading drop-downs;
        /// JavaScriptSerializer fills fields by name, so renaming a field changes which JSON value
        /// populates it.
        /// </summary>
        [Serializable]
        public class PageSettings
        {
            public bool UseWindowsAutenth;
            public string UserName;
            public string UserPassword;
            public string DatabaseName;
            public string DatabaseStr;
            public string TableName;
        }

        /// <summary>
        /// Static, so one instance is shared by every request and every user of the application;
        /// entries are told apart by the logged user name and a database name passed on each call.
        /// </summary>
        static SQLQueryHistoryList SqlHistory = new SQLQueryHistoryList();
        /// <summary>
        /// Static and overwritten by each "Databases" drop-down request, so concurrent requests
        /// share and replace the same value.
        /// </summary>
        static string ConfigConnectionString;

        protected System.Web.UI.ScriptManagerProxy ScriptManagerProxy1;
        protected System.Web.UI.UpdatePanel UpdatePanelConfiguration;
        protected System.Web.UI.WebControls.Label labelUser;
        protected AjaxControlToolkit.CollapsiblePanelExtender cpeDemo;
        protected System.Web.UI.WebControls.Panel LoginPanel;
        protected System.Web.UI.WebControls.Table Table1;
        protected System.Web.UI.WebControls.CheckBox checkWindowsAutentification;
        protected System.Web.UI.WebControls.TextBox tbSqlUserName;
        protected System.Web.UI.WebControls.TextBox tbSqlUserPassword;
        protected System.Web.UI.WebControls.DropDownList ddlDatabases;
        protected System.Web.UI.WebControls.LinkButton lbConnectionSettings;
        protected System.Web.UI.WebControls.Table Table2;
        protected System.Web.UI.WebControls.DropDownList ddlExistingTables;
        protected System.Web.UI.WebControls.Label labelExistingTablesError;
        protected System.Web.UI.WebControls.DropDownList ddlHistory;
        protected System.Web.UI.WebControls.Label labelHistoryError;
        protected System.Web.UI.WebControls.TextBox tbHistoryName;
        protected AjaxControlToolkit.CascadingDropDown CascadingDropDown1;
        protected AjaxControlToolkit.CascadingDropDown CascadingDropDown2;
        protected AjaxControlToolkit.CascadingDropDown CascadingDropDown3;
        protected System.Web.UI.WebControls.TextBox tbSqlQuery;
        protected System.Web.UI.WebControls.Button buttonSaveToHistory;
        protected System.Web.UI.WebControls.Button buttonQuery;
        protected System.Web.UI.WebControls.Panel PanelForGrid;
        protected System.Web.UI.UpdatePanel UpdatePanel1;
        protected System.Web.UI.WebControls.Literal literalSQLError;
        protected System.Web.UI.WebControls.GridView TableGridView;
        protected System.Web.UI.Timer Timer1;
        protected System.Web.UI.UpdatePanel UpdatePanel2;
        protected System.Web.UI.WebControls.Button launcherExport;
        protected System.Web.UI.WebControls.LinkButton buttonExportWord;
        protected System.Web.UI.WebControls.LinkButton buttonExportExcel;
        protected System.Web.UI.WebControls.LinkButton LinkButtonPDF;
        protected System.Web.UI.WebControls.LinkButton LinkButtonPDFA4;
        protected System.Web.UI.WebControls.LinkButton LinkButtonPDFA4Landscape;
        protected System.Web.UI.WebControls.LinkButton LinkButtonPDFA3;
        protected System.Web.UI.WebControls.LinkButton LinkButtonPDFA2;
        protected System.Web.UI.WebControls.LinkButton buttonExportCSV;
        protected System.Web.UI.WebControls.LinkButton buttonExportCSVComma;
        protected System.Web.UI.WebControls.LinkButton buttonExportCSVTabs;
        protected System.Web.UI.WebControls.LinkButton buttonExportCSVSpace;
        protected System.Web.UI.UpdatePanel UpdatePanel3;
        protected System.Web.UI.WebControls.CheckBox WrapCheckbox;
        protected System.Web.UI.WebControls.TextBox tbPageSize;
        protected AjaxControlToolkit.FilteredTextBoxExtender FilteredTextBoxExtender2;
        protected System.Web.UI.WebControls.TextBox UpdateInterval;
        protected AjaxControlToolkit.FilteredTextBoxExtender FilteredTextBoxExtender1;

        /// <summary>
        /// Pairs a control with its tooltip text so SetTooltips can assign them all in one loop.
        /// </summary>
        protected class ToolTipMapElement
        {
            public ToolTipMapElement(WebControl control, string toolTip)
            {
                Control = control;
                ToolTip = toolTip;
            }
            public WebControl Control { get; set; }
            public string ToolTip { get; set; }
        }

        /// <summary>
        /// Instance field, so it is rebuilt with 60000 ms on every request; the interval that
        /// survives postbacks lives in Timer1.Interval and the UpdateInterval text, not here.
        /// </summary>
        int nUpdateRate = (60 * 1000);
 
        /// <summary>
        /// On the first request, binding a null source leaves the grid empty so SetVisibility hides
        /// it and disables the timer until a query succeeds.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {

            if(!IsPostBack)
            {
                nUpdateRate = (60 * 1000);
                UpdateInterval.Text = nUpdateRate.ToString();
                Timer1.Interval = nUpdateRate;

                TableGridView.DataSource = null;
                TableGridView.DataBind();

                SetVisibility();
                SetTooltips();
            }

            // Export buttons must cause full postbacks because their handlers write a file into
            // Response, which a partial UpdatePanel postback cannot deliver; registration is per
            // request, so it runs on every load, not only the first.
            ScriptManager.GetCurrent(this.Page).RegisterPostBackControl(buttonExportWord);
            ScriptManager.GetCurrent(this.Page).RegisterPostBackControl(buttonExportExcel);
            ScriptManager.GetCurrent(this.Page).RegisterPostBackControl(LinkButtonPDF);
            ScriptManager.GetCurrent(this.Page).RegisterPostBackControl(LinkButtonPDFA4);
            ScriptManager.GetCurrent(this.Page).RegisterPostBackControl(LinkButtonPDFA4Landscape);
            ScriptManager.GetCurrent(this.Page).RegisterPostBackControl(LinkButtonPDFA3);
            ScriptManager.GetCurrent(this.Page).RegisterPostBackControl(LinkButtonPDFA2);
            ScriptManager.GetCurrent(this.Page).RegisterPostBackControl(buttonExportCSV);
            ScriptManager.GetCurrent(this.Page).RegisterPostBackControl(buttonExportCSVComma);
            ScriptManager.GetCurrent(this.Page).RegisterPostBackControl(buttonExportCSVTabs);
            ScriptManager.GetCurrent(this.Page).RegisterPostBackControl(buttonExportCSVSpace);
        }

        protected void Page_Init(object sender, EventArgs e)
        {
            // Response.Redirect with one argument ends the request, so nothing after this runs for
            // anonymous users.
            if (!Accounts.IsLogged())
                Response.Redirect("~/Account/Login.aspx?ReturnUrl=~/Auth/DBTables.aspx");
        }

        protected override void OnPreRender(EventArgs e)
        {
            // Hack - to avoid repopulate textbox in jscript after refresh
            tbSqlUserPassword.Attributes.Add("value", tbSqlUserPassword.Text);
            // Keeping the box filled matters because GetDataView and both cache-key methods read
            // tbSqlUserPassword.Text on every postback; an empty box would yield a different
            // connection key.
            base.OnPreRender(e);
        }

        #region Grid

        /// <summary>
        /// Toggles only when the same column is clicked again: first click on "Name" gives ASC,
        /// second gives DESC, third gives ASC again because the stored direction is then DESC;
        /// clicking "Id" afterwards starts at ASC. The choice is saved in ViewState, where
        /// TableGridView_RowDataBound reads the sorted column.
        /// </summary>
        private string GetSortDirection(string column)
        {
            string sortDirection = "ASC";

            string sortExpression = ViewState["SortExpression"] as string;

            if (sortExpression != null)
            {
                // Check if the same column is being sorted.
                // Otherwise, the default value can be returned.
                if (sortExpression == column)
                {
                    string lastDirection = ViewState["SortDirection"] as string;
                    if ((lastDirection != null) && (lastDirection == "ASC"))
                    {
                        sortDirection = "DESC";
                    }
                }
            }

            // Save new values in ViewState.
            ViewState["SortDirection"] = sortDirection;
            ViewState["SortExpression"] = column;

            return sortDirection;
        }

        /// <summary>
        /// Data rows get a 1-pixel cell border; the header row marks the currently sorted column in
        /// italics; footers are left unchanged.
        /// </summary>
        protected void TableGridView_RowDataBound(Object sender, GridViewRowEventArgs e)
        {
            switch (e.Row.RowType)
            {
                case DataControlRowType.DataRow:
                    {
                        foreach (TableCell tc in e.Row.Cells)
                        {
                            tc.BorderWidth = Unit.Pixel(1);
                        }
                    }

                    break;

                case DataControlRowType.Header:
                    {
                        string sortExpression = ViewState["SortExpression"] as string;
                        // Before the first sort no expression is stored, so no header is marked.
                        if (string.IsNullOrEmpty(sortExpression))
                            break;

                        foreach (TableCell tc in e.Row.Cells)
                        {
                            if (tc.HasControls())
                            {
                                // Sortable header cells hold their sort LinkButton as the first
                                // child control; its CommandArgument is the column's sort
                                // expression, compared with the one GetSortDirection saved.
                                LinkButton lb = (LinkButton)tc.Controls[0];
                                if(lb != null)
                                {
                                    if(sortExpression == lb.CommandArgument)
                                        lb.Font.Italic = true;
                                }
                            }
                        }
                    }

                    break;

                case DataControlRowType.Footer:
                    break;
            }
        }

        /// <summary>
        /// Pages through the cached result rather than re-running the query; GetDataView(false)
        /// returns null only when no query has succeeded yet or the reload fails.
        /// </summary>
        protected void TableGridView_PageIndexChanging(Object sender, GridViewPageEventArgs e)
        {
            DataView dv = GetDataView(false);
            if(dv != null)
            {
                TableGridView.DataSource = dv;

                TableGridView.PageIndex = e.NewPageIndex;
                TableGridView.DataBind();
            }
            else
            {
                // No DataBind follows, so the old rows stay in the control; SetVisibility then
                // hides the grid and stops the timer because the source is null.
                TableGridView.DataSource = null;
            }

            SetVisibility();
        }

        /// <summary>
        /// The sort is set on the DataView object held in the Cache, so it persists there and
        /// Timer1_Tick can read it back before a refresh.
        /// </summary>
        protected void TableGridView_Sorting(Object sender, GridViewSortEventArgs e)
        {
            try
            {
                DataView dv = GetDataView(false);
                if (dv != null)
                {
                    // DataView.Sort takes "column direction", e.g. "Name DESC"; an unknown column
                    // throws and the message is shown through SetSqlError.
                    dv.Sort = e.SortExpression + " " + GetSortDirection(e.SortExpression);

                    TableGridView.DataSource =  dv;
                    TableGridView.DataBind();
                }
                else
                {
                    TableGridView.DataSource = null;
                }

                SetVisibility();
            }
            catch(Exception exc)
            {
                SetSqlError(exc.Message);
            }
        }

        #endregion

        /// <summary>
        /// With bRequery false the cached view is reused, but if the cache entry has expired the
        /// method falls through and runs the query again; it returns null only when ViewState holds
        /// no key with bRequery false, or when any step throws.
        /// </summary>
        protected DataView GetDataView(bool bRequery)
        {
            DataView dv = null;
            WindowsImpersonationContext impersonationContext = null;

            try
            {
                if(!bRequery)
                {
                    if(ViewState["CacheKey_DataView"] == null)
                        return null;

                    // Key is the prefix, the user name and the hash from GetCacheKeyDataView saved
                    // after the last successful query, so users never share another user's entry.
                    dv = (DataView)Cache["DBTables_DataView" + User.Identity.Name + ViewState["CacheKey_DataView"].ToString()];
                }

                if(dv == null)
                {
                    // The query runs under the request user's Windows identity; a non-Windows
                    // identity raises an error that the catch turns into a message. The
                    // impersonation is undone after the try/catch, so it also ends when the query
                    // fails.
                    if(checkWindowsAutentification.Checked)
                    {
                        WindowsIdentity winid = HttpContext.Current.User.Identity as WindowsIdentity;
                        if(winid == null)
                            throw new Exception("Can't get windows identity.");

                        impersonationContext = winid.Impersonate();
                    }

                    double DataRefreshRateMs = Convert.ToDouble(UpdateInterval.Text);
                    DataRefreshRateMs *= 2;
                    if(DataRefreshRateMs > 1800000)
                        DataRefreshRateMs = 1800000;
                    else if(DataRefreshRateMs < 2000)
                        DataRefreshRateMs = 2000;

                    DbConnection cn = null;

                    string strCacheKeyConnection = "";

                    {
                        // Any change of database, authentication mode, user or password gives a
                        // different key and so a separate cached connection.
                        strCacheKeyConnection = GetCacheKeyConnection();

                        cn = Cache["DBTables_DataConnection" + User.Identity.Name + strCacheKeyConnection] as DbConnection;
                    }

                    if(cn == null)
                    {
                        // A new connection is opened and cached with a sliding expiration;
                        // RemovedConnectionCallback closes it when the entry leaves the cache.
                        cn = OPCProjectConfig.CreateConnection(ddlDatabases.SelectedValue, checkWindowsAutentification.Checked, tbSqlUserName.Text, tbSqlUserPassword.Text);

                        cn.Open();

                        Cache.Insert("DBTables_DataConnection" + User.Identity.Name + strCacheKeyConnection, cn, null, System.Web.Caching.Cache.NoAbsoluteExpiration,
                            TimeSpan.FromMilliseconds(DataRefreshRateMs), CacheItemPriority.Normal, RemovedConnectionCallback);
                    }
                    else
                    {
                        // A cached connection may have been closed since it was stored, so it is
                        // reopened before use.
                        if(cn.State != System.Data.ConnectionState.Open)
                        {
                            cn.Open();
                        }
                    }

                    DbCommand cm = cn.CreateCommand();

                    // The user's text is executed as typed; any statement the connection permits
                    // runs here.
                    cm.CommandText = tbSqlQuery.Text;
                    cm.CommandType = CommandType.Text;

                    DbDataReader dr = cm.ExecuteReader();

                    DataTable dt = new DataTable();
                    // The using blocks dispose the reader and command once Load has copied every
                    // row into dt.
                    using (cm)
                    using (dr)
                        dt.Load(dr);

                    // Each requery builds a new table whose DefaultView has no sort, which is why
                    // Timer1_Tick restores the previous sort.
                    dv = dt.DefaultView;

                    string strCacheKeyDataView = GetCacheKeyDataView();

                    // Only the rows stay on the server; ViewState carries just the hash, which
                    // later postbacks use to find this entry.
                    Cache.Insert("DBTables_DataView" + User.Identity.Name + strCacheKeyDataView, dv, null, System.Web.Caching.Cache.NoAbsoluteExpiration,
                        TimeSpan.FromMilliseconds(DataRefreshRateMs), CacheItemPriority.Normal, RemovedDataViewCallback);

                    ViewState["CacheKey_DataView"] = strCacheKeyDataView;
                }

                SetSqlError(null);
            }
            catch (Exception exc)
            {
                // Clearing the key makes later non-requery calls and timer ticks return early, so
                // the grid hides instead of showing stale rows.
                ViewState["CacheKey_DataView"] = null;

                SetSqlError(exc.Message);
            }


            if (impersonationContext != null)
                impersonationContext.Undo();

            return dv;
        }

        /// <summary>
        /// Fires when the entry expires, is removed, or is replaced by an Insert with the same key;
        /// exceptions are swallowed because nothing outside the cache awaits this call.
        /// </summary>
        public void RemovedConnectionCallback(String key, Object obj, CacheItemRemovedReason reason)
        {
            try
            {
                DbConnection cn = (DbConnection)obj;
                if(cn.State == System.Data.ConnectionState.Open)
                    cn.Close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Disposes the evicted view; like the connection callback, it ignores any exception.
        /// </summary>
        public void RemovedDataViewCallback(String key, Object obj, CacheItemRemovedReason reason)
        {
            try
            {
                DataView dv = (DataView)obj;
                if(dv != null)
                    dv.Dispose();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Uses the hash of the full connection string, credentials included, as the key suffix;
        /// string hashes are only consistent within the running process, which matches the
        /// in-memory Cache they index.
        /// </summary>
        protected string GetCacheKeyConnection()
        {
            string CacheKeyConnection = "";
            CacheKeyConnection += OPCProjectConfig.GetFullConnectionString(ddlDatabases.SelectedValue, checkWindowsAutentification.Checked, tbSqlUserName.Text, tbSqlUserPassword.Text).GetHashCode().ToString();
            return CacheKeyConnection;
        }

        /// <summary>
        /// Hashes the connection string plus the query text, so the same user running the same
        /// query on the same connection, for example from two browser tabs, shares one cached view
        /// and its sort.
        /// </summary>
        protected string GetCacheKeyDataView()
        {
            string CacheKeyDataView = "";

            CacheKeyDataView += OPCProjectConfig.GetFullConnectionString(ddlDatabases.SelectedValue, checkWindowsAutentification.Checked, tbSqlUserName.Text, tbSqlUserPassword.Text);
            CacheKeyDataView += tbSqlQuery.Text;
            CacheKeyDataView.Trim();

            return (CacheKeyDataView.GetHashCode().ToString());
        }

        /// <summary>
        /// Always re-runs the query, replacing the cached view and the ViewState key with ones for
        /// the current text and settings.
        /// </summary>
        protected void buttonQuery_Click(object sender, EventArgs e)
        {
            try
            {
                DataView dv = GetDataView(true);
                if(dv != null)
                {
                    TableGridView.DataSource = dv;
                    TableGridView.DataBind();
                }
                else
                {
                    TableGridView.DataSource = null;
                }

                SetVisibility();
            }
            catch(Exception exc)
            {
                SetSqlError(exc.Message);
            }

        }

        /// <summary>
        /// Static page method called from client script; it returns a SELECT listing every column
        /// of the table, e.g. "SELECT [AccessID], [QualityTime] FROM [TagData]", or an empty string
        /// when the database or table is missing or the columns cannot be read.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public static string GetSelect(string DatabaseStr, string TableName, bool UseWindowsAutenth, string UserName, string UserPassword)
        {
            if (string.IsNullOrEmpty(DatabaseStr) || string.IsNullOrEmpty(TableName))
                return "";

            DataTable dt = null;

            string strSelect = "";

            string strBeginDelimiter = "[";
            string strEndDelimiter = "]";

            //e.g. SELECT [AccessID], [QualityTime] FROM [TagData] 

            string strAddQuotes = WebConfigurationManager.AppSettings["DBTablesAddQuotes"];
            // Setting the appSettings key DBTablesAddQuotes to "false" (any case) drops all
            // identifier delimiters.
            if(!string.IsNullOrEmpty(strAddQuotes) && strAddQuotes.ToLower() == "false")
            {
                strBeginDelimiter = "";
                strEndDelimiter = "";
            }
            else
            {
                DatabaseStr.ToLower();

                // The connection string is parsed with the OleDb builder only to read its
                // Provider; a provider name matching the check below switches to backquote
                // delimiters, any other keeps square brackets.
                OleDbConnectionStringBuilder builder = new OleDbConnectionStringBuilder();
                builder.ConnectionString = DatabaseStr;

                string strProvider = builder.Provider;

                if (!string.IsNullOrEmpty(strProvider))
                {
                    strProvider = strProvider.ToLower();
                    if (strProvider.Contains("mysql"))
                    {
                        strBeginDelimiter = "`";
                        strEndDelimiter = "`";
                    }
                }
            }
            

            try
            {
                // Any failure reading the column list leaves dt null, so the method returns an
                // empty string rather than an error.
                dt = OPCProjectConfig.GetColumnsForTable(DatabaseStr, TableName, UseWindowsAutenth, UserName, UserPassword);
            }
            catch
            {
                dt = null;
            }

            if (dt != null)
            {
                strSelect = "SELECT ";

                bool bFirst = true;
                // Each row supplies one name from its COLUMN_NAME field; a table with no rows
                // yields "SELECT  FROM [T]".
                foreach (DataRow dr in dt.Rows)
                {
                    if (!bFirst)
                    {
                        strSelect += ", ";
                    }
                     strSelect +=  strBeginDelimiter + dr["COLUMN_NAME"].ToString() + strEndDelimiter;

                     bFirst = false;
                }

                strSelect += " FROM " + strBeginDelimiter + TableName + strEndDelimiter;

            }

            return strSelect;
        }

        /// <summary>
        /// Serves the AjaxControlToolkit cascading drop-downs; category selects which list to
        /// build, and knownCategoryValues carries the parent selection.
        /// </summary>
        [ScriptMethod]
        [WebMethod]
        public static CascadingDropDownNameValue[] GetDropDownContentsPageMethod(
        string knownCategoryValues,
        string category,
        string contextKey)
        {
            System.Collections.Generic.List<CascadingDropDownNameValue> values =
                new System.Collections.Generic.List<CascadingDropDownNameValue>();
            try
            {
                DataTable dtDatabases;
                PageSettings DbSettings = null;

                switch (category)
                {
                    case "Databases":

                        // Reads the configured databases from the configuration database, listing
                        // only rows whose ProviderID is 0; each entry shows its name and carries
                        // the connection string as returned by GetConnectionStringWithoutUser.
                        SqlDataSource sql = new SqlDataSource();

                        ConfigConnectionString = OPCProjectConfig.GetConfigurationConnectionString();
                        if (string.IsNullOrEmpty(ConfigConnectionString))
                            throw new Exception("No databases.");

                        sql.ConnectionString = ConfigConnectionString;
                        sql.ProviderName = OPCProjectConfig.GetProviderNameFromConnectionString(ConfigConnectionString);
                        sql.SelectCommand = "SELECT * FROM [Databases] WHERE [ProviderID] = 0";

                        dtDatabases = ((DataView)sql.Select(DataSourceSelectArguments.Empty)).ToTable();
                        foreach (DataRow row in dtDatabases.Rows)
                        {
                            values.Add(new CascadingDropDownNameValue(row["Name"].ToString(), OPCProjectConfig.GetConnectionStringWithoutUser(row["ConnectionString"].ToString())));
                        }

                        break;

                    case "Tables":

                        DataTable dtTables;

                        string DatabaseStr = knownCategoryValues;
                        // Strips the 10-character "Databases:" prefix so only the parent
                        // drop-down's value is left.
                        if (DatabaseStr.StartsWith("Databases:"))
                            DatabaseStr = DatabaseStr.Remove(0, 10);
                        if (string.IsNullOrEmpty(DatabaseStr))
                            throw new Exception("No databases.");

                        //get page settings if client exist
                        //contextKey is serialize string
                        if (!string.IsNullOrEmpty(contextKey))
                        {
                            JavaScriptSerializer serializer = new JavaScriptSerializer();
                            DbSettings = serializer.Deserialize<PageSettings>(contextKey);
                        }


                        // Without client settings the tables are requested with Windows
                        // authentication and no user name or password.
                        if(DbSettings != null)
                            dtTables = OPCProjectConfig.GetTables(DatabaseStr, DbSettings.UseWindowsAutenth, DbSettings.UserName, DbSettings.UserPassword);
                        else
                            dtTables = OPCProjectConfig.GetTables(DatabaseStr, true, null, null);
                
                        if (dtTables != null)
                        {
                            foreach (DataRow row in dtTables.Rows)
                            {
                                values.Add(new CascadingDropDownNameValue(row["TABLE_NAME"].ToString(), row["TABLE_NAME"].ToString()));
                            }
                        }
                        break;

                    case "History":

                        string strDatabaseStr = knownCategoryValues;
                        if (strDatabaseStr.StartsWith("Databases:"))
                            strDatabaseStr = strDatabaseStr.Remove(0, 10);
                        if (string.IsNullOrEmpty(strDatabaseStr))
                            throw new Exception("No databases.");

                        //get page settings if client exist
                        //contextKey is serialize string
                        if (!string.IsNullOrEmpty(contextKey))
                        {
                            JavaScriptSerializer serializerHystory = new JavaScriptSerializer();
                            DbSettings = serializerHystory.Deserialize<PageSettings>(contextKey);
                        }

                        // History needs the client's DatabaseName, so without a contextKey this
                        // branch returns an empty list.
                        if (DbSettings == null)
                            break;
                        CascadingDropDownNameValue[] arrayHistory = SqlHistory.GetHistoryArray(Accounts.GetLoggedUserName(), DbSettings.DatabaseName);
                        return arrayHistory;

                    default:
                        break;
                }
            }
            catch (Exception exc)
            {
                // Any failure becomes a single entry whose text is the error message, with an
                // empty value and true as the third argument.
                values.Add(new CascadingDropDownNameValue(exc.Message, "", true));
            }

            return values.ToArray();
        }

        /// <summary>
        /// The grid shows and the timer runs only while a data source is set, so auto-refresh stops
        /// whenever a query fails or nothing has run.
        /// </summary>
        protected void SetVisibility()
        {
            bool bVisible = (TableGridView.DataSource != null);
            TableGridView.Visible = bVisible;

            Timer1.Enabled = bVisible;
        }
 
        /// <summary>
        /// Null or empty clears and hides the message; otherwise the text is written into the
        /// Literal as-is, after a line break.
        /// </summary>
        protected void SetSqlError(string ErrorMsg)
        {
            if(string.IsNullOrEmpty(ErrorMsg))
            {
                literalSQLError.Text = "";
                literalSQLError.Visible = false;
            }
            else
            {
                literalSQLError.Text = "<br />" + ErrorMsg;
                literalSQLError.Visible = true;
            }
        }

 
        /// <summary>
        /// Whitespace-only query text removes the history entry chosen in ddlHistory; any other
        /// text is saved under the name in tbHistoryName. Both use the database's display text, not
        /// its connection string.
        /// </summary>
        protected void buttonSaveToHistory_Click(object sender, EventArgs e)
        {
            if(tbSqlQuery.Text.Trim().Length == 0)
                SqlHistory.RemoveHistory(Accounts.GetLoggedUserName(), ddlDatabases.SelectedItem.Text, ddlHistory.SelectedItem.Text);
            else
                SqlHistory.AddHistory(Accounts.GetLoggedUserName(), ddlDatabases.SelectedItem.Text, tbHistoryName.Text, tbSqlQuery.Text);
        }

        /// <summary>
        /// Returns at once until a query has succeeded, so ticks before the first query or after a
        /// failure do nothing.
        /// </summary>
        protected void Timer1_Tick(object sender, EventArgs e)
        {
            if (ViewState["CacheKey_DataView"] == null)
            {
                return; //extract from cache only if data view exist
            }

            string strSort = null;

            // Reads the sort from the cached view before requerying, because the new view starts
            // unsorted; if the entry has already expired, the sort is lost.
            DataView dvOrg = (DataView)Cache["DBTables_DataView" + User.Identity.Name + ViewState["CacheKey_DataView"].ToString()];
            if(dvOrg != null)
            {
                strSort = dvOrg.Sort;
            }

            // Every tick re-runs the query and replaces the cached view, so the grid shows current
            // data at the chosen interval.
            DataView dv = GetDataView(true);
            if(dv != null)
            {
                if (!string.IsNullOrEmpty(strSort))
                    dv.Sort = strSort;

                TableGridView.DataSource = dv;
                TableGridView.DataBind();
            }
            else
            {
                TableGridView.DataSource = null;
            }

            SetVisibility();
        }

        /// <summary>
        /// Keeps the timer between 500 ms and one hour: "abc" or an out-of-range number like
        /// "99999999999" keeps the current Timer1.Interval, "100" becomes 500, "7200000" becomes
        /// 3600000.
        /// </summary>
        protected void UpdateInterval_TextChanged(object sender, EventArgs e)
        {
            if (!int.TryParse(UpdateInterval.Text, out nUpdateRate))
            {
                nUpdateRate = Timer1.Interval;
                UpdateInterval.Text = nUpdateRate.ToString();
            }
            if (nUpdateRate < 500)  // 500 ms
            {
                nUpdateRate = 500;
                UpdateInterval.Text = nUpdateRate.ToString();
            }
            else
            if (nUpdateRate > 3600000)  // 1 hour
            {
                nUpdateRate = 3600000;
                UpdateInterval.Text = nUpdateRate.ToString();
            }

            Timer1.Interval = nUpdateRate;
        }

        /// <summary>
        /// Keeps the page size between 5 and 100 rows; text that does not parse keeps the grid's
        /// current size, then the cached result is rebound with the new size.
        /// </summary>
        protected void tbPageSize_TextChanged(object sender, EventArgs e)
        {
            int nPageSize;
            if (!int.TryParse(tbPageSize.Text, out nPageSize))
            {
                nPageSize = TableGridView.PageSize;
                tbPageSize.Text = nPageSize.ToString();
            }
            if (nPageSize < 5)
            {
                nPageSize = 5;
                tbPageSize.Text = nPageSize.ToString();
            }
            else
            if (nPageSize > 100)
            {
                nPageSize = 100;
                tbPageSize.Text = nPageSize.ToString();
            }

            TableGridView.PageSize = nPageSize;

            DataView dv = GetDataView(false);

            TableGridView.DataSource = dv;
            TableGridView.DataBind();

            SetVisibility();
        }
 
        /// <summary>
        /// Runs only on the first request; WebControl.ToolTip is kept in ViewState, so the texts
        /// survive later postbacks.
        /// </summary>
        protected void SetTooltips()
        {
            List<ToolTipMapElement> lToolTip = new List<ToolTipMapElement>();

            lToolTip.Add(new ToolTipMapElement(checkWindowsAutentification, "Uncheck this in case that you want use database authentication."));

            lToolTip.Add(new ToolTipMapElement(tbSqlUserName, "User name in database."));

            lToolTip.Add(new ToolTipMapElement(tbSqlUserPassword, "Password  for user."));

            lToolTip.Add(new ToolTipMapElement(lbConnectionSettings, "Click here in case that you need change access rights to the database."));

            lToolTip.Add(new ToolTipMapElement(ddlDatabases, "Databases that are defined in the configuration of OpcDbGateway."));

            lToolTip.Add(new ToolTipMapElement(ddlExistingTables, "Fill select with all columns in the table."));

            lToolTip.Add(new ToolTipMapElement(ddlHistory, "Fill select from saved history."));
            lToolTip.Add(new ToolTipMapElement(tbSqlQuery, "Edit query or remove content to delete history."));

            lToolTip.Add(new ToolTipMapElement(buttonSaveToHistory, "To save modified select to the history."));

            lToolTip.Add(new ToolTipMapElement(buttonQuery, "Make query to the database."));

            lToolTip.Add(new ToolTipMapElement(launcherExport, "Export the table content as doc, xls, pdf or csv file."));

            lToolTip.Add(new ToolTipMapElement(WrapCheckbox, "Uncheck Wrap text to keep a column width."));
            lToolTip.Add(new ToolTipMapElement(tbPageSize, "Choose number of lines to display in the view."));
            lToolTip.Add(new ToolTipMapElement(UpdateInterval, "Refresh period of the view."));

            foreach(ToolTipMapElement toolTip in lToolTip)
            {
                toolTip.Control.ToolTip = toolTip.ToolTip;
            }

            lToolTip.Clear();
        }

        /// <summary>
        /// Each export reuses the cached result without re-querying and returns with no output when
        /// no query has succeeded; ExportToFile is disposed after it has written the response.
        /// </summary>
        protected void buttonExportWord_Click(object sender, EventArgs e)
        {
            DataView dv = GetDataView(false);
            if (dv == null)
                return;
            using (ExportToFile exportStrTable = new ExportToFile(dv.Table))
            {
                exportStrTable.SetResponseToWord(Response);
            }
        }

        protected void buttonExportExcel_Click(object sender, EventArgs e)
        {
            DataView dv = GetDataView(false);
            if (dv == null)
                return;
            using (ExportToFile exportStrTable = new ExportToFile(dv.Table))
            {
                exportStrTable.SetResponseToExcel(Response);
            }
        }

        protected void buttonExportCSVComma_Click(object sender, EventArgs e)
        {
            DataView dv = GetDataView(false);
            if (dv == null)
                return;
            using (ExportToFile exportStrTable = new ExportToFile(dv.Table))
            {
                exportStrTable.SetResponseToCSV(Response, ',');
            }
        }

        protected void buttonExportCSVTabs_Click(object sender, EventArgs e)
        {
            DataView dv = GetDataView(false);
            if (dv == null)
                return;
            using (ExportToFile exportStrTable = new ExportToFile(dv.Table))
            {
                exportStrTable.SetResponseToCSV(Response, '\t');
            }
        }


        protected void buttonExportCSVSpace_Click(object sender, EventArgs e)
        {
            DataView dv = GetDataView(false);
            if (dv == null)
                return;
            using (ExportToFile exportStrTable = new ExportToFile(dv.Table))
            {
                exportStrTable.SetResponseToCSV(Response, ' ');
            }
        }

        protected void LinkButtonPDFA4_Click(object sender, EventArgs e)
        {
            DataView dv = GetDataView(false);
            if (dv == null)
                return;
            using (ExportToFile exportStrTable = new ExportToFile(dv.Table))
            {
                // Passes the iTextSharp page size; A4.Rotate() in the landscape handler swaps
                // width and height.
                exportStrTable.SetResponseToPDF(Response, iTextSharp.text.PageSize.A4);
            }
        }

        protected void LinkButtonPDFA4Landscape_Click(object sender, EventArgs e)
        {
            DataView dv = GetDataView(false);
            if (dv == null)
                return;
            using (ExportToFile exportStrTable = new ExportToFile(dv.Table))
            {
                exportStrTable.SetResponseToPDF(Response, iTextSharp.text.PageSize.A4.Rotate());
            }
        }

        protected void LinkButtonPDFA3_Click(object sender, EventArgs e)
        {
            DataView dv = GetDataView(false);
            if (dv == null)
                return;
            using (ExportToFile exportStrTable = new ExportToFile(dv.Table))
            {
                exportStrTable.SetResponseToPDF(Response, iTextSharp.text.PageSize.A3);
            }
        }

        protected void LinkButtonPDFA2_Click(object sender, EventArgs e)
        {
            DataView dv = GetDataView(false);
            if (dv == null)
                return;
            using (ExportToFile exportStrTable = new ExportToFile(dv.Table))
            {
                exportStrTable.SetResponseToPDF(Response, iTextSharp.text.PageSize.A2);
            }
        }
 
    }

}
