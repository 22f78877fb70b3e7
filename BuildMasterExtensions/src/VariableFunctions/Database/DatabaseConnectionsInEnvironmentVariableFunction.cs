/*
 * Lists the names of the database connections for the context's application in one environment.
 * The environment is the context's, unless a name is given; that name is matched
 * case-insensitively against all environments. An unknown name, or no environment, yields an empty
 * list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.VariableFunctions;

namespace Privobex.BuildMaster.Extensibility.VariableFunctions.Database
{
    /// <summary>
    /// Returns a vector of all database connections for the application in context.
    /// </summary>
    [ScriptAlias("DatabaseConnectionsInEnvironment")]
    [Description("list of database connections for the current application which belong to the specified environment")]
    [Tag("databases")]
    public sealed class DatabaseConnectionsInEnvironmentVariableFunction : VectorVariableFunction
    {
        [ScriptAlias("environmentName")]
        [VariableFunctionParameter(0, Optional = true)]
        public string EnvironmentName { get; set; }

        /// <summary>
        /// Written as an iterator, so the context check and the queries run only when the caller
        /// starts enumerating, not when this method returns.
        /// </summary>
        protected override IEnumerable EvaluateVector(IVariableFunctionContext context)
        {
            var bmContext = context as IBuildMasterContext;
            if (bmContext == null)
                throw new NotSupportedException("An instance of IBuildMasterContext is required for this variable function");

            int? environmentId = context.EnvironmentId;
            // The first environment with that name is used; a given name that matches none leaves
            // the id null instead of falling back to the context's environment.
            if (!string.IsNullOrEmpty(this.EnvironmentName))
                environmentId = DB.Environments_GetEnvironments().Where(e => string.Equals(e.Environment_Name, this.EnvironmentName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault()?.Environment_Id;

            if (!environmentId.HasValue)
                yield break;

            foreach (var dbc in DB.DatabaseConnections_GetConnections(bmContext.ApplicationId, environmentId))
                yield return dbc.DatabaseConnection_Name;
        }
    }
}
