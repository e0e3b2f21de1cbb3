<%@ Page Title="Log in" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="Login.aspx.cs" Inherits="SYRALIX.Account.Login" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>Log in</h2>
    <asp:Login ID="loginComponent" runat="server" OnLoggingIn="loginComponent_LoggingIn" OnLoggedIn="loginComponent_LoggedIn">
        <LayoutTemplate>
            <p class="error"><asp:Literal ID="FailureText" runat="server" /></p>
            <table>
                <tr><td><asp:Label runat="server" AssociatedControlID="UserName">User name</asp:Label></td>
                    <td><asp:TextBox ID="UserName" runat="server" /></td></tr>
                <tr><td><asp:Label runat="server" AssociatedControlID="Password">Password</asp:Label></td>
                    <td><asp:TextBox ID="Password" runat="server" TextMode="Password" /></td></tr>
            </table>
            <asp:Button ID="LoginButton" runat="server" CommandName="Login" Text="Log in" />
        </LayoutTemplate>
    </asp:Login>
    <p><asp:HyperLink ID="RegisterHyperLink" runat="server">Register</asp:HyperLink> if you don't have an account.</p>
</asp:Content>
