// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Web;
using System.Web.UI;
using Privobex.Web.Controls;

namespace Privobex.Web.ClientResources
{
    /// <summary>
    /// The resources of one request: each included once, dependencies before the resource, written as
    /// &lt;script&gt;/&lt;link&gt; tags in that order.
    /// </summary>
    public sealed class ClientResourceManager : IClientResourceManager, IClientResourceHost, ISimpleControl
    {
        private static readonly object ItemKey = new object();
        private readonly List<IClientResource> ordered = new List<IClientResource>();
        private readonly HashSet<string> keys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public ClientResourceManager()
        {
            this.BaseResourceUrl = "/resources/";
        }

        /// <summary>The manager of the current request (made on first use), or null outside a request.</summary>
        public static ClientResourceManager Current
        {
            get
            {
                var context = HttpContext.Current;
                if (context == null)
                    return null;
                if (!(context.Items[ItemKey] is ClientResourceManager manager))
                    context.Items[ItemKey] = manager = new ClientResourceManager();
                return manager;
            }
        }

        public string BaseResourceUrl { get; set; }
        public IReadOnlyList<IClientResource> Resources => this.ordered;

        public void IncludeClientResource(IClientResource resource)
        {
            if (resource == null)
                throw new ArgumentNullException(nameof(resource));
            var key = resource.GetKey(this);
            if (this.keys.Contains(key))
                return;
            this.keys.Add(key);
            foreach (var dependency in resource.GetDependencies(this) ?? Enumerable.Empty<IClientResource>())
            {
                if (dependency == null)
                    throw new InvalidOperationException(key + " has a null dependency.");
                this.IncludeClientResource(dependency);
            }
            this.ordered.Add(resource);
        }

        public string ResolveResourcePath(string resourcePath)
        {
            if (string.IsNullOrEmpty(resourcePath))
                throw new ArgumentNullException(nameof(resourcePath));
            if (resourcePath.StartsWith("~/"))
                resourcePath = VirtualPathUtility.ToAbsolute(resourcePath, HttpRuntime.AppDomainAppVirtualPath ?? "/");
            else if (!resourcePath.StartsWith("/") && !resourcePath.Contains("://"))
                resourcePath = this.BaseResourceUrl + resourcePath;
            return HttpUtility.HtmlAttributeEncode(resourcePath);
        }

        public void Render(HtmlTextWriter writer)
        {
            foreach (var resource in this.ordered)
                resource.Render(writer, this);
        }

        public void WriteHtml(SlimHtmlTextWriter writer)
        {
            writer.CloseStartTag();
            using (var html = new HtmlTextWriter(writer))
                this.Render(html);
        }
    }
}
