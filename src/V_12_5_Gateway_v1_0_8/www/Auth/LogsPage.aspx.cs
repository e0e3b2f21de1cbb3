/*
 * Shows a gateway log file from the LOG folder that OPCProjectConfig.GetLogPath resolves. The
 * folder's files fill a drop-down, newest first. The selected file is parsed into GatewayLogRecord
 * items kept in Session["LogItems"]. Sorting, paging and page-size changes rebind the grid from
 * that session list. The sort column and direction live in ViewState, so loading another file
 * keeps the current sort.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.IO;
using System.Globalization;
using System.Web.Configuration;
using SYRALIX.App_Code;

namespace SYRALIX.Auth
{
    public partial class LogsPage : System.Web.UI.Page
    {
        /// <summary>
        /// Resolved once per application domain when the page type is first used. A null result
        /// makes CreateFileList fail quietly with no files, and a changed root folder is seen only
        /// after a restart.
        /// </summary>
        static private string logPath = OPCProjectConfig.GetLogPath();
        static private string TimeFormatString = WebConfigurationManager.AppSettings["TimeFormat"];

        protected void Page_Init(object sender, EventArgs e)
        {
            if (!Accounts.IsLogged())
            {
                Response.Redirect("~/Account/Login.aspx?ReturnUrl=~/Auth/LogsPage.aspx");
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                // Nr descending puts the last record of the file first.
                ViewState["SortExpression"] = "Nr";
                ViewState["SortDirection"] = "DESC";

                CreateFileList();
            }
        }

        protected void CreateFileList()
        {
            try
            {
                var dir = new DirectoryInfo(logPath);
                // Newest CreationTime comes first, and index 0 is then loaded by calling the
                // change handler directly. An empty folder binds an empty list and loads nothing.
                var files = dir.GetFiles().OrderByDescending(p => p.CreationTime).ToArray();
                ddlFiles.DataSource = files;
                ddlFiles.DataBind();
                if (files.Length >= 1)
                {
                    ddlFiles.SelectedIndex = 0;
                    ddlFiles_SelectedIndexChanged(null, null);
                }
            }
            catch (Exception x)
            {
                Console.Write(x.Message);
            }
        }

        /// <summary>
        /// FileShare.ReadWrite lets the file be read while another process still writes it.
        /// Separator lines of 79 dashes count sections: lines after the second separator form the
        /// description, and lines after the third are records. Text after any further separator is
        /// ignored.
        /// </summary>
        protected void ddlFiles_SelectedIndexChanged(object sender, EventArgs e)
        {
            literalFileDescription.InnerText = "";

            var items = new List<GatewayLogRecord>();
            using (var fs = new FileStream(logPath + ddlFiles.SelectedValue, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (var sr = new StreamReader(fs))
                {
                    int Nr = 0;
                    int state = 0;
                    var sLine = sr.ReadLine();

                    while (sLine != null)
                    {
                        if (sLine == "-------------------------------------------------------------------------------")
                        {
                            state++;
                        }
                        else if (state == 2)
                        {
                            literalFileDescription.InnerText += sLine + "\r\n";
                        }
                        else if (state == 3 && sLine.Trim().Length > 4)
                        {
                            // Record lines with 4 or fewer non-blank characters were skipped
                            // above. Each kept line gets the next Nr, starting at 0.
                            var gwItem = new GatewayLogRecord();
                            gwItem.Nr = Nr++;
                            bool isParsedOK = false;
                            // A type letter, a space, a 10-character date, a space and a
                            // 12-character time make 25 characters, so 26 requires at least one
                            // more character.
                            if (sLine.Length >= 26)
                            {
                                try
                                {
                                    // Splits into at most 4 parts: type, date, time and the rest
                                    // as the message, inner spaces included. Two spaces in a row
                                    // create an empty part, and the time parse then fails.
                                    var tabSequences = sLine.Split(new char[] { ' ' }, 4, StringSplitOptions.None);
                                    if (tabSequences.Length >= 3)
                                    {
                                        switch (tabSequences[0].Trim())
                                        {
                                            case "I":
                                                gwItem.Type = "Info";
                                                break;
                                            case "E":
                                                gwItem.Type = "Error";
                                                break;
                                            case "W":
                                                gwItem.Type = "Warning";
                                                break;
                                            default:
                                                gwItem.Type = "Unknown";
                                                break;
                                        }
                                        // Needs an exact yyyy-MM-dd HH:mm:ss.fff match. Any other
                                        // layout throws, the exception is swallowed, and the line
                                        // becomes an Unknown record holding the whole trimmed
                                        // text.
                                        gwItem.Time = DateTime.ParseExact(tabSequences[1] + " " + tabSequences[2], "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                                        if (tabSequences.Length == 4)
                                        {
                                            gwItem.Message = tabSequences[3].Trim();
                                        }
                                        isParsedOK = true;
                                    }
                                }
                                catch { }
                            }
                            if (!isParsedOK)
                            {
                                gwItem.Type = "Unknown";
                                gwItem.Message = sLine.Trim();
                            }

                            items.Add(gwItem);
                        }

                        sLine = sr.ReadLine();
                    }
                    sr.Close();
                }
                fs.Close();
            }

            // The list must be in the session before SortItems, which reads it from there and
            // replaces it with the sorted copy bound below.
            Session["LogItems"] = items;
            SortItems();

            gridViewLog.DataSource = Session["LogItems"];
            gridViewLog.DataBind();
        }

        protected void buttonRefresh_Click(object sender, EventArgs e)
        {
            CreateFileList();
        }

        /// <summary>
        /// Flips to descending only when the same column is clicked while it is ascending; every
        /// other case gives ascending. From the initial Nr DESC, clicking Nr gives ASC, clicking it
        /// again gives DESC, and clicking Time then gives ASC.
        /// </summary>
        private SortDirection ChangeSortDirection(string column)
        {
            SortDirection direction = SortDirection.Ascending;
            if (ViewState["SortExpression"] != null)
            {
                if ((string)ViewState["SortExpression"] == column)
                {
                    if (ViewState["SortDirection"] != null)
                    {
                        if ((string)ViewState["SortDirection"] == "ASC")
                        {
                            direction = SortDirection.Descending;
                        }
                    }
                }
            }

            ViewState["SortDirection"] = direction == SortDirection.Ascending ? "ASC" : "DESC";
            ViewState["SortExpression"] = column;

            return direction;
        }

        /// <summary>
        /// Reads each record's property by reflection, so the sort expression must be Nr, Type,
        /// Time or Message, and Session["LogItems"] must hold a list. A null direction counts as
        /// ascending.
        /// </summary>
        protected void SortItems()
        {
            var sortExpression = ViewState["SortExpression"] as string;
            if (!string.IsNullOrEmpty(sortExpression))
            {
                var sorted = Session["LogItems"] as List<GatewayLogRecord>;

                var sortingDirection = ViewState["SortDirection"] as string;
                if (sortingDirection == null || sortingDirection == "ASC")
                {
                    sorted = sorted.OrderBy(o => o.GetType().GetProperty(sortExpression).GetValue(o, null)).ToList();
                }
                else
                {
                    sorted = sorted.OrderByDescending(o => o.GetType().GetProperty(sortExpression).GetValue(o, null)).ToList();
                }

                Session["LogItems"] = sorted;
            }
        }

        protected void gridViewLog_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            try
            {
                switch (e.Row.RowType)
                {
                    case DataControlRowType.Header:
                        string sExpression = ViewState["SortExpression"] as string;
                        if (!string.IsNullOrEmpty(sExpression))
                        {
                            // Italicizes the header link whose CommandArgument matches the current
                            // sort. A header cell whose first control is not a LinkButton throws,
                            // and the catch below ends handling of that row.
                            foreach (TableCell cell in e.Row.Cells)
                            {
                                if (cell.HasControls())
                                {
                                    var Header_lb = (LinkButton)cell.Controls[0];

                                    if (Header_lb != null)
                                    {
                                        if (sExpression == Header_lb.CommandArgument)
                                        {
                                            Header_lb.Font.Italic = true;
                                        }
                                    }
                                }
                            }
                        }
                        break;

                    case DataControlRowType.DataRow:
                        if (e.Row.DataItemIndex >= 0)
                        {
                            var data = (GatewayLogRecord)e.Row.DataItem;
                            if (data.Type == "Error")
                            {
                                e.Row.ForeColor = System.Drawing.Color.Red;
                                e.Row.BackColor = System.Drawing.Color.MistyRose;
                            }
                            else if (data.Type == "Warning")
                            {
                                e.Row.ForeColor = System.Drawing.Color.DarkOrange;
                                e.Row.BackColor = System.Drawing.Color.WhiteSmoke;
                            }
                            // Overwrites the third cell with Time in the configured format;
                            // without a TimeFormat setting, the grid's own formatting stays.
                            if (!string.IsNullOrEmpty(TimeFormatString))
                            {
                                e.Row.Cells[2].Text = data.Time.ToString(TimeFormatString);
                            }
                        }
                        break;
                }
            }
            catch { }
        }

        protected void gridViewLog_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            // Rebinds from the session list, which is already in the current sort order.
            gridViewLog.PageIndex = e.NewPageIndex;
            gridViewLog.DataSource = Session["LogItems"];
            gridViewLog.DataBind();
        }

        protected void gridViewLog_Sorting(object sender, GridViewSortEventArgs e)
        {
            ChangeSortDirection(e.SortExpression);

            SortItems();
            gridViewLog.DataSource = Session["LogItems"];
            gridViewLog.DataBind();
        }

        /// <summary>
        /// Clamps the page size to the range 5 to 1000: 3 becomes 5, 2000 becomes 1000, and
        /// non-integer text reverts to the current size. The box is rewritten with the value
        /// actually used.
        /// </summary>
        protected void tbPageSize_TextChanged(object sender, EventArgs e)
        {
            int newValue;
            if (!int.TryParse(tbPageSize.Text, out newValue))
            {
                newValue = gridViewLog.PageSize;
                tbPageSize.Text = newValue.ToString();
            }
            if (newValue < 5)
            {
                newValue = 5;
                tbPageSize.Text = newValue.ToString();
            }
            else if (newValue > 1000)
            {
                newValue = 1000;
                tbPageSize.Text = newValue.ToString();
            }

            gridViewLog.PageSize = newValue;

            gridViewLog.DataSource = Session["LogItems"];
            gridViewLog.DataBind();
        }

        /// <summary>
        /// SortItems uses these property names as sort expressions, so renaming one breaks sorting
        /// on that column.
        /// </summary>
        protected class GatewayLogRecord
        {
            public int Nr { get; set; }
            public string Type { get; set; }
            public DateTime Time { get; set; }
            public string Message { get; set; }
        }
    }
}
