// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Privobex.Web.Controls
{
    /// <summary>
    /// A text box that validates itself on postback (required, data type, pattern, server check) and, when invalid,
    /// writes its message after the input; the page's <see cref="Page.IsValid"/> reflects it.
    /// </summary>
    public class ValidatingTextBox : TextBox, IValidator, ISimpleControl, ISimplePostControl
    {
        private bool isValid = true;

        public ValidatingTextBox()
        {
        }

        private string key;
        private string posted;

        string ISimplePostControl.Key
        {
            get => this.key ?? this.UniqueID;
            set => this.key = value;
        }

        bool ISimplePostControl.IsParticipatingInPost => this.Visible && this.Enabled && !this.ReadOnly;

        void ISimplePostControl.SetValue(string value) => this.posted = value;

        void ISimplePostControl.ProcessValidPost()
        {
            if (this.posted == null || this.posted == this.Text)
                return;
            this.Text = this.posted;
            this.OnTextChanged(EventArgs.Empty);
        }

        public bool Required { get; set; }
        /// <summary>Placeholder shown while the box is empty.</summary>
        public string DefaultText { get; set; }
        public string ValidationExpression { get; set; }
        public ValidationDataType Type { get; set; } = ValidationDataType.String;
        /// <summary>The message shown when the value is not valid.</summary>
        public string ValidatorText { get; set; }
        public bool AllowBrowserAutoComplete { get; set; } = true;
        public IEnumerable<string> AutoCompleteValues { get; set; }
        public event ServerValidateEventHandler ServerValidate;

        public string ErrorMessage
        {
            get => this.ValidatorText;
            set => this.ValidatorText = value;
        }

        public bool IsValid
        {
            get => this.isValid;
            set => this.isValid = value;
        }

        public void Validate()
        {
            this.isValid = true;
            string message = null;
            var text = this.Text ?? string.Empty;
            if (string.IsNullOrWhiteSpace(text))
            {
                if (this.Required)
                {
                    this.isValid = false;
                    message = "Required.";
                }
            }
            else if (this.Type != ValidationDataType.String && !IsOfType(text, this.Type))
            {
                this.isValid = false;
                message = "Must be " + (this.Type == ValidationDataType.Integer ? "an integer." : "a " + this.Type.ToString().ToLowerInvariant() + ".");
            }
            else if (!string.IsNullOrEmpty(this.ValidationExpression) && !Regex.IsMatch(text, "^(?:" + this.ValidationExpression + ")$"))
            {
                this.isValid = false;
                message = "Invalid format.";
            }
            if (this.isValid && this.ServerValidate != null && (!string.IsNullOrEmpty(text) || this.Required))
            {
                var args = new ServerValidateEventArgs(text, true);
                this.ServerValidate(this, args);
                this.isValid = args.IsValid;
                message = "Invalid value.";
            }
            if (!this.isValid && string.IsNullOrEmpty(this.ValidatorText))
                this.ValidatorText = message;
        }

        private static bool IsOfType(string text, ValidationDataType type)
        {
            switch (type)
            {
                case ValidationDataType.Integer:
                    return int.TryParse(text, out _);
                case ValidationDataType.Double:
                case ValidationDataType.Currency:
                    return double.TryParse(text, out _);
                case ValidationDataType.Date:
                    return DateTime.TryParse(text, out _);
                default:
                    return true;
            }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            this.Page?.Validators.Add(this);
        }

        /// <summary>The scripts and styles the text box needs in its page.</summary>
        public virtual IEnumerable<ClientResources.ClientResource> GetClientResources() => Enumerable.Empty<ClientResources.ClientResource>();

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            foreach (var resource in this.GetClientResources() ?? Enumerable.Empty<ClientResources.ClientResource>())
                this.IncludeClientResourceInPage(resource);
        }

        protected override void OnUnload(EventArgs e)
        {
            this.Page?.Validators.Remove(this);
            base.OnUnload(e);
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            if (!string.IsNullOrEmpty(this.DefaultText))
                writer.AddAttribute("placeholder", this.DefaultText);
            if (this.Required)
                writer.AddAttribute("required", "required");
            if (!this.AllowBrowserAutoComplete)
                writer.AddAttribute("autocomplete", "off");
            if (this.AutoCompleteValues != null)
                writer.AddAttribute("list", this.UniqueID + "-suggestions");
            base.AddAttributesToRender(writer);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            if (this.Page == null)
            {
                // outside a page (WriteHtml): TextBox needs a page only for its postback checks
                this.RenderOutsidePage(writer);
            }
            else
            {
                base.Render(writer);
                this.RenderValidatorText(writer);
            }
            SimpleInput.WriteSuggestions(writer, this.UniqueID + "-suggestions", this.AutoCompleteValues);
            using (var slim = new SlimHtmlTextWriter(writer, writer.Indent))
                this.PostRender(slim);
        }

        /// <summary>Writes what follows the text box (a script that attaches behaviour to it); nothing by default.</summary>
        protected virtual void PostRender(SlimHtmlTextWriter writer)
        {
        }

        private void RenderValidatorText(HtmlTextWriter writer)
        {
            if (this.isValid)
                return;
            writer.Write("<span class=\"validator\">");
            writer.Write(HttpUtility.HtmlEncode(this.ValidatorText ?? "Invalid value."));
            writer.Write("</span>");
        }

        private void RenderOutsidePage(HtmlTextWriter writer)
        {
            bool multiline = this.TextMode == TextBoxMode.MultiLine;
            writer.WriteBeginTag(multiline ? "textarea" : "input");
            var id = string.IsNullOrEmpty(this.ID) ? null : this.ClientID;
            if (id != null)
            {
                writer.WriteAttribute("id", id);
                writer.WriteAttribute("name", this.UniqueID);
            }
            if (!multiline)
                writer.WriteAttribute("type", this.TextMode == TextBoxMode.Password ? "password" : "text");
            if (!string.IsNullOrEmpty(this.CssClass))
                writer.WriteAttribute("class", this.CssClass, true);
            if (!string.IsNullOrEmpty(this.DefaultText))
                writer.WriteAttribute("placeholder", this.DefaultText, true);
            if (this.AutoCompleteValues != null)
                writer.WriteAttribute("list", this.UniqueID + "-suggestions", true);
            if (multiline)
            {
                writer.Write('>');
                writer.Write(HttpUtility.HtmlEncode(this.Text ?? string.Empty));
                writer.WriteEndTag("textarea");
            }
            else
            {
                if (this.TextMode != TextBoxMode.Password)
                    writer.WriteAttribute("value", this.Text ?? string.Empty, true);
                writer.Write(" />");
            }
            this.RenderValidatorText(writer);
        }

        void ISimpleControl.WriteHtml(SlimHtmlTextWriter writer) => this.WriteHtml(writer);

        protected virtual void WriteHtml(SlimHtmlTextWriter writer)
        {
            if (!this.Visible)
                return;
            writer.CloseStartTag();
            using (var html = new HtmlTextWriter(writer))
                this.RenderControl(html);
        }
    }
}
