<%@ Page Title="OPC items" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="OpcTreeView.aspx.cs" Inherits="SYRALIX.Auth.OpcTreeView" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>OPC items</h2>
    <asp:UpdatePanel ID="UpdatePanel1" runat="server">
        <ContentTemplate>
            <p class="error"><asp:Literal ID="FailureText" runat="server" /></p>
        </ContentTemplate>
    </asp:UpdatePanel>
    <table>
        <tr>
            <td style="vertical-align: top">
                <asp:UpdatePanel ID="UpdatePanel4" runat="server">
                    <ContentTemplate>
                        <asp:TreeView ID="TreeView1" runat="server" OnSelectedNodeChanged="TreeView1_SelectedNodeChanged" />
                    </ContentTemplate>
                </asp:UpdatePanel>
            </td>
            <td style="vertical-align: top">
                <asp:UpdatePanel ID="UpdatePanel3" runat="server">
                    <ContentTemplate>
                        <asp:Timer ID="Timer1" runat="server" OnTick="Timer1_Tick" />
                        <asp:GridView ID="opcItemsGridView" runat="server" CssClass="grid" AutoGenerateColumns="false" AllowSorting="true" AllowPaging="true"
                            OnSorting="opcItemsGridView_Sorting" OnPageIndexChanging="opcItemsGridView_PageIndexChanging" OnRowDataBound="opcItemsGridView_RowDataBound" OnRowCommand="opcItemsGridView_RowCommand">
                            <Columns>
                                <asp:BoundField DataField="Name" HeaderText="Name" SortExpression="Name" />
                                <asp:BoundField DataField="Value" HeaderText="Value" SortExpression="Value" />
                                <asp:BoundField DataField="DataType" HeaderText="Type" SortExpression="DataType" />
                                <asp:BoundField DataField="Quality" HeaderText="Quality" SortExpression="Quality" />
                                <asp:BoundField DataField="TimeStamp" HeaderText="Time stamp" SortExpression="TimeStamp" />
                                <asp:BoundField DataField="Access" HeaderText="Access" SortExpression="Access" />
                                <asp:TemplateField>
                                    <ItemTemplate>
                                        <asp:LinkButton ID="buttonEdit" runat="server" Text="Write" CommandName="Write" CommandArgument='<%# Eval("ItemName") %>' />
                                    </ItemTemplate>
                                </asp:TemplateField>
                            </Columns>
                        </asp:GridView>
                        <p>Value to write: <asp:TextBox ID="item_value" runat="server" /></p>
                    </ContentTemplate>
                    <Triggers>
                        <asp:AsyncPostBackTrigger ControlID="TreeView1" />
                    </Triggers>
                </asp:UpdatePanel>
            </td>
        </tr>
    </table>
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
    <asp:UpdatePanel ID="UpdatePanel5" runat="server">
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
