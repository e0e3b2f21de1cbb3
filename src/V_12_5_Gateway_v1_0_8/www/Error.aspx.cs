/*
 * On the page's first request, shows the HTML-encoded message of the last server error and of its
 * inner exception. With no recorded error, or an error with an empty message, it shows "Unknown
 * error.".
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SYRALIX
{
    public partial class GenericErrorPage : System.Web.UI.Page
    {

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                Exception exc = Server.GetLastError();

                if (exc != null)
                {
                    ErrorMessage.Text = HttpUtility.HtmlEncode(exc.Message);

                    if (exc.InnerException != null && exc.InnerException.Message != null)
                    {
                        InnerException.Text = HttpUtility.HtmlEncode(exc.InnerException.Message);
                    }
                }

                if (string.IsNullOrEmpty(ErrorMessage.Text))
                {
                    ErrorMessage.Text = "Unknown error.";
                }
            }
        }
    }
}
