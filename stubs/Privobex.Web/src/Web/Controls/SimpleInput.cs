// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Collections.Specialized;
using System.Web.UI;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls
{
    /// <summary>
    /// An &lt;input&gt; that posts its value back under its unique id and validates it on postback
    /// (required, pattern, <see cref="ServerValidate"/>); when invalid it writes the message after itself.
    /// </summary>
    public class SimpleInput : Element, IPostBackDataHandler, IValidator, ISimplePostControl
    {
        private string key;
        private ValidationResults results = new ValidationResults(true);
        private bool changed;

        public SimpleInput()
            : base("input")
        {
        }

        protected SimpleInput(string tagName)
            : base(tagName)
        {
        }

        public string Value { get; set; }
        /// <summary>The kind of value accepted (checked on postback).</summary>
        public ValidationType Type { get; set; }
        /// <summary>The input's type attribute.</summary>
        protected string InputType { get; set; } = "text";
        public bool Required { get; set; }
        public string DefaultText { get; set; }
        public int MaxLength { get; set; }
        /// <summary>A regular expression the whole value must match.</summary>
        public string Pattern { get; set; }
        public IEnumerable<string> AutoCompleteValues { get; set; }
        /// <summary>Looks up suggestions for the text typed so far; the input names the URL that answers them (a JSON array) in data-autocomplete-url.</summary>
        public Func<string, Task<IEnumerable<string>>> GetAutoCompleteValues { get; set; }
        /// <summary>Like <see cref="GetAutoCompleteValues"/>, also given the lookup request (whose form carries the page's other fields).</summary>
        public Func<string, System.Web.HttpContext, Task<IEnumerable<string>>> GetAutoCompleteValuesWithContext { get; set; }
        public Func<string, ValidationResults> ServerValidate { get; set; }
        /// <summary>Calls <see cref="ServerValidate"/> for an empty value too.</summary>
        public bool ServerValidateIfNullOrEmpty { get; set; }
        public bool ReadOnly { get; set; }
        public event EventHandler ValueChanged;

        public bool IsValid
        {
            get => this.results.IsValid;
            set => this.results = new ValidationResults(value, this.results.Message);
        }

        public string ErrorMessage
        {
            get => this.results.Message;
            set => this.results = new ValidationResults(this.results.IsValid, value);
        }

        public void Validate()
        {
            var value = this.Value ?? string.Empty;
            if (string.IsNullOrEmpty(value))
            {
                if (this.Required)
                {
                    this.results = new ValidationResults(false, "Required.");
                    return;
                }
                if (!this.ServerValidateIfNullOrEmpty)
                {
                    this.results = new ValidationResults(true);
                    return;
                }
            }
            else if (this.Type != ValidationType.None && !(int.TryParse(value, out int n) && (this.Type != ValidationType.NonNegativeInteger || n >= 0)))
            {
                this.results = new ValidationResults(false, this.Type == ValidationType.NonNegativeInteger ? "Must be a non-negative integer." : "Must be an integer.");
                return;
            }
            else if (!string.IsNullOrEmpty(this.Pattern) && !System.Text.RegularExpressions.Regex.IsMatch(value, "^(?:" + this.Pattern + ")$"))
            {
                this.results = new ValidationResults(false, "Invalid format.");
                return;
            }
            this.results = this.ServerValidate?.Invoke(value) ?? new ValidationResults(true);
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (this.Page != null)
            {
                this.Page.RegisterRequiresPostBack(this);
                this.Page.Validators.Add(this);
            }
        }

        protected virtual void SetInputAttributes()
        {
            var name = this.key ?? (this.Page != null ? this.UniqueID : this.ID);
            this.Attributes["type"] = this.InputType;
            this.Attributes["name"] = name;
            this.Attributes["value"] = this.InputType == "password" ? null : this.Value;
            this.Attributes["placeholder"] = string.IsNullOrEmpty(this.DefaultText) ? null : this.DefaultText;
            this.Attributes["required"] = this.Required ? "required" : null;
            this.Attributes["maxlength"] = this.MaxLength > 0 ? this.MaxLength.ToString(System.Globalization.CultureInfo.InvariantCulture) : null;
            this.Attributes["pattern"] = string.IsNullOrEmpty(this.Pattern) ? null : this.Pattern;
            this.Attributes["readonly"] = this.ReadOnly ? "readonly" : null;
            this.Attributes["list"] = this.AutoCompleteValues == null ? null : name + "-suggestions";
            var lookup = this.GetAutoCompleteValues;
            var lookupWithContext = this.GetAutoCompleteValuesWithContext;
            this.Attributes["data-autocomplete-url"] = lookup == null && lookupWithContext == null ? null : Handlers.DynamicHttpHandling.GetProcessRequestDelegateUrl((Handlers.ProcessRequestDelegate)(context =>
            {
                var term = context.Request.QueryString["term"];
                var values = (lookupWithContext != null ? lookupWithContext(term, context) : lookup(term)).GetAwaiter().GetResult() ?? Enumerable.Empty<string>();
                context.Response.ContentType = "application/json";
                context.Response.Write(Newtonsoft.Json.JsonConvert.SerializeObject(values));
            }));
        }

        protected override void Render(HtmlTextWriter writer)
        {
            this.SetInputAttributes();
            base.Render(writer);
            WriteSuggestions(writer, this.Attributes["list"], this.AutoCompleteValues);
            this.WriteMessage(writer);
        }

        public override void WriteHtml(SlimHtmlTextWriter writer)
        {
            if (!this.Visible)
                return;
            this.SetInputAttributes();
            base.WriteHtml(writer);
            WriteSuggestions(writer, this.Attributes["list"], this.AutoCompleteValues);
            this.WriteMessage(writer);
        }

        /// <summary>Writes the suggestions as the &lt;datalist&gt; an input names in its list attribute; nothing when there are none.</summary>
        internal static void WriteSuggestions(System.IO.TextWriter writer, string id, IEnumerable<string> values)
        {
            if (values == null)
                return;
            writer.Write("<datalist id=\"" + System.Web.HttpUtility.HtmlAttributeEncode(id) + "\">");
            foreach (var value in values.Distinct())
                writer.Write("<option value=\"" + System.Web.HttpUtility.HtmlAttributeEncode(value) + "\"></option>");
            writer.Write("</datalist>");
        }

        private void WriteMessage(System.IO.TextWriter writer)
        {
            if (this.results.IsValid)
                return;
            writer.Write("<span class=\"validator\">" + System.Web.HttpUtility.HtmlEncode(this.results.Message ?? "Invalid value.") + "</span>");
        }

        string ISimplePostControl.Key
        {
            get => this.key ?? this.UniqueID;
            set => this.key = value;
        }

        bool ISimplePostControl.IsParticipatingInPost => this.Visible && !this.ReadOnly;

        void ISimplePostControl.SetValue(string value) => this.TakeValue(value);

        void ISimplePostControl.ProcessValidPost() => this.RaiseChanged();

        private bool TakeValue(string value)
        {
            if (value == null)
                return false;
            this.changed = value != this.Value;
            this.Value = value;
            return this.changed;
        }

        private void RaiseChanged()
        {
            if (this.changed)
            {
                this.changed = false;
                this.ValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection postCollection) => this.TakeValue(postCollection[this.key ?? postDataKey]);

        void IPostBackDataHandler.RaisePostDataChangedEvent() => this.RaiseChanged();
    }
}
