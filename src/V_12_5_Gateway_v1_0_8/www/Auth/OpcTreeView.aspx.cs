/*
 * Shows an OPC server's branch hierarchy as a tree and lists the leaf items of the selected branch
 * in a grid with their value, data type, quality, timestamp and access rights. It also lets the
 * user write a new value to writable items and export the list. The item list lives in
 * Session["OpcItems"], and every grid binding reads from it: FillGridWithOpcItems rebuilds it by
 * browsing, a per-session OPC subscription updates it in place through OpcDataChanged, and
 * Timer1_Tick rebinds it periodically. Access to the list goes through a per-session lock object
 * from GetLockObj, which Page_Load creates on first load so the subscription callback can find it.
 * Sort state is kept in ViewState and applied by SortItems before each sorted binding.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Collections.Generic;
using Opc.Da;
using AjaxControlToolkit;
using System;
using System.Linq;
using SYRALIX.App_Code;
using System.Timers;
using System.Web.Configuration;
using iTextSharp.text;
using OfficeOpenXml;
using System.Drawing;
using System.Reflection;
using Opc;

namespace SYRALIX.Auth
{
    /// <summary>
    /// Code-behind page; the protected fields are the controls declared in the markup, and the
    /// handlers below are wired to their events.
    /// </summary>
    public class OpcTreeView : System.Web.UI.Page
    {
        /// <summary>
        /// Static, so a single instance is shared by every request and session in the application;
        /// it is created lazily on the first non-postback load and then reused by CreateTree and
        /// CreateSubTree.
        /// </summary>
        static Opc.Da.BrowseFilters branchFilters = null;
        /// <summary>
        /// Static settings passed to every CreateSubscription call from any session: active, 1000
        /// ms update rate, deadband 0.
        /// </summary>
        static Opc.Da.SubscriptionState subscriptionState = null;
        /// <summary>
        /// Read once when the type is initialized; when the setting is missing or empty, the
        /// timestamp column keeps its default bound text (see opcItemsGridView_RowDataBound).
        /// </summary>
        private static String TimeFormatString = WebConfigurationManager.AppSettings["TimeFormat"];

        protected UpdatePanel UpdatePanel1;
        protected Literal FailureText;
        protected UpdatePanel UpdatePanel4;
        protected System.Web.UI.WebControls.TreeView TreeView1;
        protected UpdatePanel UpdatePanel3;
        protected System.Web.UI.Timer Timer1;
        protected GridView opcItemsGridView;
        protected TextBox item_value;
        protected UpdatePanel UpdatePanel2;
        protected Button launcherExport;
        protected LinkButton buttonExportWord;
        protected LinkButton buttonExportExcel;
        protected LinkButton LinkButtonPDF;
        protected LinkButton LinkButtonPDFA4;
        protected LinkButton LinkButtonPDFA4Landscape;
        protected LinkButton LinkButtonPDFA3;
        protected LinkButton LinkButtonPDFA2;
        protected LinkButton buttonExportCSV;
        protected LinkButton buttonExportCSVComma;
        protected LinkButton buttonExportCSVTabs;
        protected LinkButton buttonExportCSVSpace;
        protected UpdatePanel UpdatePanel5;
        protected CheckBox WrapCheckbox;
        protected TextBox tbPageSize;
        protected AjaxControlToolkit.FilteredTextBoxExtender FilteredTextBoxExtender2;
        protected TextBox UpdateInterval;
        protected AjaxControlToolkit.FilteredTextBoxExtender FilteredTextBoxExtender1;

        
        /// <summary>
        /// Response.Redirect with a single argument ends the response, so no later page event runs
        /// for a user who is not logged in; the return URL brings them back here after login.
        /// </summary>
        protected void Page_Init(object sender, EventArgs e)
        {
            if (!SYRALIX.App_Code.Accounts.IsLogged())
            {
                Response.Redirect("~/Account/Login.aspx?ReturnUrl=~/Auth/OpcTreeView.aspx");
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Cleared on every request so an error message only shows for the request that
            // produced it.
            FailureText.Text = "";

            if (!IsPostBack)
            {
                // Default refresh period of 5000 ms on first load; later requests keep whatever
                // interval the timer carries, changed only by UpdateInterval_TextChanged.
                nUpdateRate = 5000;
                UpdateInterval.Text = nUpdateRate.ToString();
                Timer1.Interval = nUpdateRate;

                if (branchFilters == null)
                {
                    branchFilters = new Opc.Da.BrowseFilters();
                    //branch items only
                    branchFilters.BrowseFilter = Opc.Da.browseFilter.branch;
                    branchFilters.ReturnPropertyValues = false;
                    branchFilters.ReturnAllProperties = false;
                }

                if (subscriptionState == null)
                {
                    subscriptionState = new Opc.Da.SubscriptionState();
                    subscriptionState.Active = true;
                    subscriptionState.UpdateRate = 1000;
                    subscriptionState.Deadband = 0;
                }

                // The gateway server object is shared application-wide through
                // Application["opc_server"]; this page only casts and uses it, so it must already
                // be stored there.
                OpcDbGateway.GatewayOPCServer gatewayOpcServer = ((OpcDbGateway.GatewayOPCServer)(Application["opc_server"]));

                // Stored per page in ViewState; FillGridWithOpcItems and Timer1_Tick read it to
                // choose between subscription updates and re-browsing, and CreateSubscription may
                // overwrite it.
                this.ViewState["SupportSubscription"] = gatewayOpcServer.SupportSubscription();

                // Called for its side effect: it puts the lock object into the session before any
                // subscription exists, because OpcDataChanged does nothing while
                // Session["OpcItemsLock"] is null.
                GetLockObj();

                CreateTree();
                // The tree holds at least the root node whenever CreateTree got far enough to add
                // it; selecting the root, whose value is "", makes the grid show the items at the
                // top level of the server.
                if (TreeView1.Nodes.Count > 0)
                {
                    TreeView1.Nodes[0].Select();
                    FillGridWithOpcItems(true);
                }
                SetTooltips();
            }

            // Registering the export buttons as full postback controls makes their clicks bypass
            // the UpdatePanel's partial postback, which cannot deliver a file download to the
            // browser.
            ScriptManager.GetCurrent(this.Page).RegisterPostBackControl(this.buttonExportWord);
            ScriptManager.GetCurrent(this.Page).RegisterPostBackControl(this.buttonExportExcel);
            ScriptManager.GetCurrent(this.Page).RegisterPostBackControl(this.LinkButtonPDF);
            ScriptManager.GetCurrent(this.Page).RegisterPostBackControl(this.LinkButtonPDFA4);
            ScriptManager.GetCurrent(this.Page).RegisterPostBackControl(this.LinkButtonPDFA4Landscape);
            ScriptManager.GetCurrent(this.Page).RegisterPostBackControl(this.LinkButtonPDFA3);
            ScriptManager.GetCurrent(this.Page).RegisterPostBackControl(this.LinkButtonPDFA2);
            ScriptManager.GetCurrent(this.Page).RegisterPostBackControl(this.buttonExportCSV);
            ScriptManager.GetCurrent(this.Page).RegisterPostBackControl(this.buttonExportCSVComma);
            ScriptManager.GetCurrent(this.Page).RegisterPostBackControl(this.buttonExportCSVTabs);
            ScriptManager.GetCurrent(this.Page).RegisterPostBackControl(this.buttonExportCSVSpace);
        }
        
        //chiama se errore
        protected void ShowErrorMessage(string errorText)
        {
            // Shows the text in the page's failure literal; Page_Load clears it on the next
            // request.
            FailureText.Text = errorText;
        }


        /// <summary>
        /// Builds the whole branch hierarchy in one pass on first load, rather than expanding on
        /// demand: the root node is named after the server, and each branch node's value is the
        /// item name later used as the browse start point by FillGridWithOpcItems.
        /// </summary>
        private void CreateTree()
        {
            try
            {
                //l'elemento di partenza è radice
                Opc.ItemIdentifier item = null;

                // ReconnectIfNeeded is called before every browse on this page so a dropped server
                // connection is restored first.
                OpcDbGateway.GatewayOPCServer gatewayOpcServer = ((OpcDbGateway.GatewayOPCServer)(Application["opc_server"]));
                gatewayOpcServer.ReconnectIfNeeded(true);
                
                //clear tree
                TreeView1.Nodes.Clear();

                //create rootnode of the tree
                //assegno la radice dell'albero
                TreeNode tnRoot = new TreeNode(gatewayOpcServer.Name, "");
                // The root node's value is "", which FillGridWithOpcItems turns into an
                // ItemIdentifier for the top of the server's address space.
                TreeView1.Nodes.Add(tnRoot);

                //browse server
                Opc.Da.BrowsePosition bp = null;

                //cerca nodi albero
                //prendo il primo livello dentro radice, partendo da root
                BrowseElement[] elems = gatewayOpcServer.Browse(item, branchFilters, out bp);

                //se ha figli: branch
                if (elems != null)
                {
                    foreach (BrowseElement elem in elems)
                    {
                        // Text is the element's display name and value its full ItemName, so
                        // TreeView1.SelectedValue later yields the identifier needed to browse
                        // that branch's items.
                        TreeNode node = new TreeNode(elem.Name, elem.ItemName);
                        node.Expanded = false;
                        tnRoot.ChildNodes.Add(node);

                        //add subnodes
                        //se branch continua
                        if (elem.HasChildren)
                        {
                            // Recursion goes as deep as the server's hierarchy; each level browses
                            // again with the branch-only filters.
                            CreateSubTree(gatewayOpcServer, node, elem);
                        }
                    }
                    
                    //Collapse the tree    
                    TreeView1.CollapseAll();
                    //Expand the root node    
                    tnRoot.Expand();
                }
                else
                {
                    // Only a null browse result reaches this message; an empty array leaves just
                    // the root node with no message.
                    ShowErrorMessage("There are no OPC items available.");
                }
            }
            catch (System.Exception ex)
            {
                // Any browse or connection exception stops the build and leaves the nodes added so
                // far in the tree.
                ShowErrorMessage(String.Format("Error by browsing OPC Server! Internal error: {0}", ex.Message));
            }
        }

        //crea albero dei menu
        protected bool CreateSubTree(Opc.Da.Server server, TreeNode node, BrowseElement parent)
        {
            // Recursively adds the branch children of parent under node; an exception at one level
            // is reported and stops only that subtree, so sibling branches already queued by the
            // caller are still browsed.
            try
            {
                Opc.Da.BrowsePosition bp = null;
                // The child browse starts from the parent's path and item name together, as
                // returned by the previous Browse call.
                Opc.ItemIdentifier item = new Opc.ItemIdentifier(parent.ItemPath, parent.ItemName);

                //cerca dentro il primo elemento
                Opc.Da.BrowseElement[] elems = server.Browse(item, branchFilters, out bp);

                //se non vuotp
                if (elems != null)
                {
                    //scorre tutti gli elementi di questo nodo albero
                    foreach (Opc.Da.BrowseElement elem in elems)
                    {
                        TreeNode childNode = new TreeNode(elem.Name, elem.ItemName);
                        childNode.Expanded = false;
                        node.ChildNodes.Add(childNode);

                        //se anche qui ha figli continua sottoalbero 
                        if (elem.HasChildren)
                        {
                            CreateSubTree(server, childNode, elem);
                        }
                    }
                }

            }
            catch (System.Exception ex)
            {
                ShowErrorMessage(String.Format("Error by browsing OPC Server! Internal error: {0}", ex.Message));
            }

            // Returns true in every case, including after a caught exception; the callers shown
            // ignore the result.
            return true;
        }

        //lista dei tag sulla griglia
        protected void FillGridWithOpcItems(bool bSelectChange)
        {
            // Browses the items under the selected tree node with five properties each, rebuilds
            // Session["OpcItems"] from them, binds the grid, and, when bSelectChange is true,
            // resets paging and editing and re-creates the subscription for the new item set.
            OpcDbGateway.GatewayOPCServer gatewayOpcServer = null;
  
            bool bSupportSub = false;

            try
            {
                // Both a missing ViewState entry and a stored false mean polling; only an explicit
                // true enables subscription mode.
                if ((this.ViewState["SupportSubscription"] != null) && (bool)this.ViewState["SupportSubscription"])
                {
                    bSupportSub = true;
                }

                // Only a real selection change resets the grid; timer-driven calls pass false so
                // the user's current page and edit row survive a refresh.
                if (bSelectChange)
                {
                    //reset grid
                    opcItemsGridView.EditIndex = -1;
                    opcItemsGridView.PageIndex = 0;
                }

                //Browse OPC server
                Opc.Da.BrowsePosition bp = null;
                // SelectedValue is the ItemName stored in the node, or "" for the root node.
                Opc.ItemIdentifier item = new Opc.ItemIdentifier(TreeView1.SelectedValue);

                //only OPC leafs and there propeties are browsed
                Opc.Da.BrowseFilters filters = new Opc.Da.BrowseFilters();
                // Leaf items only, unlike the static branch filters used for the tree.
                filters.BrowseFilter = Opc.Da.browseFilter.item;

                // The order of this array matters: the loop below reads Properties[0] to
                // Properties[4] by position, as value, data type, quality, timestamp and access
                // rights.
                filters.PropertyIDs = new Opc.Da.PropertyID[] {
                        Opc.Da.Property.VALUE,
                        Opc.Da.Property.DATATYPE,
                        Opc.Da.Property.QUALITY,
                        Opc.Da.Property.TIMESTAMP,
                        Opc.Da.Property.ACCESSRIGHTS                        
                    };

                filters.ReturnPropertyValues = true;
                filters.ReturnAllProperties = false;

                //cerca elementi di un nodo
                gatewayOpcServer = ((OpcDbGateway.GatewayOPCServer)(Application["opc_server"]));
                gatewayOpcServer.ReconnectIfNeeded(true);
                
                Opc.Da.BrowseElement[] elems = gatewayOpcServer.Browse(item, filters, out bp);

                //se nodo vuoto ha cliccato su radice
                if (elems == null)
                {
                    // Even an empty result replaces the session list under the lock, so the timer
                    // and the subscription callback never see the previous branch's items.
                    lock (GetLockObj())
                    {
                        //empty grid
                        Session["OpcItems"] = new List<GridOpcItem>();
                        opcItemsGridView.DataSource = Session["OpcItems"];
                        opcItemsGridView.DataBind();
                    }
                    //if subscription create new
                    if (bSelectChange)
                    {
                        if (bSupportSub)
                        {
                            // With an empty list, CreateSubscription removes any old items and
                            // deactivates the subscription.
                            CreateSubscription();
                        }
                    }

                    return;
                }

                //get actual PLC values of all items and fill grid
                //Create list
                List<GridOpcItem> opcItems = new List<GridOpcItem>();

                foreach (Opc.Da.BrowseElement elem in elems)
                {
                    //check quality
                    foreach (Opc.Da.ItemProperty prop in elem.Properties)
                    {
                        // A failed or null property becomes "", so the ToString calls below cannot
                        // hit null; for the timestamp this "" is not a DateTime and becomes
                        // DateTime.MinValue.
                        if ((prop.ResultID.Failed()) || (prop.Value == null))
                        {
                            prop.Value = "";
                        }
                    }

                    GridOpcItem gridItem = new GridOpcItem();

                    //populuate list
                    gridItem.Name = elem.Name;
                    gridItem.Value = elem.Properties[0].Value.ToString();
                    gridItem.DataType = elem.Properties[1].Value.ToString();
                    // A type name such as System.Int32 becomes Int32, the form the switch in
                    // opcItemsGridView_RowCommand matches against.
                    gridItem.DataType = gridItem.DataType.Replace("System.", "");
                    gridItem.Quality = elem.Properties[2].Value.ToString();
                    // Example: a timestamp whose property read failed was set to "" above, so the
                    // item gets DateTime.MinValue.
                    gridItem.TimeStamp = (elem.Properties[3].Value is DateTime) ? (DateTime)elem.Properties[3].Value : DateTime.MinValue;
                    gridItem.Access = elem.Properties[4].Value.ToString();
                    gridItem.ItemName = elem.ItemName;

                    opcItems.Add(gridItem);
                }

                //fill the grid
                lock (GetLockObj())
                {
                    // The new list replaces the old one and is then sorted by the current
                    // ViewState sort before binding, all under the same lock the callback uses.
                    Session["OpcItems"] = opcItems;
                    SortItems();
                    opcItemsGridView.DataSource = Session["OpcItems"];
                    opcItemsGridView.DataBind();
                }

                if (bSelectChange)
                {
                    if (bSupportSub)
                    {
                        CreateSubscription();
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any failure, including in CreateSubscription's setup, leaves the previous grid
                // content and shows the message.
                ShowErrorMessage(String.Format("Error by browsing OPC Server! Internal error: {0}", ex.Message));
            }
        }

        //left button seleziona tag
        protected void TreeView1_SelectedNodeChanged(object sender, EventArgs e)
        {
            // A user selection always counts as a selection change, resetting page and edit state
            // and renewing the subscription.
            FillGridWithOpcItems(true);
        }

        //colorazione parte superiore della griglia
        protected void opcItemsGridView_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            // Marks the sorted column header in italics and, per data row, hides the edit button
            // of items that are not writable and applies the configured time format; any exception
            // is swallowed, leaving the row as bound.
            try
            {
                switch (e.Row.RowType)
                {
                    case DataControlRowType.Header:

                        // Set by ChangeSortDirection; it holds the sort expression of the last
                        // clicked column.
                        string sSortExpression = this.ViewState["SortExpression"] as string;

                        if (!string.IsNullOrEmpty(sSortExpression))
                        {
                            foreach (TableCell cell in e.Row.Cells)
                            {
                                if (cell.HasControls())
                                {
                                    // Sortable headers hold a LinkButton as their first control; a
                                    // different control type throws here and ends header
                                    // processing through the empty catch.
                                    LinkButton linkButton = (LinkButton)cell.Controls[0];

                                    if (linkButton != null)
                                    {
                                        // The header's CommandArgument carries its sort
                                        // expression, so only the column currently sorted is
                                        // italicized, whatever its direction.
                                        if (sSortExpression == linkButton.CommandArgument)
                                        {
                                            linkButton.Font.Italic = true;
                                        }
                                    }
                                }
                            }

                        }

                        break;

                    case DataControlRowType.DataRow:

                        //check for writable
                        if (e.Row.DataItemIndex >= 0)
                        {
                            // The code below touches cell indexes 4 and 6, so rows with fewer than
                            // seven cells are left untouched.
                            if (e.Row.Cells.Count >= 7)
                            {
                                GridOpcItem oGridOpcItem = e.Row.DataItem as GridOpcItem;
                                bool IsWritable = false;
                                // Case-insensitive substring test on the access text; any access
                                // text containing "writable" keeps the edit button.
                                if (oGridOpcItem.Access.ToLower().Contains("writable"))
                                {
                                    IsWritable = true;
                                }

                                if (!IsWritable)
                                {
                                    //cella dove c'é edit setto off
                                    LinkButton linkButtonEdit = e.Row.Cells[6].FindControl("buttonEdit") as LinkButton;

                                    if (linkButtonEdit != null)
                                    {
                                        linkButtonEdit.Visible = false;
                                    }

                                }

                                //Format Time string
                                if (!String.IsNullOrEmpty(TimeFormatString))
                                {
                                    // Overwrites the timestamp cell's bound text with the stored
                                    // DateTime formatted by the configured pattern; a
                                    // DateTime.MinValue timestamp is formatted too.
                                    e.Row.Cells[4].Text = oGridOpcItem.TimeStamp.ToString(TimeFormatString);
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

        //Scrive item
        protected void opcItemsGridView_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            // Handles only the "Write" command: it converts the text in item_value to the item's
            // data type, writes it, reads the value back, updates the session list and rebinds;
            // any exception, including a failed conversion, becomes an error message.
            OpcDbGateway.GatewayOPCServer gatewayOpcServer = null;

            //Write value of the item (if isWritable)
            if (e.CommandName != "Write")
                return;

            try
            {
                //preso server opc connessione
                gatewayOpcServer = ((OpcDbGateway.GatewayOPCServer)(Application["opc_server"]));
                
                //server/tag on
                gatewayOpcServer.ReconnectIfNeeded(false);

                //preso item e value
                Opc.Da.ItemValue w_item = new Opc.Da.ItemValue(e.CommandArgument.ToString());
                
                //valore item dall'ultima riga scritta su web
                string string_value = item_value.Text;

                // The list is searched, updated and rebound under the session lock so
                // OpcDataChanged cannot change it meanwhile.
                lock (GetLockObj())
                {

                    //find type of the item
                    List<GridOpcItem> opcItems = Session["OpcItems"] as List<GridOpcItem>;

                    // When the item is not in the session list, FindIndex gives -1 and the indexer
                    // below throws, which is reported by the catch at the end.
                    int Index = opcItems.FindIndex(x => x.ItemName == w_item.ItemName);

                    //convert from string to correct type
                    switch (opcItems[Index].DataType)
                    {
                        case "Double": w_item.Value = Convert.ToDouble(string_value); break;
                        case "Int64": w_item.Value = Convert.ToInt64(string_value); break;
                        case "UInt64": w_item.Value = Convert.ToUInt64(string_value); break;
                        case "Int32": w_item.Value = Convert.ToInt32(string_value); break;
                        case "UInt32": w_item.Value = Convert.ToUInt32(string_value); break;
                        case "Int16": w_item.Value = Convert.ToInt16(string_value); break;
                        case "UInt16": w_item.Value = Convert.ToUInt16(string_value); break;
                        case "Byte": w_item.Value = Convert.ToByte(string_value); break;
                        case "SByte": w_item.Value = Convert.ToSByte(string_value); break;
                        case "Boolean": w_item.Value = Convert.ToBoolean(string_value); break;
                        case "Char": w_item.Value = Convert.ToChar(string_value); break;
                        case "DateTime": w_item.Value = Convert.ToDateTime(string_value); break;
                        case "Decimal": w_item.Value = Convert.ToDecimal(string_value); break;
                        case "Single": w_item.Value = Convert.ToSingle(string_value); break;
                        case "String": w_item.Value = Convert.ToString(string_value); break;
                        default: w_item.Value = Convert.ToString(string_value); break;
                    }

                    // The server's Write takes an array; this always sends exactly one item.
                    Opc.Da.ItemValue[] item_array = new Opc.Da.ItemValue[1];
                    item_array[0] = w_item;

                    //write
                    Opc.IdentifiedResult[] result = gatewayOpcServer.Write(item_array);

                    // A null result or a failed first result leaves the list and the edit row
                    // unchanged, with no message.
                    if (result != null)
                    {
                        //write success? fill list with new value
                        if (result[0].ResultID.Succeeded())
                        {
                            //read actual value to validate
                            Opc.Da.Item[] olditems = new Opc.Da.Item[1];
                            // Reads the item back after a successful write so the grid shows the
                            // value, timestamp and quality the server now reports.
                            olditems[0] = new Opc.Da.Item(new Opc.ItemIdentifier(w_item.ItemName));
                            Opc.Da.ItemValueResult[] itemVal = gatewayOpcServer.Read(olditems);

                            if (itemVal != null && itemVal.Length == 1)
                            {
                                if (itemVal[0].ResultID.Succeeded())
                                {
                                    opcItems[Index].Value = itemVal[0].Value.ToString();
                                    opcItems[Index].TimeStamp = itemVal[0].Timestamp;
                                    opcItems[Index].Quality = itemVal[0].Quality.ToString();
                                }
                                else
                                {
                                    // If the read-back fails, the typed text is shown as the
                                    // value, with timestamp and quality left as they were.
                                    opcItems[Index].Value = string_value;
                                }
                            }
                            else
                            {
                                opcItems[Index].Value = string_value;
                            }
                            Session["OpcItems"] = opcItems;
                            // Leaves edit mode before the rebind.
                            opcItemsGridView.EditIndex = -1;

                            SortItems();
                            opcItemsGridView.DataSource = Session["OpcItems"];
                            opcItemsGridView.DataBind();
                        }
                    }
                }
            }
            //gestione errori
            catch (System.Exception ex)
            {
                ShowErrorMessage(String.Format("Error by writting the new value for OPC item!. Internal error: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Re-sorts Session["OpcItems"] by the property named in ViewState["SortExpression"],
        /// ascending unless the stored direction is "DESC", and stores the new list back in the
        /// session; callers on this page call it inside lock(GetLockObj()).
        /// </summary>
        protected void SortItems()
        {
            //prendo a quale colonna applicare l'ordinamento
            string sortExpression = this.ViewState["SortExpression"] as string;            
            
            // With no sort chosen yet, the list keeps the browse order.
            if (!string.IsNullOrEmpty(sortExpression))
            {
                //prendo gridviewitem
                List<GridOpcItem> opcItems = Session["OpcItems"] as List<GridOpcItem>;
                //prendo direzione colonna
                string sortDirection = this.ViewState["SortDirection"] as string;

                //applico ascendente
                if ((sortDirection == null) || (sortDirection == "ASC"))
                {
                    // The sort key is read by reflection, so the sort expression must equal a
                    // GridOpcItem property name; otherwise GetProperty returns null and the call
                    // throws.
                    opcItems = opcItems.OrderBy(o => o.GetType().GetProperty(sortExpression).GetValue(o, null)).ToList();
                }
                else
                {//discendente
                    opcItems = opcItems.OrderByDescending(o => o.GetType().GetProperty(sortExpression).GetValue(o, null)).ToList();
                }
                //metto ordinamento su sessione
                Session["OpcItems"] = opcItems;
            }
        }

        //CHIAMATA DA BOTTONE AL CLICK
        //ordinamento
        protected void opcItemsGridView_Sorting(object sender, GridViewSortEventArgs e)
        {
            // Direction is updated in ViewState before sorting; its return value is not used here.
            ChangeSortDirection(e.SortExpression);
            
            lock (GetLockObj())
            {
                SortItems();

                opcItemsGridView.DataSource = Session["OpcItems"];
                opcItemsGridView.DataBind();
            }
        }

        //se click su barra sotto pagine aggiorno
        protected void opcItemsGridView_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            // The list is re-sorted before the new page is bound so page boundaries follow the
            // current order.
            lock (GetLockObj())
            {
                SortItems();
                opcItemsGridView.PageIndex = e.NewPageIndex;
                opcItemsGridView.DataSource = Session["OpcItems"];
                opcItemsGridView.DataBind();
            }

        }

        /// <summary>
        /// Toggles the direction only when the same column is clicked again after an ascending
        /// sort; otherwise it sorts ascending. Example: clicking Name sets ASC, clicking Name again
        /// sets DESC, a third click sets ASC again, and clicking another column after any of these
        /// sets ASC for that column.
        /// </summary>
        private SortDirection ChangeSortDirection(string column)
        {
            //tabelal di discesa
            SortDirection sortDirection = SortDirection.Ascending;

            string sortExpression = this.ViewState["SortExpression"] as string;
            if ((sortExpression != null) && (sortExpression == column))
            {
                string lastDirection = this.ViewState["SortDirection"] as string;
                if ((lastDirection != null) && (lastDirection == "ASC"))
                {
                    sortDirection = SortDirection.Descending;
                }
            }

            // Direction is stored as the strings "ASC" or "DESC", which SortItems compares
            // against.
            this.ViewState["SortDirection"] = (sortDirection == SortDirection.Ascending) ? "ASC" : "DESC";
            this.ViewState["SortExpression"] = column;

            return sortDirection;
        }

        /// <summary>
        /// Periodic refresh: with a subscription, OpcDataChanged has already updated the session
        /// list and the tick only re-sorts and rebinds it; without one, the tick browses the server
        /// again through FillGridWithOpcItems(false), keeping page and edit state and not touching
        /// the subscription.
        /// </summary>
        protected void Timer1_Tick(object sender, EventArgs e)
        {
            //lock access to opc items
                lock (GetLockObj())
                {
                    //if subscription no fill
                    if ((this.ViewState["SupportSubscription"] != null) && (bool)this.ViewState["SupportSubscription"])
                    {
                        //fill gridview with opc items
                        //se c'é subscription li prendo tutti
                        if (Session["OpcItems"] != null)
                        {
                            SortItems();
                            opcItemsGridView.DataSource = Session["OpcItems"];
                            opcItemsGridView.DataBind();
                        }
                    }
                    //se no
                    else
                    {
                        //prende singoli item
                        FillGridWithOpcItems(false);
                    }
                }
        }

        //update rate time
        protected void UpdateInterval_TextChanged(object sender, EventArgs e)
        {
            // Invalid text falls back to the timer's current interval and puts it back in the box.
            // Example: "abc" while the timer runs at 5000 ms restores 5000.
            if (!int.TryParse(UpdateInterval.Text, out nUpdateRate))
            {
                nUpdateRate = Timer1.Interval;
                UpdateInterval.Text = nUpdateRate.ToString();
            }
            // Minimum period is 500 ms. Example: "100" becomes 500.
            if (nUpdateRate < 500)
            {
                nUpdateRate = 500;
                UpdateInterval.Text = nUpdateRate.ToString();
            }
            Timer1.Interval = nUpdateRate;            
        }

        /// <summary>
        /// Clamps the requested grid page size to 5–1000 rows, falls back to the current size for
        /// text that is not a number, and rebinds. Example: "2" becomes 5, "5000" becomes 1000.
        /// </summary>
        protected void tbPageSize_TextChanged(object sender, EventArgs e)
        {
            int i_tbPageSizeText;
            if (!int.TryParse(tbPageSize.Text, out i_tbPageSizeText))
            {
                i_tbPageSizeText = opcItemsGridView.PageSize;
                tbPageSize.Text = i_tbPageSizeText.ToString();
            }
            if (i_tbPageSizeText < 5)
            {
                i_tbPageSizeText = 5;
                tbPageSize.Text = i_tbPageSizeText.ToString();
            }
            else if (i_tbPageSizeText > 1000)
            {
                i_tbPageSizeText = 1000;
                tbPageSize.Text = i_tbPageSizeText.ToString();
            }
            opcItemsGridView.PageSize = i_tbPageSizeText;
            // Rebinds without re-sorting and without taking the session lock.
            opcItemsGridView.DataSource = Session["OpcItems"];
            opcItemsGridView.DataBind();
        }

        /// <summary>
        /// Makes the session's single subscription track exactly the items in Session["OpcItems"]:
        /// it creates the subscription on first use or when it has no server, otherwise removes all
        /// its current items, then adds the new ones. Failure switches the page to polling.
        /// </summary>
        protected void CreateSubscription()
        {
            try
            {
                //dai subscription in sessione
                List<GridOpcItem> opcItems = Session["OpcItems"] as List<GridOpcItem>;
                // Nothing to track when the list has never been built in this session.
                if (opcItems == null)
                {
                    return; //NOP
                }

                // One subscription per session, stored across requests in
                // Session["OpcSubscription"].
                Opc.Da.Subscription subscription = Session["OpcSubscription"] as Opc.Da.Subscription;

                //create items array
                List<Opc.Da.Item> itemsArray = new List<Opc.Da.Item>();
                foreach (GridOpcItem item in opcItems)
                {
                    Opc.Da.Item subItem = new Opc.Da.Item();
                    subItem.ItemName = item.ItemName;
                    // The item name doubles as the client handle.
                    subItem.ClientHandle = item.ItemName;
                    subItem.Active = true;
                    subItem.ActiveSpecified = true;
                    itemsArray.Add(subItem);
                }

                //provo a pescare connessione
                //esiste? 
                if ((subscription == null) || (subscription.Server == null))
                {
                    OpcDbGateway.GatewayOPCServer gatewayOpcServer = ((OpcDbGateway.GatewayOPCServer)(Application["opc_server"]));
                    // Every session's subscription is created from the shared static state;
                    // OpcDataChanged is attached only when a subscription is created, so it is not
                    // added again when items are swapped.
                    subscription = (Opc.Da.Subscription)gatewayOpcServer.CreateSubscription(subscriptionState);
                    subscription.DataChanged += new Opc.Da.DataChangedEventHandler(OpcDataChanged);
                    //fill session
                    Session["OpcSubscription"] = subscription;
                }
                else
                {
                    //subscription exists -> remove all items
                    Opc.ItemIdentifier[] olditems = subscription.Items.Select(subItem => new Opc.ItemIdentifier(subItem.ItemName)
                    {
                        ClientHandle = subItem.ClientHandle,
                        ServerHandle = subItem.ServerHandle
                    }).ToArray();

                    subscription.RemoveItems(olditems);
                }

                //add new item into subscription
                if (itemsArray.Count > 0)
                {
                    // Results are assumed to come back in the same order as the items sent, since
                    // handles are copied by index.
                    Opc.Da.ItemResult[] results = subscription.AddItems(itemsArray.ToArray());
                    for (int i = 0; i < results.Length; i++)
                    {
                        itemsArray[i].ServerHandle = results[i].ServerHandle;
                    }
                    // Subscription mode is turned back on here if an earlier attempt had turned it
                    // off.
                    subscription.State.Active = true;
                    this.ViewState["SupportSubscription"] = true;
                }
                else
                {
                    //NO item to subscribe
                    subscription.State.Active = false;
                }
            }
            catch (System.Exception)
            {
                //we could not create a subscription on this endpoint.
                this.ViewState["SupportSubscription"] = false;
            }
        }

        /// <summary>
        /// Subscription callback raised by the OPC library outside the page's request events; it
        /// updates Quality, Value and TimeStamp in place in the session list, and the next
        /// Timer1_Tick shows them.
        /// </summary>
        private void OpcDataChanged(object subscriptionHandle, object requestHandle, Opc.Da.ItemValueResult[] values)
        {
            //if grid is empty don't change anything
            List<GridOpcItem> opcItems = Session["OpcItems"] as List<GridOpcItem>;
            object oLocker = Session["OpcItemsLock"];
            

            // No list or no lock object means there is no grid to update, so the update is
            // dropped.
            if ((opcItems == null) || (oLocker == null))
            {
                return; //NOP
            }

            // Uses the same session lock as the grid-binding code, so a timer rebind never sees a
            // partly applied update.
            lock (oLocker)
            {
                //Fill list with new values
                foreach (Opc.Da.ItemValueResult ivr in values)
                {
                    // Failed results leave the row's previous values in place.
                    if (!ivr.ResultID.Failed())
                    {
                        try
                        {
                            // Matched by ItemName; an update for an item no longer in the list,
                            // for example after switching branches, is skipped.
                            int itemIndex = opcItems.FindIndex(x => x.ItemName == ivr.ItemName);
                            if (itemIndex == -1)
                            {
                                continue;
                            }

                            opcItems[itemIndex].Quality = ivr.Quality.ToString();
                            opcItems[itemIndex].Value = ivr.Value.ToString();
                            opcItems[itemIndex].TimeStamp = ivr.Timestamp;
                        }
                        catch (System.Exception)
                        {
                            //do nothing
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the per-session lock object, creating it and storing it in
        /// Session["OpcItemsLock"] on first use; every access to the session item list on this page
        /// goes through this object.
        /// </summary>
        protected object GetLockObj()
        {
            object oItemsLock = Session["OpcItemsLock"];
            
            if(oItemsLock == null)
            {
                oItemsLock = new object();
                Session["OpcItemsLock"] = oItemsLock;
            }

            return oItemsLock;
        }

        //************************* Export

        protected class ToolTipMapElement
        {
            /// <summary>
            /// Pairs a control with the tooltip text SetTooltips applies to it.
            /// </summary>
            public ToolTipMapElement(WebControl control, string toolTip)
            {
                Control = control;
                ToolTip = toolTip;
            }
            public WebControl Control { get; set; }
            public string ToolTip { get; set; }
        };

        //preso tutte le tooltip
        protected void SetTooltips()
        {
            // Applies fixed tooltip texts to four controls on first load; controls that are null
            // are skipped.
            List<ToolTipMapElement> mapList = new List<ToolTipMapElement>();

            mapList.Add(new ToolTipMapElement(this.launcherExport, "Export the table content as doc, xls, pdf or csv file."));
            mapList.Add(new ToolTipMapElement(this.WrapCheckbox, "Uncheck Wrap text to keep a column width."));
            mapList.Add(new ToolTipMapElement(this.tbPageSize, "Choose number of lines to display in the view."));
            mapList.Add(new ToolTipMapElement(this.UpdateInterval, "Refresh period of the view."));

            foreach (ToolTipMapElement map in mapList)
            {
                if (map.Control != null)
                {
                    map.Control.ToolTip = map.ToolTip;
                }
            }

            mapList.Clear();
        }

        //nuove griglie da esportare con i tag opc
        protected void buttonExportWord_Click(object sender, EventArgs e)
        {
            // Each export handler converts the whole session list, every page of rows and in the
            // order it was last stored, into a DataTable and lets ExportToFile write it to the
            // response in the chosen format; the using block disposes the exporter afterwards.
            List<GridOpcItem> opcItems = Session["OpcItems"] as List<GridOpcItem>;
            using (ExportToFile exporter = new ExportToFile(ExportToFile.ConvertToDataTable<GridOpcItem>(opcItems)))
            {
                exporter.SetResponseToWord(Response);
            }

        }

        protected void buttonExportExcel_Click(object sender, EventArgs e)
        {
            List<GridOpcItem> opcItems = Session["OpcItems"] as List<GridOpcItem>;
            using (ExportToFile exporter = new ExportToFile(ExportToFile.ConvertToDataTable<GridOpcItem>(opcItems)))
            {
                exporter.SetResponseToExcel(Response);
            }

        }

        protected void LinkButtonPDFA4_Click(object sender, EventArgs e)
        {
            List<GridOpcItem> opcItems = Session["OpcItems"] as List<GridOpcItem>;
            using (ExportToFile exporter = new ExportToFile(ExportToFile.ConvertToDataTable<GridOpcItem>(opcItems)))
            {
                // The PDF handlers differ only in the iTextSharp page size: A4, A4 rotated to
                // landscape, A3 or A2.
                exporter.SetResponseToPDF(Response, PageSize.A4);
            }
        }

        protected void LinkButtonPDFA4Landscape_Click(object sender, EventArgs e)
        {
            List<GridOpcItem> opcItems = Session["OpcItems"] as List<GridOpcItem>;
            using (ExportToFile exporter = new ExportToFile(ExportToFile.ConvertToDataTable<GridOpcItem>(opcItems)))
            {
                exporter.SetResponseToPDF(Response, PageSize.A4.Rotate());
            }
        }

        protected void LinkButtonPDFA3_Click(object sender, EventArgs e)
        {
            List<GridOpcItem> opcItems = Session["OpcItems"] as List<GridOpcItem>;
            using (ExportToFile exporter = new ExportToFile(ExportToFile.ConvertToDataTable<GridOpcItem>(opcItems)))
            {
                exporter.SetResponseToPDF(Response, PageSize.A3);
            }
        }

        protected void LinkButtonPDFA2_Click(object sender, EventArgs e)
        {
            List<GridOpcItem> opcItems = Session["OpcItems"] as List<GridOpcItem>;
            using (ExportToFile exporter = new ExportToFile(ExportToFile.ConvertToDataTable<GridOpcItem>(opcItems)))
            {
                exporter.SetResponseToPDF(Response, PageSize.A2);
            }
        }

        protected void buttonExportCSVComma_Click(object sender, EventArgs e)
        {
            List<GridOpcItem> opcItems = Session["OpcItems"] as List<GridOpcItem>;
            using (ExportToFile exporter = new ExportToFile(ExportToFile.ConvertToDataTable<GridOpcItem>(opcItems)))
            {
                // The CSV handlers differ only in the separator character: comma, tab or space.
                exporter.SetResponseToCSV(Response, ',');
            }
        }

        protected void buttonExportCSVTabs_Click(object sender, EventArgs e)
        {
            List<GridOpcItem> opcItems = Session["OpcItems"] as List<GridOpcItem>;
            using (ExportToFile exporter = new ExportToFile(ExportToFile.ConvertToDataTable<GridOpcItem>(opcItems)))
            {
                exporter.SetResponseToCSV(Response, '\t');
            }
        }

        protected void buttonExportCSVSpace_Click(object sender, EventArgs e)
        {
            List<GridOpcItem> opcItems = Session["OpcItems"] as List<GridOpcItem>;
            using (ExportToFile exporter = new ExportToFile(ExportToFile.ConvertToDataTable<GridOpcItem>(opcItems)))
            {
                exporter.SetResponseToCSV(Response, ' ');
            }
        }

        /// <summary>
        /// An instance field, so each request starts with 5000 here; the chosen rate survives
        /// between requests only through Timer1.Interval and the text box.
        /// </summary>
        private int nUpdateRate = 5000;

    }
}
