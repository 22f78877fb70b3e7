// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web
{
    public static class TextReaderExtensions
    {
        /// <summary>Copies the rest of the reader's text to the writer.</summary>
        public static void CopyTo(this TextReader reader, TextWriter writer)
        {
            var buffer = new char[4096];
            int n;
            while ((n = reader.Read(buffer, 0, buffer.Length)) > 0)
                writer.Write(buffer, 0, n);
        }
    }
}
