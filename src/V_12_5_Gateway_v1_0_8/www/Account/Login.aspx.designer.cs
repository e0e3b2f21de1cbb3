namespace SYRALIX.Account
{
    public partial class Login
    {
        protected global::System.Web.UI.WebControls.Login loginComponent;
        protected global::System.Web.UI.WebControls.HyperLink RegisterHyperLink;
    }
}
