/*
 * Code-behind for the registration wizard. The form is hidden when the membership user count has
 * reached the value from Accounts.GetInfoMessage(false) or when Accounts.AllowNewRegistration
 * returns false. CreatingUser validates the email and repeats the count check before a user is
 * created. Afterwards the new user goes through Accounts.Login, and the browser moves to a local
 * ReturnUrl or the site root.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using SYRALIX.App_Code;

namespace SYRALIX.Account
{
    public partial class Register : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // A non-local or missing ReturnUrl leaves the destination empty, and
            // RegisterUser_CreatedUser then falls back to ~/.
            RegisterUser.ContinueDestinationPageUrl = Accounts.IsLocalUrl(Request.QueryString["ReturnUrl"]) ? Request.QueryString["ReturnUrl"] : "";
            if ((Membership.GetAllUsers().Count >= Accounts.GetInfoMessage(false)) || !Accounts.AllowNewRegistration())
            {
                panelNormal.Visible = false;
                panelErrorCount.Visible = true;

                RegisterUser.Visible = false;
                RegisterUser.Enabled = false;
            }
        }

        protected void RegisterUser_CreatedUser(object sender, EventArgs e)
        {
            if (RegisterUser.LoginCreatedUser)
            {
                string sReason = "";
                // The result of Accounts.Login is not checked; the redirect below happens either
                // way.
                Accounts.Login(RegisterUser.UserName, ref sReason, true);
           }
            
            string host = RegisterUser.ContinueDestinationPageUrl;

            if (string.IsNullOrEmpty(host))
            {
                host = "~/";
            }
            Response.Redirect(host);
        }

        /// <summary>
        /// The MailAddress constructor acts as the validator: any address it rejects, including
        /// null or empty input, throws and gives false.
        /// </summary>
        protected bool IsValidEmail(string email)
        {
            try {
                var addr = new System.Net.Mail.MailAddress(email);
                return true;
            }
            catch {
                return false;
            }
        }

        /// <summary>
        /// The email is checked before the user count, so at most one error message is shown. An
        /// exception in these checks is only written to the console, and e.Cancel keeps whatever
        /// value it already had.
        /// </summary>
        protected void RegisterUser_CreatingUser(object sender, LoginCancelEventArgs e)
        {
            try
            {
                if(!IsValidEmail(RegisterUser.Email))
                {
                    e.Cancel = true;
                    Literal errorMessage = (Literal)this.RegisterUserWizardStep.ContentTemplateContainer.FindControl("ErrorMessage");
                    if (errorMessage != null)
                    {
                        errorMessage.Visible = true;
                        errorMessage.Text = "The email address is not correct!";
                    }
                    return;
                }
                if (Membership.GetAllUsers().Count >= Accounts.GetInfoMessage(false))
                {
                    e.Cancel = true;
                    Literal errorMessage = (Literal)this.RegisterUserWizardStep.ContentTemplateContainer.FindControl("ErrorMessage");
                    if (errorMessage != null)
                    {
                        errorMessage.Visible = true;
                        errorMessage.Text = "Number of users is limited!";
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

        }
    }
}
