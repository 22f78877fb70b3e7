using System.Data;
using Privobex.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// A command of the older <see cref="StoredProcs"/> API for a procedure that <see cref="DB"/> does not
/// wrap: it runs the procedure by name, with the same parameter names, through <see cref="DB.Context"/>.
/// </summary>
public class StoredProcedure(string procedureName, params GenericDbParameter[] args)
{
    protected GenericDbParameter[] Args => args;

    /// <summary>Runs the procedure for its effect; output parameters are read afterwards.</summary>
    public void ExecuteNonQuery()
    {
        using var result = DB.Context.Default.ExecuteProcedure(procedureName, args, DatabaseCommandReturnType.NonQuery);
        result.Reader.Dispose();
        result.CopyOutputValues(args);
    }

    /// <summary>Runs the procedure for its effect.</summary>
    public void Execute() => this.ExecuteNonQuery();

    /// <summary>Every result set, named in order by <paramref name="tableNames"/>.</summary>
    public DataSet ExecuteDataSet(params string[] tableNames)
    {
        using var result = DB.Context.Default.ExecuteProcedure(procedureName, args, DatabaseCommandReturnType.MultipleResultSets);
        var set = new DataSet();
        do
        {
            var table = new DataTable(set.Tables.Count < tableNames.Length ? tableNames[set.Tables.Count] : "Table" + (set.Tables.Count == 0 ? "" : set.Tables.Count.ToString()));
            var reader = result.Reader;
            for (int i = 0; i < reader.FieldCount; i++)
                table.Columns.Add(reader.GetName(i), typeof(object));
            while (reader.Read())
                table.Rows.Add(Enumerable.Range(0, reader.FieldCount).Select(i => ResultForms.Value(reader.IsDBNull(i) ? null : reader.GetValue(i))).ToArray());
            set.Tables.Add(table);
        }
        while (result.Reader.NextResult());
        result.CopyOutputValues(args);
        return set;
    }

    /// <summary>The first result set.</summary>
    public DataTable ExecuteDataTable()
    {
        var set = this.ExecuteDataSet();
        var table = set.Tables[0];
        set.Tables.Remove(table);
        return table;
    }

    /// <summary>The first row of the first result set, or null when there is none.</summary>
    public DataRow ExecuteDataRow()
    {
        var table = this.ExecuteDataTable();
        return table.Rows.Count > 0 ? table.Rows[0] : null;
    }

    /// <summary>The rows of the current result set, then moves to the next.</summary>
    protected IList<T> Read<T>()
    {
        using var result = DB.Context.Default.ExecuteProcedure(procedureName, args, DatabaseCommandReturnType.MultipleResultSets);
        var rows = DatabaseContext.ReadAndAdvance<T>(result);
        result.CopyOutputValues(args);
        return rows;
    }

    /// <summary>Runs the procedure and reads its result sets with <paramref name="read"/>.</summary>
    protected TOutput ReadSets<TOutput>(Func<IDbDataResult, TOutput> read)
    {
        using var result = DB.Context.Default.ExecuteProcedure(procedureName, args, DatabaseCommandReturnType.MultipleResultSets);
        var output = read(result);
        result.CopyOutputValues(args);
        return output;
    }

    /// <summary>The value the named output parameter has after the procedure ran.</summary>
    protected T Output<T>(string name)
    {
        var value = args.First(a => a.Name == name).Value;
        if (value == null || value is DBNull)
            return default;
        var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
        if (type == typeof(string) && value is YNIndicator yn)
            return (T)(object)(string)yn;
        return type.IsInstanceOfType(value) ? (T)value : (T)Convert.ChangeType(value, type);
    }
}

/// <summary>A procedure whose callers read the rows of its first result set.</summary>
public class StoredProcedure<TRow>(string procedureName, params GenericDbParameter[] args) : StoredProcedure(procedureName, args)
{
    public new IList<TRow> Execute() => this.Read<TRow>();
    public IEnumerable<TRow> Enumerate() => this.Execute();
}

/// <summary>A procedure whose callers read the value of its output parameter.</summary>
public class ScalarProcedure<T>(string procedureName, string outputName, params GenericDbParameter[] args) : StoredProcedure(procedureName, args)
{
    public new T Execute()
    {
        this.ExecuteNonQuery();
        return this.Output<T>(outputName);
    }
}
