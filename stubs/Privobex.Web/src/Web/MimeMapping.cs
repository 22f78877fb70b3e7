// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web
{
    public static class MimeMapping
    {
        /// <summary>The content type of a file name or extension (".zip"), as System.Web maps it.</summary>
        public static string GetMimeMapping(string fileName) => System.Web.MimeMapping.GetMimeMapping(fileName);
    }
}
