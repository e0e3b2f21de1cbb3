/*
 * Starts the application's shared pieces: the routes and Accounts, then one OpcDbGateway OPC
 * server that is connected to the OpcServerUrl app setting and kept in Application state for every
 * page. When the application ends, that server is disconnected. Ended sessions go to Accounts, and
 * an unhandled error is rendered by Error.aspx.
 */
using System;
using System.Web;
using System.Web.Configuration;
using System.Web.Routing;
using SYRALIX.App_Code;

namespace SYRALIX
{
    public class Global : HttpApplication
    {
        protected void Application_Start(object sender, EventArgs e)
        {
            RouteConfig.RegisterRoutes(RouteTable.Routes);
            Accounts.Init();

            // The gateway's OPC server, shared by all pages.
            OpcDbGateway.GatewayOPCServer gatewayOpcServer = new OpcDbGateway.GatewayOPCServer();
            gatewayOpcServer.Url = new Opc.URL(WebConfigurationManager.AppSettings["OpcServerUrl"]);
            gatewayOpcServer.Connect();
            Application["opc_server"] = gatewayOpcServer;
        }

        protected void Application_End(object sender, EventArgs e)
        {
            ((OpcDbGateway.GatewayOPCServer)Application["opc_server"]).Disconnect();
        }

        protected void Session_End(object sender, EventArgs e)
        {
            Accounts.Session_End(Session, Application);
        }

        protected void Application_Error(object sender, EventArgs e)
        {
            // The error page reads Server.GetLastError(), so it runs before the error is cleared.
            Response.Clear();
            Server.Execute("~/Error.aspx");
            // Clearing the error keeps ASP.NET's own error page from replacing the page just
            // written.
            Server.ClearError();
        }
    }
}
