// Replacement for the maker's SDK library: only the members this product calls.
using System.Threading;

namespace Privobex.Extensibility.DatabaseConnections;

/// <summary>A database connection that can back up and restore a database to a file on its server.</summary>
public interface IBackupRestore
{
    Task BackupDatabaseAsync(string databaseName, string destinationPath, CancellationToken cancellationToken);
    Task RestoreDatabaseAsync(string databaseName, string sourcePath, CancellationToken cancellationToken);
}
