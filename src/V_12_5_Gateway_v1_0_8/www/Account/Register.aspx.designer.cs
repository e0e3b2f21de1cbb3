namespace SYRALIX.Account
{
    public partial class Register
    {
        protected global::System.Web.UI.WebControls.Panel panelNormal;
        protected global::System.Web.UI.WebControls.Panel panelErrorCount;
        protected global::System.Web.UI.WebControls.CreateUserWizard RegisterUser;
        protected global::System.Web.UI.WebControls.CreateUserWizardStep RegisterUserWizardStep;
    }
}
