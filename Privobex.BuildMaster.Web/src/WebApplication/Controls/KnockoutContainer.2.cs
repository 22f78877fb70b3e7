/*
 * Hosts a Knockout-bound client view for the control type TControl. The markup comes from an
 * assembly resource named after TControl's full name plus ".html", and the script comes from a
 * mapped JavaScript path built from the same name. During pre-render that script is registered on
 * the page along with Knockout and any AdditionalDependencies. At render time the div holds the
 * HTML template and is followed by an inline script that runs on document ready: it either calls
 * EntryPoint with the JSON input arguments or binds a new ViewModelName instance to this div.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Web.WebApplication.Resources;
using static Privobex.PrivobexLib.Util;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    internal sealed class KnockoutContainer<TControl> : WebControl
        where TControl : Control
    {
        public KnockoutContainer()
            : base(HtmlTextWriterTag.Div)
        {
            this.EnableViewState = false;
            // Default view model name: for a TControl named Foo this gives "FooViewModel". If this
            // is cleared and EntryPoint is empty, Render writes an empty ready handler.
            this.ViewModelName = typeof(TControl).Name + "ViewModel";
            this.AdditionalDependencies = new List<IClientResource>();
        }
        public string EntryPoint { get; set; }
        public string ViewModelName { get; set; }
        public object InputArguments { get; set; }
        public Func<object> GetInputArguments { get; set; }

        public ICollection<IClientResource> AdditionalDependencies { get; private set; }

        protected override void OnPreRender(EventArgs e)
        {
            // The path drops the BuildMasterHttpModule namespace and the following dot from
            // TControl's full name, then turns dots into slashes. For a module namespace A.B and a
            // control A.B.Controls.Foo, the path is "Controls/Foo.js?" plus the resource version.
            // This assumes the full name begins with that namespace.
            var resource = new MappedJavascriptResource
            {
                ResourcePath = typeof(TControl).FullName.Substring(typeof(BuildMasterHttpModule).Namespace.Length + 1).Replace('.', '/') + ".js?" + WebResources.ClientResourceVersion,
                CompatibleVersions = { PrivobexLibCR.Versions.jq171, PrivobexLibCR.Versions.jq161 },
                Dependencies = { PrivobexLibCR.knockout.knockout_js }
            };

            // Items must be added to AdditionalDependencies before pre-render, or they are left
            // out of the registered resource.
            foreach (var item in this.AdditionalDependencies)
                resource.Dependencies.Add(item);

            // Fixes the ID so the ClientID used by getElementById in Render matches the rendered
            // div.
            this.EnsureID();
            this.IncludeClientResourceInPage(resource);
            base.OnPreRender(e);
        }
        protected override void RenderContents(HtmlTextWriter writer)
        {
            // If no matching resource exists, the stream is null and the StreamReader constructor
            // throws ArgumentNullException.
            using (var stream = typeof(TControl).Assembly.GetManifestResourceStream(typeof(TControl).FullName + ".html"))
            using (var reader = new StreamReader(stream))
            {
                var line = reader.ReadLine();
                while (line != null)
                {
                    writer.WriteLine(line);
                    line = reader.ReadLine();
                }
            }
        }
        protected override void Render(HtmlTextWriter writer)
        {
            // A hidden control writes neither the div nor the startup script.
            if (!this.Visible) return;

            base.Render(writer);

            writer.Write("<script type=\"text/javascript\">");
            writer.Write("$(function(){");
            if (!string.IsNullOrEmpty(this.EntryPoint))
            {
                writer.Write(this.EntryPoint);
                writer.Write('(');
                // GetInputArguments takes precedence over InputArguments and is called only now,
                // so its value reflects state at render time.
                JavaScript.WriteJson(writer, this.GetInputArguments != null ? this.GetInputArguments() : this.InputArguments);
                writer.Write(");");
            }
            else if (!string.IsNullOrEmpty(this.ViewModelName))
            {
                writer.Write("ko.applyBindings(new {0}(", this.ViewModelName);
                JavaScript.WriteJson(writer, this.GetInputArguments != null ? this.GetInputArguments() : this.InputArguments);
                // Passing true wraps the encoded ClientID in double quotes, so it becomes a
                // JavaScript string literal.
                writer.Write("), document.getElementById({0}));", HttpUtility.JavaScriptStringEncode(this.ClientID, true));
            }
            writer.Write("});");
            writer.Write("</script>");
        }
    }
}
