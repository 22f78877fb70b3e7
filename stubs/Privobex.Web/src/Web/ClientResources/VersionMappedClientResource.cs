// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Web.UI;

namespace Privobex.Web.ClientResources
{
    /// <summary>
    /// One name for a resource that exists in several script generations. The generation served is
    /// <see cref="TargetVersion"/> when one of the maps is for it, otherwise the newest map (the last one).
    /// </summary>
    public class VersionMappedClientResource : ClientResource
    {
        public List<ResourceVersionMap> VersionMaps { get; } = new List<ResourceVersionMap>();

        /// <summary>The generation the pages of this server target; null serves the newest map.</summary>
        public static ResourceVersion TargetVersion { get; set; }

        public IClientResource GetMappedResource()
        {
            if (this.VersionMaps.Count == 0)
                throw new InvalidOperationException("The resource has no version maps.");
            var target = TargetVersion;
            var map = (target == null ? null : this.VersionMaps.Find(m => m.Version.Equals(target))) ?? this.VersionMaps[this.VersionMaps.Count - 1];
            return map.Resource ?? throw new InvalidOperationException("The map for " + map.Version + " has no resource.");
        }

        public override string GetKey(IClientResourceManager manager) => this.GetMappedResource().GetKey(manager);

        public override IEnumerable<IClientResource> GetDependencies(IClientResourceManager manager) => this.GetMappedResource().GetDependencies(manager);

        public override void Render(HtmlTextWriter writer, IClientResourceManager manager) => this.GetMappedResource().Render(writer, manager);
    }
}
