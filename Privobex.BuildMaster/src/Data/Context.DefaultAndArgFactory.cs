/*
 * Wraps named stored procedures of the BuildMaster database in typed C# methods on the nested
 * Context class. Each wrapper passes two things to one of the inherited helpers: the procedure
 * name as a string literal, and a parameter array built by the matching ArgFactory method.
 * EnumerateTable or ExecuteTableAsync handle result sets, ExecuteRow or ExecuteRowAsync handle a
 * single row, and ExecuteNonQueryAsync is used when no rows are read. ArgFactory turns nullable
 * CLR arguments into GenericDbParameter entries, fixing for each its "@"-prefixed name, DbType,
 * size and direction. A static Default instance is created once from Context(false) and shared by
 * every caller that uses it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Privobex.Data;
using Tables = Privobex.BuildMaster.Data.Tables;

#nullable disable

namespace Privobex.BuildMaster.Data
{
    public static partial class DB
    {
        /// <summary>
        /// Provides type-safe access to the DB stored procedures.
        /// </summary>
        public sealed partial class Context : BuildMasterDatabaseContext
        {
            // Context(bool) is declared once, in DB.VariablesAndContextConstructors.cs.

            public Task Variables_DeleteVariableAsync(int? Variable_Id) => ExecuteNonQueryAsync("Variables_DeleteVariable", ArgFactory.Variables_DeleteVariable(Variable_Id));
            /// <summary>
            /// The Variables wrappers come in pairs that differ only in the helper they call. The
            /// synchronous form returns the IEnumerable from EnumerateTable, and the Async form
            /// returns a Task of an IList from ExecuteTableAsync. Both call ArgFactory anew on
            /// every invocation, so each call gets its own parameter array, even when made through
            /// the shared Default instance.
            /// </summary>
            public IEnumerable<Tables.BuildVariables> Variables_GetBuildVariables(int? Build_Id) => EnumerateTable<Tables.BuildVariables>("Variables_GetBuildVariables", ArgFactory.Variables_GetBuildVariables(Build_Id));
            /// <summary>
            /// Uses the same procedure name and the same ArgFactory method as the synchronous
            /// overload above, so renaming the procedure or changing its parameters means editing
            /// both lines. A null Build_Id is forwarded unchanged as the argument.
            /// </summary>
            public Task<IList<Tables.BuildVariables>> Variables_GetBuildVariablesAsync(int? Build_Id) => ExecuteTableAsync<Tables.BuildVariables>("Variables_GetBuildVariables", ArgFactory.Variables_GetBuildVariables(Build_Id));
            /// <summary>
            /// Takes an Execution_Id rather than a deployment id, even though the rows come back
            /// typed as Tables.DeploymentVariables.
            /// </summary>
            public IEnumerable<Tables.DeploymentVariables> Variables_GetDeploymentVariables(int? Execution_Id) => EnumerateTable<Tables.DeploymentVariables>("Variables_GetDeploymentVariables", ArgFactory.Variables_GetDeploymentVariables(Execution_Id));
            public Task<IList<Tables.DeploymentVariables>> Variables_GetDeploymentVariablesAsync(int? Execution_Id) => ExecuteTableAsync<Tables.DeploymentVariables>("Variables_GetDeploymentVariables", ArgFactory.Variables_GetDeploymentVariables(Execution_Id));
            /// <summary>
            /// Release variables are looked up by the numeric Release_Id only. The Application_Id
            /// plus Release_Number pair that several ArgFactory methods below use is not accepted
            /// here.
            /// </summary>
            public IEnumerable<Tables.ReleaseVariables> Variables_GetReleaseVariables(int? Release_Id) => EnumerateTable<Tables.ReleaseVariables>("Variables_GetReleaseVariables", ArgFactory.Variables_GetReleaseVariables(Release_Id));
            public Task<IList<Tables.ReleaseVariables>> Variables_GetReleaseVariablesAsync(int? Release_Id) => ExecuteTableAsync<Tables.ReleaseVariables>("Variables_GetReleaseVariables", ArgFactory.Variables_GetReleaseVariables(Release_Id));
            /// <summary>
            /// Returns one Tables.Variables through ExecuteRow instead of a collection. What comes
            /// back when the id matches no row is decided inside ExecuteRow, not here.
            /// </summary>
            public Tables.Variables Variables_GetVariable(int? Variable_Id) => ExecuteRow<Tables.Variables>("Variables_GetVariable", ArgFactory.Variables_GetVariable(Variable_Id));
            /// <summary>
            /// Async twin of the single-row lookup; both forms pass the same Variable_Id through
            /// the same ArgFactory call.
            /// </summary>
            public Task<Tables.Variables> Variables_GetVariableAsync(int? Variable_Id) => ExecuteRowAsync<Tables.Variables>("Variables_GetVariable", ArgFactory.Variables_GetVariable(Variable_Id));
            /// <summary>
            /// Takes no arguments, so the procedure name and a parameterless ArgFactory call are
            /// all it passes on.
            /// </summary>
            public IEnumerable<Tables.Variables> Variables_GetVariables() => EnumerateTable<Tables.Variables>("Variables_GetVariables", ArgFactory.Variables_GetVariables());
            /// <summary>
            /// Same unfiltered listing, returned as a Task of an IList rather than an IEnumerable.
            /// </summary>
            public Task<IList<Tables.Variables>> Variables_GetVariablesAsync() => ExecuteTableAsync<Tables.Variables>("Variables_GetVariables", ArgFactory.Variables_GetVariables());
            /// <summary>
            /// Every parameter is optional and defaults to null. A call with no arguments therefore
            /// still forwards all eight values to ArgFactory, each one null. With named arguments
            /// such as (Application_Id: 5), the other seven stay null. Which nulls act as "no
            /// filter" is decided by the procedure.
            /// </summary>
            public IEnumerable<Tables.Variables> Variables_GetVariablesAccessibleFromScope(int? Environment_Id = default, int? ServerRole_Id = default, int? Server_Id = default, int? ApplicationGroup_Id = default, int? Application_Id = default, string Variable_Name = default, YNIndicator? ExpandRolesAndEnvironments_Indicator = default, YNIndicator? IncludeSystemVariables_Indicator = default) =>
                EnumerateTable<Tables.Variables>("Variables_GetVariablesAccessibleFromScope", ArgFactory.Variables_GetVariablesAccessibleFromScope(Environment_Id, ServerRole_Id, Server_Id, ApplicationGroup_Id, Application_Id, Variable_Name, ExpandRolesAndEnvironments_Indicator, IncludeSystemVariables_Indicator));
            /// <summary>
            /// Async counterpart with identical optional parameters. Keep both signatures in step:
            /// a parameter added to only one form would make the two forms send different argument
            /// lists.
            /// </summary>
            public Task<IList<Tables.Variables>> Variables_GetVariablesAccessibleFromScopeAsync(int? Environment_Id = default, int? ServerRole_Id = default, int? Server_Id = default, int? ApplicationGroup_Id = default, int? Application_Id = default, string Variable_Name = default, YNIndicator? ExpandRolesAndEnvironments_Indicator = default, YNIndicator? IncludeSystemVariables_Indicator = default) =>
                ExecuteTableAsync<Tables.Variables>("Variables_GetVariablesAccessibleFromScope", ArgFactory.Variables_GetVariablesAccessibleFromScope(Environment_Id, ServerRole_Id, Server_Id, ApplicationGroup_Id, Application_Id, Variable_Name, ExpandRolesAndEnvironments_Indicator, IncludeSystemVariables_Indicator));
            /// <summary>
            /// Narrower sibling of the accessible-from-scope lookup. It takes only the five scope
            /// ids, has no name filter and no indicator switches, and all five ids default to null.
            /// </summary>
            public IEnumerable<Tables.Variables> Variables_GetVariablesForScope(int? Environment_Id = default, int? ServerRole_Id = default, int? Server_Id = default, int? ApplicationGroup_Id = default, int? Application_Id = default) =>
                EnumerateTable<Tables.Variables>("Variables_GetVariablesForScope", ArgFactory.Variables_GetVariablesForScope(Environment_Id, ServerRole_Id, Server_Id, ApplicationGroup_Id, Application_Id));
            /// <summary>
            /// Async counterpart; as in the synchronous form, each omitted scope id is forwarded as
            /// null.
            /// </summary>
            public Task<IList<Tables.Variables>> Variables_GetVariablesForScopeAsync(int? Environment_Id = default, int? ServerRole_Id = default, int? Server_Id = default, int? ApplicationGroup_Id = default, int? Application_Id = default) =>
                ExecuteTableAsync<Tables.Variables>("Variables_GetVariablesForScope", ArgFactory.Variables_GetVariablesForScope(Environment_Id, ServerRole_Id, Server_Id, ApplicationGroup_Id, Application_Id));

            /// <summary>
            /// Gets a connection using the connection string from the config file or environment variable.
            /// </summary>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public static Context Default { get; } = new Context(false);
            private static partial class ArgFactory
            {
                /// <summary>
                /// Each ArgFactory method returns a new array, built with a collection expression,
                /// whose entries follow the method's parameter order. Int32 parameters get size -1,
                /// while AnsiString ones carry a length. Here Artifact_Name is declared with size
                /// 50, and nothing in this method checks the length of the string passed in.
                /// </summary>
                public static GenericDbParameter[] AdminEdit_PurgeArtifact(int? Build_Id, string Artifact_Name) => 
                [
                    new GenericDbParameter("@Build_Id", DbType.Int32, -1, ParameterDirection.Input, Build_Id),
                    new GenericDbParameter("@Artifact_Name", DbType.AnsiString, 50, ParameterDirection.Input, Artifact_Name)
                ];
                /// <summary>
                /// BuildStatus_Name is declared as an AnsiString of size 8. A longer value is
                /// neither trimmed nor rejected here; it is simply placed in the parameter.
                /// </summary>
                public static GenericDbParameter[] AdminEdit_UpdateBuildStatus(int? Build_Id, string BuildStatus_Name) => 
                [
                    new GenericDbParameter("@Build_Id", DbType.Int32, -1, ParameterDirection.Input, Build_Id),
                    new GenericDbParameter("@BuildStatus_Name", DbType.AnsiString, 8, ParameterDirection.Input, BuildStatus_Name)
                ];
                /// <summary>
                /// Execution status goes as a one-character AnsiStringFixedLength code. The build
                /// and release status methods beside it take variable-length AnsiString names
                /// instead.
                /// </summary>
                public static GenericDbParameter[] AdminEdit_UpdateExecutionStatus(int? Execution_Id, string ExecutionStatus_Code) => 
                [
                    new GenericDbParameter("@Execution_Id", DbType.Int32, -1, ParameterDirection.Input, Execution_Id),
                    new GenericDbParameter("@ExecutionStatus_Code", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, ExecutionStatus_Code)
                ];
                /// <summary>
                /// A release is identified by Application_Id plus the Release_Number string, not by
                /// a release id. ReleaseStatus_Name is declared with size 9, where BuildStatus_Name
                /// above has 8.
                /// </summary>
                public static GenericDbParameter[] AdminEdit_UpdateReleaseStatus(int? Application_Id, string Release_Number, string ReleaseStatus_Name) => 
                [
                    new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                    new GenericDbParameter("@Release_Number", DbType.AnsiString, 50, ParameterDirection.Input, Release_Number),
                    new GenericDbParameter("@ReleaseStatus_Name", DbType.AnsiString, 9, ParameterDirection.Input, ReleaseStatus_Name)
                ];
                /// <summary>
                /// The id is marked InputOutput instead of Input and defaults to null. C# requires
                /// optional parameters to come last, so it follows FromAddress_Text in the
                /// signature, and the array keeps that same order.
                /// </summary>
                public static GenericDbParameter[] AgentConnections_CreateConnection(string FromAddress_Text, int? AgentConnection_Id = default) => 
                [
                    new GenericDbParameter("@FromAddress_Text", DbType.AnsiString, 100, ParameterDirection.Input, FromAddress_Text),
                    new GenericDbParameter("@AgentConnection_Id", DbType.Int32, -1, ParameterDirection.InputOutput, AgentConnection_Id)
                ];
                /// <summary>
                /// Returns an empty collection expression, so every call yields a zero-length array
                /// and the procedure receives no parameters.
                /// </summary>
                public static GenericDbParameter[] AgentConnections_DeactivateAll() => [];
                /// <summary>
                /// Builds a single Input parameter; a null AgentConnection_Id is not rejected here
                /// and is handed on as the value.
                /// </summary>
                public static GenericDbParameter[] AgentConnections_DeleteConnection(int? AgentConnection_Id) => 
                [
                    new GenericDbParameter("@AgentConnection_Id", DbType.Int32, -1, ParameterDirection.Input, AgentConnection_Id)
                ];
                public static GenericDbParameter[] AgentConnections_GetConnections(int? Max_Count = default) => 
                [
                    new GenericDbParameter("@Max_Count", DbType.Int32, -1, ParameterDirection.Input, Max_Count)
                ];
                /// <summary>
                /// Details_Text uses the Unicode DbType.String with size -1, while the status code
                /// is a one-character AnsiStringFixedLength. Disconnected_Date is a nullable
                /// DateTime placed in the parameter as given.
                /// </summary>
                public static GenericDbParameter[] AgentConnections_UpdateConnection(int? AgentConnection_Id, DateTime? Disconnected_Date, string ConnectionStatus_Code, string Details_Text) => 
                [
                    new GenericDbParameter("@AgentConnection_Id", DbType.Int32, -1, ParameterDirection.Input, AgentConnection_Id),
                    new GenericDbParameter("@Disconnected_Date", DbType.DateTime, -1, ParameterDirection.Input, Disconnected_Date),
                    new GenericDbParameter("@ConnectionStatus_Code", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, ConnectionStatus_Code),
                    new GenericDbParameter("@Details_Text", DbType.String, -1, ParameterDirection.Input, Details_Text)
                ];
                /// <summary>
                /// Mixes three string kinds. ApiKey_Text is an AnsiString of size 50, the
                /// description is a Unicode String with size -1, and the configuration is a plain
                /// string sent as DbType.Xml. ApiKey_Id is InputOutput and comes last, so callers
                /// may omit it and pass null.
                /// </summary>
                public static GenericDbParameter[] ApiKeys_CreateOrUpdateApiKey(string ApiKey_Text, string ApiKey_Description, string ApiKey_Configuration, int? ApiKey_Id = default) => 
                [
                    new GenericDbParameter("@ApiKey_Text", DbType.AnsiString, 50, ParameterDirection.Input, ApiKey_Text),
                    new GenericDbParameter("@ApiKey_Description", DbType.String, -1, ParameterDirection.Input, ApiKey_Description),
                    new GenericDbParameter("@ApiKey_Configuration", DbType.Xml, -1, ParameterDirection.Input, ApiKey_Configuration),
                    new GenericDbParameter("@ApiKey_Id", DbType.Int32, -1, ParameterDirection.InputOutput, ApiKey_Id)
                ];
                /// <summary>
                /// One Input parameter carrying the key id; null is passed through unchanged.
                /// </summary>
                public static GenericDbParameter[] ApiKeys_DeleteApiKey(int? ApiKey_Id) => 
                [
                    new GenericDbParameter("@ApiKey_Id", DbType.Int32, -1, ParameterDirection.Input, ApiKey_Id)
                ];
                /// <summary>
                /// Fetches a single log entry by its own id, unlike the method below, which is
                /// keyed by the API key.
                /// </summary>
                public static GenericDbParameter[] ApiKeys_GetAccessLog(int? ApiKeyAccessLog_Id) => 
                [
                    new GenericDbParameter("@ApiKeyAccessLog_Id", DbType.Int32, -1, ParameterDirection.Input, ApiKeyAccessLog_Id)
                ];
                /// <summary>
                /// Both values are Int32 inputs. Log_Count is required in the signature, but
                /// because it is int? it can still be null.
                /// </summary>
                public static GenericDbParameter[] ApiKeys_GetAccessLogs(int? ApiKey_Id, int? Log_Count) => 
                [
                    new GenericDbParameter("@ApiKey_Id", DbType.Int32, -1, ParameterDirection.Input, ApiKey_Id),
                    new GenericDbParameter("@Log_Count", DbType.Int32, -1, ParameterDirection.Input, Log_Count)
                ];
                /// <summary>
                /// Same single-id shape as the delete method above, with identical name, type and
                /// direction.
                /// </summary>
                public static GenericDbParameter[] ApiKeys_GetApiKey(int? ApiKey_Id) => 
                [
                    new GenericDbParameter("@ApiKey_Id", DbType.Int32, -1, ParameterDirection.Input, ApiKey_Id)
                ];
                /// <summary>
                /// Looks a key up by its text, using the same AnsiString size 50 that the
                /// create-or-update method declares for ApiKey_Text.
                /// </summary>
                public static GenericDbParameter[] ApiKeys_GetApiKeyByName(string ApiKey_Text) => 
                [
                    new GenericDbParameter("@ApiKey_Text", DbType.AnsiString, 50, ParameterDirection.Input, ApiKey_Text)
                ];
                /// <summary>
                /// No arguments; an empty array is returned each time.
                /// </summary>
                public static GenericDbParameter[] ApiKeys_GetApiKeys() => [];
                /// <summary>
                /// The only method here that transforms arguments: the two VarBinaryInput bodies go
                /// through ToSqlValue() before becoming Binary parameters, while every other
                /// argument is used as given. Request_Method is declared with size 6,
                /// Request_Ip_Address with 20, and Request_Url with -1.
                /// </summary>
                public static GenericDbParameter[] ApiKeys_LogRequest(string ApiKey_Text, DateTime? Request_Date, string Request_Url, string Request_Method, string Request_Ip_Address, int? Response_StatusCode, VarBinaryInput Request_Body, VarBinaryInput Response_Body) => 
                [
                    new GenericDbParameter("@ApiKey_Text", DbType.AnsiString, 50, ParameterDirection.Input, ApiKey_Text),
                    new GenericDbParameter("@Request_Date", DbType.DateTime, -1, ParameterDirection.Input, Request_Date),
                    new GenericDbParameter("@Request_Url", DbType.AnsiString, -1, ParameterDirection.Input, Request_Url),
                    new GenericDbParameter("@Request_Method", DbType.AnsiString, 6, ParameterDirection.Input, Request_Method),
                    new GenericDbParameter("@Request_Ip_Address", DbType.AnsiString, 20, ParameterDirection.Input, Request_Ip_Address),
                    new GenericDbParameter("@Response_StatusCode", DbType.Int32, -1, ParameterDirection.Input, Response_StatusCode),
                    new GenericDbParameter("@Request_Body", DbType.Binary, -1, ParameterDirection.Input, Request_Body.ToSqlValue()),
                    new GenericDbParameter("@Response_Body", DbType.Binary, -1, ParameterDirection.Input, Response_Body.ToSqlValue())
                ];
                /// <summary>
                /// Unlike the other create methods, ApplicationGroup_Id here is required and comes
                /// first, yet it is still InputOutput. Only the parent group id is optional. The
                /// description is an AnsiString with size -1.
                /// </summary>
                public static GenericDbParameter[] ApplicationGroups_CreateOrUpdateApplicationGroup(int? ApplicationGroup_Id, string ApplicationGroup_Name, string ApplicationGroup_Description, int? Parent_ApplicationGroup_Id = default) => 
                [
                    new GenericDbParameter("@ApplicationGroup_Id", DbType.Int32, -1, ParameterDirection.InputOutput, ApplicationGroup_Id),
                    new GenericDbParameter("@ApplicationGroup_Name", DbType.AnsiString, 50, ParameterDirection.Input, ApplicationGroup_Name),
                    new GenericDbParameter("@ApplicationGroup_Description", DbType.AnsiString, -1, ParameterDirection.Input, ApplicationGroup_Description),
                    new GenericDbParameter("@Parent_ApplicationGroup_Id", DbType.Int32, -1, ParameterDirection.Input, Parent_ApplicationGroup_Id)
                ];
                /// <summary>
                /// Single Input id, the same shape used by the get method below.
                /// </summary>
                public static GenericDbParameter[] ApplicationGroups_DeleteApplicationGroup(int? ApplicationGroup_Id) => 
                [
                    new GenericDbParameter("@ApplicationGroup_Id", DbType.Int32, -1, ParameterDirection.Input, ApplicationGroup_Id)
                ];
                public static GenericDbParameter[] ApplicationGroups_GetApplicationGroup(int? ApplicationGroup_Id) => 
                [
                    new GenericDbParameter("@ApplicationGroup_Id", DbType.Int32, -1, ParameterDirection.Input, ApplicationGroup_Id)
                ];
                /// <summary>
                /// No arguments; an empty array.
                /// </summary>
                public static GenericDbParameter[] ApplicationGroups_GetApplicationGroups() => [];
                /// <summary>
                /// Follows the create-connection pattern: the name comes first, and the InputOutput
                /// id is optional and last, defaulting to null.
                /// </summary>
                public static GenericDbParameter[] ApplicationGroups_GetOrCreateApplicationGroup(string ApplicationGroup_Name, int? ApplicationGroup_Id = default) => 
                [
                    new GenericDbParameter("@ApplicationGroup_Name", DbType.AnsiString, 50, ParameterDirection.Input, ApplicationGroup_Name),
                    new GenericDbParameter("@ApplicationGroup_Id", DbType.Int32, -1, ParameterDirection.InputOutput, ApplicationGroup_Id)
                ];
                /// <summary>
                /// Every argument but Application_Name is optional, and the InputOutput
                /// Application_Id is last. For example, Applications_CreateApplication("App")
                /// yields twelve entries: the first holds "App" and the other eleven are null. The
                /// scheme names are declared with sizes 20 and 15.
                /// </summary>
                public static GenericDbParameter[] Applications_CreateApplication(string Application_Name, string ReleaseNumber_Scheme_Name = default, string BuildNumber_Scheme_Name = default, int? ApplicationGroup_Id = default, string CreatedBy_User_Name = default, DateTime? CreatedOn_Date = default, string ModifiedBy_User_Name = default, DateTime? ModifiedOn_Date = default, string Application_Description = default, string ApplicationConfiguration_Xml = default, string Raft_Name = default, int? Application_Id = default) => 
                [
                    new GenericDbParameter("@Application_Name", DbType.AnsiString, 50, ParameterDirection.Input, Application_Name),
                    new GenericDbParameter("@ReleaseNumber_Scheme_Name", DbType.AnsiString, 20, ParameterDirection.Input, ReleaseNumber_Scheme_Name),
                    new GenericDbParameter("@BuildNumber_Scheme_Name", DbType.AnsiString, 15, ParameterDirection.Input, BuildNumber_Scheme_Name),
                    new GenericDbParameter("@ApplicationGroup_Id", DbType.Int32, -1, ParameterDirection.Input, ApplicationGroup_Id),
                    new GenericDbParameter("@CreatedBy_User_Name", DbType.AnsiString, 255, ParameterDirection.Input, CreatedBy_User_Name),
                    new GenericDbParameter("@CreatedOn_Date", DbType.DateTime, -1, ParameterDirection.Input, CreatedOn_Date),
                    new GenericDbParameter("@ModifiedBy_User_Name", DbType.AnsiString, 255, ParameterDirection.Input, ModifiedBy_User_Name),
                    new GenericDbParameter("@ModifiedOn_Date", DbType.DateTime, -1, ParameterDirection.Input, ModifiedOn_Date),
                    new GenericDbParameter("@Application_Description", DbType.AnsiString, -1, ParameterDirection.Input, Application_Description),
                    new GenericDbParameter("@ApplicationConfiguration_Xml", DbType.Xml, -1, ParameterDirection.Input, ApplicationConfiguration_Xml),
                    new GenericDbParameter("@Raft_Name", DbType.AnsiString, 100, ParameterDirection.Input, Raft_Name),
                    new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.InputOutput, Application_Id)
                ];
                /// <summary>
                /// Single Input id. The reactivate method below builds the identical array.
                /// </summary>
                public static GenericDbParameter[] Applications_DeactivateApplication(int? Application_Id) => 
                [
                    new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id)
                ];
                /// <summary>
                /// Application_Id is plain Input here, where the create method marks it
                /// InputOutput. The first four arguments are required, and there are no created-by
                /// or modified fields. The string sizes match the create method, so a value
                /// declared there fits here too.
                /// </summary>
                public static GenericDbParameter[] Applications_EditApplication(int? Application_Id, string Application_Name, string Application_Description, int? ApplicationGroup_Id, string ReleaseNumber_Scheme_Name = default, string BuildNumber_Scheme_Name = default, string ApplicationConfiguration_Xml = default, string Raft_Name = default) => 
                [
                    new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                    new GenericDbParameter("@Application_Name", DbType.AnsiString, 50, ParameterDirection.Input, Application_Name),
                    new GenericDbParameter("@Application_Description", DbType.AnsiString, -1, ParameterDirection.Input, Application_Description),
                    new GenericDbParameter("@ApplicationGroup_Id", DbType.Int32, -1, ParameterDirection.Input, ApplicationGroup_Id),
                    new GenericDbParameter("@ReleaseNumber_Scheme_Name", DbType.AnsiString, 20, ParameterDirection.Input, ReleaseNumber_Scheme_Name),
                    new GenericDbParameter("@BuildNumber_Scheme_Name", DbType.AnsiString, 15, ParameterDirection.Input, BuildNumber_Scheme_Name),
                    new GenericDbParameter("@ApplicationConfiguration_Xml", DbType.Xml, -1, ParameterDirection.Input, ApplicationConfiguration_Xml),
                    new GenericDbParameter("@Raft_Name", DbType.AnsiString, 100, ParameterDirection.Input, Raft_Name)
                ];
                /// <summary>
                /// Both lookups are optional. Omitting both sends two null parameters; which one
                /// the procedure uses is up to the procedure.
                /// </summary>
                public static GenericDbParameter[] Applications_GetApplication(int? Application_Id = default, string Application_Name = default) => 
                [
                    new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                    new GenericDbParameter("@Application_Name", DbType.AnsiString, 50, ParameterDirection.Input, Application_Name)
                ];
                /// <summary>
                /// Application_Count is required but may be null. The YNIndicator? value itself is
                /// placed in an AnsiStringFixedLength parameter of size -1, with no conversion in
                /// this method.
                /// </summary>
                public static GenericDbParameter[] Applications_GetApplications(int? Application_Count, YNIndicator? IncludeInactive_Indicator = default) => 
                [
                    new GenericDbParameter("@Application_Count", DbType.Int32, -1, ParameterDirection.Input, Application_Count),
                    new GenericDbParameter("@IncludeInactive_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, IncludeInactive_Indicator)
                ];
                /// <summary>
                /// Both filters are optional Int32 inputs and are sent as null when omitted.
                /// </summary>
                public static GenericDbParameter[] Applications_GetLatestEnvironmentExecutions(int? Application_Id = default, int? ApplicationGroup_Id = default) => 
                [
                    new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                    new GenericDbParameter("@ApplicationGroup_Id", DbType.Int32, -1, ParameterDirection.Input, ApplicationGroup_Id)
                ];
                /// <summary>
                /// Narrower than the method above: it filters only by ApplicationGroup_Id, which
                /// defaults to null.
                /// </summary>
                public static GenericDbParameter[] Applications_GetLatestPipelineBuilds(int? ApplicationGroup_Id = default) => 
                [
                    new GenericDbParameter("@ApplicationGroup_Id", DbType.Int32, -1, ParameterDirection.Input, ApplicationGroup_Id)
                ];
                /// <summary>
                /// Single Input id, the same shape as the deactivate and reactivate methods.
                /// </summary>
                public static GenericDbParameter[] Applications_PurgeApplicationData(int? Application_Id) => 
                [
                    new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id)
                ];
                /// <summary>
                /// Identical array to the deactivate method; only the procedure name chosen by the
                /// caller differs.
                /// </summary>
                public static GenericDbParameter[] Applications_ReactivateApplication(int? Application_Id) => 
                [
                    new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id)
                ];
                /// <summary>
                /// Execution_Id is a required positional argument between the name and the path,
                /// but as int? it may still be null. Artifact_Path is declared with size 250.
                /// </summary>
                public static GenericDbParameter[] Artifacts_CreateOrReplaceArtifact(int? Build_Id, string Artifact_Name, int? Execution_Id, string Artifact_Path) => 
                [
                    new GenericDbParameter("@Build_Id", DbType.Int32, -1, ParameterDirection.Input, Build_Id),
                    new GenericDbParameter("@Artifact_Name", DbType.AnsiString, 50, ParameterDirection.Input, Artifact_Name),
                    new GenericDbParameter("@Execution_Id", DbType.Int32, -1, ParameterDirection.Input, Execution_Id),
                    new GenericDbParameter("@Artifact_Path", DbType.AnsiString, 250, ParameterDirection.Input, Artifact_Path)
                ];
                /// <summary>
                /// Uses the same four-part key as the listing method below, but all four arguments
                /// are required here. Release_Number, Build_Number and Artifact_Name are each
                /// declared with size 50.
                /// </summary>
                public static GenericDbParameter[] Artifacts_GetArtifact(int? Application_Id, string Release_Number, string Build_Number, string Artifact_Name) => 
                [
                    new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                    new GenericDbParameter("@Release_Number", DbType.AnsiString, 50, ParameterDirection.Input, Release_Number),
                    new GenericDbParameter("@Build_Number", DbType.AnsiString, 50, ParameterDirection.Input, Build_Number),
                    new GenericDbParameter("@Artifact_Name", DbType.AnsiString, 50, ParameterDirection.Input, Artifact_Name)
                ];
                /// <summary>
                /// Takes the same Build_Id and Artifact_Name pair as the purge method at the top,
                /// with identical types and sizes.
                /// </summary>
                public static GenericDbParameter[] Artifacts_GetArtifactByBuildId(int? Build_Id, string Artifact_Name) => 
                [
                    new GenericDbParameter("@Build_Id", DbType.Int32, -1, ParameterDirection.Input, Build_Id),
                    new GenericDbParameter("@Artifact_Name", DbType.AnsiString, 50, ParameterDirection.Input, Artifact_Name)
                ];
                /// <summary>
                /// All four arguments are optional, so a call with none still sends four
                /// parameters, each null.
                /// </summary>
                public static GenericDbParameter[] Artifacts_GetArtifacts(int? Application_Id = default, string Release_Number = default, string Build_Number = default, int? Artifact_Count = default) => 
                [
                    new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                    new GenericDbParameter("@Release_Number", DbType.AnsiString, 50, ParameterDirection.Input, Release_Number),
                    new GenericDbParameter("@Build_Number", DbType.AnsiString, 50, ParameterDirection.Input, Build_Number),
                    new GenericDbParameter("@Artifact_Count", DbType.Int32, -1, ParameterDirection.Input, Artifact_Count)
                ];
                /// <summary>
                /// Single Build_Id input. Null is not checked here and is passed on as the value.
                /// </summary>
                public static GenericDbParameter[] Artifacts_GetArtifactsForBuild(int? Build_Id) => 
                [
                    new GenericDbParameter("@Build_Id", DbType.Int32, -1, ParameterDirection.Input, Build_Id)
                ];
            }
        }
    }
}
