// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Collections.Specialized;
using System.Web.UI;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls
{
    /// <summary>
    /// A drop-down list (&lt;select&gt;) over <see cref="SelectListItem"/>s. In a page it posts its value back under
    /// its unique id; <see cref="SelectedValue"/> reads it, and a change raises <see cref="SelectedValueChanged"/>
    /// and <see cref="SelectedValueChangedAsync"/> (with <see cref="AutoPostBack"/>, a change posts the form).
    /// </summary>
    public class SelectList : Element, IPostBackDataHandler, ISimplePostControl
    {
        private string selectedValue;
        private bool changed;
        private string key;

        public SelectList(params SelectListItem[] items)
            : base("select")
        {
            this.Items = new List<SelectListItem>(items ?? new SelectListItem[0]);
            this.IsIdRequired = true; // pages' scripts find a list by its ID: one from its place in the page, which its postback reads too
        }

        public SelectList(IEnumerable<SelectListItem> items)
            : this(items?.ToArray())
        {
        }

        public List<SelectListItem> Items { get; }
        public virtual bool AutoPostBack { get; set; }
        public event EventHandler SelectedValueChanged;
        public Func<Task> SelectedValueChangedAsync { get; set; }

        public string SelectedValue
        {
            get
            {
                if (this.selectedValue != null)
                    return this.selectedValue;
                var item = this.Items.FirstOrDefault(i => i.Selected) ?? this.Items.FirstOrDefault();
                return item?.Value;
            }
            set => this.selectedValue = value;
        }

        public SelectListItem SelectedItem
        {
            get
            {
                var value = this.SelectedValue;
                return this.Items.FirstOrDefault(i => i.Value == value);
            }
        }

        public int SelectedIndex
        {
            get => this.Items.IndexOf(this.SelectedItem);
            set => this.selectedValue = value >= 0 && value < this.Items.Count ? this.Items[value].Value : null;
        }

        string ISimplePostControl.Key
        {
            get => this.key ?? this.UniqueID;
            set => this.key = value;
        }

        bool ISimplePostControl.IsParticipatingInPost => this.Visible;

        void ISimplePostControl.SetValue(string value) => this.TakePostedValue(value);

        void ISimplePostControl.ProcessValidPost() => this.RaiseChanged();

        private bool TakePostedValue(string value)
        {
            if (value == null)
                return false;
            this.changed = value != this.SelectedValue;
            this.selectedValue = value;
            return this.changed;
        }

        private void RaiseChanged()
        {
            if (!this.changed)
                return;
            this.changed = false;
            this.SelectedValueChanged?.Invoke(this, EventArgs.Empty);
            var handler = this.SelectedValueChangedAsync;
            if (handler != null)
                handler().GetAwaiter().GetResult();
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            this.Page?.RegisterRequiresPostBack(this);
        }

        private void SetFormAttributes()
        {
            var name = this.key ?? (this.Page != null ? this.UniqueID : this.ID);
            if (name != null)
                this.Attributes["name"] = name;
            if (this.AutoPostBack && this.Page != null)
            {
                this.IsIdRequired = true;
                this.Attributes["onchange"] = this.Page.ClientScript.GetPostBackEventReference(this, string.Empty);
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            this.SetFormAttributes();
            base.Render(writer);
        }

        public override void WriteHtml(SlimHtmlTextWriter writer)
        {
            this.SetFormAttributes();
            base.WriteHtml(writer);
        }

        protected override void WriteInnerHtml(SlimHtmlTextWriter writer)
        {
            writer.CloseStartTag();
            var selected = this.SelectedValue;
            bool selectionWritten = false;
            string group = null;
            foreach (var item in this.Items)
            {
                if (item.Group != group)
                {
                    if (group != null)
                        writer.WriteEndTag();
                    group = item.Group;
                    if (group != null)
                    {
                        writer.WriteStartTag("optgroup");
                        writer.WriteAttribute("label", group);
                    }
                }
                writer.WriteStartTag("option");
                writer.WriteAttribute("value", item.Value ?? string.Empty);
                if (!selectionWritten && item.Value == selected)
                {
                    writer.WriteAttribute("selected", "selected");
                    selectionWritten = true;
                }
                foreach (string name in item.Attributes.AllKeys)
                    writer.WriteAttribute(name, item.Attributes[name]);
                writer.WriteEncodedText(item.Text ?? string.Empty);
                writer.WriteEndTag();
            }
            if (group != null)
                writer.WriteEndTag();
            base.WriteInnerHtml(writer);
        }

        bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection postCollection)
            => this.TakePostedValue(postCollection[this.key ?? postDataKey]);

        /// <summary>A change is handled as the simple post's: a list that handles that itself (redirecting to its choice) does so here.</summary>
        void IPostBackDataHandler.RaisePostDataChangedEvent() => ((ISimplePostControl)this).ProcessValidPost();
    }
}
