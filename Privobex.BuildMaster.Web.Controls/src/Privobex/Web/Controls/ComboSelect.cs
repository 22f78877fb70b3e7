/*
 * Renders a server-side select element and a script that applies the inedojq_comboselect plugin,
 * so users can pick a listed option or, when AllowNew is on, enter a value of their own. Items and
 * Attributes feed Render, which writes the select, its options (grouped into optgroup elements
 * when OptionGroupSeparator is set) and a script whose options come from AllowNew, AllowNewUrl,
 * SelectedValue and AutoPostBack. On postback the page reads the field whose name is UniqueID and
 * passes it to LoadPostData. That method updates SelectedValue, and when the value changed,
 * RaisePostDataChangedEvent raises SelectedIndexChanged.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.Web.ClientResources;

namespace Privobex.Web.Controls
{
    /// <summary>
    /// The <b>inedojq_comboselect</b> jQuery plugin applies specific styling and behavior to <b>select</b> elements.
    /// This allows users to enter a new value into the select element.
    /// </summary>
    [ValidationProperty("SelectedValue")]
    public class ComboSelect : Control, IAttributeAccessor, IPostBackDataHandler
    {
        /// <summary>
        /// Holds the last value assigned to SelectedValue, so a value that matches no item (such as
        /// one the user entered) can still be read back.
        /// </summary>
        private string selectedValue;

        public ComboSelect()
        {
            // Both collections exist from construction, so Class, Style and markup items can be
            // set before rendering.
            this.Items = new ListItemCollection();
            this.Attributes = new NameValueCollection();
        }

        /// <summary>
        /// Gets or sets whether to automatically postback when the selection is changed by the user.
        /// </summary>
        public bool AutoPostBack { get; set; }

        /// <summary>
        /// Gets or sets a string to build grouping options out of, or null if not existing.
        /// </summary>
        public string OptionGroupSeparator { get; set; }

        /// <summary>
        /// Gets a list of static options to display.
        /// </summary>
        [PersistenceMode(PersistenceMode.InnerDefaultProperty)]
        public virtual ListItemCollection Items { get; private set; }

        public string SelectedValue
        {
            get
            {
                // Prefers the first selected item's value and falls back to the stored field only
                // when no item is selected.
                return
                    (from i in this.Items.Cast<ListItem>()
                     where i.Selected
                     select i.Value).FirstOrDefault() ?? this.selectedValue;
            }
            set
            {
                bool selectionFound = false;

                // Clears every item's selection and selects only the first item whose value
                // matches, so duplicate values never yield two selected options. A null value
                // leaves everything unselected.
                foreach (ListItem item in this.Items)
                {
                    item.Selected = false;

                    if (!selectionFound && item.Value == value && (value != null))
                    {
                        item.Selected = true;
                        selectionFound = true;
                    }
                }

                this.selectedValue = value;
            }
        }

        public virtual string Class
        {
            get { return this.Attributes["class"]; }
            set { this.Attributes["class"] = value; }
        }

        public virtual string Style
        {
            get { return this.Attributes["style"]; }
            set { this.Attributes["style"] = value; }
        }

        public bool AllowNew { get; set; }

        public string AllowNewUrl { get; set; }

        public virtual NameValueCollection Attributes { get; private set; }

        protected override void OnPreRender(EventArgs e)
        {
            // The ID is fixed here so that the ClientID used by the script's jQuery selector
            // matches the rendered id attribute.
            this.EnsureID();
            this.IncludeClientResourceInPage(PrivobexLibCR.inedojq_comboselect);
            base.OnPreRender(e);
        }
        protected virtual void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute("id", this.ClientID);
            // The name is UniqueID because that is the key under which the posted value reaches
            // LoadPostData.
            writer.AddAttribute("name", this.UniqueID);
            // Custom attributes, including class and style, are written after id and name.
            foreach (string key in this.Attributes.AllKeys)
                writer.AddAttribute(key, this.Attributes[key]);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            this.AddAttributesToRender(writer);
            writer.RenderBeginTag(HtmlTextWriterTag.Select);
            this.RenderContents(writer);
            writer.RenderEndTag();
            // The plugin call follows the closing select tag, so the element already exists when
            // the script runs.
            writer.Write("<script type=\"text/javascript\">$('#{0}').inedojq_comboselect(", this.ClientID);
            writer.Write('{');
            
            // allowNew
            writer.Write("allowNew:");
            // allowNew is written as a bare true or false, or as the quoted, encoded URL when one
            // is given, for example allowNew:"/add" for AllowNewUrl "/add".
            if (this.AllowNew)
            {
                if (string.IsNullOrWhiteSpace(this.AllowNewUrl))
                    writer.Write("true");
                else
                    writer.Write(HttpUtility.JavaScriptStringEncode(this.AllowNewUrl, true));
            }
            else
            {
                writer.Write("false");
            }

            // selectedValue
            writer.Write(",selectedValue:{0}", HttpUtility.JavaScriptStringEncode(this.SelectedValue, true));

            // autoPostBack
            if (this.AutoPostBack)
                writer.Write(",autoPostBack: '" + HttpUtility.JavaScriptStringEncode(this.Page.ClientScript.GetPostBackEventReference(this, "")) + "'");
            
            writer.Write("});</script>");
        }
        protected virtual void RenderContents(HtmlTextWriter writer)
        {
            if (this.Items.Count == 0)
                return;

            bool selectionFound = false;
            
            var items = from li in this.Items.Cast<ListItem>()
                        select
                            new
                            {
                                // With separator "/", the text "Fruit/Apple" gives the label
                                // "Apple" in group "Fruit". Splitting into at most two parts means
                                // "A/B/C" gives group "A" and text "B/C". Text without the
                                // separator stays whole and has a null group.
                                Text = string.IsNullOrWhiteSpace(this.OptionGroupSeparator)
                                ? li.Text
                                : li.Text.Split(new[] { this.OptionGroupSeparator }, 2, StringSplitOptions.None).Last(),
                                li.Value,
                                li.Attributes,
                                li.Enabled,
                                li.Selected,
                                OptionGroup = string.IsNullOrWhiteSpace(this.OptionGroupSeparator) || string.IsNullOrEmpty(li.Text) || !li.Text.Contains(this.OptionGroupSeparator)
                                ? null
                                : li.Text.Split(new[] { this.OptionGroupSeparator }, 2, StringSplitOptions.None).First()
                            };

            // Grouping keeps groups in the order of their first item, and all ungrouped items form
            // one group with a null key.
            var groups = from i in items
                         group i by i.OptionGroup;
            
            foreach (var group in groups)
            {
                if (!string.IsNullOrWhiteSpace(group.Key))
                {
                    writer.AddAttribute("label", group.Key);
                    writer.RenderBeginTag("optgroup");
                }

                foreach (var li in group)
                {
                    // Disabled items are left out of the output, but their optgroup is still
                    // written.
                    if (!li.Enabled)
                        continue;

                    writer.WriteBeginTag("option");
                    // More than one selected rendered item throws InvalidOperationException while
                    // rendering.
                    if (li.Selected)
                    {
                        //Matching JavaScript behavior, don't allow more than one item to be selected in a combo (no lists should be so) 
                        if (selectionFound)
                            throw new InvalidOperationException("Only one item maybe selected.");

                        selectionFound = true;
                        writer.WriteAttribute("selected", "selected");
                    }

                    // The value is HTML-encoded as an attribute, and the text is encoded
                    // separately below.
                    writer.WriteAttribute("value", li.Value, true);
                    if (li.Attributes.Count > 0)
                        li.Attributes.Render(writer);

                    // Registering each rendered value lets page event validation accept that value
                    // when it is posted back.
                    if (this.Page != null)
                        this.Page.ClientScript.RegisterForEventValidation(this.UniqueID, li.Value);

                    writer.Write('>');
                    HttpUtility.HtmlEncode(li.Text, writer);
                    writer.WriteEndTag("option");
                    writer.WriteLine();
                }

                if (!string.IsNullOrWhiteSpace(group.Key))
                {
                    writer.RenderEndTag();
                }
            }
        }

        public event EventHandler SelectedIndexChanged;

        string IAttributeAccessor.GetAttribute(string key)
        {
            return this.Attributes[key];
        }
        void IAttributeAccessor.SetAttribute(string key, string value)
        {
            this.Attributes[key] = value;
        }

        bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            // A post that matches the current value returns false, so no change event is raised.
            if (this.SelectedValue != postCollection[postDataKey])
            {
                this.SelectedValue = postCollection[postDataKey];
                return true;
            }

            return false;
        }
        /// <summary>
        /// Called by the page only after LoadPostData returned true.
        /// </summary>
        void IPostBackDataHandler.RaisePostDataChangedEvent()
        {
            if (this.SelectedIndexChanged != null)
                this.SelectedIndexChanged(this, EventArgs.Empty);
        }
    }
}
