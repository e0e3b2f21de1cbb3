<%@ Page Title="Logs" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="LogsPage.aspx.cs" Inherits="SYRALIX.Auth.LogsPage" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>Gateway logs</h2>
    <asp:UpdatePanel ID="updatePanelDropDown" runat="server">
        <ContentTemplate>
            Log file: <asp:DropDownList ID="ddlFiles" runat="server" AutoPostBack="true" DataTextField="Name" DataValueField="Name" OnSelectedIndexChanged="ddlFiles_SelectedIndexChanged" />
            <asp:Button ID="buttonRefresh" runat="server" Text="Refresh" OnClick="buttonRefresh_Click" />
            <asp:LinkButton ID="lbFileDescColapse" runat="server" Text="File description" />
            <asp:Panel ID="panelDescription" runat="server">
                <pre id="literalFileDescription" runat="server"></pre>
            </asp:Panel>
            <ajaxToolkit:CollapsiblePanelExtender ID="cpeDemo" runat="server" TargetControlID="panelDescription"
                ExpandControlID="lbFileDescColapse" CollapseControlID="lbFileDescColapse" Collapsed="true" />
        </ContentTemplate>
    </asp:UpdatePanel>
    <asp:UpdatePanel ID="updatePaneFileContent" runat="server">
        <ContentTemplate>
            <asp:GridView ID="gridViewLog" runat="server" CssClass="grid" AutoGenerateColumns="false" AllowSorting="true" AllowPaging="true" PageSize="20"
                OnSorting="gridViewLog_Sorting" OnPageIndexChanging="gridViewLog_PageIndexChanging" OnRowDataBound="gridViewLog_RowDataBound">
                <Columns>
                    <asp:BoundField DataField="Nr" HeaderText="Nr" SortExpression="Nr" />
                    <asp:BoundField DataField="Type" HeaderText="Type" SortExpression="Type" />
                    <asp:BoundField DataField="Time" HeaderText="Time" SortExpression="Time" />
                    <asp:BoundField DataField="Message" HeaderText="Message" SortExpression="Message" />
                </Columns>
            </asp:GridView>
        </ContentTemplate>
        <Triggers>
            <asp:AsyncPostBackTrigger ControlID="ddlFiles" />
            <asp:AsyncPostBackTrigger ControlID="buttonRefresh" />
        </Triggers>
    </asp:UpdatePanel>
    <asp:UpdatePanel ID="UpdatePanel2" runat="server">
        <ContentTemplate>
            <asp:CheckBox ID="WrapCheckbox" runat="server" Text="Wrap text" Checked="true"
                onclick="document.body.classList.toggle('nowrap', !this.checked);" />
            Lines: <asp:TextBox ID="tbPageSize" runat="server" Text="20" Width="40" AutoPostBack="true" OnTextChanged="tbPageSize_TextChanged" />
            <ajaxToolkit:FilteredTextBoxExtender ID="FilteredTextBoxExtender2" runat="server" TargetControlID="tbPageSize" FilterType="Numbers" />
        </ContentTemplate>
    </asp:UpdatePanel>
</asp:Content>
