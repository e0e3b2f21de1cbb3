<%@ Page Title="Home" Language="C#" MasterPageFile="~/Site.Master" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>SYRALIX web</h2>
    <p>The web front end of the OpcDbGateway: watch its <a runat="server" href="~/Auth/Alarms.aspx">alarms</a>,
    <a runat="server" href="~/Auth/LogsPage.aspx">logs</a>, <a runat="server" href="~/Auth/DBTables.aspx">database tables</a>
    and <a runat="server" href="~/Auth/OpcTreeView.aspx">OPC items</a>.</p>
</asp:Content>
