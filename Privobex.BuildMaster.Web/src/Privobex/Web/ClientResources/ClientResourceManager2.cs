/*
 * Gathers client resources under case-insensitive keys and writes them out as HTML. Including a
 * resource first includes its dependencies recursively, so each dependency is stored once and is
 * stored before the resource that needs it. Resources build their URLs through ResolveResourcePath
 * and render themselves when WriteHtml walks the stored set.
 */
using System;
using System.Collections.Generic;
using Privobex.Web.Controls;
using System.Web;
using System.Web.UI;

namespace Privobex.Web.ClientResources
{
    /// <summary>
    /// Collects client resources together with their dependencies and renders them as HTML.
    /// </summary>
    public sealed class ClientResourceManager2 : IClientResourceManager, IClientResourceHost, ISimpleControl
    {
        private Dictionary<string, IClientResource> resources = new Dictionary<string, IClientResource>(StringComparer.OrdinalIgnoreCase);
        private static readonly string PrivobexLibCRVersion = typeof(ClientResourceManager2).Assembly.GetName().Version.ToString();
        public ClientResourceManager2()
        {
            this.BaseResourceUrl = "/resources/";
            this.QueryStringToAppend = "?" + ClientResourceManager2.PrivobexLibCRVersion;
        }

        public string BaseResourceUrl { get; set; }
        public string QueryStringToAppend { get; set; }

        public void IncludeClientResource(IClientResource resource)
        {
            if (resource == null)
                throw new ArgumentNullException("resource");

            // Keys compare ignoring case, so a later resource whose key differs only in casing is
            // skipped. Dependencies must not form a cycle: the key is stored only after its
            // dependencies are included, so a cycle would recurse without end.
            var key = resource.GetKey(this);
            if (this.resources.ContainsKey(key))
                return;

            // ensure dependencies are added
            foreach (var cr in resource.GetDependencies(this))
            {
                if (cr == null) throw new InvalidOperationException(resource.GetKey(this) + " has a null dependency");
                this.IncludeClientResource(cr);
            }
            this.resources.Add(key, resource);
        }

        public string ResolveResourcePath(string resourcePath)
        {
            if (string.IsNullOrEmpty(resourcePath))
                throw new ArgumentNullException("resourcePath");

            // A path that does not start with '/' gets the base URL in front. For example,
            // "app.js" becomes "/resources/app.js?" followed by the assembly version, and the
            // whole string is then HTML-attribute-encoded.
            if (!resourcePath.StartsWith("/"))
                resourcePath = this.BaseResourceUrl + resourcePath;

            return HttpUtility.HtmlAttributeEncode(resourcePath + this.QueryStringToAppend);
        }

        public void WriteHtml(HtmlTextWriter writer)
        {
            foreach (var resource in this.resources.Values)
                resource.Render(writer, this);
        }
        void ISimpleControl.WriteHtml(SlimHtmlTextWriter writer) => this.WriteHtml(new HtmlTextWriter(writer));
    }
}
