namespace SYRALIX
{
    public partial class GenericErrorPage
    {
        protected global::System.Web.UI.WebControls.Literal InnerException;
        protected global::System.Web.UI.WebControls.Literal ErrorMessage;
    }
}
