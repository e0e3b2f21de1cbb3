// Stand-in for the AjaxControlToolkit, which no package registry serves: only what SYRALIX's code and markup
// use (CascadingDropDown with CascadingDropDownNameValue, CollapsiblePanelExtender, FilteredTextBoxExtender),
// each an extender that registers a small client script for the control it extends.
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace AjaxControlToolkit
{
    public class CascadingDropDownNameValue
    {
        public string name;
        public string value;
        public bool isDefaultValue;

        public CascadingDropDownNameValue(string name, string value) : this(name, value, false) { }

        public CascadingDropDownNameValue(string name, string value, bool defaultValue)
        {
            this.name = name;
            this.value = value;
            this.isDefaultValue = defaultValue;
        }
    }

    public abstract class ExtenderControlBase : Control
    {
        public string TargetControlID { get; set; }

        protected Control FindTarget(string id)
        {
            Control control = string.IsNullOrEmpty(id) ? null : NamingContainer.FindControl(id);
            if (control == null && !string.IsNullOrEmpty(id))
                throw new HttpException("The control '" + id + "' of the extender '" + ID + "' was not found.");
            return control;
        }

        protected static string Js(string value) { return HttpUtility.JavaScriptStringEncode(value ?? "", true); }

        // The statement that attaches the client behaviour, once the page has loaded.
        protected abstract string GetStartupScript();

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            ScriptManager.RegisterClientScriptBlock(this, typeof(ExtenderControlBase), "AjaxControlToolkit", ClientLibrary, true);
            ScriptManager.RegisterStartupScript(this, GetType(), ClientID, GetStartupScript(), true);
        }

        const string ClientLibrary = @"
var AjaxControlToolkit = window.AjaxControlToolkit || {};
AjaxControlToolkit.filter = function (id, chars) {
  var tb = document.getElementById(id);
  tb.oninput = function () {
    var v = tb.value.split('').filter(function (c) { return chars.indexOf(c) >= 0; }).join('');
    if (v != tb.value) tb.value = v;
  };
};
AjaxControlToolkit.collapse = function (panelId, expandId, collapseId, collapsed) {
  var panel = document.getElementById(panelId);
  var set = function (c) { panel.style.display = c ? 'none' : ''; return false; };
  set(collapsed);
  document.getElementById(expandId).onclick = function () { return set(expandId == collapseId && panel.style.display != 'none'); };
  if (collapseId != expandId) document.getElementById(collapseId).onclick = function () { return set(true); };
};
AjaxControlToolkit.lists = AjaxControlToolkit.lists || {};
AjaxControlToolkit.CascadingDropDown = function (o) {
  var self = this, list = document.getElementById(o.target), state = document.getElementById(o.state), key = o.contextKey;
  var save = function () {
    var option = list.options[list.selectedIndex];
    state.value = (option && option.value ? option.value + ':::' + option.text : ':::') + ':::' + (key || '');
  };
  Object.defineProperty(self, 'contextKey', { get: function () { return key; }, set: function (value) { key = value; save(); } });
  self.category = o.category;
  AjaxControlToolkit.lists[o.id] = AjaxControlToolkit.lists[o.target] = self;
  var add = function (text, value, selected) {
    list.options.add(new Option(text, value));
    if (selected) list.value = value;
  };
  // A refill that changes the chosen value tells the page and the child lists, as the user's choice does.
  var refilled = function (before) {
    save();
    if (list.value != before) list.dispatchEvent(new Event('change'));
  };
  list.addEventListener('change', save);
  self.fill = function () {
    var known = '', before = list.value;
    if (o.parent) {
      var parent = document.getElementById(o.parent);
      if (!parent.value) { list.options.length = 0; add(o.prompt, ''); list.disabled = true; refilled(before); return; }
      known = AjaxControlToolkit.lists[o.parent].category + ':' + parent.value + ';';
    }
    var x = new XMLHttpRequest();
    x.open('POST', o.url + '/' + o.method, true);
    x.setRequestHeader('Content-Type', 'application/json; charset=utf-8');
    x.onload = function () {
      var r = JSON.parse(x.responseText), items = r && r.d !== undefined ? r.d : r;
      list.options.length = 0;
      add(o.prompt, '');
      for (var i = 0; i < items.length; i++)
        add(items[i].name, items[i].value, items[i].value == before || (!before && items[i].isDefaultValue));
      list.disabled = false;
      refilled(before);
    };
    x.send(JSON.stringify({ knownCategoryValues: known, category: o.category, contextKey: key }));
  };
  if (o.parent) document.getElementById(o.parent).addEventListener('change', function () { setTimeout(self.fill, 0); });
  setTimeout(self.fill, 0);
};
";
    }

    [Flags]
    public enum FilterTypes { Custom = 1, Numbers = 2, UppercaseLetters = 4, LowercaseLetters = 8 }

    /// <summary>
    /// The real FilteredTextBoxExtender also has FilterMode and InvalidChars for excluding
    /// characters. This stub has neither: it only keeps the allowed characters and strips any
    /// others after each input event.
    /// </summary>
    public class FilteredTextBoxExtender : ExtenderControlBase
    {
        public FilterTypes FilterType { get; set; }
        public string ValidChars { get; set; }

        protected override string GetStartupScript()
        {
            string chars = (FilterType & FilterTypes.Custom) != 0 ? ValidChars ?? "" : "";
            if ((FilterType & FilterTypes.Numbers) != 0) chars += "0123456789";
            if ((FilterType & FilterTypes.UppercaseLetters) != 0) chars += "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            if ((FilterType & FilterTypes.LowercaseLetters) != 0) chars += "abcdefghijklmnopqrstuvwxyz";
            return "AjaxControlToolkit.filter(" + Js(FindTarget(TargetControlID).ClientID) + ", " + Js(chars) + ");";
        }
    }

    /// <summary>
    /// The panel is shown or hidden at once. The real CollapsiblePanelExtender animates the change
    /// and has settings this stub lacks, such as CollapsedSize, ExpandedSize, TextLabelID and
    /// AutoCollapse.
    /// </summary>
    public class CollapsiblePanelExtender : ExtenderControlBase
    {
        public string ExpandControlID { get; set; }
        public string CollapseControlID { get; set; }
        public bool Collapsed { get; set; }

        protected override string GetStartupScript()
        {
            return "AjaxControlToolkit.collapse(" + Js(FindTarget(TargetControlID).ClientID) + ", " + Js(FindTarget(ExpandControlID).ClientID) + ", "
                + Js(FindTarget(CollapseControlID).ClientID) + ", " + (Collapsed ? "true" : "false") + ");";
        }
    }

    // Fills its target list from the page's ServiceMethod in the browser; the chosen value, its text and the
    // context key come back in a hidden field, so that SelectedValue and SelectedItem.Text work on the server
    // after a postback and the list is filled again with the same context key.
    public class CascadingDropDown : ExtenderControlBase
    {
        public string ParentControlID { get; set; }
        public string Category { get; set; }
        public string PromptText { get; set; }
        /// <summary>
        /// There is no ServicePath here. The list is always filled by calling ServiceMethod as a
        /// page method of the current page, whereas the real CascadingDropDown can call any web
        /// service named by ServicePath.
        /// </summary>
        public string ServiceMethod { get; set; }
        public string ContextKey { get; set; }
        public bool UseContextKey { get; set; }

        DropDownList List { get { return (DropDownList)FindTarget(TargetControlID); } }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            Page.InitComplete += delegate
            {
                DropDownList list = List;
                list.EnableViewState = false;
                string[] state = (Page.Request.Form[UniqueID] ?? "").Split(new[] { ":::" }, 3, StringSplitOptions.None);
                if (Page.IsPostBack && state.Length == 3)
                {
                    if (state[0].Length > 0)
                        list.Items.Add(new ListItem(state[1], state[0]));
                    if (UseContextKey)
                        ContextKey = state[2];
                }
            };
        }

        protected override string GetStartupScript()
        {
            string parent = string.IsNullOrEmpty(ParentControlID) ? "null" : Js(FindTarget(ParentControlID).ClientID);
            return "new AjaxControlToolkit.CascadingDropDown({ id: " + Js(ClientID) + ", target: " + Js(List.ClientID) + ", parent: " + parent
                + ", state: " + Js(ClientID) + ", category: " + Js(Category) + ", prompt: " + Js(PromptText) + ", url: " + Js(Page.ResolveUrl(Page.AppRelativeVirtualPath))
                + ", method: " + Js(ServiceMethod) + ", contextKey: " + (UseContextKey ? Js(ContextKey) : "null") + " });";
        }

        protected override void Render(HtmlTextWriter writer)
        {
            DropDownList list = List;
            string state = (list.SelectedItem == null ? ":::" : list.SelectedValue + ":::" + list.SelectedItem.Text) + ":::" + (UseContextKey ? ContextKey : "");
            writer.Write("<input type=\"hidden\" name=\"" + UniqueID + "\" id=\"" + ClientID + "\" value=\"" + HttpUtility.HtmlAttributeEncode(state) + "\" />");
        }
    }
}
