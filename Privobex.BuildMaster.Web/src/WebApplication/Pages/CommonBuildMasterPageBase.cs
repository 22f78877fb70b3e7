using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Web.WebApplication.Resources;
using Privobex.Web.ClientResources;
using Privobex.Web.HttpArgs;

namespace Privobex.BuildMaster.Web.WebApplication.Pages
{
    /// <summary>
    /// Base of the WebForms pages written against a master page (the Legacy* and Heretical* page
    /// bases): the client resources a page includes are written at the top of its head.
    /// </summary>
    public abstract class CommonBuildMasterPageBase : Page
    {
        private readonly ClientResourceManager clientResources = new ClientResourceManager();

        protected CommonBuildMasterPageBase()
        {
            this.PreRenderComplete += (s, e) =>
            {
                if (this.Header != null)
                    this.Header.Controls.AddAt(0, new ResourceTags(this.clientResources));
            };
            this.Load += (s, e) => this.InitializeLiveHelpSidebar();
            this.PreInit += (s, e) => this.InitializeHttpArguments();
            this.Init += (s, e) =>
            {
                // the head content and main content the page adds go into its head and its form;
                // a page without markup gets a form of its own, as its inputs need one
                ((Control)this.Header ?? this).Controls.Add(this.ctlAdditionalHeadContent);
                if (this.Form == null)
                    this.Controls.Add(new System.Web.UI.HtmlControls.HtmlForm());
                this.Form.Controls.Add(this.ctlMainContent);
            };
        }

        private readonly PlaceHolder ctlAdditionalHeadContent = new PlaceHolder();
        private readonly PlaceHolder ctlMainContent = new PlaceHolder();

        /// <summary>Controls written at the end of the page's head.</summary>
        public ControlCollection AdditionalHeadContent => this.ctlAdditionalHeadContent.Controls;

        /// <summary>Controls written in the page's form.</summary>
        public ControlCollection MainContent => this.ctlMainContent.Controls;

        /// <summary>The script generation (jQuery version) the page's own scripts were written for.</summary>
        protected virtual ResourceVersion TargetClientScriptVersion => null;

        /// <summary>Binds the page's request arguments; runs at PreInit, before the page's own handlers.</summary>
        protected internal virtual void InitializeHttpArguments() => HttpArgumentProvider.InitializeArguments(this, this.Context);

        /// <summary>Draws the part of the page a partial render request (the inedojq-partialrender header) names; by default the whole page.</summary>
        protected virtual void PartialRender(HtmlTextWriter writer, string data) => base.Render(writer);

        /// <summary>A writer that does not indent: Mono's multi-line text box writes its text after a new line, where an indenting writer puts its tabs into the text.</summary>
        protected override HtmlTextWriter CreateHtmlTextWriter(System.IO.TextWriter tw) => new HtmlTextWriter(tw, string.Empty);

        protected override void Render(HtmlTextWriter writer)
        {
            var data = this.Context?.Request.Headers["inedojq-partialrender"];
            if (string.IsNullOrEmpty(data))
                base.Render(writer);
            else
                this.PartialRender(writer, data);
        }

        /// <summary>Which layout the page is drawn in (standard, modal or within an application).</summary>
        protected abstract PageRenderMode RenderMode { get; }

        public static KeyValuePair<string, object> Arg(string name, object value) => new KeyValuePair<string, object>(name, value);

        public static string BuildBaseUrl<TPage>(params KeyValuePair<string, object>[] args) => HttpArgumentProvider.BuildUrl<TPage>(args);

        public void IncludeClientResource(IClientResource resource) => this.clientResources.IncludeClientResource(resource);

        /// <summary>The styles of a page drawn in a modal window.</summary>
        protected void InitializeModalStyling() => this.IncludeClientResource(new StylesheetResource(typeof(WebResources).Assembly, "/Resources/StyleSheets/Modal.css"));

        /// <summary>Adds the help sidebar of a page drawn in the standard layout; there is none without help content.</summary>
        protected virtual void InitializeLiveHelpSidebar()
        {
        }

        private sealed class ResourceTags : Control
        {
            private readonly ClientResourceManager manager;

            public ResourceTags(ClientResourceManager manager) => this.manager = manager;

            protected override void Render(HtmlTextWriter writer) => this.manager.Render(writer);
        }
    }
}
