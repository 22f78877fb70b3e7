// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.ClientResources
{
    /// <summary>The resource a <see cref="VersionMappedClientResource"/> stands for in one script generation.</summary>
    public sealed class ResourceVersionMap
    {
        public ResourceVersionMap(ResourceVersion version, IClientResource resource)
        {
            this.Version = version ?? throw new ArgumentNullException(nameof(version));
            this.Resource = resource;
        }

        public ResourceVersion Version { get; }
        public IClientResource Resource { get; }
    }
}
