/*
 * The master page's status bar. On every load it shows who is logged in through Accounts, shows
 * either the logout button or the login link, and reports whether the OPC server kept in
 * Application state is connected. Logout signs out and goes back to the site root.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using SYRALIX.App_Code;

namespace SYRALIX
{
    public partial class SiteMaster : MasterPage
    {
        protected Label labelLoggedUser;
        protected Label labelOpcServer;
        protected LinkButton lbLogout;
        protected HyperLink hlLogin;

        protected void Page_Load(object sender, EventArgs e)
        {
            ActualizeControls();
        }

        /// <summary>
        /// Refreshes the status controls: the logged user and the OPC server connection.
        /// </summary>
        public void ActualizeControls()
        {
            string userName = Accounts.GetLoggedUserName();
            labelLoggedUser.Text = userName == null ? "" : "Logged in as " + userName;
            lbLogout.Visible = userName != null;
            hlLogin.Visible = userName == null;

            // The as-cast gives null when no server was stored, and that case is shown as not
            // connected.
            OpcDbGateway.GatewayOPCServer gatewayOpcServer = Application["opc_server"] as OpcDbGateway.GatewayOPCServer;
            labelOpcServer.Text = gatewayOpcServer != null && gatewayOpcServer.IsConnected ? "OPC server connected" : "OPC server not connected";
        }

        protected void lbLogout_Click(object sender, EventArgs e)
        {
            Accounts.Logout();
            Response.Redirect("~/");
        }
    }
}
