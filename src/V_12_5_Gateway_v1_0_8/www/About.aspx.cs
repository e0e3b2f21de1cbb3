/*
 * Shows site statistics on first load only: the total registered users from the membership
 * provider and the logged-in count from Accounts, each written into a label.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Security;
using SYRALIX.App_Code;

namespace SYRALIX
{
    public partial class About : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                currentRegisteredLabel.Text = Membership.GetAllUsers().Count.ToString();
                currentLoggedLabel.Text = Accounts.GetLoggedCount().ToString();
            }
        }
    }
}
