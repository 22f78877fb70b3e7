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
        public TagTextBox(IEnumerable<string> availableTags, IEnumerable<string> selectedTags = null)
        {
            this.AvailableTags = availableTags?.ToList() ?? new List<string>();
            this.SelectedTags = selectedTags ?? Enumerable.Empty<string>();
            this.Classes.Add("tag-text-box");
        }

        public IList<string> AvailableTags { get; }
        public bool AllowTagCreation { get; set; }

        public IEnumerable<string> SelectedTags
        {
            get
            {
                var tags = (this.Value ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(t => t.Trim()).Where(t => t.Length > 0);
                if (!this.AllowTagCreation)
                    tags = tags.Where(t => this.AvailableTags.Contains(t, StringComparer.OrdinalIgnoreCase));
                return tags.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            }
            set => this.Value = string.Join(",", value ?? Enumerable.Empty<string>());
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
