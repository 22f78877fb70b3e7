// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Reflection;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;

namespace Privobex.Web.ClientResources
{
    /// <summary>
    /// A file a page needs in the browser (script, style, template), found by its path, with the resources it
    /// depends on. The file is read from the given assembly's embedded resources, else from the web root.
    /// </summary>
    public class ClientResource : IClientResource
    {
        public ClientResource()
        {
        }

        public ClientResource(string resourcePath, params IClientResource[] dependencies)
            : this(null, resourcePath, dependencies)
        {
        }

        public ClientResource(Assembly assembly, string resourcePath, params IClientResource[] dependencies)
        {
            this.Assembly = assembly;
            this.ResourcePath = resourcePath;
            if (dependencies != null)
                this.Dependencies.AddRange(dependencies);
        }

        public Assembly Assembly { get; set; }
        public string ResourcePath { get; set; }
        public string Name { get; set; }
        public string CharSet { get; set; }
        public List<IClientResource> Dependencies { get; } = new List<IClientResource>();
        public List<ResourceVersion> CompatibleVersions { get; } = new List<ResourceVersion>();

        public virtual string GetKey(IClientResourceManager manager) => (this.ResourcePath ?? this.Name ?? string.Empty).TrimStart('~').ToLowerInvariant();

        public virtual IEnumerable<IClientResource> GetDependencies(IClientResourceManager manager) => this.Dependencies;

        /// <summary>Writes the tag that loads the resource: &lt;script&gt; for .js, &lt;link&gt; for .css, otherwise what <see cref="WriteHtml"/> writes.</summary>
        public virtual void Render(HtmlTextWriter writer, IClientResourceManager manager)
        {
            var path = this.ResourcePath ?? string.Empty;
            if (path.EndsWith(".js", StringComparison.OrdinalIgnoreCase))
                JavascriptResource.WriteScriptTag(writer, manager.ResolveResourcePath(path), this.CharSet);
            else if (path.EndsWith(".css", StringComparison.OrdinalIgnoreCase))
                StylesheetResource.WriteLinkTag(writer, manager.ResolveResourcePath(path));
            else
                this.WriteHtml(new SlimHtmlTextWriter(writer), manager as ClientResourceManager);
        }

        /// <summary>The older way a resource writes itself (an inline script); nothing by default.</summary>
        protected virtual void WriteHtml(SlimHtmlTextWriter writer, ClientResourceManager resourceManager)
        {
        }

        /// <summary>Opens the resource's content, or an empty stream (a blank placeholder) when it is found nowhere.</summary>
        public Stream Open(IClientResourceManager manager)
        {
            var path = (this.ResourcePath ?? string.Empty).TrimStart('~');
            var assembly = this.Assembly;
            if (assembly != null)
            {
                var name = path.TrimStart('/').Replace('/', '.');
                var found = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith("." + name, StringComparison.OrdinalIgnoreCase) || n.Equals(name, StringComparison.OrdinalIgnoreCase));
                if (found != null)
                    return assembly.GetManifestResourceStream(found);
            }
            var root = HostingEnvironment.ApplicationPhysicalPath ?? AppDomain.CurrentDomain.BaseDirectory;
            var file = Path.Combine(root, path.TrimStart('/').Replace('/', Path.DirectorySeparatorChar));
            return File.Exists(file) ? File.OpenRead(file) : (Stream)new MemoryStream();
        }

        public override string ToString() => this.ResourcePath ?? this.Name ?? base.ToString();
    }
}
