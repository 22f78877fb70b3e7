// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Web;
using Privobex.Web.ClientResources;

namespace Privobex.Web.Controls
{
    /// <summary>
    /// A text box of tags (comma-separated), offering the known tags (select2); with <see cref="AllowTagCreation"/>
    /// other tags may be typed.
    /// </summary>
    public class TagTextBox : SimpleInput
    {
        private readonly List<string> selectedTags = new List<string>();
        private string valueRead;

        public TagTextBox()
            : this(null)
        {
        }

        public TagTextBox(IEnumerable<string> availableTags, IEnumerable<string> selectedTags = null)
        {
            this.AvailableTags = availableTags?.ToList() ?? new List<string>();
            this.SelectedTags = selectedTags?.ToList();
            this.Classes.Add("tag-text-box");
        }

        public IList<string> AvailableTags { get; private set; }

        /// <summary>The known tags offered (the same list as <see cref="AvailableTags"/>).</summary>
        public IEnumerable<string> Tags
        {
            get => this.AvailableTags;
            set => this.AvailableTags = value?.ToList() ?? new List<string>();
        }
        public bool AllowTagCreation { get; set; }

        public string Placeholder
        {
            get => this.DefaultText;
            set => this.DefaultText = value;
        }

        /// <summary>
        /// The tags chosen: the ones posted back (read again whenever the posted text changes), with what callers
        /// add to the list written into the box when it renders.
        /// </summary>
        public List<string> SelectedTags
        {
            get
            {
                if (this.Value != this.valueRead)
                {
                    var tags = (this.Value ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(t => t.Trim()).Where(t => t.Length > 0);
                    if (!this.AllowTagCreation)
                        tags = tags.Where(t => this.AvailableTags.Contains(t, StringComparer.OrdinalIgnoreCase));
                    var list = tags.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                    this.selectedTags.Clear();
                    this.selectedTags.AddRange(list);
                    this.valueRead = this.Value;
                }
                return this.selectedTags;
            }
            set
            {
                this.Value = string.Join(",", value ?? Enumerable.Empty<string>());
                _ = this.SelectedTags;
            }
        }

        protected override void SetInputAttributes()
        {
            this.Value = this.valueRead = string.Join(",", this.SelectedTags);
            base.SetInputAttributes();
        }

        protected override IEnumerable<ClientResource> GetClientResources()
        {
            yield return PrivobexLibCR.select2.select2_js;
        }

        protected override void Initialize()
        {
            base.Initialize();
            this.Attributes["data-tags"] = "[" + string.Join(",", this.AvailableTags.Select(t => HttpUtility.JavaScriptStringEncode(t, true))) + "]";
            this.Attributes["data-allow-new"] = this.AllowTagCreation ? "true" : "false";
        }
    }
}
