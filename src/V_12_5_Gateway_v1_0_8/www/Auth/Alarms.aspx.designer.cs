namespace SYRALIX
{
    public partial class Alarms
    {
        protected global::System.Web.UI.ScriptManagerProxy ScriptManagerProxy1;
        protected global::System.Web.UI.UpdatePanel UpdatePanelHeader;
        protected global::System.Web.UI.WebControls.Label LabelActalTableDesc;
        protected global::System.Web.UI.WebControls.LinkButton lbShowHistory;
        protected global::System.Web.UI.WebControls.LinkButton lbShowActual;
        protected global::System.Web.UI.UpdatePanel UpdatePanel1;
        protected global::System.Web.UI.WebControls.GridView GridView1;
        protected global::System.Web.UI.WebControls.SqlDataSource SqlDataSource1;
        protected global::System.Web.UI.WebControls.SqlDataSource StatusDataSource;
        protected global::System.Web.UI.WebControls.SqlDataSource SqlDataSourceGroup;
        protected global::System.Web.UI.Timer Timer1;
        protected global::System.Web.UI.WebControls.TextBox tbAckComment;
        protected global::System.Web.UI.UpdatePanel UpdatePanel2;
        protected global::System.Web.UI.WebControls.CheckBox WrapCheckbox;
        protected global::System.Web.UI.WebControls.TextBox tbPageSize;
        protected global::AjaxControlToolkit.FilteredTextBoxExtender FilteredTextBoxExtender2;
        protected global::System.Web.UI.WebControls.TextBox UpdateInterval;
        protected global::AjaxControlToolkit.FilteredTextBoxExtender FilteredTextBoxExtender1;
    }
}
