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

    /// <summary>Fills the table with the reader's current result set: a column per field (added when missing), a row per record.</summary>
    public static void Load(this DataTable table, IGenericDbReader reader)
    {
        if (table == null)
            throw new ArgumentNullException(nameof(table));
        if (reader == null)
            throw new ArgumentNullException(nameof(reader));

        for (int i = 0; i < reader.FieldCount; i++)
        {
            if (!table.Columns.Contains(reader.GetName(i)))
                table.Columns.Add(reader.GetName(i), typeof(object));
        }

        while (reader.Read())
        {
            var row = table.NewRow();
            for (int i = 0; i < reader.FieldCount; i++)
                row[reader.GetName(i)] = reader.IsDBNull(i) ? DBNull.Value : reader.GetValue(i);
            table.Rows.Add(row);
        }
    }

    private sealed class TableResult(IGenericDbReader reader) : IDbDataResult
    {
        public IGenericDbReader Reader => reader;
        public void CopyOutputValues(ReadOnlySpan<GenericDbParameter> args) { }
        public void Dispose() => reader.Dispose();
        public ValueTask DisposeAsync() => reader.DisposeAsync();
    }
}
