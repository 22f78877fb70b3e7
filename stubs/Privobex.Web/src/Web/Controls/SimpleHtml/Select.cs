// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Collections;
using System.Collections.Specialized;
using System.Web.UI;

namespace Privobex.Web.Controls.SimpleHtml
{
    /// <summary>
    /// The HTML &lt;select&gt; element over a list of <see cref="Option"/>s. Inside a page it posts its value back
    /// under its unique id, and <see cref="SelectedValue"/> reads the posted value.
    /// </summary>
    public class Select : Element, IPostBackDataHandler, ISimplePostControl
    {
        private string selectedValue;

        public Select(params object[] options)
            : base("select")
        {
            this.AddOptions(options);
        }

        public List<Option> Items { get; } = new List<Option>();

        public event EventHandler SelectedValueChanged;

        /// <summary>The value posted back, else the one set, else the first selected option's, else the first option's.</summary>
        public string SelectedValue
        {
            get
            {
                if (this.selectedValue != null)
                    return this.selectedValue;
                var option = this.Items.FirstOrDefault(o => o.Selected) ?? this.Items.FirstOrDefault(o => o.Visible);
                return option == null ? null : option.Value ?? option.InnerText;
            }
            set => this.selectedValue = value;
        }

        private string key;
        private string posted;

        /// <summary>The select's children: options added to them (<c>Controls.Add(option, ...)</c>) join <see cref="Items"/>.</summary>
        protected override ControlCollection CreateControlCollection() => new OptionHost(this);

        internal sealed class OptionHost : ControlCollection
        {
            internal OptionHost(Select owner)
                : base(owner)
            {
                this.Select = owner;
            }

            internal Select Select { get; }
        }

        string ISimplePostControl.Key
        {
            get => this.key ?? this.UniqueID;
            set => this.key = value;
        }

        bool ISimplePostControl.IsParticipatingInPost => this.Visible;

        void ISimplePostControl.SetValue(string value) => this.posted = value;

        void ISimplePostControl.ProcessValidPost()
        {
            if (this.posted == null || this.posted == this.SelectedValue)
                return;
            this.selectedValue = this.posted;
            this.SelectedValueChanged?.Invoke(this, EventArgs.Empty);
        }

        private void AddOptions(IEnumerable items)
        {
            foreach (var item in items)
            {
                switch (item)
                {
                    case null:
                        break;
                    case Option o:
                        this.Items.Add(o);
                        break;
                    case string _:
                        this.AddContent(item);
                        break;
                    case IEnumerable e when !(item is System.Web.UI.Control):
                        this.AddOptions(e);
                        break;
                    default:
                        this.AddContent(item);
                        break;
                }
            }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            this.Page?.RegisterRequiresPostBack(this);
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            if (this.Page != null && this.Attributes["name"] == null)
                writer.AddAttribute("name", this.UniqueID);
            base.AddAttributesToRender(writer);
        }

        public override void WriteHtml(SlimHtmlTextWriter writer)
        {
            if (this.Page != null && this.Attributes["name"] == null)
                this.Attributes["name"] = this.UniqueID;
            base.WriteHtml(writer);
        }

        protected override void WriteInnerHtml(SlimHtmlTextWriter writer)
        {
            writer.CloseStartTag();
            var selected = this.SelectedValue;
            bool selectionWritten = false;
            string currentGroup = null;
            foreach (var option in this.Items.Where(o => o.Visible))
            {
                if (option.OptGroup != currentGroup)
                {
                    if (currentGroup != null)
                        writer.WriteEndTag();
                    currentGroup = option.OptGroup;
                    if (currentGroup != null)
                    {
                        writer.WriteStartTag("optgroup");
                        writer.WriteAttribute("label", currentGroup);
                    }
                }
                bool isSelected = !selectionWritten && selected != null && (option.Value ?? option.InnerText) == selected;
                selectionWritten |= isSelected;
                option.Write(writer, isSelected);
            }
            if (currentGroup != null)
                writer.WriteEndTag();
            base.WriteInnerHtml(writer);
        }

        bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            var posted = postCollection[postDataKey];
            if (posted == null)
                return false;
            bool changed = posted != this.SelectedValue;
            this.selectedValue = posted;
            return changed;
        }

        void IPostBackDataHandler.RaisePostDataChangedEvent() => this.SelectedValueChanged?.Invoke(this, EventArgs.Empty);
    }
}
