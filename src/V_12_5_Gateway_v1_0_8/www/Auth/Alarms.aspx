<%@ Page Title="Alarms" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="Alarms.aspx.cs" Inherits="SYRALIX.Alarms" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <asp:ScriptManagerProxy ID="ScriptManagerProxy1" runat="server" />
    <asp:UpdatePanel ID="UpdatePanelHeader" runat="server">
        <ContentTemplate>
            <h2><asp:Label ID="LabelActalTableDesc" runat="server" Text="Actual Alarms:" /></h2>
            <asp:LinkButton ID="lbShowHistory" runat="server" Text="Show history" CommandArgument="[AlarmStatusHistory]" OnClick="lbChangeSelectTable" />
            <asp:LinkButton ID="lbShowActual" runat="server" Text="Show actual alarms" CommandArgument="[AlarmStatus]" OnClick="lbChangeSelectTable" Visible="false" />
        </ContentTemplate>
    </asp:UpdatePanel>
    <asp:UpdatePanel ID="UpdatePanel1" runat="server">
        <ContentTemplate>
            <asp:GridView ID="GridView1" runat="server" CssClass="grid" DataSourceID="SqlDataSource1" AutoGenerateColumns="false" AllowSorting="true" AllowPaging="true"
                PageSize="20" OnRowDataBound="GridView1_RowDataBound" OnSorting="GridView1_Sorting" OnPageIndexChanging="GridView1_PageIndexChanging" OnRowCommand="GridView1_RowCommand">
                <Columns>
                    <asp:BoundField DataField="Priority" HeaderText="Priority" SortExpression="Priority" />
                    <asp:BoundField DataField="ID" HeaderText="ID" SortExpression="ID" />
                    <asp:TemplateField>
                        <HeaderTemplate>
                            Group<br /><asp:DropDownList ID="DropDownListGroup" runat="server" DataSourceID="SqlDataSourceGroup" DataTextField="Group_" DataValueField="Group_"
                                AppendDataBoundItems="true" AutoPostBack="true" OnSelectedIndexChanged="DropDownListGroup_SelectedIndexChanged" />
                        </HeaderTemplate>
                        <ItemTemplate><%# Eval("Group_") %></ItemTemplate>
                    </asp:TemplateField>
                    <asp:TemplateField>
                        <HeaderTemplate>
                            Source<br /><asp:TextBox ID="tbAlarmSourceName" runat="server" AutoPostBack="true" OnTextChanged="tbAlarmSourceName_TextChanged" />
                        </HeaderTemplate>
                        <ItemTemplate><%# Eval("AlarmSourceName") %></ItemTemplate>
                    </asp:TemplateField>
                    <asp:TemplateField>
                        <HeaderTemplate>
                            Status<br /><asp:DropDownList ID="DropDownListStatus" runat="server" DataSourceID="StatusDataSource" DataTextField="Status" DataValueField="Status"
                                AppendDataBoundItems="true" AutoPostBack="true" OnSelectedIndexChanged="DropDownListStatus_SelectedIndexChanged" />
                        </HeaderTemplate>
                        <ItemTemplate><asp:Label ID="LabelStatus" runat="server" Text='<%# Eval("Status") %>' /></ItemTemplate>
                    </asp:TemplateField>
                    <asp:BoundField DataField="Time_" HeaderText="Time" SortExpression="Time_" />
                    <asp:BoundField DataField="Message" HeaderText="Message" SortExpression="Message" />
                    <asp:BoundField DataField="Comentar" HeaderText="Comment" SortExpression="Comentar" />
                    <asp:TemplateField>
                        <ItemTemplate>
                            <asp:Button ID="buttonAck" runat="server" Text="Acknowledge" CommandName="Acknowledge" CommandArgument='<%# Eval("ID") %>' />
                        </ItemTemplate>
                    </asp:TemplateField>
                </Columns>
            </asp:GridView>
            <asp:SqlDataSource ID="SqlDataSource1" runat="server" DataSourceMode="DataSet" />
            <asp:SqlDataSource ID="StatusDataSource" runat="server" DataSourceMode="DataSet" />
            <asp:SqlDataSource ID="SqlDataSourceGroup" runat="server" DataSourceMode="DataSet" />
            <asp:Timer ID="Timer1" runat="server" OnTick="Timer1_Tick" />
            <p>Acknowledge comment: <asp:TextBox ID="tbAckComment" runat="server" Width="300" /></p>
        </ContentTemplate>
    </asp:UpdatePanel>
    <asp:UpdatePanel ID="UpdatePanel2" runat="server">
        <ContentTemplate>
            <asp:CheckBox ID="WrapCheckbox" runat="server" Text="Wrap text" Checked="true"
                onclick="document.body.classList.toggle('nowrap', !this.checked);" />
            Lines: <asp:TextBox ID="tbPageSize" runat="server" Text="20" Width="40" AutoPostBack="true" OnTextChanged="tbPageSize_TextChanged" />
            <ajaxToolkit:FilteredTextBoxExtender ID="FilteredTextBoxExtender2" runat="server" TargetControlID="tbPageSize" FilterType="Numbers" />
            Refresh [ms]: <asp:TextBox ID="UpdateInterval" runat="server" Width="60" AutoPostBack="true" OnTextChanged="UpdateInterval_TextChanged" />
            <ajaxToolkit:FilteredTextBoxExtender ID="FilteredTextBoxExtender1" runat="server" TargetControlID="UpdateInterval" FilterType="Numbers" />
        </ContentTemplate>
    </asp:UpdatePanel>
</asp:Content>
