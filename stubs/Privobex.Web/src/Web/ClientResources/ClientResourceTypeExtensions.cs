// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.ClientResources
{
    /// <summary>
    /// Where a type's own client files (template, script) are kept: the path after ".WebApplication.",
    /// lower-cased, as "/controls/picker.cs" (then ".js", ".html" are appended).
    /// </summary>
    public static class ClientResourceTypeExtensions
    {
        public static string GetResourcePath(this Type type) => SideBySide.SideBySideExtensions.GetResourcePath(type);
    }
}
