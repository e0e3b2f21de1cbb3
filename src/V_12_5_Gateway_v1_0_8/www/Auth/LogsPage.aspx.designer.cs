namespace SYRALIX.Auth
{
    public partial class LogsPage
    {
        protected global::System.Web.UI.UpdatePanel updatePanelDropDown;
        protected global::System.Web.UI.WebControls.DropDownList ddlFiles;
        protected global::System.Web.UI.WebControls.LinkButton lbFileDescColapse;
        protected global::System.Web.UI.WebControls.Button buttonRefresh;
        protected global::System.Web.UI.WebControls.Panel panelDescription;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl literalFileDescription;
        protected global::AjaxControlToolkit.CollapsiblePanelExtender cpeDemo;
        protected global::System.Web.UI.UpdatePanel updatePaneFileContent;
        protected global::System.Web.UI.WebControls.GridView gridViewLog;
        protected global::System.Web.UI.UpdatePanel UpdatePanel2;
        protected global::System.Web.UI.WebControls.CheckBox WrapCheckbox;
        protected global::System.Web.UI.WebControls.TextBox tbPageSize;
        protected global::AjaxControlToolkit.FilteredTextBoxExtender FilteredTextBoxExtender2;
    }
}
