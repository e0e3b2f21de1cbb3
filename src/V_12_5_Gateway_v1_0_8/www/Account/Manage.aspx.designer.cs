namespace SYRALIX.Account
{
    public partial class Manage
    {
        protected global::System.Web.UI.WebControls.PlaceHolder successMessage;
        protected global::System.Web.UI.WebControls.PlaceHolder changePassword;
        protected global::System.Web.UI.WebControls.ChangePassword changePasswordControl;
    }
}
