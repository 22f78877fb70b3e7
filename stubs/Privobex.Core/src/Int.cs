// Replacement for the maker's core library: only the members this product calls.
using System.Globalization;

namespace Privobex;

/// <summary>Integer parsing that gives null instead of failing.</summary>
public static class Int
{
    public static int? ParseN(string s) => int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : null;
}
