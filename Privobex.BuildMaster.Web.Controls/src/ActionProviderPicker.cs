/*
 * Renders a hidden form field that stores the chosen action provider, followed by a script that
 * turns it into a client-side picker. CreateChildControls loads the providers for
 * ProviderTypeCode. Render filters them through Filter, resolves each provider's icon from its XML
 * configuration and writes the list as JSON. The field's Value holds either a numeric provider id
 * or "n:" followed by a typed name, and ProviderId, ProviderName and the nested validator all read
 * that one string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility;
using Privobex.Data;
using Privobex.Diagnostics;
using static Privobex.PrivobexLib.Util;
using Privobex.Web;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.Controls
{
    public sealed class ActionProviderPicker : HiddenField
    {
        /// <summary>
        /// Filled in CreateChildControls and read by Render, so child controls must exist before
        /// rendering.
        /// </summary>
        private List<Providers> providers;

        public ActionProviderPicker()
        {
            this.ClientIDMode = ClientIDMode.Static;
            // Static mode keeps ClientID equal to this ID, and the script written in Render uses
            // ClientID as its jQuery selector.
            this.ID = "bm-action-provider-picker";
            this.AllowNameEntry = true;
            ControlDefaulter.InitializeControl(this);
        }

        public int? ApplicationId { get; set; }
        public string ProviderTypeCode { get; set; }
        public int? ProviderId
        {
            get { return AH.ParseInt(this.Value); }
            set
            {
                // A null id is ignored rather than clearing Value, so any earlier value stays.
                if (value.HasValue)
                    this.Value = value.ToString();
            }
        }

        public string ProviderName
        {
            get
            {
                // A name is only read back when name entry is allowed; a value of "n:Build" then
                // yields "Build".
                if (AllowNameEntry)
                {
                    var value = this.Value ?? string.Empty;
                    if (value.StartsWith("n:"))
                        return value.Substring(2);
                }

                return null;
            }
            set
            {
                if (value != null)
                {
                    // The "n:" prefix marks a typed name, which keeps it apart from a numeric id
                    // stored in the same field.
                    this.Value = "n:" + value;
                }
            }
        }
        public Func<Providers, bool> Filter { get; set; }
        public bool AllowNameEntry { get; set; }
        public bool ShowEmptyOption { get; set; }
        public Func<string, string> GetExtensionTypeUrl { get; set; }

        public BaseValidator CreateValidator()
        {
            return new ProviderValidator(this);
        }
        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            this.providers = DB.Providers_GetProviders(this.ProviderTypeCode).ToList();
        }
        protected override void OnPreRender(EventArgs e)
        {
            // The script resource is included only for visible pickers, which matches Render
            // writing nothing when hidden.
            if (this.Visible)
                this.IncludeClientResourceInPage(ControlResources.inedobm_actionproviderpicker);

            base.OnPreRender(e);
        }
        protected override void Render(HtmlTextWriter writer)
        {
            if (!this.Visible)
                return;

            base.Render(writer);

            // The script is written after the hidden field and runs on DOM ready, so the element
            // already exists when it runs.
            writer.Write("<script type=\"text/javascript\">");
            writer.Write("$(function(){");
            writer.Write("$('#{0}').inedobm_actionproviderpicker(", this.ClientID);
            // With no name and ShowEmptyOption off, no entry comes first. With no name and it on,
            // a "(none)" entry with id "" comes first. With the name "Foo", an entry with id
            // "n:Foo" comes first. The filtered providers follow, each with its id, icon URL and
            // required server.
            JavaScript.WriteJson(writer, new
            {
                data = 
                (
                    (string.IsNullOrEmpty(this.ProviderName) && !this.ShowEmptyOption)
                    ? Enumerable.Empty<object>()
                    : (
                        string.IsNullOrEmpty(this.ProviderName)
                        ? new[] { new { id = "", text = "(none)" } }
                        : new[] { new { id = "n:" + this.ProviderName, text = this.ProviderName } }
                    )
                ).Concat
                (
                    this.providers
                    .Where(p => this.Filter == null || this.Filter(p))
                    .Select(p => new
                    {
                        id = p.Provider_Id,
                        text = p.Provider_Name,
                        iconUrl = this.GetProviderIconUrl(p.Provider_Configuration),
                        requiredServerId = p.ExecuteOn_Server_Id
                    })
                ),
                allowNameEntry = this.AllowNameEntry
            });
            writer.Write(");");
            writer.Write("});");
            writer.Write("</script>");
        }
        private string GetProviderIconUrl(string providerConfiguration)
        {
            try
            {
                var xml = XDocument.Parse(providerConfiguration);
                // A root element MyProvider with Assembly "Ext" gives the type name
                // "MyProvider,Ext".
                var typeName = xml.Root.Name.LocalName + "," + (string)xml.Root.Attribute("Assembly");
                var type = Type.GetType(typeName);
                if (type != null)
                {
                    // An icon declared on the provider's assembly takes precedence over the
                    // GetExtensionTypeUrl callback below.
                    var iconAttribute = type.Assembly.GetCustomAttribute<ExtensionIconAttribute>();
                    if (iconAttribute != null && !string.IsNullOrEmpty(iconAttribute.Url))
                        return iconAttribute.Url;
                }

                if (this.GetExtensionTypeUrl != null)
                {
                    var url = this.GetExtensionTypeUrl(typeName);
                    if (!string.IsNullOrEmpty(url))
                        return url;
                }

                return null;
            }
            catch
            {
                return null;
            }
        }

        private sealed class ProviderValidator : CustomValidator
        {
            private ActionProviderPicker control;

            public ProviderValidator(ActionProviderPicker control)
            {
                this.control = control;

                this.ClientValidationFunction = "inedobm_actionproviderpicker_validate";
                this.CssClass = "validating-textbox-error";
                this.Text = "Required";
            }

            protected override bool EvaluateIsValid()
            {
                // The check passes if ProviderId has a value or a name is present, and a name only
                // counts when AllowNameEntry is on.
                return this.control.ProviderId.HasValue || !string.IsNullOrEmpty(this.control.ProviderName);
            }
        }
    }
}
