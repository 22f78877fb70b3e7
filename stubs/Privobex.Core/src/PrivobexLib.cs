// Replacement for the maker's Privobex.Core library: only the members this product calls.
using System.Text;

namespace Privobex;

public static class PrivobexLib
{
    /// <summary>UTF-8 without a byte order mark.</summary>
    public static readonly UTF8Encoding UTF8Encoding = new(false);
}
