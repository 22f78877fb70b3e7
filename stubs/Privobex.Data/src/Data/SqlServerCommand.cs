// Replacement for the maker's data library: only the members this product calls.
using System.Data;
using System.Data.Common;
using Microsoft.Data.SqlClient;
using Microsoft.Data.SqlClient.Server;

namespace Privobex.Data;

/// <summary>A stored procedure call on SQL Server: named parameters, indicators as "Y"/"N", table-valued arguments as records.</summary>
internal sealed class SqlServerCommand : IGenericDbCommand
{
    private readonly SqlCommand command;

    public SqlServerCommand(string storedProcName, ReadOnlySpan<GenericDbParameter> parameters, SqlConnection connection, int timeoutSeconds)
    {
        this.command = new SqlCommand(storedProcName, connection) { CommandType = CommandType.StoredProcedure };
        if (timeoutSeconds > 0)
            this.command.CommandTimeout = timeoutSeconds;

        foreach (var p in parameters)
        {
            if (p.Structured)
            {
                var records = p.Value switch
                {
                    null => [],
                    IEnumerable<ITableValuedInput> inputs => inputs.Select(i => i.ToSqlDataRecord()).ToList(),
                    IEnumerable<SqlDataRecord> r => r.ToList(),
                    _ => throw new ArgumentException($"The value of {p.Name} is not a sequence of table rows.")
                };
                // SQL Server takes an empty table-valued argument as null
                this.command.Parameters.Add(new SqlParameter(p.Name, SqlDbType.Structured) { Value = records.Count > 0 ? records : null });
            }
            else
            {
                var sp = new SqlParameter { ParameterName = p.Name, DbType = p.DbType, Direction = p.Direction, Value = ToSqlValue(p.Value) };
                if (p.Size != 0)
                    sp.Size = p.Size;
                this.command.Parameters.Add(sp);
            }
        }
    }

    public string Name => this.command.CommandText;
    public DbConnection Connection { get => this.command.Connection; set => this.command.Connection = (SqlConnection)value; }
    public DbTransaction Transaction { get => this.command.Transaction; set => this.command.Transaction = (SqlTransaction)value; }

    public void Cancel() => this.command.Cancel();
    public void CopyOutputValues(ReadOnlySpan<GenericDbParameter> args)
    {
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i].Direction is ParameterDirection.Output or ParameterDirection.InputOutput)
            {
                var value = this.command.Parameters[i].Value;
                args[i].Value = value is DBNull ? null : value;
            }
        }
    }
    public IGenericDbReader ExecuteReader() => new GenericDbReader<SqlDataReader>(this.command.ExecuteReader());
    public async Task<IGenericDbReader> ExecuteReaderAsync(CancellationToken cancellationToken = default)
        => new GenericDbReader<SqlDataReader>(await this.command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false));
    public void Dispose() => this.command.Dispose();
    public ValueTask DisposeAsync()
    {
        this.command.Dispose();
        return default;
    }

    private static object ToSqlValue(object value) => value switch
    {
        null => DBNull.Value,
        YNIndicator yn => yn.ToString(),
        VarBinaryInput b => b.ToSqlValue() ?? DBNull.Value,
        _ => value
    };
}
