/*
 * Renders a dp-tagtextbox component whose params carry the tag-creation flag, the default text,
 * the available tags and the selected tags. Each tag set can come either from a list or from a
 * preformatted array string. The two sources exclude each other, and the string wins whenever it
 * is non-empty. GetParameters reads the Value properties, which build an array from the list only
 * when no string is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using Privobex.Web.ClientResources;

namespace Privobex.Web.Controls
{
    public class DpTagTextBox : DpComponent
    {
        public DpTagTextBox() : base("dp-tagtextbox") {}
        public bool AllowTagCreation { get; set; }
        public string DefaultText { get; set; }
        /// <summary>
        /// The available Tags
        /// </summary>
        public IEnumerable<string> Tags
        {
            get => this.tags;
            // Assigning a list drops any TagsValue string, so the new list is what gets rendered.
            set { this.tags = value; this.tagsValue = null; }
        }

        List<string> selectedTags = new List<string>();
        /// <summary>
        /// The selected tags.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown if trying to access and <see cref="SelectedTagsValue"/> is set.</exception>
        public IList<string> SelectedTags {
            // Refuses list access while a non-empty SelectedTagsValue is set, because that string
            // would take precedence and any list edits would not be rendered.
            get
            {
                if (!String.IsNullOrEmpty(this.selectedTagsValue))
                    throw new InvalidOperationException("Cannot use SelectedTags if SelectedTagsValue is set.");
                return this.selectedTags;
            }
        }

        string tagsValue;
        IEnumerable<string> tags;

        public string TagsValue
        {
            get
            {
                if (!String.IsNullOrEmpty(this.tagsValue))
                    return this.tagsValue;

                if (this.tags == null)
                    return null;

                // Each tag is escaped and double-quoted, so tags a and b"c give ["a","b\"c"]. An
                // empty list gives "[]", which is non-empty and so is still emitted.
                return "[" + String.Join(",", this.tags.Select(t => HttpUtility.JavaScriptStringEncode(t, true))) + "]";
            }
            set
            {
                this.tags = null;
                this.tagsValue = value;
            }
        }

        string selectedTagsValue;
        public string SelectedTagsValue
        {
            get
            {
                if (!String.IsNullOrEmpty(this.selectedTagsValue))
                    return this.selectedTagsValue;

                if (this.selectedTags == null)
                    return null;

                return "[" + String.Join(",", this.selectedTags.Select(t => HttpUtility.JavaScriptStringEncode(t, true))) + "]";
            }
            set
            {
                // Clears the list, so assigning null or "" leaves an empty list and the getter
                // then returns "[]".
                this.selectedTags.Clear();
                this.selectedTagsValue = value;
            }
        }

        protected override void AddRequiredClientResources(IClientResourceHost host)
        {
            host.IncludeClientResource(PrivobexLibCR2.dp_tagtextbox);
        }

        protected override Dictionary<string, string> GetParameters()
        {
            var parameters = new Dictionary<string,string>();
            // Only AllowTagCreation is always sent; the other entries are omitted when null or
            // empty. Selected tags are sent under the key SelectedTagsValue.
            parameters.Add("AllowTagCreation",this.AllowTagCreation ? "true" : "false");

            if (!String.IsNullOrEmpty(this.DefaultText))
                parameters.Add("DefaultText", HttpUtility.JavaScriptStringEncode(this.DefaultText, true));

            var fromTags = this.TagsValue;
            if (!String.IsNullOrEmpty(fromTags))
                parameters.Add("Tags", fromTags);

            var fromSel = this.SelectedTagsValue;
            if (!String.IsNullOrEmpty(fromSel))
                parameters.Add("SelectedTagsValue", fromSel);

            return parameters;
        }
    }
}
