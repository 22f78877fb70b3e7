/*
 * Renders a Knockout component from the server. The host div carries a component binding built
 * from the control name and parameters, and a script right after it applies bindings to that
 * element by id. A separate inline resource registers the component with Knockout. It combines the
 * subclass's view-model function text with a template taken from GetComponentTemplate or, failing
 * that, from an embedded .html file. It declares the type's embedded .js and knockout as
 * dependencies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web;
using static Privobex.PrivobexLib;
using static Privobex.PrivobexLib.Util;
using Privobex.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    public abstract class SimpleKoComponent : ISimpleControl, ISimpleClientResourceConsumer, IMandatoryClientIdPolicyContainer
    {
        protected SimpleKoComponent(string controlName)
        {
            // Whitespace-only names are rejected as well, because the name serves as both the
            // registration key and part of the resource path.
            if (string.IsNullOrWhiteSpace(controlName))
                throw new ArgumentNullException(nameof(controlName));

            this.ControlName = controlName;
        }

        /// <summary>
        /// Raw JavaScript text that is inserted unencoded as the createViewModel value, so it must
        /// be a valid function expression.
        /// </summary>
        protected abstract string GetViewModelFunction { get; }

        protected abstract object GetComponentParameters();

        public bool Visible { get; set; } = true;

        public string ID { get; set; }

        public string ControlName { get; }

        /// <summary>
        /// Always required, because the inline script finds the element by this id.
        /// </summary>
        bool? IMandatoryClientIdPolicyContainer.IsIdRequired => true;

        protected virtual JavascriptResource ViewModelResource
        {
            get
            {
                // The script path is derived from the concrete subclass type, so each component
                // ships a .js file at its own resource path.
                var type = this.GetType();
                return new JavascriptResource(
                    type.Assembly,
                    type.GetResourcePath() + ".js",
                    PrivobexLibWebCR.knockout
                );
            }
        }

        public virtual IEnumerable<ClientResource> GetClientResources()
        {
            // A hidden component contributes no scripts, matching WriteHtml, which also writes
            // nothing.
            if (!this.Visible)
                return Enumerable.Empty<ClientResource>();

            // The registration resource comes first. A null from GetAdditionalClientResources is
            // treated as empty.
            return new[] { this.GetResource() }.Concat(this.GetAdditionalClientResources() ?? Enumerable.Empty<ClientResource>());
        }

        public virtual void WriteHtml(SlimHtmlTextWriter writer)
        {
            if (!this.Visible)
                return;
            
            writer.WriteStartTag("div");
            writer.WriteAttribute("id", this.ID);
            var componentInit = new
            {
                componentName = this.ControlName,
                componentParams = this.GetComponentParameters()
            };

            writer.WriteAttribute("data-bind", "component: " + JavaScript.ToJson(componentInit));

            writer.WriteEndTag();

            writer.WriteStartTag("script");
            writer.WriteAttribute("type", "text/javascript");
            writer.Write("ko.applyBindings(document.getElementById(\"");
            // The id is encoded as a JavaScript string so it stays inside the quoted literal.
            writer.Write(HttpUtility.JavaScriptStringEncode(this.ID));
            writer.Write("\"));");
            writer.WriteEndTag();
        }

        protected virtual IEnumerable<ClientResource> GetAdditionalClientResources()
        {
            return Enumerable.Empty<ClientResource>();
        }

        protected virtual ISimpleControl GetComponentTemplate()
        {
            return null;
        }

        protected virtual string GetComponentTemplateHtml()
        {
            var controlTemplate = this.GetComponentTemplate();
            if (controlTemplate != null)
            {
                // A supplied template control is rendered into a string. The writer is closed
                // before the text is read.
                using (var sw = new StringWriter())
                {
                    using (var writer = new SlimHtmlTextWriter(sw))
                        controlTemplate.WriteHtml(writer);

                    return sw.ToString();
                }
            }
            else
            {
                var baseType = this.GetType();
                // Otherwise the template is read as UTF-8 from the embedded .html file at the
                // type's resource path.
                ClientResource resource = new KnockoutTemplateResource(
                    baseType.Assembly,
                    baseType.GetResourcePath() + ".html"
                );

                using (var stream = resource.Open(ClientResourceManager.Current))
                using (var reader = new StreamReader(stream, PrivobexLib.UTF8Encoding))
                    return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// The control name and the template are string-encoded for their quoted literals, while
        /// the view-model function is appended as code.
        /// </summary>
        private InlineJavascriptResource GetResource()
        {
            var jsContent = new StringBuilder();
            jsContent.Append("ko.components.register(\"");
            jsContent.Append(HttpUtility.JavaScriptStringEncode(this.ControlName));
            jsContent.Append("\",{viewModel:{createViewModel:");
            jsContent.Append(this.GetViewModelFunction);
            jsContent.Append("},template:\"");
            jsContent.Append(HttpUtility.JavaScriptStringEncode(this.GetComponentTemplateHtml()));
            jsContent.Append("\"});");

            // The resource is keyed by "simple-ko/" plus the control name and depends on
            // ViewModelResource.
            return new InlineJavascriptResource(
                this.GetType().Assembly,
                "simple-ko/" + this.ControlName,
                jsContent.ToString(),
                this.ViewModelResource);
        }
    }

    public class InlineJavascriptResource : ClientResource
    {
        public InlineJavascriptResource(Assembly embeddedIn, string relativePath, string scriptText, params ClientResource[] dependencies)
            : base(embeddedIn, relativePath, dependencies)
        {
            this.ScriptText = scriptText;
        }

        public string ScriptText
        {
            get;
            private set;
        }

        /// <summary>
        /// Writes the script text inline between script tags instead of referencing a file.
        /// </summary>
        protected override void WriteHtml(SlimHtmlTextWriter writer, ClientResourceManager resourceManager)
        {
            writer.Write("<script type=\"text/javascript\">");
            writer.Write(this.ScriptText);
            writer.Write("</script>");
        }
    }
}
