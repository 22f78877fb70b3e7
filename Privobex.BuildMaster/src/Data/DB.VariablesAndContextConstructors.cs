/*
 * Exposes database operations for users, variables, agent connections, API keys, application
 * groups and applications as plain C# methods, each of which runs one named database command. The
 * static DB methods add no state, validation or error handling of their own. Each one hands its
 * arguments unchanged to Context.Default and returns what that call yields. Inside Context, most
 * operations come as a blocking method and an Async twin. Both members of a pair pass the same
 * command name and the same ArgFactory argument set, and differ only in which base-class helper
 * runs them. The helper chosen fixes the result shape: nothing, a single int?, a single nullable
 * row, or a set of typed rows.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using Privobex.Data;
using Privobex.IO;
using BM = Privobex.BuildMaster;
using BMDB = Privobex.BuildMaster.Data;
using Convert = System.Convert;

#nullable enable
namespace Privobex.BuildMaster.Data
{
    public static partial class DB
    {
        /// <summary>
        /// Copies the sequence that Context.Default yields into a list with ToList, so every row is
        /// read before this call returns. The Async twin below already receives an IList from the
        /// context and returns it as is, with no copy.
        /// </summary>
        public static IList<Tables.Users> Users_GetUsersInGroup(string? Group_Name)
        {
            return Context.Default.Users_GetUsersInGroup(Group_Name).ToList();
        }

        public static Task<IList<Tables.Users>> Users_GetUsersInGroupAsync(string? Group_Name)
        {
            return Context.Default.Users_GetUsersInGroupAsync(Group_Name);
        }

        /// <summary>
        /// The password and salt travel as byte arrays and are passed on without any change at this
        /// level. Any encoding or derivation of them happens either in the caller or in the context
        /// method.
        /// </summary>
        public static void Users_SetPassword(string? User_Name, byte[]? Password_Bytes, byte[]? Salt_Bytes)
        {
            Context.Default.Users_SetPassword(User_Name, Password_Bytes, Salt_Bytes);
        }

        public static Task Users_SetPasswordAsync(string? User_Name, byte[]? Password_Bytes, byte[]? Salt_Bytes)
        {
            return Context.Default.Users_SetPasswordAsync(User_Name, Password_Bytes, Salt_Bytes);
        }

        /// <summary>
        /// Ties the new variable to one execution through Execution_Id. The value goes as a
        /// VarBinaryInput, with a separate ValueType_Code string describing it, and the two
        /// YNIndicator flags are forwarded as given. Nothing is returned, so a caller that needs
        /// the stored row must read it back with Variables_GetDeploymentVariables.
        /// </summary>
        public static void Variables_CreateDeploymentVariable(int? Execution_Id, string? Variable_Name, string? ValueType_Code, Privobex.Data.VarBinaryInput? Variable_Value, Privobex.Data.YNIndicator? Sensitive_Indicator, Privobex.Data.YNIndicator? EvaluateVariables_Indicator)
        {
            Context.Default.Variables_CreateDeploymentVariable(Execution_Id, Variable_Name, ValueType_Code, Variable_Value, Sensitive_Indicator, EvaluateVariables_Indicator);
        }

        public static Task Variables_CreateDeploymentVariableAsync(int? Execution_Id, string? Variable_Name, string? ValueType_Code, Privobex.Data.VarBinaryInput? Variable_Value, Privobex.Data.YNIndicator? Sensitive_Indicator, Privobex.Data.YNIndicator? EvaluateVariables_Indicator)
        {
            return Context.Default.Variables_CreateDeploymentVariableAsync(Execution_Id, Variable_Name, ValueType_Code, Variable_Value, Sensitive_Indicator, EvaluateVariables_Indicator);
        }

        /// <summary>
        /// Same parameter shape as the deployment and release writers, but keyed by Build_Id. Like
        /// them, it returns nothing.
        /// </summary>
        public static void Variables_CreateOrUpdateBuildVariable(int? Build_Id, string? Variable_Name, string? ValueType_Code, Privobex.Data.VarBinaryInput? Variable_Value, Privobex.Data.YNIndicator? Sensitive_Indicator, Privobex.Data.YNIndicator? EvaluateVariables_Indicator)
        {
            Context.Default.Variables_CreateOrUpdateBuildVariable(Build_Id, Variable_Name, ValueType_Code, Variable_Value, Sensitive_Indicator, EvaluateVariables_Indicator);
        }

        public static Task Variables_CreateOrUpdateBuildVariableAsync(int? Build_Id, string? Variable_Name, string? ValueType_Code, Privobex.Data.VarBinaryInput? Variable_Value, Privobex.Data.YNIndicator? Sensitive_Indicator, Privobex.Data.YNIndicator? EvaluateVariables_Indicator)
        {
            return Context.Default.Variables_CreateOrUpdateBuildVariableAsync(Build_Id, Variable_Name, ValueType_Code, Variable_Value, Sensitive_Indicator, EvaluateVariables_Indicator);
        }

        /// <summary>
        /// Keyed by Release_Id, with otherwise the same arguments as the build variant. Read the
        /// results back with Variables_GetReleaseVariables.
        /// </summary>
        public static void Variables_CreateOrUpdateReleaseVariable(int? Release_Id, string? Variable_Name, string? ValueType_Code, Privobex.Data.VarBinaryInput? Variable_Value, Privobex.Data.YNIndicator? Sensitive_Indicator, Privobex.Data.YNIndicator? EvaluateVariables_Indicator)
        {
            Context.Default.Variables_CreateOrUpdateReleaseVariable(Release_Id, Variable_Name, ValueType_Code, Variable_Value, Sensitive_Indicator, EvaluateVariables_Indicator);
        }

        public static Task Variables_CreateOrUpdateReleaseVariableAsync(int? Release_Id, string? Variable_Name, string? ValueType_Code, Privobex.Data.VarBinaryInput? Variable_Value, Privobex.Data.YNIndicator? Sensitive_Indicator, Privobex.Data.YNIndicator? EvaluateVariables_Indicator)
        {
            return Context.Default.Variables_CreateOrUpdateReleaseVariableAsync(Release_Id, Variable_Name, ValueType_Code, Variable_Value, Sensitive_Indicator, EvaluateVariables_Indicator);
        }

        /// <summary>
        /// This is the only variable writer here that returns a value: the int? passed back by
        /// Context.Default. Every scope id, both flags and Variable_Id default to null. For
        /// example, Variables_CreateOrUpdateVariable("Name", code, value, Environment_Id: 3) passes
        /// 3 for the environment and null for the other seven optional arguments. Named arguments
        /// are the practical way to set a single scope, because the ids sit next to each other by
        /// position.
        /// </summary>
        public static int? Variables_CreateOrUpdateVariable(string? Variable_Name, string? ValueType_Code, Privobex.Data.VarBinaryInput? Variable_Value, int? Environment_Id = null, int? ServerRole_Id = null, int? Server_Id = null, int? ApplicationGroup_Id = null, int? Application_Id = null, Privobex.Data.YNIndicator? Sensitive_Indicator = null, Privobex.Data.YNIndicator? EvaluateVariables_Indicator = null, int? Variable_Id = null)
        {
            return Context.Default.Variables_CreateOrUpdateVariable(Variable_Name, ValueType_Code, Variable_Value, Environment_Id, ServerRole_Id, Server_Id, ApplicationGroup_Id, Application_Id, Sensitive_Indicator, EvaluateVariables_Indicator, Variable_Id);
        }

        /// <summary>
        /// Takes the same optional arguments in the same order as the blocking version. The two
        /// must stay in step so that a positional call means the same thing for both.
        /// </summary>
        public static Task<int?> Variables_CreateOrUpdateVariableAsync(string? Variable_Name, string? ValueType_Code, Privobex.Data.VarBinaryInput? Variable_Value, int? Environment_Id = null, int? ServerRole_Id = null, int? Server_Id = null, int? ApplicationGroup_Id = null, int? Application_Id = null, Privobex.Data.YNIndicator? Sensitive_Indicator = null, Privobex.Data.YNIndicator? EvaluateVariables_Indicator = null, int? Variable_Id = null)
        {
            return Context.Default.Variables_CreateOrUpdateVariableAsync(Variable_Name, ValueType_Code, Variable_Value, Environment_Id, ServerRole_Id, Server_Id, ApplicationGroup_Id, Application_Id, Sensitive_Indicator, EvaluateVariables_Indicator, Variable_Id);
        }

        /// <summary>
        /// Build and release variables are deleted by owner id plus name. Free-standing variables
        /// are deleted by Variable_Id alone (see Variables_DeleteVariable).
        /// </summary>
        public static void Variables_DeleteBuildVariable(int? Build_Id, string? Variable_Name)
        {
            Context.Default.Variables_DeleteBuildVariable(Build_Id, Variable_Name);
        }

        public static Task Variables_DeleteBuildVariableAsync(int? Build_Id, string? Variable_Name)
        {
            return Context.Default.Variables_DeleteBuildVariableAsync(Build_Id, Variable_Name);
        }

        public static void Variables_DeleteReleaseVariable(int? Release_Id, string? Variable_Name)
        {
            Context.Default.Variables_DeleteReleaseVariable(Release_Id, Variable_Name);
        }

        public static Task Variables_DeleteReleaseVariableAsync(int? Release_Id, string? Variable_Name)
        {
            return Context.Default.Variables_DeleteReleaseVariableAsync(Release_Id, Variable_Name);
        }

        /// <summary>
        /// Targets a single variable by id. This is the id that Variables_CreateOrUpdateVariable
        /// returns.
        /// </summary>
        public static void Variables_DeleteVariable(int? Variable_Id)
        {
            Context.Default.Variables_DeleteVariable(Variable_Id);
        }

        public static Task Variables_DeleteVariableAsync(int? Variable_Id)
        {
            return Context.Default.Variables_DeleteVariableAsync(Variable_Id);
        }

        /// <summary>
        /// ToList here, as in every list getter of DB, turns the context's sequence into an IList,
        /// which matches the type the Async twin returns.
        /// </summary>
        public static IList<Tables.BuildVariables> Variables_GetBuildVariables(int? Build_Id)
        {
            return Context.Default.Variables_GetBuildVariables(Build_Id).ToList();
        }

        public static Task<IList<Tables.BuildVariables>> Variables_GetBuildVariablesAsync(int? Build_Id)
        {
            return Context.Default.Variables_GetBuildVariablesAsync(Build_Id);
        }

        /// <summary>
        /// Deployment variables are listed per Execution_Id, matching the key used by
        /// Variables_CreateDeploymentVariable.
        /// </summary>
        public static IList<Tables.DeploymentVariables> Variables_GetDeploymentVariables(int? Execution_Id)
        {
            return Context.Default.Variables_GetDeploymentVariables(Execution_Id).ToList();
        }

        public static Task<IList<Tables.DeploymentVariables>> Variables_GetDeploymentVariablesAsync(int? Execution_Id)
        {
            return Context.Default.Variables_GetDeploymentVariablesAsync(Execution_Id);
        }

        public static IList<Tables.ReleaseVariables> Variables_GetReleaseVariables(int? Release_Id)
        {
            return Context.Default.Variables_GetReleaseVariables(Release_Id).ToList();
        }

        public static Task<IList<Tables.ReleaseVariables>> Variables_GetReleaseVariablesAsync(int? Release_Id)
        {
            return Context.Default.Variables_GetReleaseVariablesAsync(Release_Id);
        }

        /// <summary>
        /// Returns a single row rather than a list, so no ToList is applied.
        /// </summary>
        public static Tables.Variables Variables_GetVariable(int? Variable_Id)
        {
            return Context.Default.Variables_GetVariable(Variable_Id);
        }

        public static Task<Tables.Variables> Variables_GetVariableAsync(int? Variable_Id)
        {
            return Context.Default.Variables_GetVariableAsync(Variable_Id);
        }

        /// <summary>
        /// Takes no filter at all. Compare it with the two scope-based getters below.
        /// </summary>
        public static IList<Tables.Variables> Variables_GetVariables()
        {
            return Context.Default.Variables_GetVariables().ToList();
        }

        public static Task<IList<Tables.Variables>> Variables_GetVariablesAsync()
        {
            return Context.Default.Variables_GetVariablesAsync();
        }

        /// <summary>
        /// Adds three arguments to the five scope ids taken by Variables_GetVariablesForScope: a
        /// Variable_Name filter and two YNIndicator flags. All eight default to null, so a call
        /// with no arguments passes eight nulls through unchanged.
        /// </summary>
        public static IList<Tables.Variables> Variables_GetVariablesAccessibleFromScope(int? Environment_Id = null, int? ServerRole_Id = null, int? Server_Id = null, int? ApplicationGroup_Id = null, int? Application_Id = null, string? Variable_Name = null, Privobex.Data.YNIndicator? ExpandRolesAndEnvironments_Indicator = null, Privobex.Data.YNIndicator? IncludeSystemVariables_Indicator = null)
        {
            return Context.Default.Variables_GetVariablesAccessibleFromScope(Environment_Id, ServerRole_Id, Server_Id, ApplicationGroup_Id, Application_Id, Variable_Name, ExpandRolesAndEnvironments_Indicator, IncludeSystemVariables_Indicator).ToList();
        }

        public static Task<IList<Tables.Variables>> Variables_GetVariablesAccessibleFromScopeAsync(int? Environment_Id = null, int? ServerRole_Id = null, int? Server_Id = null, int? ApplicationGroup_Id = null, int? Application_Id = null, string? Variable_Name = null, Privobex.Data.YNIndicator? ExpandRolesAndEnvironments_Indicator = null, Privobex.Data.YNIndicator? IncludeSystemVariables_Indicator = null)
        {
            return Context.Default.Variables_GetVariablesAccessibleFromScopeAsync(Environment_Id, ServerRole_Id, Server_Id, ApplicationGroup_Id, Application_Id, Variable_Name, ExpandRolesAndEnvironments_Indicator, IncludeSystemVariables_Indicator);
        }

        /// <summary>
        /// Takes only the five scope ids, each defaulting to null. The flags and name filter of
        /// Variables_GetVariablesAccessibleFromScope do not apply here.
        /// </summary>
        public static IList<Tables.Variables> Variables_GetVariablesForScope(int? Environment_Id = null, int? ServerRole_Id = null, int? Server_Id = null, int? ApplicationGroup_Id = null, int? Application_Id = null)
        {
            return Context.Default.Variables_GetVariablesForScope(Environment_Id, ServerRole_Id, Server_Id, ApplicationGroup_Id, Application_Id).ToList();
        }

        public static Task<IList<Tables.Variables>> Variables_GetVariablesForScopeAsync(int? Environment_Id = null, int? ServerRole_Id = null, int? Server_Id = null, int? ApplicationGroup_Id = null, int? Application_Id = null)
        {
            return Context.Default.Variables_GetVariablesForScopeAsync(Environment_Id, ServerRole_Id, Server_Id, ApplicationGroup_Id, Application_Id);
        }

        public sealed partial class Context : BuildMasterDatabaseContext
        {
            /// <summary>
            /// Uses the base class's parameterless constructor, while the overload below hands
            /// keepConnection to BuildMasterDatabaseContext. Neither constructor does any work of
            /// its own.
            /// </summary>
            public Context()
            {
            }

            public Context(bool keepConnection) : base(keepConnection)
            {
            }

            /// <summary>
            /// Each Context method passes a literal command name equal to its own name, together
            /// with the argument set built by the ArgFactory method of the same name. A sync/async
            /// pair must keep both the string and the argument list identical, or the two members
            /// would run different commands.
            /// </summary>
            public void AdminEdit_PurgeArtifact(int? Build_Id, string? Artifact_Name)
            {
                this.ExecuteNonQuery("AdminEdit_PurgeArtifact", ArgFactory.AdminEdit_PurgeArtifact(Build_Id, Artifact_Name));
            }

            /// <summary>
            /// The method is not marked async and returns the helper's Task directly. As a result,
            /// an exception thrown while ArgFactory builds the arguments reaches the caller at
            /// once, instead of being stored in the returned Task.
            /// </summary>
            public Task AdminEdit_PurgeArtifactAsync(int? Build_Id, string? Artifact_Name)
            {
                return this.ExecuteNonQueryAsync("AdminEdit_PurgeArtifact", ArgFactory.AdminEdit_PurgeArtifact(Build_Id, Artifact_Name));
            }

            /// <summary>
            /// Build and release status are passed by name, while execution status (below) is
            /// passed as a code string.
            /// </summary>
            public void AdminEdit_UpdateBuildStatus(int? Build_Id, string? BuildStatus_Name)
            {
                this.ExecuteNonQuery("AdminEdit_UpdateBuildStatus", ArgFactory.AdminEdit_UpdateBuildStatus(Build_Id, BuildStatus_Name));
            }

            public Task AdminEdit_UpdateBuildStatusAsync(int? Build_Id, string? BuildStatus_Name)
            {
                return this.ExecuteNonQueryAsync("AdminEdit_UpdateBuildStatus", ArgFactory.AdminEdit_UpdateBuildStatus(Build_Id, BuildStatus_Name));
            }

            public void AdminEdit_UpdateExecutionStatus(int? Execution_Id, string? ExecutionStatus_Code)
            {
                this.ExecuteNonQuery("AdminEdit_UpdateExecutionStatus", ArgFactory.AdminEdit_UpdateExecutionStatus(Execution_Id, ExecutionStatus_Code));
            }

            public Task AdminEdit_UpdateExecutionStatusAsync(int? Execution_Id, string? ExecutionStatus_Code)
            {
                return this.ExecuteNonQueryAsync("AdminEdit_UpdateExecutionStatus", ArgFactory.AdminEdit_UpdateExecutionStatus(Execution_Id, ExecutionStatus_Code));
            }

            /// <summary>
            /// Identifies the release by Application_Id together with a Release_Number string,
            /// rather than by a single id.
            /// </summary>
            public void AdminEdit_UpdateReleaseStatus(int? Application_Id, string? Release_Number, string? ReleaseStatus_Name)
            {
                this.ExecuteNonQuery("AdminEdit_UpdateReleaseStatus", ArgFactory.AdminEdit_UpdateReleaseStatus(Application_Id, Release_Number, ReleaseStatus_Name));
            }

            public Task AdminEdit_UpdateReleaseStatusAsync(int? Application_Id, string? Release_Number, string? ReleaseStatus_Name)
            {
                return this.ExecuteNonQueryAsync("AdminEdit_UpdateReleaseStatus", ArgFactory.AdminEdit_UpdateReleaseStatus(Application_Id, Release_Number, ReleaseStatus_Name));
            }

            /// <summary>
            /// Reads one int? through ExecuteScalar. The trailing 1 equals the zero-based position
            /// of AgentConnection_Id in the ArgFactory argument list. The same holds for every
            /// scalar call in this class: 3 for ApiKey_Id, 0 and 1 for ApplicationGroup_Id, and 11
            /// for Application_Id. Reordering parameters therefore means updating this number as
            /// well.
            /// </summary>
            public int? AgentConnections_CreateConnection(string FromAddress_Text, int? AgentConnection_Id = null)
            {
                return this.ExecuteScalar<int?>("AgentConnections_CreateConnection", ArgFactory.AgentConnections_CreateConnection(FromAddress_Text, AgentConnection_Id), 1);
            }

            public Task<int?> AgentConnections_CreateConnectionAsync(string FromAddress_Text, int? AgentConnection_Id = null)
            {
                return this.ExecuteScalarAsync<int?>("AgentConnections_CreateConnection", ArgFactory.AgentConnections_CreateConnection(FromAddress_Text, AgentConnection_Id), 1);
            }

            /// <summary>
            /// Takes no parameters, yet still calls the argument-less ArgFactory method so that it
            /// follows the same calling pattern as the other commands.
            /// </summary>
            public void AgentConnections_DeactivateAll()
            {
                this.ExecuteNonQuery("AgentConnections_DeactivateAll", ArgFactory.AgentConnections_DeactivateAll());
            }

            public Task AgentConnections_DeactivateAllAsync()
            {
                return this.ExecuteNonQueryAsync("AgentConnections_DeactivateAll", ArgFactory.AgentConnections_DeactivateAll());
            }

            public void AgentConnections_DeleteConnection(int? AgentConnection_Id)
            {
                this.ExecuteNonQuery("AgentConnections_DeleteConnection", ArgFactory.AgentConnections_DeleteConnection(AgentConnection_Id));
            }

            public Task AgentConnections_DeleteConnectionAsync(int? AgentConnection_Id)
            {
                return this.ExecuteNonQueryAsync("AgentConnections_DeleteConnection", ArgFactory.AgentConnections_DeleteConnection(AgentConnection_Id));
            }

            /// <summary>
            /// The blocking form returns the IEnumerable from EnumerateTable, while the Async form
            /// returns an IList from ExecuteTableAsync. Max_Count defaults to null and is forwarded
            /// as null when omitted.
            /// </summary>
            public IEnumerable<Tables.AgentConnections> AgentConnections_GetConnections(int? Max_Count = null)
            {
                return this.EnumerateTable<Tables.AgentConnections>("AgentConnections_GetConnections", ArgFactory.AgentConnections_GetConnections(Max_Count));
            }

            public Task<IList<Tables.AgentConnections>> AgentConnections_GetConnectionsAsync(int? Max_Count = null)
            {
                return this.ExecuteTableAsync<Tables.AgentConnections>("AgentConnections_GetConnections", ArgFactory.AgentConnections_GetConnections(Max_Count));
            }

            /// <summary>
            /// Disconnected_Date, status code and details are all nullable and are forwarded
            /// exactly as given.
            /// </summary>
            public void AgentConnections_UpdateConnection(int? AgentConnection_Id, DateTime? Disconnected_Date, string? ConnectionStatus_Code, string? Details_Text)
            {
                this.ExecuteNonQuery("AgentConnections_UpdateConnection", ArgFactory.AgentConnections_UpdateConnection(AgentConnection_Id, Disconnected_Date, ConnectionStatus_Code, Details_Text));
            }

            public Task AgentConnections_UpdateConnectionAsync(int? AgentConnection_Id, DateTime? Disconnected_Date, string? ConnectionStatus_Code, string? Details_Text)
            {
                return this.ExecuteNonQueryAsync("AgentConnections_UpdateConnection", ArgFactory.AgentConnections_UpdateConnection(AgentConnection_Id, Disconnected_Date, ConnectionStatus_Code, Details_Text));
            }

            /// <summary>
            /// ApiKey_Text is the only non-nullable parameter. ApiKey_Id comes last and defaults to
            /// null, and the trailing 3 points at that position.
            /// </summary>
            public int? ApiKeys_CreateOrUpdateApiKey(string ApiKey_Text, string? ApiKey_Description, string? ApiKey_Configuration, int? ApiKey_Id = null)
            {
                return this.ExecuteScalar<int?>("ApiKeys_CreateOrUpdateApiKey", ArgFactory.ApiKeys_CreateOrUpdateApiKey(ApiKey_Text, ApiKey_Description, ApiKey_Configuration, ApiKey_Id), 3);
            }

            public Task<int?> ApiKeys_CreateOrUpdateApiKeyAsync(string ApiKey_Text, string? ApiKey_Description, string? ApiKey_Configuration, int? ApiKey_Id = null)
            {
                return this.ExecuteScalarAsync<int?>("ApiKeys_CreateOrUpdateApiKey", ArgFactory.ApiKeys_CreateOrUpdateApiKey(ApiKey_Text, ApiKey_Description, ApiKey_Configuration, ApiKey_Id), 3);
            }

            public void ApiKeys_DeleteApiKey(int? ApiKey_Id)
            {
                this.ExecuteNonQuery("ApiKeys_DeleteApiKey", ArgFactory.ApiKeys_DeleteApiKey(ApiKey_Id));
            }

            public Task ApiKeys_DeleteApiKeyAsync(int? ApiKey_Id)
            {
                return this.ExecuteNonQueryAsync("ApiKeys_DeleteApiKey", ArgFactory.ApiKeys_DeleteApiKey(ApiKey_Id));
            }

            /// <summary>
            /// ExecuteRow yields a nullable row, so callers must handle null when no row comes
            /// back.
            /// </summary>
            public Tables.ApiKeyAccessLogs? ApiKeys_GetAccessLog(int? ApiKeyAccessLog_Id)
            {
                return this.ExecuteRow<Tables.ApiKeyAccessLogs>("ApiKeys_GetAccessLog", ArgFactory.ApiKeys_GetAccessLog(ApiKeyAccessLog_Id));
            }

            public Task<Tables.ApiKeyAccessLogs?> ApiKeys_GetAccessLogAsync(int? ApiKeyAccessLog_Id)
            {
                return this.ExecuteRowAsync<Tables.ApiKeyAccessLogs>("ApiKeys_GetAccessLog", ArgFactory.ApiKeys_GetAccessLog(ApiKeyAccessLog_Id));
            }

            /// <summary>
            /// Both ApiKey_Id and Log_Count are required positionally but may be null. Both reach
            /// ArgFactory unchanged.
            /// </summary>
            public IEnumerable<Tables.ApiKeyAccessLogs> ApiKeys_GetAccessLogs(int? ApiKey_Id, int? Log_Count)
            {
                return this.EnumerateTable<Tables.ApiKeyAccessLogs>("ApiKeys_GetAccessLogs", ArgFactory.ApiKeys_GetAccessLogs(ApiKey_Id, Log_Count));
            }

            public Task<IList<Tables.ApiKeyAccessLogs>> ApiKeys_GetAccessLogsAsync(int? ApiKey_Id, int? Log_Count)
            {
                return this.ExecuteTableAsync<Tables.ApiKeyAccessLogs>("ApiKeys_GetAccessLogs", ArgFactory.ApiKeys_GetAccessLogs(ApiKey_Id, Log_Count));
            }

            public Tables.ApiKeys? ApiKeys_GetApiKey(int? ApiKey_Id)
            {
                return this.ExecuteRow<Tables.ApiKeys>("ApiKeys_GetApiKey", ArgFactory.ApiKeys_GetApiKey(ApiKey_Id));
            }

            public Task<Tables.ApiKeys?> ApiKeys_GetApiKeyAsync(int? ApiKey_Id)
            {
                return this.ExecuteRowAsync<Tables.ApiKeys>("ApiKeys_GetApiKey", ArgFactory.ApiKeys_GetApiKey(ApiKey_Id));
            }

            /// <summary>
            /// Looks up a key by its ApiKey_Text value rather than by id, using the same ExecuteRow
            /// path and the same nullable result as ApiKeys_GetApiKey.
            /// </summary>
            public Tables.ApiKeys? ApiKeys_GetApiKeyByName(string ApiKey_Text)
            {
                return this.ExecuteRow<Tables.ApiKeys>("ApiKeys_GetApiKeyByName", ArgFactory.ApiKeys_GetApiKeyByName(ApiKey_Text));
            }

            public Task<Tables.ApiKeys?> ApiKeys_GetApiKeyByNameAsync(string ApiKey_Text)
            {
                return this.ExecuteRowAsync<Tables.ApiKeys>("ApiKeys_GetApiKeyByName", ArgFactory.ApiKeys_GetApiKeyByName(ApiKey_Text));
            }

            /// <summary>
            /// Passes no filter and returns the ApiKeys rows produced by EnumerateTable, without
            /// copying them.
            /// </summary>
            public IEnumerable<Tables.ApiKeys> ApiKeys_GetApiKeys()
            {
                return this.EnumerateTable<Tables.ApiKeys>("ApiKeys_GetApiKeys", ArgFactory.ApiKeys_GetApiKeys());
            }

            public Task<IList<Tables.ApiKeys>> ApiKeys_GetApiKeysAsync()
            {
                return this.ExecuteTableAsync<Tables.ApiKeys>("ApiKeys_GetApiKeys", ArgFactory.ApiKeys_GetApiKeys());
            }

            /// <summary>
            /// Request_Url and Request_Method are non-nullable, while the IP address, status code
            /// and both bodies may be null. The request and response bodies are passed as
            /// VarBinaryInput, the same wrapper used for variable values.
            /// </summary>
            public void ApiKeys_LogRequest(string ApiKey_Text, DateTime? Request_Date, string Request_Url, string Request_Method, string? Request_Ip_Address, int? Response_StatusCode, Privobex.Data.VarBinaryInput? Request_Body, Privobex.Data.VarBinaryInput? Response_Body)
            {
                this.ExecuteNonQuery("ApiKeys_LogRequest", ArgFactory.ApiKeys_LogRequest(ApiKey_Text, Request_Date, Request_Url, Request_Method, Request_Ip_Address, Response_StatusCode, Request_Body, Response_Body));
            }

            public Task ApiKeys_LogRequestAsync(string ApiKey_Text, DateTime? Request_Date, string Request_Url, string Request_Method, string? Request_Ip_Address, int? Response_StatusCode, Privobex.Data.VarBinaryInput? Request_Body, Privobex.Data.VarBinaryInput? Response_Body)
            {
                return this.ExecuteNonQueryAsync("ApiKeys_LogRequest", ArgFactory.ApiKeys_LogRequest(ApiKey_Text, Request_Date, Request_Url, Request_Method, Request_Ip_Address, Response_StatusCode, Request_Body, Response_Body));
            }

            /// <summary>
            /// ApplicationGroup_Id comes first and has no default but is nullable, which is why the
            /// scalar position here is 0. Parent_ApplicationGroup_Id is optional.
            /// </summary>
            public int? ApplicationGroups_CreateOrUpdateApplicationGroup(int? ApplicationGroup_Id, string ApplicationGroup_Name, string? ApplicationGroup_Description, int? Parent_ApplicationGroup_Id = null)
            {
                return this.ExecuteScalar<int?>("ApplicationGroups_CreateOrUpdateApplicationGroup", ArgFactory.ApplicationGroups_CreateOrUpdateApplicationGroup(ApplicationGroup_Id, ApplicationGroup_Name, ApplicationGroup_Description, Parent_ApplicationGroup_Id), 0);
            }

            public Task<int?> ApplicationGroups_CreateOrUpdateApplicationGroupAsync(int? ApplicationGroup_Id, string ApplicationGroup_Name, string? ApplicationGroup_Description, int? Parent_ApplicationGroup_Id = null)
            {
                return this.ExecuteScalarAsync<int?>("ApplicationGroups_CreateOrUpdateApplicationGroup", ArgFactory.ApplicationGroups_CreateOrUpdateApplicationGroup(ApplicationGroup_Id, ApplicationGroup_Name, ApplicationGroup_Description, Parent_ApplicationGroup_Id), 0);
            }

            public void ApplicationGroups_DeleteApplicationGroup(int? ApplicationGroup_Id)
            {
                this.ExecuteNonQuery("ApplicationGroups_DeleteApplicationGroup", ArgFactory.ApplicationGroups_DeleteApplicationGroup(ApplicationGroup_Id));
            }

            public Task ApplicationGroups_DeleteApplicationGroupAsync(int? ApplicationGroup_Id)
            {
                return this.ExecuteNonQueryAsync("ApplicationGroups_DeleteApplicationGroup", ArgFactory.ApplicationGroups_DeleteApplicationGroup(ApplicationGroup_Id));
            }

            public Tables.ApplicationGroups? ApplicationGroups_GetApplicationGroup(int? ApplicationGroup_Id)
            {
                return this.ExecuteRow<Tables.ApplicationGroups>("ApplicationGroups_GetApplicationGroup", ArgFactory.ApplicationGroups_GetApplicationGroup(ApplicationGroup_Id));
            }

            public Task<Tables.ApplicationGroups?> ApplicationGroups_GetApplicationGroupAsync(int? ApplicationGroup_Id)
            {
                return this.ExecuteRowAsync<Tables.ApplicationGroups>("ApplicationGroups_GetApplicationGroup", ArgFactory.ApplicationGroups_GetApplicationGroup(ApplicationGroup_Id));
            }

            /// <summary>
            /// Lists every group returned by the command, with the same IEnumerable and IList split
            /// as the other table readers.
            /// </summary>
            public IEnumerable<Tables.ApplicationGroups> ApplicationGroups_GetApplicationGroups()
            {
                return this.EnumerateTable<Tables.ApplicationGroups>("ApplicationGroups_GetApplicationGroups", ArgFactory.ApplicationGroups_GetApplicationGroups());
            }

            public Task<IList<Tables.ApplicationGroups>> ApplicationGroups_GetApplicationGroupsAsync()
            {
                return this.ExecuteTableAsync<Tables.ApplicationGroups>("ApplicationGroups_GetApplicationGroups", ArgFactory.ApplicationGroups_GetApplicationGroups());
            }

            /// <summary>
            /// Only ApplicationGroup_Name is required. The optional ApplicationGroup_Id sits at
            /// position 1, matching the trailing argument.
            /// </summary>
            public int? ApplicationGroups_GetOrCreateApplicationGroup(string ApplicationGroup_Name, int? ApplicationGroup_Id = null)
            {
                return this.ExecuteScalar<int?>("ApplicationGroups_GetOrCreateApplicationGroup", ArgFactory.ApplicationGroups_GetOrCreateApplicationGroup(ApplicationGroup_Name, ApplicationGroup_Id), 1);
            }

            public Task<int?> ApplicationGroups_GetOrCreateApplicationGroupAsync(string ApplicationGroup_Name, int? ApplicationGroup_Id = null)
            {
                return this.ExecuteScalarAsync<int?>("ApplicationGroups_GetOrCreateApplicationGroup", ArgFactory.ApplicationGroups_GetOrCreateApplicationGroup(ApplicationGroup_Name, ApplicationGroup_Id), 1);
            }

            /// <summary>
            /// Only Application_Name is required, and the other eleven arguments default to null.
            /// Application_Id is last, at position 11, which the trailing argument matches. This
            /// method has no Async twin in this class.
            /// </summary>
            public int? Applications_CreateApplication(string Application_Name, string? ReleaseNumber_Scheme_Name = null, string? BuildNumber_Scheme_Name = null, int? ApplicationGroup_Id = null, string? CreatedBy_User_Name = null, DateTime? CreatedOn_Date = null, string? ModifiedBy_User_Name = null, DateTime? ModifiedOn_Date = null, string? Application_Description = null, string? ApplicationConfiguration_Xml = null, string? Raft_Name = null, int? Application_Id = null)
            {
                return this.ExecuteScalar<int?>("Applications_CreateApplication", ArgFactory.Applications_CreateApplication(Application_Name, ReleaseNumber_Scheme_Name, BuildNumber_Scheme_Name, ApplicationGroup_Id, CreatedBy_User_Name, CreatedOn_Date, ModifiedBy_User_Name, ModifiedOn_Date, Application_Description, ApplicationConfiguration_Xml, Raft_Name, Application_Id), 11);
            }
        }
    }
}
