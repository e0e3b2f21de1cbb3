namespace SYRALIX
{
    public partial class About
    {
        protected global::System.Web.UI.WebControls.Label currentRegisteredLabel;
        protected global::System.Web.UI.WebControls.Label currentLoggedLabel;
    }
}
