<%@ Page Title="Database tables" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="DBTables.aspx.cs" Inherits="SYRALIX.WebForm1" EnableEventValidation="false" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <asp:ScriptManagerProxy ID="ScriptManagerProxy1" runat="server" />
    <h2>Database tables</h2>
    <asp:UpdatePanel ID="UpdatePanelConfiguration" runat="server" UpdateMode="Conditional">
        <ContentTemplate>
            <asp:Label ID="labelUser" runat="server" />
            <asp:LinkButton ID="lbConnectionSettings" runat="server" Text="Connection settings" />
            <asp:Panel ID="LoginPanel" runat="server">
                <asp:Table ID="Table1" runat="server">
                    <asp:TableRow>
                        <asp:TableCell ColumnSpan="2"><asp:CheckBox ID="checkWindowsAutentification" runat="server" Text="Windows authentication" /></asp:TableCell>
                    </asp:TableRow>
                    <asp:TableRow>
                        <asp:TableCell>User name</asp:TableCell>
                        <asp:TableCell><asp:TextBox ID="tbSqlUserName" runat="server" /></asp:TableCell>
                    </asp:TableRow>
                    <asp:TableRow>
                        <asp:TableCell>Password</asp:TableCell>
                        <asp:TableCell><asp:TextBox ID="tbSqlUserPassword" runat="server" TextMode="Password" /></asp:TableCell>
                    </asp:TableRow>
                </asp:Table>
            </asp:Panel>
            <ajaxToolkit:CollapsiblePanelExtender ID="cpeDemo" runat="server" TargetControlID="LoginPanel"
                ExpandControlID="lbConnectionSettings" CollapseControlID="lbConnectionSettings" Collapsed="true" />
            <asp:Table ID="Table2" runat="server">
                <asp:TableRow>
                    <asp:TableCell>Database</asp:TableCell>
                    <asp:TableCell><asp:DropDownList ID="ddlDatabases" runat="server" /></asp:TableCell>
                </asp:TableRow>
                <asp:TableRow>
                    <asp:TableCell>Table</asp:TableCell>
                    <asp:TableCell><asp:DropDownList ID="ddlExistingTables" runat="server" /> <asp:Label ID="labelExistingTablesError" runat="server" CssClass="error" /></asp:TableCell>
                </asp:TableRow>
                <asp:TableRow>
                    <asp:TableCell>History</asp:TableCell>
                    <asp:TableCell><asp:DropDownList ID="ddlHistory" runat="server" /> <asp:Label ID="labelHistoryError" runat="server" CssClass="error" />
                        Name: <asp:TextBox ID="tbHistoryName" runat="server" /></asp:TableCell>
                </asp:TableRow>
            </asp:Table>
            <ajaxToolkit:CascadingDropDown ID="CascadingDropDown1" runat="server" TargetControlID="ddlDatabases" Category="Databases"
                PromptText="Choose a database" ServiceMethod="GetDropDownContentsPageMethod" />
            <ajaxToolkit:CascadingDropDown ID="CascadingDropDown2" runat="server" TargetControlID="ddlExistingTables" ParentControlID="ddlDatabases" Category="Tables"
                PromptText="Choose a table" ServiceMethod="GetDropDownContentsPageMethod" UseContextKey="true" />
            <ajaxToolkit:CascadingDropDown ID="CascadingDropDown3" runat="server" TargetControlID="ddlHistory" ParentControlID="ddlDatabases" Category="History"
                PromptText="Choose a saved query" ServiceMethod="GetDropDownContentsPageMethod" UseContextKey="true" />
            <asp:TextBox ID="tbSqlQuery" runat="server" TextMode="MultiLine" Rows="4" Columns="100" /><br />
            <asp:Button ID="buttonSaveToHistory" runat="server" Text="Save to history" OnClick="buttonSaveToHistory_Click" />
            <asp:Button ID="buttonQuery" runat="server" Text="Query" OnClick="buttonQuery_Click" />
        </ContentTemplate>
    </asp:UpdatePanel>
    <script type="text/javascript">
        // The cascading lists' context key is the page's settings (WebForm1.PageSettings); a chosen table puts
        // its SELECT into the query, a chosen saved query its text and name.
        document.addEventListener('change', function (e) {
            var databases = document.getElementById('<%= ddlDatabases.ClientID %>');
            var tables = document.getElementById('<%= ddlExistingTables.ClientID %>');
            var history = document.getElementById('<%= ddlHistory.ClientID %>');
            var settings = {
                UseWindowsAutenth: document.getElementById('<%= checkWindowsAutentification.ClientID %>').checked,
                UserName: document.getElementById('<%= tbSqlUserName.ClientID %>').value,
                UserPassword: document.getElementById('<%= tbSqlUserPassword.ClientID %>').value,
                DatabaseName: databases.selectedIndex < 0 ? '' : databases.options[databases.selectedIndex].text,
                DatabaseStr: databases.value,
                TableName: tables.value
            };
            AjaxControlToolkit.lists['<%= CascadingDropDown2.ClientID %>'].contextKey = JSON.stringify(settings);
            AjaxControlToolkit.lists['<%= CascadingDropDown3.ClientID %>'].contextKey = JSON.stringify(settings);
            if (!e.target.value)
                return;
            if (e.target == tables)
                PageMethods.GetSelect(settings.DatabaseStr, settings.TableName, settings.UseWindowsAutenth, settings.UserName, settings.UserPassword,
                    function (select) { document.getElementById('<%= tbSqlQuery.ClientID %>').value = select; });
            else if (e.target == history) {
                document.getElementById('<%= tbSqlQuery.ClientID %>').value = history.value;
                document.getElementById('<%= tbHistoryName.ClientID %>').value = history.options[history.selectedIndex].text;
            }
        }, true);
    </script>
    <asp:Panel ID="PanelForGrid" runat="server">
        <asp:UpdatePanel ID="UpdatePanel1" runat="server">
            <ContentTemplate>
                <asp:Literal ID="literalSQLError" runat="server" Visible="false" />
                <asp:GridView ID="TableGridView" runat="server" CssClass="grid" AllowSorting="true" AllowPaging="true"
                    OnSorting="TableGridView_Sorting" OnPageIndexChanging="TableGridView_PageIndexChanging" OnRowDataBound="TableGridView_RowDataBound" />
                <asp:Timer ID="Timer1" runat="server" OnTick="Timer1_Tick" />
            </ContentTemplate>
            <Triggers>
                <asp:AsyncPostBackTrigger ControlID="buttonQuery" />
            </Triggers>
        </asp:UpdatePanel>
    </asp:Panel>
    <asp:UpdatePanel ID="UpdatePanel2" runat="server">
        <ContentTemplate>
            <asp:Button ID="launcherExport" runat="server" Text="Export" OnClientClick="var m = document.getElementById('exportMenu'); m.style.display = m.style.display == 'none' ? '' : 'none'; return false;" />
            <span id="exportMenu" style="display: none">
                <asp:LinkButton ID="buttonExportWord" runat="server" Text="Word" OnClick="buttonExportWord_Click" />
                <asp:LinkButton ID="buttonExportExcel" runat="server" Text="Excel" OnClick="buttonExportExcel_Click" />
                <asp:LinkButton ID="LinkButtonPDF" runat="server" Text="PDF:" Enabled="false" />
                <asp:LinkButton ID="LinkButtonPDFA4" runat="server" Text="A4" OnClick="LinkButtonPDFA4_Click" />
                <asp:LinkButton ID="LinkButtonPDFA4Landscape" runat="server" Text="A4 landscape" OnClick="LinkButtonPDFA4Landscape_Click" />
                <asp:LinkButton ID="LinkButtonPDFA3" runat="server" Text="A3" OnClick="LinkButtonPDFA3_Click" />
                <asp:LinkButton ID="LinkButtonPDFA2" runat="server" Text="A2" OnClick="LinkButtonPDFA2_Click" />
                <asp:LinkButton ID="buttonExportCSV" runat="server" Text="CSV:" Enabled="false" />
                <asp:LinkButton ID="buttonExportCSVComma" runat="server" Text="comma" OnClick="buttonExportCSVComma_Click" />
                <asp:LinkButton ID="buttonExportCSVTabs" runat="server" Text="tab" OnClick="buttonExportCSVTabs_Click" />
                <asp:LinkButton ID="buttonExportCSVSpace" runat="server" Text="space" OnClick="buttonExportCSVSpace_Click" />
            </span>
        </ContentTemplate>
    </asp:UpdatePanel>
    <asp:UpdatePanel ID="UpdatePanel3" runat="server">
        <ContentTemplate>
            <asp:CheckBox ID="WrapCheckbox" runat="server" Text="Wrap text" Checked="true"
                onclick="document.body.classList.toggle('nowrap', !this.checked);" />
            Lines: <asp:TextBox ID="tbPageSize" runat="server" Text="10" Width="40" AutoPostBack="true" OnTextChanged="tbPageSize_TextChanged" />
            <ajaxToolkit:FilteredTextBoxExtender ID="FilteredTextBoxExtender2" runat="server" TargetControlID="tbPageSize" FilterType="Numbers" />
            Refresh [ms]: <asp:TextBox ID="UpdateInterval" runat="server" Width="60" AutoPostBack="true" OnTextChanged="UpdateInterval_TextChanged" />
            <ajaxToolkit:FilteredTextBoxExtender ID="FilteredTextBoxExtender1" runat="server" TargetControlID="UpdateInterval" FilterType="Numbers" />
        </ContentTemplate>
    </asp:UpdatePanel>
</asp:Content>
