using System.Collections;
using System.Data;
using System.Data.Common;
using System.Linq;
using Microsoft.Data.SqlClient;
using Microsoft.Data.SqlClient.Server;
using Privobex.Data;

namespace Privobex.BuildMaster.Data;

/// <summary>
/// Runs the procedures on SQL Server: each call is a stored-procedure command with the named
/// parameters of its arguments. Table-valued arguments go as rows of SqlDataRecord (null when
/// there are none, as SQL Server requires) and indicators as 'Y' or 'N'.
/// </summary>
public class SqlServerDatabaseContext : DatabaseContext
{
    public SqlServerDatabaseContext()
    {
    }
    public SqlServerDatabaseContext(bool keepConnection)
        : base(keepConnection)
    {
    }

    protected override DbConnection CreateConnection()
    {
        var connection = new SqlConnection(this.GetConnectionString());
        try
        {
            connection.Open();
            return connection;
        }
        catch
        {
            connection.Dispose();
            throw;
        }
    }
    protected override async Task<DbConnection> CreateConnectionAsync()
    {
        var connection = new SqlConnection(this.GetConnectionString());
        try
        {
            await connection.OpenAsync().ConfigureAwait(false);
            return connection;
        }
        catch
        {
            connection.Dispose();
            throw;
        }
    }

    protected override IGenericDbCommand CreateCommand(string storedProcName, ReadOnlySpan<GenericDbParameter> parameters, DatabaseCommandReturnType returnType, DbConnection connection)
    {
        var command = new SqlCommand(storedProcName, (SqlConnection)connection) { CommandType = CommandType.StoredProcedure };
        foreach (var p in parameters)
            command.Parameters.Add(ToSqlParameter(p));

        return new Command(command);
    }

    private static SqlParameter ToSqlParameter(GenericDbParameter p)
    {
        if (p.Structured)
            return new SqlParameter(p.Name, SqlDbType.Structured) { Value = ToRecords((IEnumerable)p.Value) ?? (object)DBNull.Value };

        var parameter = new SqlParameter(p.Name, p.DbType)
        {
            Direction = p.Direction,
            Value = p.Value switch
            {
                null => DBNull.Value,
                YNIndicator y => (string)y,
                VarBinaryInput b => b.ToSqlValue() ?? DBNull.Value,
                var v => v
            }
        };

        // -1 is "no size given": max for variable-length text and binary, one character for an
        // indicator; a fixed-size type ignores it.
        if (p.Size > 0)
            parameter.Size = p.Size;
        else if (p.Size == -1 && (p.DbType == DbType.AnsiStringFixedLength || p.DbType == DbType.StringFixedLength))
            parameter.Size = 1;
        else if (p.Size == -1 && (p.DbType is DbType.AnsiString or DbType.String or DbType.Binary or DbType.Xml))
            parameter.Size = -1;

        return parameter;
    }

    private static List<SqlDataRecord> ToRecords(IEnumerable rows)
    {
        if (rows == null)
            return null;

        var records = rows.Cast<object>()
            .Select(r => r as SqlDataRecord ?? ((ITableValuedInput)r).ToSqlDataRecord())
            .ToList();

        return records.Count > 0 ? records : null;
    }

    private sealed class Command(SqlCommand command) : IGenericDbCommand
    {
        public string Name => command.CommandText;
        public DbConnection Connection { get => command.Connection; set => command.Connection = (SqlConnection)value; }
        public DbTransaction Transaction { get => command.Transaction; set => command.Transaction = (SqlTransaction)value; }
        public void Cancel() => command.Cancel();
        public void CopyOutputValues(ReadOnlySpan<GenericDbParameter> args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                var a = args[i];
                if (a.Direction is ParameterDirection.Output or ParameterDirection.InputOutput)
                {
                    var value = command.Parameters[i].Value;
                    a.Value = value == DBNull.Value ? null
                        : value is string s && a.Name.EndsWith("_Indicator", StringComparison.Ordinal) ? YNIndicator.Parse(s)
                        : value;
                }
            }
        }
        public IGenericDbReader ExecuteReader() => new GenericDbReader<SqlDataReader>(command.ExecuteReader());
        public async Task<IGenericDbReader> ExecuteReaderAsync(CancellationToken cancellationToken = default)
            => new GenericDbReader<SqlDataReader>(await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false));
        public void Dispose() => command.Dispose();
        public ValueTask DisposeAsync()
        {
            command.Dispose();
            return default;
        }
    }
}
