// Replacement for the maker's data library: only the members this product calls.
namespace Privobex.Data;

public static class VarBinaryInputExtensions
{
    /// <summary>The value sent to the database: the bytes, or null for a null argument.</summary>
    public static object ToSqlValue(this VarBinaryInput input) => input?.Bytes;
}
