// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web
{
    /// <summary>Content types by file name or extension.</summary>
    public static class MimeMapping
    {
        public static string GetMimeMapping(string fileName) => System.Web.MimeMapping.GetMimeMapping(fileName);
    }
}
