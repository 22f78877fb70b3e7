// Replacement for the maker's Privobex.Web library: only the members this product calls.
using Privobex.Web.ClientResources;

namespace Privobex.Web.PageFree
{
    /// <summary>Helpers on pages that take client resources.</summary>
    public static class ClientResourceHostExtensions
    {
        /// <summary>Adds each of the scripts and styles to the page, in order.</summary>
        public static void IncludeClientResources(this IClientResourceHost host, IEnumerable<IClientResource> resources)
        {
            if (host == null)
                throw new ArgumentNullException(nameof(host));
            foreach (var resource in resources ?? Enumerable.Empty<IClientResource>())
            {
                if (resource != null)
                    host.IncludeClientResource(resource);
            }
        }

        public static void IncludeClientResources(this IClientResourceHost host, params IClientResource[] resources)
            => host.IncludeClientResources((IEnumerable<IClientResource>)resources);
    }
}
