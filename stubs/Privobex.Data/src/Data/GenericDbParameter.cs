// Replacement for the maker's data library: only the members this product calls.
using System.Collections;
using System.Data;

namespace Privobex.Data;

/// <summary>
/// One argument of a stored procedure call, independent of the database provider. Output and
/// input/output parameters receive their value back in <see cref="Value"/> after the call.
/// </summary>
public sealed class GenericDbParameter
{
    public GenericDbParameter(string name, DbType dbType, int size, ParameterDirection direction, object value)
    {
        this.Name = name ?? throw new ArgumentNullException(nameof(name));
        this.DbType = dbType;
        this.Size = size;
        this.Direction = direction;
        this.Value = value;
    }
    /// <summary>A table-valued argument: the rows of <paramref name="rows"/> go to the procedure as one table.</summary>
    public GenericDbParameter(string name, IEnumerable rows)
    {
        this.Name = name ?? throw new ArgumentNullException(nameof(name));
        this.DbType = DbType.Object;
        this.Size = -1;
        this.Direction = ParameterDirection.Input;
        this.Value = rows;
        this.Structured = true;
    }

    public string Name { get; }
    public DbType DbType { get; }
    public int Size { get; }
    public ParameterDirection Direction { get; }
    public bool Structured { get; }
    public object Value { get; set; }

    public override string ToString() => $"{this.Name}={this.Value}";
}
