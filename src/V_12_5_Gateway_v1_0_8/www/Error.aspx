<%@ Page Title="Error" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="Error.aspx.cs" Inherits="SYRALIX.GenericErrorPage" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2 class="error">Error</h2>
    <p>An error occurred while processing your request.</p>
    <p class="error"><asp:Literal ID="ErrorMessage" runat="server" /></p>
    <p><asp:Literal ID="InnerException" runat="server" /></p>
</asp:Content>
