/*
 * Code-behind for the login page. Before the membership check, Accounts.Login with false can
 * cancel the attempt and show its reason. After a successful login, Accounts.Login runs again with
 * true before redirecting to a local ReturnUrl or the site root.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using SYRALIX.App_Code;

namespace SYRALIX.Account
{
    public partial class Login : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            RegisterHyperLink.NavigateUrl = "Register.aspx";
            // Encoding keeps the whole ReturnUrl as a single query value on the register link.
            string host = HttpUtility.UrlEncode(Request.QueryString["ReturnUrl"]);
            if (!String.IsNullOrEmpty(host))
            {
                RegisterHyperLink.NavigateUrl += "?ReturnUrl=" + host;
            }
        }

        protected void loginComponent_LoggingIn(object sender, LoginCancelEventArgs e)
        {
            string sReason = "";
            if (!Accounts.Login(loginComponent.UserName, ref sReason, false))
            {
                Literal failureText = (Literal)loginComponent.FindControl("FailureText");
                if (failureText != null)
                {
                    failureText.Visible = true;

                    if (string.IsNullOrEmpty(sReason))
                    { failureText.Text = "You can't be logged!"; }
                    else
                    { failureText.Text = sReason; }
                }
                
                e.Cancel = true;
            }
        }

        protected void loginComponent_LoggedIn(object sender, EventArgs e)
        {
            string sReason = "";
            // If this second Accounts.Login call fails, the method returns without redirecting.
            if (!Accounts.Login(loginComponent.UserName, ref sReason, true))
            {
                return;
            }
            string returnUrl = Request.QueryString["ReturnUrl"];

            // Only URLs that Accounts.IsLocalUrl accepts are followed; anything else, including a
            // missing ReturnUrl, goes to ~/.
            if (Accounts.IsLocalUrl(returnUrl))
            {
                Response.Redirect(returnUrl);
            }
            else
            {
                Response.Redirect("~/");
            }
        }
    }
}
