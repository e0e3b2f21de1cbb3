/*
 * Shows alarm rows from the alarm database in a grid that can be filtered, paged, sorted and
 * refreshed on a timer, and lets a user acknowledge alarms through the OPC gateway server.
 * Page_Init turns away visitors who are not logged in and points the three SQL data sources at the
 * configured connection, and Page_Load seeds the filter state on the first request. The status,
 * group and source-name filters and the chosen table ([AlarmStatus] or [AlarmStatusHistory]) are
 * kept in ViewState. Each event that changes them, along with the timer, paging and sorting,
 * rebuilds the select command through UpdateSelectCommand before the grid rebinds. Row binding
 * colors each alarm from its Color_ value and decides whether its acknowledge button is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;


namespace SYRALIX
{
    public partial class Alarms : System.Web.UI.Page
    {
        /// <summary>
        /// Set in Page_Init on each request and reused by GetAlarmIndexMap for its own data source.
        /// </summary>
        private string ProviderName;
        private string ConnectionString;

        /// <summary>
        /// The shared column list, ending in " FROM " so that a table name can be appended to
        /// complete the query.
        /// </summary>
        private string SelectCommandBase = "SELECT [ID]"
                                  + ", [Time_]"
                                  + ", [Message]"
                                  + ", [Status]"
                                  + ", [Priority]"
                                  + ", [Group_]"
                                  + ", [Deleted]"
                                  + ", [Comentar]"
                                  + ", [AlarmSourceName]"
                                  + ", [AlarmSourceID]"
                                  + ", [StatusInt]"
                                  + ", [Color_]"
                                  + " FROM ";
        /// <summary>
        /// Only a per-request copy. lbChangeSelectTable and the header binding overwrite it, and
        /// the choice that persists across requests is ViewState["AlarmFilter_SelectTable"].
        /// </summary>
        private string SelectCommandTable = "[AlarmStatus]";
        /// <summary>
        /// Timer1 refresh period in milliseconds. 60000 is one minute.
        /// </summary>
        private int nUpdateRate = 60000;
        
        /// <summary>
        /// Numbered 1 to 4 to match the values in the Color_ column. Any other value, including 0
        /// when conversion fails, falls to the default dark green branch in row binding.
        /// </summary>
        private enum AlarmColors
        {
            acRedBlinking = 1,
            acRedStatic,
            acGreen,
            acYelow
        }

        /// <summary>
        /// Upper bound that tbPageSize_TextChanged applies to the grid page size.
        /// </summary>
        const int _maxAlarmCountForFilter = 1000;

        protected void Page_Init(object sender, EventArgs e)
        {
            if (!SYRALIX.App_Code.Accounts.IsLogged())
            {
                // The true argument ends the response, so the data sources below are never
                // configured for an anonymous request.
                Response.Redirect("~/Account/Login.aspx?ReturnUrl=~/Auth/Alarms.aspx", true);
                return;
            }
            // Use connection information from the project settings.
            ConnectionString = SYRALIX.App_Code.OPCProjectConfig.GetAlarmConnectionString();
            // The provider is derived from the connection string so that each SqlDataSource uses
            // the matching data provider.
            ProviderName = SYRALIX.App_Code.OPCProjectConfig.GetProviderNameFromConnectionString(ConnectionString);
            SqlDataSource1.ConnectionString = ConnectionString;
            SqlDataSource1.ProviderName = ProviderName;

            // The select command to be used by the SqlDataSource.
            SqlDataSource1.SelectCommand = SelectCommandBase + SelectCommandTable;
            
            // Set control data sources.
            StatusDataSource.ConnectionString = ConnectionString;
            StatusDataSource.ProviderName = ProviderName;
            StatusDataSource.SelectCommand = "SELECT DISTINCT [Status] FROM " + SelectCommandTable;
            // The status and group lookups only feed the filter drop-downs, so their results are
            // cached.
            StatusDataSource.EnableCaching = true;

            SqlDataSourceGroup.ConnectionString = ConnectionString;
            SqlDataSourceGroup.ProviderName = ProviderName;
            SqlDataSourceGroup.SelectCommand = "SELECT DISTINCT [Group_] FROM " + SelectCommandTable;
            SqlDataSourceGroup.EnableCaching = true;
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                // On the first request the interval is reset and echoed into the text box, so the
                // box and the timer start in agreement.
                nUpdateRate = 60000;
                UpdateInterval.Text = ""+nUpdateRate;
                Timer1.Interval = nUpdateRate;

                object status = this.ViewState["AlarmFilter_Status"];
                object group = this.ViewState["AlarmFilter_Group"];
                object alarmSourceName = this.ViewState["AlarmFilter_AlarmSourceName"];
                object selectTable = this.ViewState["AlarmFilter_SelectTable"];
                // These defaults make sure every filter key exists, because UpdateSelectCommand
                // and the header binding call ToString on them without null checks. On postbacks
                // the values come back from ViewState.
                if (status == null || status.ToString().Length == 0)
                    this.ViewState["AlarmFilter_Status"] = "All";
                if (group == null || group.ToString().Length == 0)
                    this.ViewState["AlarmFilter_Group"] = "All";
                // Only null is replaced here. An empty string already means no source-name filter.
                if (alarmSourceName == null)
                    this.ViewState["AlarmFilter_AlarmSourceName"] = "";
                if (selectTable == null || selectTable.ToString().Length == 0)
                    this.ViewState["AlarmFilter_SelectTable"] = "[AlarmStatus]";

                SetTooltips();
            }
        }

        /// <summary>
        /// Doubles each single quote so a filter value stays inside its quoted SQL literal. For
        /// example, A'B becomes A''B.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value.Replace("'", "''");
        }

        /// <summary>
        /// The query always starts from the column list plus the table stored in ViewState, and a
        /// WHERE clause is added only when at least one filter is active. bFirst places " AND "
        /// between conditions but not before the first one.
        /// </summary>
        protected void UpdateSelectCommand()
        {
            string status = this.ViewState["AlarmFilter_Status"].ToString();
            string group = this.ViewState["AlarmFilter_Group"].ToString();
            string alarmSourceName = this.ViewState["AlarmFilter_AlarmSourceName"].ToString();
            string selectTable = this.ViewState["AlarmFilter_SelectTable"].ToString();
            string selectCommandTable = this.SelectCommandBase + selectTable;

            // Example: status ACTIVE, group All and name Pump produce WHERE (([Status] = 'ACTIVE')
            // AND ([AlarmSourceName] LIKE '%Pump%')). When all three filters are at their
            // defaults, no WHERE is added.
            if (status != "All" || group != "All" || alarmSourceName != "" )
            {
                selectCommandTable += "WHERE (";
                bool bFirst = true;

                if (status != "All" )
                {
                    if (!bFirst)
                        selectCommandTable += " AND ";
                    selectCommandTable += "([Status] = '" + EscapeSqlLiteral(status) + "')";
                    bFirst = false;
                }
                if (group != "All")
                {
                    if (!bFirst)
                        selectCommandTable += " AND ";
                    selectCommandTable += "([Group_] = '" + EscapeSqlLiteral(group) + "')";
                    bFirst = false;
                }
                if (alarmSourceName != "")
                {
                    if (!bFirst)
                        selectCommandTable += " AND ";
                    // The % wildcards on both sides match the typed text anywhere in the source
                    // name.
                    selectCommandTable += "([AlarmSourceName] LIKE '%" + EscapeSqlLiteral(alarmSourceName) + "%')";
                    bFirst = false;
                }
                selectCommandTable += ")";
            }
            SqlDataSource1.SelectCommand = selectCommandTable;
        }

        /// <summary>
        /// The filter events store the new value before rebuilding the query, so
        /// UpdateSelectCommand sees it. Any failure is swallowed and the grid keeps its previous
        /// data.
        /// </summary>
        protected void DropDownListStatus_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                DropDownList ddl = (DropDownList)sender;
                this.ViewState["AlarmFilter_Status"] = ddl.SelectedValue;
                UpdateSelectCommand();
                GridView1.DataBind();
            }
            catch
            {
            }
        }

        protected void DropDownListGroup_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                DropDownList ddl = (DropDownList)sender;
                this.ViewState["AlarmFilter_Group"] = ddl.SelectedValue;
                UpdateSelectCommand();
                GridView1.DataBind();
            }
            catch
            {
            }
        }

        protected void tbAlarmSourceName_TextChanged(object sender, EventArgs e)
        {
            try
            {
                TextBox tb = (TextBox)sender;
                this.ViewState["AlarmFilter_AlarmSourceName"] = tb.Text;
                UpdateSelectCommand();
                GridView1.DataBind();

            }
            catch
            {                
            }
        }

        /// <summary>
        /// Handles two row types: the header row, which rebuilds the filter controls, and data
        /// rows, which are styled by alarm color.
        /// </summary>
        protected void GridView1_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            try
            {
                switch (e.Row.RowType)
                {
                    case (DataControlRowType.Header):
                        {
                            // row header, find needed template controls, eg. drop down lists
                            DropDownList ddlstatus = (DropDownList)e.Row.FindControl("DropDownListStatus");
                            DropDownList ddlgroup = (DropDownList)e.Row.FindControl("DropDownListGroup");
                            TextBox tbAlarmSourceName = (TextBox)e.Row.FindControl("tbAlarmSourceName");

                            // get base filter values
                            string statusValue = this.ViewState["AlarmFilter_Status"].ToString();
                            string groupValue = this.ViewState["AlarmFilter_Group"].ToString();
                            string alarmSourceNameValue = this.ViewState["AlarmFilter_AlarmSourceName"].ToString();

                            // Set the selected value using the current filter setting.
                            if (ddlstatus != null)
                            {
                                // populate drop down state list binded to the date source StatusDataSource
                                SelectCommandTable = this.ViewState["AlarmFilter_SelectTable"].ToString();
                                StatusDataSource.SelectCommand = "SELECT DISTINCT [Status] FROM " + SelectCommandTable;
                                ddlstatus.Items.Clear();
                                // "All" is added first and DataBind then loads the distinct values
                                // from the data source.
                                ddlstatus.Items.Add(new ListItem("All", "All"));
                                ddlstatus.DataBind();

                                // select item from a list of values
                                if (statusValue != null && statusValue.Length > 0)
                                {
                                    // If a stored value is no longer offered, the filter in
                                    // ViewState falls back to "All". The grid's query is not
                                    // rebuilt here, so the change takes effect at the next
                                    // UpdateSelectCommand.
                                    ListItem item = ddlstatus.Items.FindByValue(statusValue);
                                    if (item != null)
                                        item.Selected = true;
                                    else
                                        this.ViewState["AlarmFilter_Status"] = "All";
                                }
                            }

                            if (ddlgroup != null)
                            {
                                // populate drop down state list binded to the date source SqlDataSourceGroup
                                SelectCommandTable = this.ViewState["AlarmFilter_SelectTable"].ToString();
                                SqlDataSourceGroup.SelectCommand = "SELECT DISTINCT [Group_] FROM " + SelectCommandTable;
                                ddlgroup.Items.Clear();
                                ddlgroup.Items.Add(new ListItem("All", "All"));
                                ddlgroup.DataBind();

                                // select item from a list of values
                                if (groupValue != null && groupValue.Length > 0)
                                {
                                    ListItem item = ddlgroup.Items.FindByValue(groupValue);
                                    if (item != null)
                                        item.Selected = true;
                                    else
                                        this.ViewState["AlarmFilter_Group"] = "All";
                                }
                            }

                            if (tbAlarmSourceName != null)
                            {
                                if (alarmSourceNameValue != null && alarmSourceNameValue.Length > 0)
                                    tbAlarmSourceName.Text = alarmSourceNameValue;
                            }
                        }
                        break;
                    case (DataControlRowType.DataRow):
                        {
                            // row no header, check row data and modify element appearence
                            if(e.Row.DataItemIndex >= 0 && e.Row.Cells.Count >= (int)AlarmColumnIndex.MAX)
                            {
                                AlarmColors alarmColor = default(AlarmColors);

                                DataRowView RowData = (DataRowView)e.Row.DataItem;
                                // Get color number
                                try
                                {
                                    // A null or non-numeric Color_ throws here. The catch leaves
                                    // the value at 0, which falls to the default branch.
                                    alarmColor = (AlarmColors)Convert.ToInt32(RowData["Color_"]);
                                }
                                catch
                                {                                    
                                }
                                // get status text label
                                Label stateLabel = e.Row.Cells[(int)AlarmColumnIndex.Status].FindControl("LabelStatus") as Label;
                                if (stateLabel != null)
                                {
                                    bool blinking = false;
                                    // Red blinking and yellow rows are drawn bold and flagged as
                                    // blinking. Static red and green rows instead choose a shade
                                    // from the trimmed status label text.
                                    switch (alarmColor)
                                    {
                                        case AlarmColors.acRedBlinking:
                                            stateLabel.Font.Bold = true;
                                            e.Row.Font.Bold = true;
                                            e.Row.ForeColor = System.Drawing.Color.Red;
                                            e.Row.BackColor = System.Drawing.Color.MistyRose;
                                            blinking = true;
                                            break;
                                        case AlarmColors.acRedStatic:
                                            switch (stateLabel.Text.Trim())
                                            {
                                                case "ACKNOWLEDGED":
                                                    e.Row.ForeColor = System.Drawing.Color.DarkOrange;
                                                    e.Row.BackColor = System.Drawing.Color.WhiteSmoke;
                                                    break;
                                                default:
                                                    e.Row.ForeColor = System.Drawing.Color.DarkRed;
                                                    break;
                                            }
                                            break;
                                        case AlarmColors.acYelow:
                                            stateLabel.Font.Bold = true;
                                            e.Row.Font.Bold = true;
                                            e.Row.ForeColor = System.Drawing.Color.Yellow;
                                            e.Row.BackColor = System.Drawing.Color.DarkGray;
                                            blinking = true;
                                            break;
                                        case AlarmColors.acGreen:
                                            switch (stateLabel.Text.Trim())
                                            {
                                                case "ACKNOWLEDGED":
                                                    e.Row.ForeColor = System.Drawing.Color.DarkGreen;
                                                    e.Row.BackColor = System.Drawing.Color.WhiteSmoke;
                                                    break;
                                                case "GONE":
                                                    e.Row.ForeColor = System.Drawing.Color.DarkGreen;
                                                    e.Row.BackColor = System.Drawing.Color.WhiteSmoke;
                                                    break;
                                                case "NOT ACTIVE":
                                                    e.Row.ForeColor = System.Drawing.Color.DarkOliveGreen;
                                                    break;
                                                default:
                                                    e.Row.ForeColor = System.Drawing.Color.DarkGreen;
                                                    break;
                                            }
                                            break;
                                        default:
                                            e.Row.ForeColor = System.Drawing.Color.DarkGreen;
                                            break;
                                    }

                                    // Show acknowledge button.
                                    if (this.ViewState["AlarmFilter_SelectTable"] == null || this.ViewState["AlarmFilter_SelectTable"].ToString() != "[AlarmStatus]")
                                        blinking = false;
                                    Button btnAck = e.Row.Cells[(int)AlarmColumnIndex.AckButton].FindControl("buttonAck") as Button;
                                    if (btnAck != null)
                                        btnAck.Visible = blinking;
                                }
                            }
                        }
                        break;
                }

            }
            catch
            {
            }
        }

        protected void UpdateInterval_TextChanged(object sender, EventArgs e)
        {
            // Text that is not a number reverts to the timer's current interval, and values below
            // 500 are raised to 500. For example, "abc" keeps 60000 and "100" becomes 500.
            if (!int.TryParse(UpdateInterval.Text, out nUpdateRate))
            {
                nUpdateRate = Timer1.Interval;
                UpdateInterval.Text = "" + nUpdateRate;
            }
            if (nUpdateRate < 500)
            {
                nUpdateRate = 500;
                UpdateInterval.Text = "" + nUpdateRate;
            }
            Timer1.Interval = nUpdateRate;
        }

        protected void GridView1_Sorting(object sender, GridViewSortEventArgs e)
        {
            // Page_Init sets an unfiltered command on each request, so the filter is applied again
            // here before the grid sorts or pages.
            UpdateSelectCommand();
        }

        protected void GridView1_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            UpdateSelectCommand();
        }

        protected void lbChangeSelectTable(object sender, EventArgs e)
        {
            LinkButton lb = sender as LinkButton;

            // CommandArgument holds the bracketed table name, which is compared below against
            // "[AlarmStatusHistory]" and stored for later queries.
            SelectCommandTable = lb.CommandArgument;
            this.ViewState["AlarmFilter_SelectTable"] = SelectCommandTable;

            // Nice views management for over which alarm table you are.
            if (SelectCommandTable == "[AlarmStatusHistory]")
            {
                lbShowActual.Visible = true;
                lbShowHistory.Visible = false;
                LabelActalTableDesc.Text = "Alarms History:";
            }
            else
            {
                lbShowActual.Visible = false;
                lbShowHistory.Visible = true;
                LabelActalTableDesc.Text = "Actual Alarms:";
            }

            UpdateSelectCommand();
            GridView1.DataBind();

            // Set sorting to ID descending

            if (String.IsNullOrEmpty(GridView1.SortExpression) || (GridView1.SortExpression == "ID" && GridView1.SortDirection == SortDirection.Ascending) )
            {
                if(SelectCommandTable == "[AlarmStatusHistory]")
                    GridView1.Sort("ID", SortDirection.Descending);    
            }
            else if(GridView1.SortExpression == "ID" && GridView1.SortDirection == SortDirection.Descending)
            {
                GridView1.Sort("ID", SortDirection.Ascending);   
            }

            // Populate filter data sources.
            StatusDataSource.SelectCommand = "SELECT DISTINCT [Status] FROM " + SelectCommandTable;
            SqlDataSourceGroup.SelectCommand = "SELECT DISTINCT [Group_] FROM " + SelectCommandTable;
        }

        /// <summary>
        /// Maps each alarm ID to its 1-based position in the rows returned by SELECT ID FROM
        /// [AlarmStatus], in the order they come back. For example, IDs 17, 20 and 35 map to 1, 2
        /// and 3. The acknowledge write sends this position, not the ID itself.
        /// </summary>
        protected Dictionary<int, short> GetAlarmIndexMap()
        {
            SqlDataSource source = new System.Web.UI.WebControls.SqlDataSource(this.ProviderName, this.ConnectionString, "SELECT ID FROM [AlarmStatus]");
            DataView dv = (DataView)source.Select(DataSourceSelectArguments.Empty);

            Dictionary<int,short> res = new Dictionary<int,short>();
            short cnt = 1;
            foreach (DataRow r in dv.Table.Rows)
            {
                res[Convert.ToInt32(r[0])] = cnt;
                cnt++;
            }
            return res;
        }

        protected void GridView1_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            try
            {
                if (e.CommandName == "Acknowledge")
                {
                    OpcDbGateway.GatewayOPCServer gateServer = (OpcDbGateway.GatewayOPCServer)HttpContext.Current.Application["opc_server"];                                        
                    // If the gateway cannot reconnect, the method returns without writing
                    // anything.
                    if (!gateServer.ReconnectIfNeeded())
                        return;
                    ((SYRALIX.SiteMaster)Master).ActualizeControls();

                    // The array always holds two items, the alarm index and the acknowledge flag.
                    // A third commentary item is added when a comment is typed or a user is logged
                    // in.
                    int itemCount = 2;
                    if (tbAckComment.Text.Length != 0 || SYRALIX.App_Code.Accounts.GetLoggedUserName() != null)
                        itemCount++;

                    Opc.Da.ItemValue[] values = new Opc.Da.ItemValue[itemCount];                    
                    Dictionary<int, short> alarmIndexMap = GetAlarmIndexMap();

                    Opc.Da.ItemValue ackItem1 = new Opc.Da.ItemValue();
                    Opc.Da.ItemValue ackItem2 = new Opc.Da.ItemValue();
                    
                    short alrmIndex = 0;
                    if (alarmIndexMap != null)
                        alrmIndex = alarmIndexMap[Convert.ToInt32(e.CommandArgument)];
                    else
                        alrmIndex = Convert.ToInt16(e.CommandArgument);
                    ackItem1.ItemName = "System.Alarms.ActualAlarmIndex";
                    ackItem1.ItemPath = "";
                    // The index item comes first in the array, ahead of the acknowledge flag, and
                    // both go out in the same Write call.
                    ackItem1.Value = alrmIndex;
                    values[0] = ackItem1;

                    ackItem2.ItemName = "System.Alarms.ActualAlarmAck";
                    ackItem2.ItemPath = "";
                    ackItem2.Value = true;
                    values[1] = ackItem2;

                    if (tbAckComment.Text.Length != 0 || SYRALIX.App_Code.Accounts.GetLoggedUserName() != null)
                    {
                        Opc.Da.ItemValue comment = new Opc.Da.ItemValue();
                        comment.ItemName = "System.Alarms.ActualAlarmCommentary";
                        comment.ItemPath = "";
                        // Example: user op with the comment checked gives "op: checked". With no
                        // logged-in user, only the comment text is written.
                        comment.Value = (SYRALIX.App_Code.Accounts.GetLoggedUserName() == null ? "" : SYRALIX.App_Code.Accounts.GetLoggedUserName() + ": " ) + tbAckComment.Text;
                        values[2] = comment;
                    }

                    gateServer.Write(values);
                    // Blocks the request for 1.5 seconds after the write, before the grid is
                    // queried again.
                    System.Threading.Thread.Sleep(1500);

                    UpdateSelectCommand();
                    GridView1.DataBind();
                }
            }
            catch
            {
            }
        }

        protected void Timer1_Tick(object sender, EventArgs e)
        {
            // Each tick rebuilds the filtered query before rebinding, so the periodic refresh
            // keeps the current filters and table.
            UpdateSelectCommand();
            GridView1.DataBind();
        }

        protected void tbPageSize_TextChanged(object sender, EventArgs e)
        {
            int value;
            // The page size is kept between 5 and 1000. For example, 2 becomes 5, 5000 becomes
            // 1000, and text that is not a number keeps the current page size.
            if (!int.TryParse(tbPageSize.Text, out value))
            {
                value = GridView1.PageSize;
                tbPageSize.Text = "" + value;
            }
            if (value < 5)
            {
                value = 5;
                tbPageSize.Text = "" + value;
            }
            else if (value > _maxAlarmCountForFilter)
            {
                value = _maxAlarmCountForFilter;
                tbPageSize.Text = "" + value;
            }
            GridView1.PageSize = value;

            UpdateSelectCommand();
            GridView1.DataBind();
        }

        /// <summary>
        /// Cell positions within a grid row. MAX (9) is the minimum cell count that row binding
        /// requires before it styles a row.
        /// </summary>
        private enum AlarmColumnIndex
        {
            ID = 1,
            Group,
            AlarmSource,
            Status,
            Time,
            Message,
            Comment,
            AckButton,
            MAX
        };

        /// <summary>
        /// Pairs a control with the tooltip text that SetTooltips assigns to it.
        /// </summary>
        protected class ToolTipMapElement
        {
            public ToolTipMapElement(System.Web.UI.WebControls.WebControl control, string toolTip)
            {
                Control = control;
                ToolTip = toolTip;
            }

            public System.Web.UI.WebControls.WebControl Control { get; set; }
            public string ToolTip { get; set; }
        }

        protected void SetTooltips()
        {
            List<ToolTipMapElement> map = new List<ToolTipMapElement>();
            map.Add(new ToolTipMapElement(lbShowHistory, "Switch view to alarm status history table."));
            map.Add(new ToolTipMapElement(lbShowActual, "Switch view to actual alarm status table."));
            map.Add(new ToolTipMapElement(WrapCheckbox, "Uncheck Wrap text to keep a column width."));
            map.Add(new ToolTipMapElement(tbPageSize, "Choose number of lines to display in the view."));
            map.Add(new ToolTipMapElement(UpdateInterval, "Refresh period of the alarm view."));

            foreach( ToolTipMapElement item in map )
            {
                // Controls that are null are skipped, so an entry whose control is not present
                // does no harm.
                if (item.Control != null)
                    item.Control.ToolTip = item.ToolTip;
            }
            map.Clear();
        }
    }
}
