/*
 * Renders a Knockout component: a wrapper element holding an HTML template, plus an inline script
 * that starts the component with JSON input arguments. Two variants exist: a page-free Element
 * driven by WriteHtml, and a generic Web Forms WebControl keyed on a control type. Both locate the
 * component's .js and .html by the type's name. Both run a named entry point if one is set;
 * otherwise they call ko.applyBindings with a view model constructed on the wrapper element.
 * GetInputArguments, when set, takes precedence over InputArguments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using static Privobex.PrivobexLib.Util;
using Privobex.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    internal class KnockoutContainer : Element, IMandatoryClientIdPolicyContainer
    {
        private Type componentType;
        /// <summary>
        /// A null page yields a null type, which the other constructor rejects with
        /// ArgumentNullException.
        /// </summary>
        public KnockoutContainer(IPrivobexPage page)
            : this(page?.GetType())
        {
        }
        public KnockoutContainer(Type componentType)
            : base("uninclused")
        {
            if (componentType == null)
                throw new ArgumentNullException(nameof(componentType));

            this.componentType = componentType;
            // The default view model name adds "ViewModel" to the type name, so a type named
            // "DeployPage" uses DeployPageViewModel.
            this.ViewModelName = componentType.Name + "ViewModel";
        }

        public string EntryPoint { get; set; }
        public string ViewModelName { get; set; }
        public object InputArguments { get; set; }
        public Func<KnockoutContainer, object> GetInputArguments { get; set; }
        /// <summary>
        /// An ID is always required because the generated script looks the element up by ClientID.
        /// </summary>
        bool? IMandatoryClientIdPolicyContainer.IsIdRequired => true;
        public ICollection<ClientResource> AdditionalDependencies { get; } = new List<ClientResource>();

        /// <summary>
        /// The order is jQuery, Knockout, any added dependencies, then the component's own script.
        /// The component script is last so everything it relies on loads first.
        /// </summary>
        protected override IEnumerable<ClientResource> GetClientResources()
        {
            yield return PrivobexLibWebCR.jquery;
            yield return PrivobexLibWebCR.knockout;
            foreach (var r in this.AdditionalDependencies)
                yield return r;

            var resPath = this.componentType.GetResourcePath();
            // The product version in the query string changes the URL for each product version.
            yield return new JavascriptResource(resPath + ".js?" + SDK.ProductVersion);
        }

        public override void WriteHtml(SlimHtmlTextWriter writer)
        {
            // A hidden container emits neither the markup nor the script.
            if (!this.Visible)
                return;

            writer.WriteStartTag("div");
            writer.WriteAttribute("id", this.ClientID);

            // The template is read from the .html resource next to the component's .js path in the
            // type's assembly. It is copied verbatim inside the div.
            using (var stream = new ClientResource(this.componentType.Assembly, this.componentType.GetResourcePath() + ".html").Open(ClientResourceManager.Current))
            using (var reader = new StreamReader(stream, PrivobexLib.UTF8Encoding))
                reader.CopyTo(writer);

            writer.WriteEndTag();

            writer.Write("<script type=\"text/javascript\">");
            writer.Write("$(function(){");
            // A non-empty EntryPoint is called as a function with the JSON arguments, for example
            // "init({...});". It then replaces the applyBindings call. If both names are empty, an
            // empty document-ready function is written.
            if (!string.IsNullOrEmpty(this.EntryPoint))
            {
                writer.Write(this.EntryPoint);
                writer.Write('(');
                JavaScript.WriteJson(writer, this.GetInputArguments != null ? this.GetInputArguments.Invoke(this) : this.InputArguments);
                writer.Write(");");
            }
            else if (!string.IsNullOrEmpty(this.ViewModelName))
            {
                writer.Write($"ko.applyBindings(new {this.ViewModelName}(");
                JavaScript.WriteJson(writer, this.GetInputArguments != null ? this.GetInputArguments.Invoke(this) : this.InputArguments);
                // The ClientID is JavaScript-encoded with quotes, so it is emitted as a valid
                // string literal.
                writer.Write($"), document.getElementById({HttpUtility.JavaScriptStringEncode(this.ClientID, true)}));");
            }
            writer.Write("});");
            writer.Write("</script>");
        }
        /// <summary>
        /// Adapts the Web Forms render path to WriteHtml so both paths produce the same output.
        /// </summary>
        protected override void Render(System.Web.UI.HtmlTextWriter writer)
        {
            using (var slim = new SlimHtmlTextWriter(writer, writer.Indent))
            {
                this.WriteHtml(slim);
            }
        }
    }

    /// <summary>
    /// This Web Forms variant renders its own div tag through WebControl and loads its files by the
    /// full name of TControl.
    /// </summary>
    internal sealed class KnockoutContainer<TControl> : System.Web.UI.WebControls.WebControl
        where TControl : System.Web.UI.Control
    {
        public KnockoutContainer()
            : base(System.Web.UI.HtmlTextWriterTag.Div)
        {
            this.EnableViewState = false;
            this.ViewModelName = typeof(TControl).Name + "ViewModel";
        }

        public string EntryPoint { get; set; }
        public string ViewModelName { get; set; }
        public object InputArguments { get; set; }
        public Func<object> GetInputArguments { get; set; }

        protected override void OnPreRender(EventArgs e)
        {
            // The ID must exist before rendering because the script passes ClientID to
            // getElementById.
            this.EnsureID();

            this.IncludeClientResourceInPage(PrivobexLibWebCR.knockout);

            // The script path is the type's full name with the BuildMasterHttpModule namespace and
            // the following dot removed, and dots turned into slashes. With namespace "A.B" and
            // type "A.B.Pages.Foo", the path is "/Pages/Foo.js?" plus the version. So TControl
            // must sit under that namespace.
            var resPath = "/" + typeof(TControl).FullName.Substring(typeof(BuildMasterHttpModule).Namespace.Length + 1).Replace('.', '/') + ".js?" + SDK.ProductVersion;
            this.IncludeClientResourceInPage(new JavascriptResource(resPath));

            base.OnPreRender(e);
        }

        protected override void RenderContents(System.Web.UI.HtmlTextWriter writer)
        {
            // The template comes from the manifest resource named after TControl's full name plus
            // ".html". It is written out line by line.
            using (var resStream = typeof(TControl).Assembly.GetManifestResourceStream(typeof(TControl).FullName + ".html"))
            using (var resReader = new StreamReader(resStream))
            {
                var line = resReader.ReadLine();
                while (line != null)
                {
                    writer.WriteLine(line);
                    line = resReader.ReadLine();
                }
            }
        }
        protected override void Render(System.Web.UI.HtmlTextWriter writer)
        {
            if (!this.Visible)
                return;

            // The base render writes the div and its template contents. The startup script follows
            // the closing tag so the element exists when it runs.
            base.Render(writer);

            writer.Write("<script type=\"text/javascript\">");
            writer.Write("$(function(){");
            if (!string.IsNullOrEmpty(this.EntryPoint))
            {
                writer.Write(this.EntryPoint);
                writer.Write('(');
                JavaScript.WriteJson(writer, this.GetInputArguments != null ? this.GetInputArguments.Invoke() : this.InputArguments);
                writer.Write(");");
            }
            else if (!string.IsNullOrEmpty(this.ViewModelName))
            {
                writer.Write("ko.applyBindings(new {0}(", this.ViewModelName);
                JavaScript.WriteJson(writer, this.GetInputArguments != null ? this.GetInputArguments.Invoke() : this.InputArguments);
                writer.Write("), document.getElementById({0}));", HttpUtility.JavaScriptStringEncode(this.ClientID, true));
            }
            writer.Write("});");
            writer.Write("</script>");
        }
    }
}
