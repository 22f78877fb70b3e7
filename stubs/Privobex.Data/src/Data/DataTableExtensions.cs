// Replacement for the maker's data library: only the members this product calls.
using System.Data;

namespace Privobex.Data;

public static class DataTableExtensions
{
    /// <summary>The table's rows as row objects, mapped by column name.</summary>
    public static IEnumerable<T> AsStrongTyped<T>(this DataTable table)
    {
        if (table == null)
            throw new ArgumentNullException(nameof(table));

        using var reader = new GenericDbReader<DataTableReader>(table.CreateDataReader());
        return DatabaseContext.ReadAndAdvance<T>(new TableResult(reader));
    }

    private sealed class TableResult(IGenericDbReader reader) : IDbDataResult
    {
        public IGenericDbReader Reader => reader;
        public void CopyOutputValues(ReadOnlySpan<GenericDbParameter> args) { }
        public void Dispose() => reader.Dispose();
        public ValueTask DisposeAsync() => reader.DisposeAsync();
    }
}
