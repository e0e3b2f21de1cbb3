<%@ Page Title="Register" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="Register.aspx.cs" Inherits="SYRALIX.Account.Register" %>
<%@ Register TagPrefix="syralix" Namespace="SYRALIX.Account" Assembly="SYRALIX" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>Register</h2>
    <asp:Panel ID="panelNormal" runat="server">
        <p>Use the form below to create a new account.</p>
    </asp:Panel>
    <asp:Panel ID="panelErrorCount" runat="server" Visible="false" CssClass="error">
        <p>Registration of new users is closed or the number of users is limited.</p>
    </asp:Panel>
    <syralix:CancellableCreateUserWizard ID="RegisterUser" runat="server" OnCreatingUser="RegisterUser_CreatingUser" OnCreatedUser="RegisterUser_CreatedUser">
        <WizardSteps>
            <asp:CreateUserWizardStep ID="RegisterUserWizardStep" runat="server">
                <ContentTemplate>
                    <p class="error"><asp:Literal ID="ErrorMessage" runat="server" /></p>
                    <table>
                        <tr><td><asp:Label runat="server" AssociatedControlID="UserName">User name</asp:Label></td>
                            <td><asp:TextBox ID="UserName" runat="server" />
                                <asp:RequiredFieldValidator runat="server" ControlToValidate="UserName" CssClass="error" ErrorMessage="The user name is required." /></td></tr>
                        <tr><td><asp:Label runat="server" AssociatedControlID="Email">E-mail</asp:Label></td>
                            <td><asp:TextBox ID="Email" runat="server" /></td></tr>
                        <tr><td><asp:Label runat="server" AssociatedControlID="Password">Password</asp:Label></td>
                            <td><asp:TextBox ID="Password" runat="server" TextMode="Password" />
                                <asp:RequiredFieldValidator runat="server" ControlToValidate="Password" CssClass="error" ErrorMessage="The password is required." /></td></tr>
                        <tr><td><asp:Label runat="server" AssociatedControlID="ConfirmPassword">Confirm password</asp:Label></td>
                            <td><asp:TextBox ID="ConfirmPassword" runat="server" TextMode="Password" />
                                <asp:CompareValidator runat="server" ControlToCompare="Password" ControlToValidate="ConfirmPassword" CssClass="error" ErrorMessage="The passwords do not match." /></td></tr>
                    </table>
                    <asp:Button ID="CreateUserButton" runat="server" CommandName="MoveNext" Text="Register" />
                </ContentTemplate>
                <CustomNavigationTemplate />
            </asp:CreateUserWizardStep>
            <asp:CompleteWizardStep runat="server" />
        </WizardSteps>
    </syralix:CancellableCreateUserWizard>
</asp:Content>
