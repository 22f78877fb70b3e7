/*
 * Exposes static entry points for admin edits, agent connections, API keys, application groups,
 * applications, artifacts, alerts, build outputs and builds. Each one forwards its arguments
 * unchanged, in the same order, to the method of the same name on the shared Context.Default
 * instance. Every operation comes as a synchronous method and an Async twin, and the twins return
 * Context's task directly without awaiting it. Synchronous methods that return collections call
 * ToList, while the async collection methods hand back Context's Task<IList> as is. The methods
 * keep no state between calls, so this code needs no particular call order.
 */
using System;
using System.Linq;
using Privobex.Data;

namespace Privobex.BuildMaster.Data
{
    public static partial class DB
    {
        /// <summary>
        /// Build_Id and Artifact_Name are passed through exactly as received. A null Build_Id or
        /// Artifact_Name is not checked here, so how such a call is handled is decided by
        /// Context.Default.
        /// </summary>
        public static void AdminEdit_PurgeArtifact(int? Build_Id, string Artifact_Name)
        {
            Context.Default.AdminEdit_PurgeArtifact(Build_Id, Artifact_Name);
        }
        /// <summary>
        /// Returns Context.Default's task without awaiting it and without an async wrapper. An
        /// exception thrown while starting the call, including a null Context.Default, therefore
        /// surfaces at this call site. A failure inside the running operation surfaces only when
        /// the caller awaits the returned task.
        /// </summary>
        public static System.Threading.Tasks.Task AdminEdit_PurgeArtifactAsync(int? Build_Id, string Artifact_Name)
        {
            return Context.Default.AdminEdit_PurgeArtifactAsync(Build_Id, Artifact_Name);
        }

        /// <summary>
        /// The new status is given as the string BuildStatus_Name and forwarded untouched. Nothing
        /// here checks that the name is one Context.Default accepts.
        /// </summary>
        public static void AdminEdit_UpdateBuildStatus(int? Build_Id, string BuildStatus_Name)
        {
            Context.Default.AdminEdit_UpdateBuildStatus(Build_Id, BuildStatus_Name);
        }
        public static System.Threading.Tasks.Task AdminEdit_UpdateBuildStatusAsync(int? Build_Id, string BuildStatus_Name)
        {
            return Context.Default.AdminEdit_UpdateBuildStatusAsync(Build_Id, BuildStatus_Name);
        }

        /// <summary>
        /// Unlike the build and release variants, this takes a status code string rather than a
        /// status name. The string is passed on without any check or mapping.
        /// </summary>
        public static void AdminEdit_UpdateExecutionStatus(int? Execution_Id, string ExecutionStatus_Code)
        {
            Context.Default.AdminEdit_UpdateExecutionStatus(Execution_Id, ExecutionStatus_Code);
        }
        public static System.Threading.Tasks.Task AdminEdit_UpdateExecutionStatusAsync(int? Execution_Id, string ExecutionStatus_Code)
        {
            return Context.Default.AdminEdit_UpdateExecutionStatusAsync(Execution_Id, ExecutionStatus_Code);
        }

        /// <summary>
        /// The release is identified by Application_Id plus the Release_Number string, not by a
        /// single release id. All three values are forwarded in that order.
        /// </summary>
        public static void AdminEdit_UpdateReleaseStatus(int? Application_Id, string Release_Number, string ReleaseStatus_Name)
        {
            Context.Default.AdminEdit_UpdateReleaseStatus(Application_Id, Release_Number, ReleaseStatus_Name);
        }
        public static System.Threading.Tasks.Task AdminEdit_UpdateReleaseStatusAsync(int? Application_Id, string Release_Number, string ReleaseStatus_Name)
        {
            return Context.Default.AdminEdit_UpdateReleaseStatusAsync(Application_Id, Release_Number, ReleaseStatus_Name);
        }

        /// <summary>
        /// AgentConnection_Id is optional, and omitting it forwards null. The int? returned by
        /// Context.Default reaches the caller unchanged, so a null result is not turned into an
        /// exception here.
        /// </summary>
        public static int? AgentConnections_CreateConnection(string FromAddress_Text, int? AgentConnection_Id = null)
        {
            return Context.Default.AgentConnections_CreateConnection(FromAddress_Text, AgentConnection_Id);
        }
        public static System.Threading.Tasks.Task<int?> AgentConnections_CreateConnectionAsync(string FromAddress_Text, int? AgentConnection_Id = null)
        {
            return Context.Default.AgentConnections_CreateConnectionAsync(FromAddress_Text, AgentConnection_Id);
        }

        /// <summary>
        /// Takes no arguments, so no filter of any kind is passed to Context.Default; whatever
        /// scope the operation has is fixed there.
        /// </summary>
        public static void AgentConnections_DeactivateAll()
        {
            Context.Default.AgentConnections_DeactivateAll();
        }
        public static System.Threading.Tasks.Task AgentConnections_DeactivateAllAsync()
        {
            return Context.Default.AgentConnections_DeactivateAllAsync();
        }

        public static void AgentConnections_DeleteConnection(int? AgentConnection_Id)
        {
            Context.Default.AgentConnections_DeleteConnection(AgentConnection_Id);
        }
        public static System.Threading.Tasks.Task AgentConnections_DeleteConnectionAsync(int? AgentConnection_Id)
        {
            return Context.Default.AgentConnections_DeleteConnectionAsync(AgentConnection_Id);
        }

        /// <summary>
        /// ToList enumerates Context.Default's sequence completely before returning and builds a
        /// new List. The caller can then index it and count it repeatedly without going back to
        /// Context. When Max_Count is omitted, null is forwarded.
        /// </summary>
        public static System.Collections.Generic.IList<Tables.AgentConnections> AgentConnections_GetConnections(int? Max_Count = null)
        {
            return Context.Default.AgentConnections_GetConnections(Max_Count).ToList();
        }
        /// <summary>
        /// No ToList is applied here. The IList comes straight from Context's task, so whether that
        /// list is already materialized depends on Context.Default, not on this method.
        /// </summary>
        public static System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.AgentConnections>> AgentConnections_GetConnectionsAsync(int? Max_Count = null)
        {
            return Context.Default.AgentConnections_GetConnectionsAsync(Max_Count);
        }

        /// <summary>
        /// Disconnected_Date is a nullable DateTime, so null is a legal argument. Like the two
        /// string arguments, it is forwarded without inspection.
        /// </summary>
        public static void AgentConnections_UpdateConnection(int? AgentConnection_Id, System.DateTime? Disconnected_Date, string ConnectionStatus_Code, string Details_Text)
        {
            Context.Default.AgentConnections_UpdateConnection(AgentConnection_Id, Disconnected_Date, ConnectionStatus_Code, Details_Text);
        }
        public static System.Threading.Tasks.Task AgentConnections_UpdateConnectionAsync(int? AgentConnection_Id, System.DateTime? Disconnected_Date, string ConnectionStatus_Code, string Details_Text)
        {
            return Context.Default.AgentConnections_UpdateConnectionAsync(AgentConnection_Id, Disconnected_Date, ConnectionStatus_Code, Details_Text);
        }

        /// <summary>
        /// ApiKey_Id is last and defaults to null, so callers that omit it forward null. Any choice
        /// between creating and updating based on that value is made in Context.Default. The three
        /// strings share a type, so swapping them would still compile.
        /// </summary>
        public static int? ApiKeys_CreateOrUpdateApiKey(string ApiKey_Text, string ApiKey_Description, string ApiKey_Configuration, int? ApiKey_Id = null)
        {
            return Context.Default.ApiKeys_CreateOrUpdateApiKey(ApiKey_Text, ApiKey_Description, ApiKey_Configuration, ApiKey_Id);
        }
        public static System.Threading.Tasks.Task<int?> ApiKeys_CreateOrUpdateApiKeyAsync(string ApiKey_Text, string ApiKey_Description, string ApiKey_Configuration, int? ApiKey_Id = null)
        {
            return Context.Default.ApiKeys_CreateOrUpdateApiKeyAsync(ApiKey_Text, ApiKey_Description, ApiKey_Configuration, ApiKey_Id);
        }

        /// <summary>
        /// The key is named only by ApiKey_Id. A null id is forwarded as is.
        /// </summary>
        public static void ApiKeys_DeleteApiKey(int? ApiKey_Id)
        {
            Context.Default.ApiKeys_DeleteApiKey(ApiKey_Id);
        }
        public static System.Threading.Tasks.Task ApiKeys_DeleteApiKeyAsync(int? ApiKey_Id)
        {
            return Context.Default.ApiKeys_DeleteApiKeyAsync(ApiKey_Id);
        }

        /// <summary>
        /// Returns a single Tables.ApiKeyAccessLogs row rather than a sequence, so no ToList is
        /// involved. Whatever Context.Default returns, null included, is passed straight back.
        /// </summary>
        public static Tables.ApiKeyAccessLogs ApiKeys_GetAccessLog(int? ApiKeyAccessLog_Id)
        {
            return Context.Default.ApiKeys_GetAccessLog(ApiKeyAccessLog_Id);
        }
        public static System.Threading.Tasks.Task<Tables.ApiKeyAccessLogs> ApiKeys_GetAccessLogAsync(int? ApiKeyAccessLog_Id)
        {
            return Context.Default.ApiKeys_GetAccessLogAsync(ApiKeyAccessLog_Id);
        }

        /// <summary>
        /// Both arguments are nullable but have no defaults, so every caller must supply them, even
        /// if only as null. The result is materialized with ToList like the other synchronous list
        /// methods.
        /// </summary>
        public static System.Collections.Generic.IList<Tables.ApiKeyAccessLogs> ApiKeys_GetAccessLogs(int? ApiKey_Id, int? Log_Count)
        {
            return Context.Default.ApiKeys_GetAccessLogs(ApiKey_Id, Log_Count).ToList();
        }
        public static System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.ApiKeyAccessLogs>> ApiKeys_GetAccessLogsAsync(int? ApiKey_Id, int? Log_Count)
        {
            return Context.Default.ApiKeys_GetAccessLogsAsync(ApiKey_Id, Log_Count);
        }

        public static Tables.ApiKeys ApiKeys_GetApiKey(int? ApiKey_Id)
        {
            return Context.Default.ApiKeys_GetApiKey(ApiKey_Id);
        }
        public static System.Threading.Tasks.Task<Tables.ApiKeys> ApiKeys_GetApiKeyAsync(int? ApiKey_Id)
        {
            return Context.Default.ApiKeys_GetApiKeyAsync(ApiKey_Id);
        }

        /// <summary>
        /// The lookup is by the ApiKey_Text string rather than by ApiKey_Id. Pair this with
        /// ApiKeys_GetApiKey when only the numeric id is known.
        /// </summary>
        public static Tables.ApiKeys ApiKeys_GetApiKeyByName(string ApiKey_Text)
        {
            return Context.Default.ApiKeys_GetApiKeyByName(ApiKey_Text);
        }
        public static System.Threading.Tasks.Task<Tables.ApiKeys> ApiKeys_GetApiKeyByNameAsync(string ApiKey_Text)
        {
            return Context.Default.ApiKeys_GetApiKeyByNameAsync(ApiKey_Text);
        }

        /// <summary>
        /// Takes no filter or count, and ToList materializes the full result of Context.Default
        /// before returning.
        /// </summary>
        public static System.Collections.Generic.IList<Tables.ApiKeys> ApiKeys_GetApiKeys()
        {
            return Context.Default.ApiKeys_GetApiKeys().ToList();
        }
        public static System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.ApiKeys>> ApiKeys_GetApiKeysAsync()
        {
            return Context.Default.ApiKeys_GetApiKeysAsync();
        }

        /// <summary>
        /// Eight arguments are forwarded positionally. Request_Url, Request_Method and
        /// Request_Ip_Address are all strings, and Request_Body and Response_Body share the
        /// VarBinaryInput type, so a swapped pair would compile yet store values in the wrong
        /// columns. The order must therefore match Context.Default's signature exactly.
        /// </summary>
        public static void ApiKeys_LogRequest(string ApiKey_Text, System.DateTime? Request_Date, string Request_Url, string Request_Method, string Request_Ip_Address, int? Response_StatusCode, Privobex.Data.VarBinaryInput Request_Body, Privobex.Data.VarBinaryInput Response_Body)
        {
            Context.Default.ApiKeys_LogRequest(ApiKey_Text, Request_Date, Request_Url, Request_Method, Request_Ip_Address, Response_StatusCode, Request_Body, Response_Body);
        }
        public static System.Threading.Tasks.Task ApiKeys_LogRequestAsync(string ApiKey_Text, System.DateTime? Request_Date, string Request_Url, string Request_Method, string Request_Ip_Address, int? Response_StatusCode, Privobex.Data.VarBinaryInput Request_Body, Privobex.Data.VarBinaryInput Response_Body)
        {
            return Context.Default.ApiKeys_LogRequestAsync(ApiKey_Text, Request_Date, Request_Url, Request_Method, Request_Ip_Address, Response_StatusCode, Request_Body, Response_Body);
        }

        /// <summary>
        /// ApplicationGroup_Id comes first and is required, though nullable.
        /// Parent_ApplicationGroup_Id comes last and defaults to null. Both strings follow in
        /// name-then-description order.
        /// </summary>
        public static int? ApplicationGroups_CreateOrUpdateApplicationGroup(int? ApplicationGroup_Id, string ApplicationGroup_Name, string ApplicationGroup_Description, int? Parent_ApplicationGroup_Id = null)
        {
            return Context.Default.ApplicationGroups_CreateOrUpdateApplicationGroup(ApplicationGroup_Id, ApplicationGroup_Name, ApplicationGroup_Description, Parent_ApplicationGroup_Id);
        }
        public static System.Threading.Tasks.Task<int?> ApplicationGroups_CreateOrUpdateApplicationGroupAsync(int? ApplicationGroup_Id, string ApplicationGroup_Name, string ApplicationGroup_Description, int? Parent_ApplicationGroup_Id = null)
        {
            return Context.Default.ApplicationGroups_CreateOrUpdateApplicationGroupAsync(ApplicationGroup_Id, ApplicationGroup_Name, ApplicationGroup_Description, Parent_ApplicationGroup_Id);
        }

        /// <summary>
        /// A null ApplicationGroup_Id is not rejected here and is passed on as is.
        /// </summary>
        public static void ApplicationGroups_DeleteApplicationGroup(int? ApplicationGroup_Id)
        {
            Context.Default.ApplicationGroups_DeleteApplicationGroup(ApplicationGroup_Id);
        }
        public static System.Threading.Tasks.Task ApplicationGroups_DeleteApplicationGroupAsync(int? ApplicationGroup_Id)
        {
            return Context.Default.ApplicationGroups_DeleteApplicationGroupAsync(ApplicationGroup_Id);
        }

        /// <summary>
        /// Returns one Tables.ApplicationGroups object, whatever Context.Default returns, without
        /// materialization or null checks.
        /// </summary>
        public static Tables.ApplicationGroups ApplicationGroups_GetApplicationGroup(int? ApplicationGroup_Id)
        {
            return Context.Default.ApplicationGroups_GetApplicationGroup(ApplicationGroup_Id);
        }
        public static System.Threading.Tasks.Task<Tables.ApplicationGroups> ApplicationGroups_GetApplicationGroupAsync(int? ApplicationGroup_Id)
        {
            return Context.Default.ApplicationGroups_GetApplicationGroupAsync(ApplicationGroup_Id);
        }

        public static System.Collections.Generic.IList<Tables.ApplicationGroups> ApplicationGroups_GetApplicationGroups()
        {
            return Context.Default.ApplicationGroups_GetApplicationGroups().ToList();
        }
        public static System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.ApplicationGroups>> ApplicationGroups_GetApplicationGroupsAsync()
        {
            return Context.Default.ApplicationGroups_GetApplicationGroupsAsync();
        }

        /// <summary>
        /// The argument order is the reverse of ApplicationGroups_CreateOrUpdateApplicationGroup:
        /// the name comes first and the id is an optional trailing argument defaulting to null.
        /// </summary>
        public static int? ApplicationGroups_GetOrCreateApplicationGroup(string ApplicationGroup_Name, int? ApplicationGroup_Id = null)
        {
            return Context.Default.ApplicationGroups_GetOrCreateApplicationGroup(ApplicationGroup_Name, ApplicationGroup_Id);
        }
        public static System.Threading.Tasks.Task<int?> ApplicationGroups_GetOrCreateApplicationGroupAsync(string ApplicationGroup_Name, int? ApplicationGroup_Id = null)
        {
            return Context.Default.ApplicationGroups_GetOrCreateApplicationGroupAsync(ApplicationGroup_Name, ApplicationGroup_Id);
        }

        /// <summary>
        /// Only Application_Name is required. The other eleven parameters default to null, and
        /// Application_Id comes last. Several are strings or nullable dates next to each other, so
        /// named arguments at call sites keep values out of the wrong slot. For example,
        /// Applications_CreateApplication("App", Raft_Name: "r") forwards "App", then ten nulls
        /// with "r" in eleventh place.
        /// </summary>
        public static int? Applications_CreateApplication(string Application_Name, string ReleaseNumber_Scheme_Name = null, string BuildNumber_Scheme_Name = null, int? ApplicationGroup_Id = null, string CreatedBy_User_Name = null, System.DateTime? CreatedOn_Date = null, string ModifiedBy_User_Name = null, System.DateTime? ModifiedOn_Date = null, string Application_Description = null, string ApplicationConfiguration_Xml = null, string Raft_Name = null, int? Application_Id = null)
        {
            return Context.Default.Applications_CreateApplication(Application_Name, ReleaseNumber_Scheme_Name, BuildNumber_Scheme_Name, ApplicationGroup_Id, CreatedBy_User_Name, CreatedOn_Date, ModifiedBy_User_Name, ModifiedOn_Date, Application_Description, ApplicationConfiguration_Xml, Raft_Name, Application_Id);
        }
        public static System.Threading.Tasks.Task<int?> Applications_CreateApplicationAsync(string Application_Name, string ReleaseNumber_Scheme_Name = null, string BuildNumber_Scheme_Name = null, int? ApplicationGroup_Id = null, string CreatedBy_User_Name = null, System.DateTime? CreatedOn_Date = null, string ModifiedBy_User_Name = null, System.DateTime? ModifiedOn_Date = null, string Application_Description = null, string ApplicationConfiguration_Xml = null, string Raft_Name = null, int? Application_Id = null)
        {
            return Context.Default.Applications_CreateApplicationAsync(Application_Name, ReleaseNumber_Scheme_Name, BuildNumber_Scheme_Name, ApplicationGroup_Id, CreatedBy_User_Name, CreatedOn_Date, ModifiedBy_User_Name, ModifiedOn_Date, Application_Description, ApplicationConfiguration_Xml, Raft_Name, Application_Id);
        }

        /// <summary>
        /// Only the id is passed on. Applications_ReactivateApplication takes the same single
        /// argument.
        /// </summary>
        public static void Applications_DeactivateApplication(int? Application_Id)
        {
            Context.Default.Applications_DeactivateApplication(Application_Id);
        }
        public static System.Threading.Tasks.Task Applications_DeactivateApplicationAsync(int? Application_Id)
        {
            return Context.Default.Applications_DeactivateApplicationAsync(Application_Id);
        }

        /// <summary>
        /// The first four arguments are required; the scheme names, configuration XML and Raft_Name
        /// default to null. Application_Description comes before ApplicationGroup_Id here, which is
        /// the reverse of their order in Applications_CreateApplication, so arguments cannot be
        /// copied between the two calls by position.
        /// </summary>
        public static void Applications_EditApplication(int? Application_Id, string Application_Name, string Application_Description, int? ApplicationGroup_Id, string ReleaseNumber_Scheme_Name = null, string BuildNumber_Scheme_Name = null, string ApplicationConfiguration_Xml = null, string Raft_Name = null)
        {
            Context.Default.Applications_EditApplication(Application_Id, Application_Name, Application_Description, ApplicationGroup_Id, ReleaseNumber_Scheme_Name, BuildNumber_Scheme_Name, ApplicationConfiguration_Xml, Raft_Name);
        }
        public static System.Threading.Tasks.Task Applications_EditApplicationAsync(int? Application_Id, string Application_Name, string Application_Description, int? ApplicationGroup_Id, string ReleaseNumber_Scheme_Name = null, string BuildNumber_Scheme_Name = null, string ApplicationConfiguration_Xml = null, string Raft_Name = null)
        {
            return Context.Default.Applications_EditApplicationAsync(Application_Id, Application_Name, Application_Description, ApplicationGroup_Id, ReleaseNumber_Scheme_Name, BuildNumber_Scheme_Name, ApplicationConfiguration_Xml, Raft_Name);
        }

        /// <summary>
        /// Both lookup keys are optional and default to null. For example,
        /// Applications_GetApplication(Application_Name: "x") forwards (null, "x"), and a call with
        /// no arguments forwards (null, null). Which key wins is not decided here.
        /// </summary>
        public static Tables.Applications_Extended Applications_GetApplication(int? Application_Id = null, string Application_Name = null)
        {
            return Context.Default.Applications_GetApplication(Application_Id, Application_Name);
        }
        public static System.Threading.Tasks.Task<Tables.Applications_Extended> Applications_GetApplicationAsync(int? Application_Id = null, string Application_Name = null)
        {
            return Context.Default.Applications_GetApplicationAsync(Application_Id, Application_Name);
        }

        /// <summary>
        /// Application_Count must be supplied, though it may be null. IncludeInactive_Indicator is
        /// a nullable YNIndicator that defaults to null, so omitting it forwards null rather than a
        /// Y or N value.
        /// </summary>
        public static System.Collections.Generic.IList<Tables.Applications_Extended> Applications_GetApplications(int? Application_Count, Privobex.Data.YNIndicator? IncludeInactive_Indicator = null)
        {
            return Context.Default.Applications_GetApplications(Application_Count, IncludeInactive_Indicator).ToList();
        }
        public static System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.Applications_Extended>> Applications_GetApplicationsAsync(int? Application_Count, Privobex.Data.YNIndicator? IncludeInactive_Indicator = null)
        {
            return Context.Default.Applications_GetApplicationsAsync(Application_Count, IncludeInactive_Indicator);
        }

        /// <summary>
        /// Both filters are optional, so calls may pass either one, both or neither. The result is
        /// materialized with ToList.
        /// </summary>
        public static System.Collections.Generic.IList<Tables.Applications_LatestEnvironmentExecutions> Applications_GetLatestEnvironmentExecutions(int? Application_Id = null, int? ApplicationGroup_Id = null)
        {
            return Context.Default.Applications_GetLatestEnvironmentExecutions(Application_Id, ApplicationGroup_Id).ToList();
        }
        public static System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.Applications_LatestEnvironmentExecutions>> Applications_GetLatestEnvironmentExecutionsAsync(int? Application_Id = null, int? ApplicationGroup_Id = null)
        {
            return Context.Default.Applications_GetLatestEnvironmentExecutionsAsync(Application_Id, ApplicationGroup_Id);
        }

        /// <summary>
        /// Despite the Applications_ prefix, this returns Tables.Builds_Extended rows. The only
        /// filter, ApplicationGroup_Id, defaults to null.
        /// </summary>
        public static System.Collections.Generic.IList<Tables.Builds_Extended> Applications_GetLatestPipelineBuilds(int? ApplicationGroup_Id = null)
        {
            return Context.Default.Applications_GetLatestPipelineBuilds(ApplicationGroup_Id).ToList();
        }
        public static System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.Builds_Extended>> Applications_GetLatestPipelineBuildsAsync(int? ApplicationGroup_Id = null)
        {
            return Context.Default.Applications_GetLatestPipelineBuildsAsync(ApplicationGroup_Id);
        }

        /// <summary>
        /// Forwards only the id. This method does nothing beyond that call, either before it or
        /// after it.
        /// </summary>
        public static void Applications_PurgeApplicationData(int? Application_Id)
        {
            Context.Default.Applications_PurgeApplicationData(Application_Id);
        }
        public static System.Threading.Tasks.Task Applications_PurgeApplicationDataAsync(int? Application_Id)
        {
            return Context.Default.Applications_PurgeApplicationDataAsync(Application_Id);
        }

        public static void Applications_ReactivateApplication(int? Application_Id)
        {
            Context.Default.Applications_ReactivateApplication(Application_Id);
        }
        public static System.Threading.Tasks.Task Applications_ReactivateApplicationAsync(int? Application_Id)
        {
            return Context.Default.Applications_ReactivateApplicationAsync(Application_Id);
        }

        /// <summary>
        /// Execution_Id sits between Artifact_Name and Artifact_Path. Callers that pass these by
        /// position must keep this order, which differs from Artifacts_ImportArtifact.
        /// </summary>
        public static void Artifacts_CreateOrReplaceArtifact(int? Build_Id, string Artifact_Name, int? Execution_Id, string Artifact_Path)
        {
            Context.Default.Artifacts_CreateOrReplaceArtifact(Build_Id, Artifact_Name, Execution_Id, Artifact_Path);
        }
        public static System.Threading.Tasks.Task Artifacts_CreateOrReplaceArtifactAsync(int? Build_Id, string Artifact_Name, int? Execution_Id, string Artifact_Path)
        {
            return Context.Default.Artifacts_CreateOrReplaceArtifactAsync(Build_Id, Artifact_Name, Execution_Id, Artifact_Path);
        }

        /// <summary>
        /// The artifact is addressed by a four-part key: application id, release number, build
        /// number and artifact name. Artifacts_GetArtifactByBuildId reaches the same row type with
        /// just a build id and a name.
        /// </summary>
        public static Tables.BuildArtifacts_Extended Artifacts_GetArtifact(int? Application_Id, string Release_Number, string Build_Number, string Artifact_Name)
        {
            return Context.Default.Artifacts_GetArtifact(Application_Id, Release_Number, Build_Number, Artifact_Name);
        }
        public static System.Threading.Tasks.Task<Tables.BuildArtifacts_Extended> Artifacts_GetArtifactAsync(int? Application_Id, string Release_Number, string Build_Number, string Artifact_Name)
        {
            return Context.Default.Artifacts_GetArtifactAsync(Application_Id, Release_Number, Build_Number, Artifact_Name);
        }

        public static Tables.BuildArtifacts_Extended Artifacts_GetArtifactByBuildId(int? Build_Id, string Artifact_Name)
        {
            return Context.Default.Artifacts_GetArtifactByBuildId(Build_Id, Artifact_Name);
        }
        public static System.Threading.Tasks.Task<Tables.BuildArtifacts_Extended> Artifacts_GetArtifactByBuildIdAsync(int? Build_Id, string Artifact_Name)
        {
            return Context.Default.Artifacts_GetArtifactByBuildIdAsync(Build_Id, Artifact_Name);
        }

        /// <summary>
        /// All four parameters default to null, with Artifact_Count last. For example,
        /// Artifacts_GetArtifacts(5) sets Application_Id, not the count, so a count needs a named
        /// argument.
        /// </summary>
        public static System.Collections.Generic.IList<Tables.BuildArtifacts_Extended> Artifacts_GetArtifacts(int? Application_Id = null, string Release_Number = null, string Build_Number = null, int? Artifact_Count = null)
        {
            return Context.Default.Artifacts_GetArtifacts(Application_Id, Release_Number, Build_Number, Artifact_Count).ToList();
        }
        public static System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.BuildArtifacts_Extended>> Artifacts_GetArtifactsAsync(int? Application_Id = null, string Release_Number = null, string Build_Number = null, int? Artifact_Count = null)
        {
            return Context.Default.Artifacts_GetArtifactsAsync(Application_Id, Release_Number, Build_Number, Artifact_Count);
        }

        /// <summary>
        /// Takes only Build_Id and returns a list materialized with ToList.
        /// </summary>
        public static System.Collections.Generic.IList<Tables.BuildArtifacts_Extended> Artifacts_GetArtifactsForBuild(int? Build_Id)
        {
            return Context.Default.Artifacts_GetArtifactsForBuild(Build_Id).ToList();
        }
        public static System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.BuildArtifacts_Extended>> Artifacts_GetArtifactsForBuildAsync(int? Build_Id)
        {
            return Context.Default.Artifacts_GetArtifactsForBuildAsync(Build_Id);
        }

        /// <summary>
        /// Compared with Artifacts_CreateOrReplaceArtifact, this inserts Created_Date after the
        /// name and moves Execution_Id to the end. The order here is build id, name, date, path,
        /// execution id.
        /// </summary>
        public static void Artifacts_ImportArtifact(int? Build_Id, string Artifact_Name, System.DateTime? Created_Date, string Artifact_Path, int? Execution_Id)
        {
            Context.Default.Artifacts_ImportArtifact(Build_Id, Artifact_Name, Created_Date, Artifact_Path, Execution_Id);
        }
        public static System.Threading.Tasks.Task Artifacts_ImportArtifactAsync(int? Build_Id, string Artifact_Name, System.DateTime? Created_Date, string Artifact_Path, int? Execution_Id)
        {
            return Context.Default.Artifacts_ImportArtifactAsync(Build_Id, Artifact_Name, Created_Date, Artifact_Path, Execution_Id);
        }

        /// <summary>
        /// Both the optional Alerts_Xml input and the result are plain strings. They are passed
        /// through without parsing, so the XML is not validated here.
        /// </summary>
        public static string BuildMaster_GetAlerts(string Alerts_Xml = null)
        {
            return Context.Default.BuildMaster_GetAlerts(Alerts_Xml);
        }
        public static System.Threading.Tasks.Task<string> BuildMaster_GetAlertsAsync(string Alerts_Xml = null)
        {
            return Context.Default.BuildMaster_GetAlertsAsync(Alerts_Xml);
        }

        /// <summary>
        /// Takes a nullable DateTime and returns one. The argument and result both pass through
        /// unchanged, with no time-zone or null handling in this method.
        /// </summary>
        public static System.DateTime? BuildMaster_GetCurrentDateTime(System.DateTime? Current_Date)
        {
            return Context.Default.BuildMaster_GetCurrentDateTime(Current_Date);
        }
        public static System.Threading.Tasks.Task<System.DateTime?> BuildMaster_GetCurrentDateTimeAsync(System.DateTime? Current_Date)
        {
            return Context.Default.BuildMaster_GetCurrentDateTimeAsync(Current_Date);
        }

        /// <summary>
        /// An output row is keyed by Execution_Id plus Output_Sequence. Both are required
        /// positional arguments, though either may be null.
        /// </summary>
        public static Tables.BuildOutputs BuildOutputs_GetOutput(int? Execution_Id, int? Output_Sequence)
        {
            return Context.Default.BuildOutputs_GetOutput(Execution_Id, Output_Sequence);
        }
        public static System.Threading.Tasks.Task<Tables.BuildOutputs> BuildOutputs_GetOutputAsync(int? Execution_Id, int? Output_Sequence)
        {
            return Context.Default.BuildOutputs_GetOutputAsync(Execution_Id, Output_Sequence);
        }

        /// <summary>
        /// The outcome is given as PromotionStatus_Name together with a free-text
        /// StatusOverriddenReason_Text. Both are forwarded as is.
        /// </summary>
        public static void Builds_CompletePromotion(int? Promotion_Id, string PromotionStatus_Name, string StatusOverriddenReason_Text)
        {
            Context.Default.Builds_CompletePromotion(Promotion_Id, PromotionStatus_Name, StatusOverriddenReason_Text);
        }
        public static System.Threading.Tasks.Task Builds_CompletePromotionAsync(int? Promotion_Id, string PromotionStatus_Name, string StatusOverriddenReason_Text)
        {
            return Context.Default.Builds_CompletePromotionAsync(Promotion_Id, PromotionStatus_Name, StatusOverriddenReason_Text);
        }

        /// <summary>
        /// The constraint requires each entry type to implement
        /// TableTypes.IDeploymentVariableEntry. Variables_Table is not enumerated in this method,
        /// so a deferred sequence runs only if Context.Default enumerates it. The type argument is
        /// passed explicitly to the inner call.
        /// </summary>
        public static int? Builds_CreateBuild<TDeploymentVariableEntry>(int? Application_Id, int? Release_Id, string Build_Number, System.Collections.Generic.IEnumerable<TDeploymentVariableEntry> Variables_Table, string Pipeline_Name, string BuildConfiguration_Xml, int? Build_Id)
            where TDeploymentVariableEntry : TableTypes.IDeploymentVariableEntry
        {
            return Context.Default.Builds_CreateBuild<TDeploymentVariableEntry>(Application_Id, Release_Id, Build_Number, Variables_Table, Pipeline_Name, BuildConfiguration_Xml, Build_Id);
        }
        public static System.Threading.Tasks.Task<int?> Builds_CreateBuildAsync<TDeploymentVariableEntry>(int? Application_Id, int? Release_Id, string Build_Number, System.Collections.Generic.IEnumerable<TDeploymentVariableEntry> Variables_Table, string Pipeline_Name, string BuildConfiguration_Xml, int? Build_Id)
            where TDeploymentVariableEntry : TableTypes.IDeploymentVariableEntry
        {
            // The type argument is omitted here, so the compiler infers TDeploymentVariableEntry
            // from Variables_Table. Because the parameter is declared as
            // IEnumerable<TDeploymentVariableEntry>, this resolves to the same type as the
            // explicit form in the synchronous method.
            return Context.Default.Builds_CreateBuildAsync(Application_Id, Release_Id, Build_Number, Variables_Table, Pipeline_Name, BuildConfiguration_Xml, Build_Id);
        }

        /// <summary>
        /// BuildNote_Sequence is optional and forwards null when omitted. The int? result from
        /// Context.Default is returned unchanged.
        /// </summary>
        public static int? Builds_CreateOrUpdateBuildNote(int? Build_Id, string Notes_Text, int? BuildNote_Sequence = null)
        {
            return Context.Default.Builds_CreateOrUpdateBuildNote(Build_Id, Notes_Text, BuildNote_Sequence);
        }
        public static System.Threading.Tasks.Task<int?> Builds_CreateOrUpdateBuildNoteAsync(int? Build_Id, string Notes_Text, int? BuildNote_Sequence = null)
        {
            return Context.Default.Builds_CreateOrUpdateBuildNoteAsync(Build_Id, Notes_Text, BuildNote_Sequence);
        }

        /// <summary>
        /// A note is identified by Build_Id plus BuildNote_Sequence, and both must be supplied.
        /// </summary>
        public static void Builds_DeleteBuildNote(int? Build_Id, int? BuildNote_Sequence)
        {
            Context.Default.Builds_DeleteBuildNote(Build_Id, BuildNote_Sequence);
        }
        public static System.Threading.Tasks.Task Builds_DeleteBuildNoteAsync(int? Build_Id, int? BuildNote_Sequence)
        {
            return Context.Default.Builds_DeleteBuildNoteAsync(Build_Id, BuildNote_Sequence);
        }

        /// <summary>
        /// Only the build id is forwarded. No status or environment argument is taken here.
        /// </summary>
        public static void Builds_DeployBuild(int? Build_Id)
        {
            Context.Default.Builds_DeployBuild(Build_Id);
        }
        public static System.Threading.Tasks.Task Builds_DeployBuildAsync(int? Build_Id)
        {
            return Context.Default.Builds_DeployBuildAsync(Build_Id);
        }

        /// <summary>
        /// Returns every BuildPromotions_Extended row Context.Default yields for the application.
        /// ToList fully enumerates them before this returns.
        /// </summary>
        public static System.Collections.Generic.IList<Tables.BuildPromotions_Extended> Builds_ExportPromotions(int? Application_Id)
        {
            return Context.Default.Builds_ExportPromotions(Application_Id).ToList();
        }
        public static System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.BuildPromotions_Extended>> Builds_ExportPromotionsAsync(int? Application_Id)
        {
            return Context.Default.Builds_ExportPromotionsAsync(Application_Id);
        }

        /// <summary>
        /// The build is addressed by application id, release number and build number.
        /// Builds_GetBuildById reaches the same row type through a single id.
        /// </summary>
        public static Tables.Builds_Extended Builds_GetBuild(int? Application_Id, string Release_Number, string Build_Number)
        {
            return Context.Default.Builds_GetBuild(Application_Id, Release_Number, Build_Number);
        }
        public static System.Threading.Tasks.Task<Tables.Builds_Extended> Builds_GetBuildAsync(int? Application_Id, string Release_Number, string Build_Number)
        {
            return Context.Default.Builds_GetBuildAsync(Application_Id, Release_Number, Build_Number);
        }

        public static Tables.Builds_Extended Builds_GetBuildById(int? Build_Id)
        {
            return Context.Default.Builds_GetBuildById(Build_Id);
        }
        public static System.Threading.Tasks.Task<Tables.Builds_Extended> Builds_GetBuildByIdAsync(int? Build_Id)
        {
            return Context.Default.Builds_GetBuildByIdAsync(Build_Id);
        }

        /// <summary>
        /// Looked up by Execution_Id alone. The single Tables.BuildCompletionExecutions_Extended
        /// object from Context.Default, null included, is returned unchanged.
        /// </summary>
        public static Tables.BuildCompletionExecutions_Extended Builds_GetBuildCompletionExecution(int? Execution_Id)
        {
            return Context.Default.Builds_GetBuildCompletionExecution(Execution_Id);
        }
        public static System.Threading.Tasks.Task<Tables.BuildCompletionExecutions_Extended> Builds_GetBuildCompletionExecutionAsync(int? Execution_Id)
        {
            return Context.Default.Builds_GetBuildCompletionExecutionAsync(Execution_Id);
        }
    }
}
