using System.Collections;
using System.Data;
using System.Reflection;
using Privobex.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// The DataTable, DataRow and DataSet forms of what a <see cref="DB"/> wrapper returned, for the older
/// <see cref="StoredProcs"/> callers: one column per property of the row type, Y/N flags as "Y" and "N".
/// </summary>
internal static class ResultForms
{
    /// <summary>A column value as the older callers read it (flags as "Y"/"N", nulls as DBNull).</summary>
    public static object Value(object value) => value switch
    {
        null => DBNull.Value,
        bool b => b ? "Y" : "N",
        YNIndicator yn => (string)yn,
        _ => value
    };

    public static DataTable Table<T>(IEnumerable<T> rows, string name = null) => Table(typeof(T), rows, name);

    public static DataRow Row<T>(IEnumerable<T> rows)
    {
        var table = Table(rows);
        return table.Rows.Count > 0 ? table.Rows[0] : null;
    }

    /// <summary>Each result set of a multiple-result output (its row and row-list properties, in order) as a table.</summary>
    public static DataSet Set(object output, params string[] tableNames)
    {
        var set = new DataSet();
        foreach (var prop in output.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).OrderBy(p => p.MetadataToken))
        {
            var rowType = prop.PropertyType.IsGenericType && typeof(IEnumerable).IsAssignableFrom(prop.PropertyType)
                ? prop.PropertyType.GetGenericArguments()[0]
                : prop.PropertyType;
            if (rowType.Namespace != typeof(Tables.Builds_Extended).Namespace)
                continue;
            var value = prop.GetValue(output);
            var rows = value as IEnumerable ?? (value != null ? new[] { value } : Array.Empty<object>());
            var name = set.Tables.Count < tableNames.Length ? tableNames[set.Tables.Count] : prop.Name;
            set.Tables.Add(Table(rowType, rows, name));
        }

        return set;
    }

    /// <summary>The first row of a multiple-result output's first set, or null.</summary>
    public static DataRow Row(object output)
    {
        var table = Set(output).Tables[0];
        return table.Rows.Count > 0 ? table.Rows[0] : null;
    }

    private static DataTable Table(Type rowType, IEnumerable rows, string name)
    {
        var props = rowType.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 0).ToArray();
        var table = new DataTable(name ?? rowType.Name);
        foreach (var p in props)
            table.Columns.Add(p.Name, typeof(object));
        foreach (var row in rows)
            table.Rows.Add(props.Select(p => Value(p.GetValue(row))).ToArray());
        return table;
    }
}
