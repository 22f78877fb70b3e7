using System.Data;
using Microsoft.Data.SqlClient.Server;

namespace Privobex.BuildMaster.Data.TableTypes;

/// <summary>
/// Builds the SqlDataRecord of one table-valued argument row: one column per (metadata, value),
/// a null value becoming DBNull.
/// </summary>
internal static class TableTypeRecord
{
    public static SqlDataRecord Create(params (SqlMetaData column, object value)[] columns)
    {
        var meta = new SqlMetaData[columns.Length];
        for (int i = 0; i < columns.Length; i++)
            meta[i] = columns[i].column;

        var record = new SqlDataRecord(meta);
        for (int i = 0; i < columns.Length; i++)
            record.SetValue(i, columns[i].value ?? DBNull.Value);

        return record;
    }

    public static SqlMetaData Int(string name) => new(name, SqlDbType.Int);
    public static SqlMetaData DateTime(string name) => new(name, SqlDbType.DateTime);
    public static SqlMetaData VarChar(string name, long size) => new(name, SqlDbType.VarChar, size);
    public static SqlMetaData VarBinaryMax(string name) => new(name, SqlDbType.VarBinary, SqlMetaData.Max);
}
