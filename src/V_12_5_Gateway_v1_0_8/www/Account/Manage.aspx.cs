/*
 * Lets a logged-in user change their password and shows a confirmation message chosen by the query
 * string. On first load, visitors who are not logged in are redirected to the login page;
 * otherwise the password control is bound to the session's user name.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using SYRALIX.App_Code;

namespace SYRALIX.Account
{
    public partial class Manage : System.Web.UI.Page
    {
        protected void Page_Load()
        {
            if (!IsPostBack)
            {
                if (!Accounts.IsLogged())
                {
                    Response.Redirect("~/Account/Login.aspx");
                    return;
                }
                
                // ToString on a missing session entry throws, so this relies on the IsLogged check
                // above.
                changePasswordControl.UserName = Session["UserLoggedIn"].ToString();

                // Render success message
                var message = Request.QueryString["m"];
                if (message != null)
                {
                    // Strip the query string from action
                    Form.Action = ResolveUrl("~/Account/Manage.aspx");

                    // Unknown codes such as m=Foo yield an empty message, which keeps the success
                    // panel hidden below.
                    SuccessMessage =
                        message == "ChangePwdSuccess" ? "Your password has been changed."
                        : message == "SetPwdSuccess" ? "Your password has been set."
                        : message == "RemoveLoginSuccess" ? "The external login was removed."
                        : String.Empty;
                    successMessage.Visible = !String.IsNullOrEmpty(SuccessMessage);
                }
            }
        }

        protected string SuccessMessage
        {
            get;
            private set;
        }

        protected bool CanRemoveExternalLogins
        {
            get;
            private set;
        }
    }
}
