// Replacement for the maker's Privobex.Data library: only the members this product calls.
using System.Data.Common;

namespace Privobex;

/// <summary>SQL Server connection string helpers.</summary>
public static class PrivobexSqlUtil
{
    /// <summary>
    /// Newer SQL Server clients require encryption unless told otherwise; a connection string that does not
    /// say gets Encrypt=False, so servers without a certificate keep working. One that says stays as it is.
    /// </summary>
    public static string EnsureRequireEncryptionDefaultsToFalse(string connectionString)
    {
        if (string.IsNullOrWhiteSpace(connectionString))
            return connectionString;
        var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
        if (builder.ContainsKey("Encrypt"))
            return connectionString;
        builder["Encrypt"] = "False";
        return builder.ConnectionString;
    }
}
