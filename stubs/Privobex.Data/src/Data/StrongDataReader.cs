// Replacement for the maker's data library: only the members this product calls.
namespace Privobex.Data;

/// <summary>Reads a call's first result set as row objects.</summary>
public static class StrongDataReader
{
    /// <summary>Reads every row of the first result set, mapped by column name, then disposes the result.</summary>
    public static IList<T> Read<T>(IDbDataResult result)
    {
        using (result)
            return DatabaseContext.ReadAndAdvance<T>(result);
    }
}
