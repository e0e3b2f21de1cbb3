<%@ Page Title="Manage account" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="Manage.aspx.cs" Inherits="SYRALIX.Account.Manage" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>Manage account</h2>
    <asp:PlaceHolder ID="successMessage" runat="server" Visible="false">
        <p><%: SuccessMessage %></p>
    </asp:PlaceHolder>
    <asp:PlaceHolder ID="changePassword" runat="server">
        <h3>Change password</h3>
        <asp:ChangePassword ID="changePasswordControl" runat="server" SuccessPageUrl="~/Account/Manage.aspx?m=ChangePwdSuccess"
            ContinueDestinationPageUrl="~/Account/Manage.aspx?m=ChangePwdSuccess" />
    </asp:PlaceHolder>
</asp:Content>
