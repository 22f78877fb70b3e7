/*
 * Base class for operations that target a database connection stored under a name. GetDbConnection
 * looks up the application's connection records and takes the first whose name matches
 * DatabaseConnectionName, ignoring case. If that connection is restricted to an environment, the
 * executing server must be an active server in that environment. The stored configuration XML is
 * then turned back into a DatabaseConnection object.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.Diagnostics;
using Privobex.ExecutionEngine.Executer;
using Privobex.Extensibility.DatabaseConnections;
using Privobex.Extensibility.Operations;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Extensibility.Operations.Database;

public abstract class DatabaseOperationBase : ExecuteOperation
{
    public abstract string DatabaseConnectionName { get; set; }

    protected DatabaseConnection GetDbConnection(IOperationExecutionContext context)
    {
        // A context that is not a BuildMaster context, including null, is rejected here before any
        // lookup.
        if (context is not IBuildMasterContext bmContext)
            throw new ArgumentNullException(nameof(context));

        var connection = DB.DatabaseConnections_GetConnections(bmContext.ApplicationId, null)
            .Where(p => string.Equals(p.DatabaseConnection_Name, this.DatabaseConnectionName, StringComparison.OrdinalIgnoreCase))
            .FirstOrDefault();

        // No match for the name fails with the name in the message.
        if (connection == null)
            throw new InvalidOperationException("Invalid database connection: " + this.DatabaseConnectionName);

        if (connection.RestrictEnvironment_Indicator)
        {
            this.LogDebug("Verifying environment compatibility...");
            // Inactive servers are dropped first, so a server that belongs to the environment but
            // is inactive still fails the check.
            var serversInEnvironment = SDK.GetServersInEnvironment(connection.Environment_Id).Where(s => s.Active);
            if (!serversInEnvironment.Any(s => string.Equals(s.Name, context.ServerName, StringComparison.OrdinalIgnoreCase)))
                throw new ExecutionFailureException($"Specified database connection is configured to restrict executions to the {connection.Environment_Name} environment, " +
                    $"and {context.ServerName} is not associated with that environment.");
        }

        return Persistence.DeserializeFromPersistedObjectXml<DatabaseConnection>(connection.DatabaseConnection_Configuration, true);
    }
}
