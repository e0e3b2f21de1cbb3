<%@ Page Title="About" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="About.aspx.cs" Inherits="SYRALIX.About" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>About</h2>
    <p>SYRALIX web, the web front end of the OpcDbGateway.</p>
    <p>Registered users: <asp:Label ID="currentRegisteredLabel" runat="server" /></p>
    <p>Logged users: <asp:Label ID="currentLoggedLabel" runat="server" /></p>
</asp:Content>
