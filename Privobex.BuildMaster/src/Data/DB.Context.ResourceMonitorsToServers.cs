/*
 * Wraps named stored procedures on the BuildMaster database for resource monitors, retention
 * policies, secure resources, security principals and roles, server roles, and servers. Nearly
 * every procedure gets a synchronous method and an Async twin. Each method builds its parameter
 * list with the matching DB.Context.ArgFactory method, passing the caller's values in the same
 * order, and hands the procedure name and parameters to one of the base context's executors. The
 * executor is chosen by result shape: ExecuteNonQuery for no result, ExecuteScalar for a single
 * id, ExecuteRow for one record, and EnumerateTable or ExecuteTableAsync for a row set. The one
 * exception, ResourceMonitors_GetResourceMonitorsAsync, reads two result sets from a single data
 * reader.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Privobex.Data;

namespace Privobex.BuildMaster.Data;

public static partial class DB
{
    public sealed partial class Context : BuildMasterDatabaseContext
    {
        /// <summary>
        /// Runs ResourceMonitors_GetResourceMonitors once and returns both result sets it yields,
        /// as the two properties of one output object, so callers get monitors and their states
        /// from one round trip. Both filters default to null; calling the method with no arguments
        /// passes two nulls to ArgFactory, and whatever the procedure does with them decides the
        /// rows returned.
        /// </summary>
        public async global::System.Threading.Tasks.Task<DB.Outputs.ResourceMonitors_GetResourceMonitors> ResourceMonitors_GetResourceMonitorsAsync(int? Application_Id = null, int? SecureResource_Id = null)
        {
            // The parameter collection is kept in a local rather than built inline, because the
            // same instance is needed again after reading to receive output values.
            var ps = DB.Context.ArgFactory.ResourceMonitors_GetResourceMonitors(Application_Id, SecureResource_Id);
            // The reader is requested with DatabaseCommandReturnType.SqlDataReader so several
            // result sets can be walked. The using declaration disposes it when the method exits,
            // which is after CopyOutputValues has run. ConfigureAwait(false) on each await lets
            // the continuation resume without the caller's synchronization context.
            using var r = await this.ExecuteAsync(@"ResourceMonitors_GetResourceMonitors", ps, DatabaseCommandReturnType.SqlDataReader).ConfigureAwait(false);
            // Result sets are read strictly in the order the procedure returns them.
            // ReadAndAdvanceAsync moves the reader on to the next set, so swapping these two lines
            // would map each set onto the wrong row type.
            var ResourceMonitors_Extended = await ReadAndAdvanceAsync<Tables.ResourceMonitors_Extended>(r).ConfigureAwait(false);
            var ResourceMonitorStates = await ReadAndAdvanceAsync<Tables.ResourceMonitorStates>(r).ConfigureAwait(false);
            // Output parameter values are copied back only after both result sets are consumed,
            // since with ADO.NET data readers output values generally become available only once
            // the results have been read.
            r.CopyOutputValues(ps);
            return new DB.Outputs.ResourceMonitors_GetResourceMonitors()
            {
                ResourceMonitors_Extended = ResourceMonitors_Extended,
                ResourceMonitorStates = ResourceMonitorStates
            };
        }
        /// <summary>
        /// Sends a whole collection of state rows in one call by passing it as a table-typed
        /// argument. The generic parameter lets callers supply any row type implementing
        /// TableTypes.IResourceMonitorStateData without first copying into a fixed class. The
        /// last-run error message and stack text travel alongside it in the same call.
        /// </summary>
        public void ResourceMonitors_UpdateStates<TResourceMonitorStateData>(int? ResourceMonitor_Id, IEnumerable<TResourceMonitorStateData> ResourceMonitorStateData_Table, string LastRunErrorMessage_Text, string LastRunErrorStack_Text) where TResourceMonitorStateData : TableTypes.IResourceMonitorStateData
        {
            // Nothing is returned. Any result of the procedure other than success or an exception
            // is discarded.
            this.ExecuteNonQuery(@"ResourceMonitors_UpdateStates", DB.Context.ArgFactory.ResourceMonitors_UpdateStates<TResourceMonitorStateData>(ResourceMonitor_Id, ResourceMonitorStateData_Table, LastRunErrorMessage_Text, LastRunErrorStack_Text));
        }
        /// <summary>
        /// The task from ExecuteNonQueryAsync is returned without await, so no state machine is
        /// created. An exception thrown while ArgFactory builds the arguments therefore surfaces at
        /// the call itself rather than inside the returned task.
        /// </summary>
        public global::System.Threading.Tasks.Task ResourceMonitors_UpdateStatesAsync<TResourceMonitorStateData>(int? ResourceMonitor_Id, IEnumerable<TResourceMonitorStateData> ResourceMonitorStateData_Table, string LastRunErrorMessage_Text, string LastRunErrorStack_Text) where TResourceMonitorStateData : TableTypes.IResourceMonitorStateData
        {
            return this.ExecuteNonQueryAsync(@"ResourceMonitors_UpdateStates", DB.Context.ArgFactory.ResourceMonitors_UpdateStates<TResourceMonitorStateData>(ResourceMonitor_Id, ResourceMonitorStateData_Table, LastRunErrorMessage_Text, LastRunErrorStack_Text));
        }
        /// <summary>
        /// Inserts or updates a retention policy and returns the int id yielded by the procedure.
        /// RetentionPolicy_Id is the only optional parameter and defaults to null, so omitting it
        /// passes null for the id. The three purge windows are each given in their own unit: a
        /// count, a size as long, and a day count, with the purge window start and duration given
        /// in minutes.
        /// </summary>
        public int? RetentionPolicies_CreateOrUpdateRetentionPolicy(string RetentionPolicy_Name, string PurgeType_Code, int? PurgeIn_Application_Id, int? PurgeIn_ApplicationGroup_Id, YNIndicator? PurgeIn_OnlyDeployedReleases_Indicator, YNIndicator? PurgeIn_OnlyRejectedBuilds_Indicator, YNIndicator? PurgeOrphanedArtifacts_Indicator, string PurgeIn_Pipeline_Name, int? PurgeIn_Environment_Id, int? Retention_Count, long? Retention_Size, int? Retention_Days_Count, int? PurgeWindow_Start_Minutes, int? PurgeWindow_Duration_Minutes, YNIndicator? Active_Indicator, int? RetentionPolicy_Id = null)
        {
            // The trailing 15 equals the zero-based position of RetentionPolicy_Id among the
            // sixteen arguments passed to ArgFactory. The other ExecuteScalar calls in this file
            // keep the same correspondence with their id argument, so adding or reordering
            // parameters changes which position that number lines up with.
            return this.ExecuteScalar<int?>("RetentionPolicies_CreateOrUpdateRetentionPolicy", DB.Context.ArgFactory.RetentionPolicies_CreateOrUpdateRetentionPolicy(RetentionPolicy_Name, PurgeType_Code, PurgeIn_Application_Id, PurgeIn_ApplicationGroup_Id, PurgeIn_OnlyDeployedReleases_Indicator, PurgeIn_OnlyRejectedBuilds_Indicator, PurgeOrphanedArtifacts_Indicator, PurgeIn_Pipeline_Name, PurgeIn_Environment_Id, Retention_Count, Retention_Size, Retention_Days_Count, PurgeWindow_Start_Minutes, PurgeWindow_Duration_Minutes, Active_Indicator, RetentionPolicy_Id), 15);
        }
        /// <summary>
        /// Same procedure, arguments and trailing 15 as the synchronous method above. The two must
        /// be edited together or the sync and async paths will send different parameter lists.
        /// </summary>
        public global::System.Threading.Tasks.Task<int?> RetentionPolicies_CreateOrUpdateRetentionPolicyAsync(string RetentionPolicy_Name, string PurgeType_Code, int? PurgeIn_Application_Id, int? PurgeIn_ApplicationGroup_Id, YNIndicator? PurgeIn_OnlyDeployedReleases_Indicator, YNIndicator? PurgeIn_OnlyRejectedBuilds_Indicator, YNIndicator? PurgeOrphanedArtifacts_Indicator, string PurgeIn_Pipeline_Name, int? PurgeIn_Environment_Id, int? Retention_Count, long? Retention_Size, int? Retention_Days_Count, int? PurgeWindow_Start_Minutes, int? PurgeWindow_Duration_Minutes, YNIndicator? Active_Indicator, int? RetentionPolicy_Id = null)
        {
            return this.ExecuteScalarAsync<int?>("RetentionPolicies_CreateOrUpdateRetentionPolicy", DB.Context.ArgFactory.RetentionPolicies_CreateOrUpdateRetentionPolicy(RetentionPolicy_Name, PurgeType_Code, PurgeIn_Application_Id, PurgeIn_ApplicationGroup_Id, PurgeIn_OnlyDeployedReleases_Indicator, PurgeIn_OnlyRejectedBuilds_Indicator, PurgeOrphanedArtifacts_Indicator, PurgeIn_Pipeline_Name, PurgeIn_Environment_Id, Retention_Count, Retention_Size, Retention_Days_Count, PurgeWindow_Start_Minutes, PurgeWindow_Duration_Minutes, Active_Indicator, RetentionPolicy_Id), 15);
        }
        /// <summary>
        /// Deletes by id through ExecuteNonQuery. The id is a nullable int and is passed to
        /// ArgFactory unchanged, including when it is null.
        /// </summary>
        public void RetentionPolicies_DeleteRetentionPolicy(int? RetentionPolicy_Id)
        {
            this.ExecuteNonQuery(@"RetentionPolicies_DeleteRetentionPolicy", DB.Context.ArgFactory.RetentionPolicies_DeleteRetentionPolicy(RetentionPolicy_Id));
        }
        public global::System.Threading.Tasks.Task RetentionPolicies_DeleteRetentionPolicyAsync(int? RetentionPolicy_Id)
        {
            return this.ExecuteNonQueryAsync(@"RetentionPolicies_DeleteRetentionPolicy", DB.Context.ArgFactory.RetentionPolicies_DeleteRetentionPolicy(RetentionPolicy_Id));
        }
        /// <summary>
        /// Lists the artifact rows that the procedure selects for the given policy. The synchronous
        /// form returns IEnumerable from EnumerateTable, while the async twin returns an IList from
        /// ExecuteTableAsync.
        /// </summary>
        public IEnumerable<Tables.BuildArtifacts_Extended> RetentionPolicies_GetArtifactsToPurge(int? RetentionPolicy_Id)
        {
            return this.EnumerateTable<Tables.BuildArtifacts_Extended>(@"RetentionPolicies_GetArtifactsToPurge", DB.Context.ArgFactory.RetentionPolicies_GetArtifactsToPurge(RetentionPolicy_Id));
        }
        /// <summary>
        /// Unlike the synchronous version, this awaits a complete IList, so the full row set is in
        /// hand once the task finishes.
        /// </summary>
        public global::System.Threading.Tasks.Task<IList<Tables.BuildArtifacts_Extended>> RetentionPolicies_GetArtifactsToPurgeAsync(int? RetentionPolicy_Id)
        {
            return this.ExecuteTableAsync<Tables.BuildArtifacts_Extended>(@"RetentionPolicies_GetArtifactsToPurge", DB.Context.ArgFactory.RetentionPolicies_GetArtifactsToPurge(RetentionPolicy_Id));
        }
        /// <summary>
        /// Lists builds selected for purging under the given policy, mapped to Builds_Extended
        /// rows.
        /// </summary>
        public IEnumerable<Tables.Builds_Extended> RetentionPolicies_GetBuildsToPurge(int? RetentionPolicy_Id)
        {
            return this.EnumerateTable<Tables.Builds_Extended>(@"RetentionPolicies_GetBuildsToPurge", DB.Context.ArgFactory.RetentionPolicies_GetBuildsToPurge(RetentionPolicy_Id));
        }
        public global::System.Threading.Tasks.Task<IList<Tables.Builds_Extended>> RetentionPolicies_GetBuildsToPurgeAsync(int? RetentionPolicy_Id)
        {
            return this.ExecuteTableAsync<Tables.Builds_Extended>(@"RetentionPolicies_GetBuildsToPurge", DB.Context.ArgFactory.RetentionPolicies_GetBuildsToPurge(RetentionPolicy_Id));
        }
        /// <summary>
        /// Uses a different procedure from RetentionPolicies_GetBuildsToPurge but maps onto the
        /// same Builds_Extended row type, so both lists can be handled by one code path.
        /// </summary>
        public IEnumerable<Tables.Builds_Extended> RetentionPolicies_GetBuildsWithLogsToPurge(int? RetentionPolicy_Id)
        {
            return this.EnumerateTable<Tables.Builds_Extended>(@"RetentionPolicies_GetBuildsWithLogsToPurge", DB.Context.ArgFactory.RetentionPolicies_GetBuildsWithLogsToPurge(RetentionPolicy_Id));
        }
        public global::System.Threading.Tasks.Task<IList<Tables.Builds_Extended>> RetentionPolicies_GetBuildsWithLogsToPurgeAsync(int? RetentionPolicy_Id)
        {
            return this.ExecuteTableAsync<Tables.Builds_Extended>(@"RetentionPolicies_GetBuildsWithLogsToPurge", DB.Context.ArgFactory.RetentionPolicies_GetBuildsWithLogsToPurge(RetentionPolicy_Id));
        }
        /// <summary>
        /// Lists releases selected for purging under the given policy, as Releases_Extended rows.
        /// </summary>
        public IEnumerable<Tables.Releases_Extended> RetentionPolicies_GetReleasesToPurge(int? RetentionPolicy_Id)
        {
            return this.EnumerateTable<Tables.Releases_Extended>(@"RetentionPolicies_GetReleasesToPurge", DB.Context.ArgFactory.RetentionPolicies_GetReleasesToPurge(RetentionPolicy_Id));
        }
        public global::System.Threading.Tasks.Task<IList<Tables.Releases_Extended>> RetentionPolicies_GetReleasesToPurgeAsync(int? RetentionPolicy_Id)
        {
            return this.ExecuteTableAsync<Tables.Releases_Extended>(@"RetentionPolicies_GetReleasesToPurge", DB.Context.ArgFactory.RetentionPolicies_GetReleasesToPurge(RetentionPolicy_Id));
        }
        /// <summary>
        /// IncludeInactive_Indicator has no default here, so every caller must pass a YNIndicator
        /// value or an explicit null.
        /// </summary>
        public IEnumerable<Tables.RetentionPolicies_Extended> RetentionPolicies_GetRetentionPolicies(YNIndicator? IncludeInactive_Indicator)
        {
            return this.EnumerateTable<Tables.RetentionPolicies_Extended>(@"RetentionPolicies_GetRetentionPolicies", DB.Context.ArgFactory.RetentionPolicies_GetRetentionPolicies(IncludeInactive_Indicator));
        }
        public global::System.Threading.Tasks.Task<IList<Tables.RetentionPolicies_Extended>> RetentionPolicies_GetRetentionPoliciesAsync(YNIndicator? IncludeInactive_Indicator)
        {
            return this.ExecuteTableAsync<Tables.RetentionPolicies_Extended>(@"RetentionPolicies_GetRetentionPolicies", DB.Context.ArgFactory.RetentionPolicies_GetRetentionPolicies(IncludeInactive_Indicator));
        }
        /// <summary>
        /// Fetches one retention policy through ExecuteRow, which maps a single row rather than a
        /// list. It shares the RetentionPolicies_Extended row type with the list method above.
        /// </summary>
        public Tables.RetentionPolicies_Extended RetentionPolicies_GetRetentionPolicy(int? RetentionPolicy_Id)
        {
            return this.ExecuteRow<Tables.RetentionPolicies_Extended>(@"RetentionPolicies_GetRetentionPolicy", DB.Context.ArgFactory.RetentionPolicies_GetRetentionPolicy(RetentionPolicy_Id));
        }
        public global::System.Threading.Tasks.Task<Tables.RetentionPolicies_Extended> RetentionPolicies_GetRetentionPolicyAsync(int? RetentionPolicy_Id)
        {
            return this.ExecuteRowAsync<Tables.RetentionPolicies_Extended>(@"RetentionPolicies_GetRetentionPolicy", DB.Context.ArgFactory.RetentionPolicies_GetRetentionPolicy(RetentionPolicy_Id));
        }
        /// <summary>
        /// Inserts or updates a secure resource and returns the int id from the procedure.
        /// Configuration_Xml and Credential_Name are passed as plain strings. SecureResource_Id is
        /// optional and defaults to null when omitted.
        /// </summary>
        public int? SecureResources_CreateOrUpdateSecureResource(string SecureResource_Name, string SecureResource_Description, int? Application_Id, string ResourceType_Code, string Configuration_Xml, string Credential_Name, int? SecureResource_Id = null)
        {
            // The trailing 6 equals the zero-based position of SecureResource_Id among the seven
            // arguments passed to ArgFactory.
            return this.ExecuteScalar<int?>("SecureResources_CreateOrUpdateSecureResource", DB.Context.ArgFactory.SecureResources_CreateOrUpdateSecureResource(SecureResource_Name, SecureResource_Description, Application_Id, ResourceType_Code, Configuration_Xml, Credential_Name, SecureResource_Id), 6);
        }
        /// <summary>
        /// Mirrors the synchronous create-or-update with the same procedure, arguments and trailing
        /// 6.
        /// </summary>
        public global::System.Threading.Tasks.Task<int?> SecureResources_CreateOrUpdateSecureResourceAsync(string SecureResource_Name, string SecureResource_Description, int? Application_Id, string ResourceType_Code, string Configuration_Xml, string Credential_Name, int? SecureResource_Id = null)
        {
            return this.ExecuteScalarAsync<int?>("SecureResources_CreateOrUpdateSecureResource", DB.Context.ArgFactory.SecureResources_CreateOrUpdateSecureResource(SecureResource_Name, SecureResource_Description, Application_Id, ResourceType_Code, Configuration_Xml, Credential_Name, SecureResource_Id), 6);
        }
        /// <summary>
        /// Deletes a secure resource by id. No result is read back.
        /// </summary>
        public void SecureResources_DeleteSecureResource(int? SecureResource_Id)
        {
            this.ExecuteNonQuery(@"SecureResources_DeleteSecureResource", DB.Context.ArgFactory.SecureResources_DeleteSecureResource(SecureResource_Id));
        }
        public global::System.Threading.Tasks.Task SecureResources_DeleteSecureResourceAsync(int? SecureResource_Id)
        {
            return this.ExecuteNonQueryAsync(@"SecureResources_DeleteSecureResource", DB.Context.ArgFactory.SecureResources_DeleteSecureResource(SecureResource_Id));
        }
        /// <summary>
        /// Reads one secure resource by id into a Tables.SecureResources row.
        /// </summary>
        public Tables.SecureResources SecureResources_GetSecureResource(int? SecureResource_Id)
        {
            return this.ExecuteRow<Tables.SecureResources>(@"SecureResources_GetSecureResource", DB.Context.ArgFactory.SecureResources_GetSecureResource(SecureResource_Id));
        }
        public global::System.Threading.Tasks.Task<Tables.SecureResources> SecureResources_GetSecureResourceAsync(int? SecureResource_Id)
        {
            return this.ExecuteRowAsync<Tables.SecureResources>(@"SecureResources_GetSecureResource", DB.Context.ArgFactory.SecureResources_GetSecureResource(SecureResource_Id));
        }
        /// <summary>
        /// Looks up by name. Application_Id and ResourceType_Code are optional; a caller giving
        /// only a name passes null for both to ArgFactory.
        /// </summary>
        public Tables.SecureResources SecureResources_GetSecureResourceByName(string SecureResource_Name, int? Application_Id = null, string ResourceType_Code = null)
        {
            return this.ExecuteRow<Tables.SecureResources>(@"SecureResources_GetSecureResourceByName", DB.Context.ArgFactory.SecureResources_GetSecureResourceByName(SecureResource_Name, Application_Id, ResourceType_Code));
        }
        public global::System.Threading.Tasks.Task<Tables.SecureResources> SecureResources_GetSecureResourceByNameAsync(string SecureResource_Name, int? Application_Id = null, string ResourceType_Code = null)
        {
            return this.ExecuteRowAsync<Tables.SecureResources>(@"SecureResources_GetSecureResourceByName", DB.Context.ArgFactory.SecureResources_GetSecureResourceByName(SecureResource_Name, Application_Id, ResourceType_Code));
        }
        /// <summary>
        /// With no argument, Application_Id is null when passed to the procedure. The rows are
        /// mapped to the same Tables.SecureResources type as the single-row lookups.
        /// </summary>
        public IEnumerable<Tables.SecureResources> SecureResources_GetSecureResources(int? Application_Id = null)
        {
            return this.EnumerateTable<Tables.SecureResources>(@"SecureResources_GetSecureResources", DB.Context.ArgFactory.SecureResources_GetSecureResources(Application_Id));
        }
        public global::System.Threading.Tasks.Task<IList<Tables.SecureResources>> SecureResources_GetSecureResourcesAsync(int? Application_Id = null)
        {
            return this.ExecuteTableAsync<Tables.SecureResources>(@"SecureResources_GetSecureResources", DB.Context.ArgFactory.SecureResources_GetSecureResources(Application_Id));
        }
        /// <summary>
        /// Adds a named user by user name only. No id or other result is read back.
        /// </summary>
        public void Security_AddNamedUser(string User_Name)
        {
            this.ExecuteNonQuery(@"Security_AddNamedUser", DB.Context.ArgFactory.Security_AddNamedUser(User_Name));
        }
        public global::System.Threading.Tasks.Task Security_AddNamedUserAsync(string User_Name)
        {
            return this.ExecuteNonQueryAsync(@"Security_AddNamedUser", DB.Context.ArgFactory.Security_AddNamedUser(User_Name));
        }
        /// <summary>
        /// Unlike the other create methods in this file, the privilege id is the first parameter
        /// and has no default, so callers must pass a value or null explicitly. The principal is
        /// identified by name and type code. The scope is given by the role, application group,
        /// application and environment ids.
        /// </summary>
        public int? Security_AddPrivilege(int? Privilege_Id, string Principal_Name, string PrincipalType_Code, int? Role_Id, int? ApplicationGroup_Id, int? Application_Id, int? Environment_Id, string PrivilegeType_Code)
        {
            // The trailing 0 equals the zero-based position of Privilege_Id, the first argument
            // passed to ArgFactory.
            return this.ExecuteScalar<int?>("Security_AddPrivilege", DB.Context.ArgFactory.Security_AddPrivilege(Privilege_Id, Principal_Name, PrincipalType_Code, Role_Id, ApplicationGroup_Id, Application_Id, Environment_Id, PrivilegeType_Code), 0);
        }
        public global::System.Threading.Tasks.Task<int?> Security_AddPrivilegeAsync(int? Privilege_Id, string Principal_Name, string PrincipalType_Code, int? Role_Id, int? ApplicationGroup_Id, int? Application_Id, int? Environment_Id, string PrivilegeType_Code)
        {
            return this.ExecuteScalarAsync<int?>("Security_AddPrivilege", DB.Context.ArgFactory.Security_AddPrivilege(Privilege_Id, Principal_Name, PrincipalType_Code, Role_Id, ApplicationGroup_Id, Application_Id, Environment_Id, PrivilegeType_Code), 0);
        }
        /// <summary>
        /// Creates or updates a role with its name and description. The role's tasks are passed as
        /// one comma-separated string, Tasks_Csv, rather than as a collection. Role_Id comes first
        /// and is required, matching the trailing 0 below.
        /// </summary>
        public int? Security_CreateOrUpdateRole(int? Role_Id, string Role_Name, string Role_Description, string Tasks_Csv)
        {
            return this.ExecuteScalar<int?>("Security_CreateOrUpdateRole", DB.Context.ArgFactory.Security_CreateOrUpdateRole(Role_Id, Role_Name, Role_Description, Tasks_Csv), 0);
        }
        public global::System.Threading.Tasks.Task<int?> Security_CreateOrUpdateRoleAsync(int? Role_Id, string Role_Name, string Role_Description, string Tasks_Csv)
        {
            return this.ExecuteScalarAsync<int?>("Security_CreateOrUpdateRole", DB.Context.ArgFactory.Security_CreateOrUpdateRole(Role_Id, Role_Name, Role_Description, Tasks_Csv), 0);
        }
        /// <summary>
        /// Deletes a role by id through ExecuteNonQuery.
        /// </summary>
        public void Security_DeleteRole(int? Role_Id)
        {
            this.ExecuteNonQuery(@"Security_DeleteRole", DB.Context.ArgFactory.Security_DeleteRole(Role_Id));
        }
        public global::System.Threading.Tasks.Task Security_DeleteRoleAsync(int? Role_Id)
        {
            return this.ExecuteNonQueryAsync(@"Security_DeleteRole", DB.Context.ArgFactory.Security_DeleteRole(Role_Id));
        }
        /// <summary>
        /// Reads one named user. SetLastAccessed_Indicator defaults to null, so a plain lookup
        /// passes null for it to ArgFactory.
        /// </summary>
        public Tables.NamedUsers Security_GetNamedUser(string User_Name, YNIndicator? SetLastAccessed_Indicator = null)
        {
            return this.ExecuteRow<Tables.NamedUsers>(@"Security_GetNamedUser", DB.Context.ArgFactory.Security_GetNamedUser(User_Name, SetLastAccessed_Indicator));
        }
        public global::System.Threading.Tasks.Task<Tables.NamedUsers> Security_GetNamedUserAsync(string User_Name, YNIndicator? SetLastAccessed_Indicator = null)
        {
            return this.ExecuteRowAsync<Tables.NamedUsers>(@"Security_GetNamedUser", DB.Context.ArgFactory.Security_GetNamedUser(User_Name, SetLastAccessed_Indicator));
        }
        /// <summary>
        /// Takes no arguments; ArgFactory is still called so the procedure receives the parameter
        /// collection it builds.
        /// </summary>
        public IEnumerable<Tables.NamedUsers> Security_GetNamedUsers()
        {
            return this.EnumerateTable<Tables.NamedUsers>(@"Security_GetNamedUsers", DB.Context.ArgFactory.Security_GetNamedUsers());
        }
        public global::System.Threading.Tasks.Task<IList<Tables.NamedUsers>> Security_GetNamedUsersAsync()
        {
            return this.ExecuteTableAsync<Tables.NamedUsers>(@"Security_GetNamedUsers", DB.Context.ArgFactory.Security_GetNamedUsers());
        }
        /// <summary>
        /// PrincipalType_Code is optional; calling with no argument passes null to ArgFactory.
        /// </summary>
        public IEnumerable<Tables.Privileges_Extended> Security_GetPrivileges(string PrincipalType_Code = null)
        {
            return this.EnumerateTable<Tables.Privileges_Extended>(@"Security_GetPrivileges", DB.Context.ArgFactory.Security_GetPrivileges(PrincipalType_Code));
        }
        public global::System.Threading.Tasks.Task<IList<Tables.Privileges_Extended>> Security_GetPrivilegesAsync(string PrincipalType_Code = null)
        {
            return this.ExecuteTableAsync<Tables.Privileges_Extended>(@"Security_GetPrivileges", DB.Context.ArgFactory.Security_GetPrivileges(PrincipalType_Code));
        }
        /// <summary>
        /// Returns a list even though a Role_Id can be passed; without one, null is sent.
        /// </summary>
        public IEnumerable<Tables.Roles> Security_GetRoles(int? Role_Id = null)
        {
            return this.EnumerateTable<Tables.Roles>(@"Security_GetRoles", DB.Context.ArgFactory.Security_GetRoles(Role_Id));
        }
        public global::System.Threading.Tasks.Task<IList<Tables.Roles>> Security_GetRolesAsync(int? Role_Id = null)
        {
            return this.ExecuteTableAsync<Tables.Roles>(@"Security_GetRoles", DB.Context.ArgFactory.Security_GetRoles(Role_Id));
        }
        /// <summary>
        /// Reads role-task rows as RoleTasks_Extended, optionally for a single Role_Id.
        /// </summary>
        public IEnumerable<Tables.RoleTasks_Extended> Security_GetRoleTasks(int? Role_Id = null)
        {
            return this.EnumerateTable<Tables.RoleTasks_Extended>(@"Security_GetRoleTasks", DB.Context.ArgFactory.Security_GetRoleTasks(Role_Id));
        }
        public global::System.Threading.Tasks.Task<IList<Tables.RoleTasks_Extended>> Security_GetRoleTasksAsync(int? Role_Id = null)
        {
            return this.ExecuteTableAsync<Tables.RoleTasks_Extended>(@"Security_GetRoleTasks", DB.Context.ArgFactory.Security_GetRoleTasks(Role_Id));
        }
        /// <summary>
        /// Lists all task rows with no arguments.
        /// </summary>
        public IEnumerable<Tables.Tasks> Security_GetTasks()
        {
            return this.EnumerateTable<Tables.Tasks>(@"Security_GetTasks", DB.Context.ArgFactory.Security_GetTasks());
        }
        public global::System.Threading.Tasks.Task<IList<Tables.Tasks>> Security_GetTasksAsync()
        {
            return this.ExecuteTableAsync<Tables.Tasks>(@"Security_GetTasks", DB.Context.ArgFactory.Security_GetTasks());
        }
        /// <summary>
        /// Removes a named user by user name, the same key Security_AddNamedUser takes.
        /// </summary>
        public void Security_RemoveNamedUser(string User_Name)
        {
            this.ExecuteNonQuery(@"Security_RemoveNamedUser", DB.Context.ArgFactory.Security_RemoveNamedUser(User_Name));
        }
        public global::System.Threading.Tasks.Task Security_RemoveNamedUserAsync(string User_Name)
        {
            return this.ExecuteNonQueryAsync(@"Security_RemoveNamedUser", DB.Context.ArgFactory.Security_RemoveNamedUser(User_Name));
        }
        /// <summary>
        /// Removes a privilege by the id that Security_AddPrivilege returns.
        /// </summary>
        public void Security_RemovePrivilege(int? Privilege_Id)
        {
            this.ExecuteNonQuery(@"Security_RemovePrivilege", DB.Context.ArgFactory.Security_RemovePrivilege(Privilege_Id));
        }
        public global::System.Threading.Tasks.Task Security_RemovePrivilegeAsync(int? Privilege_Id)
        {
            return this.ExecuteNonQueryAsync(@"Security_RemovePrivilege", DB.Context.ArgFactory.Security_RemovePrivilege(Privilege_Id));
        }
        /// <summary>
        /// Creates or updates a server role. Member servers are passed as one comma-separated id
        /// string, ServerIds_Csv, which defaults to null alongside ServerRole_Id.
        /// </summary>
        public int? ServerRoles_CreateOrUpdateServerRole(string ServerRole_Name, string ServerIds_Csv = null, int? ServerRole_Id = null)
        {
            // The trailing 2 equals the zero-based position of ServerRole_Id, the third argument
            // passed to ArgFactory.
            return this.ExecuteScalar<int?>("ServerRoles_CreateOrUpdateServerRole", DB.Context.ArgFactory.ServerRoles_CreateOrUpdateServerRole(ServerRole_Name, ServerIds_Csv, ServerRole_Id), 2);
        }
        public global::System.Threading.Tasks.Task<int?> ServerRoles_CreateOrUpdateServerRoleAsync(string ServerRole_Name, string ServerIds_Csv = null, int? ServerRole_Id = null)
        {
            return this.ExecuteScalarAsync<int?>("ServerRoles_CreateOrUpdateServerRole", DB.Context.ArgFactory.ServerRoles_CreateOrUpdateServerRole(ServerRole_Name, ServerIds_Csv, ServerRole_Id), 2);
        }
        /// <summary>
        /// Deletes a server role by id. No result is read.
        /// </summary>
        public void ServerRoles_DeleteServerRole(int? ServerRole_Id)
        {
            this.ExecuteNonQuery(@"ServerRoles_DeleteServerRole", DB.Context.ArgFactory.ServerRoles_DeleteServerRole(ServerRole_Id));
        }
        public global::System.Threading.Tasks.Task ServerRoles_DeleteServerRoleAsync(int? ServerRole_Id)
        {
            return this.ExecuteNonQueryAsync(@"ServerRoles_DeleteServerRole", DB.Context.ArgFactory.ServerRoles_DeleteServerRole(ServerRole_Id));
        }
        /// <summary>
        /// A single-row read whose id is optional; when it is omitted, null is passed and the
        /// procedure's own handling of null decides which row, if any, comes back.
        /// </summary>
        public Tables.ServerRoles_Extended ServerRoles_GetServerRole(int? ServerRole_Id = null)
        {
            return this.ExecuteRow<Tables.ServerRoles_Extended>(@"ServerRoles_GetServerRole", DB.Context.ArgFactory.ServerRoles_GetServerRole(ServerRole_Id));
        }
        public global::System.Threading.Tasks.Task<Tables.ServerRoles_Extended> ServerRoles_GetServerRoleAsync(int? ServerRole_Id = null)
        {
            return this.ExecuteRowAsync<Tables.ServerRoles_Extended>(@"ServerRoles_GetServerRole", DB.Context.ArgFactory.ServerRoles_GetServerRole(ServerRole_Id));
        }
        /// <summary>
        /// Lists server roles with no filter argument.
        /// </summary>
        public IEnumerable<Tables.ServerRoles_Extended> ServerRoles_GetServerRoles()
        {
            return this.EnumerateTable<Tables.ServerRoles_Extended>(@"ServerRoles_GetServerRoles", DB.Context.ArgFactory.ServerRoles_GetServerRoles());
        }
        public global::System.Threading.Tasks.Task<IList<Tables.ServerRoles_Extended>> ServerRoles_GetServerRolesAsync()
        {
            return this.ExecuteTableAsync<Tables.ServerRoles_Extended>(@"ServerRoles_GetServerRoles", DB.Context.ArgFactory.ServerRoles_GetServerRoles());
        }
        /// <summary>
        /// Both filters are optional and independent; omitting both passes two nulls. Rows map to
        /// ServerRolesEnvironments_Merged.
        /// </summary>
        public IEnumerable<Tables.ServerRolesEnvironments_Merged> ServerRoles_GetServerRolesEnvironments(int? Environment_Id = null, int? ServerRole_Id = null)
        {
            return this.EnumerateTable<Tables.ServerRolesEnvironments_Merged>(@"ServerRoles_GetServerRolesEnvironments", DB.Context.ArgFactory.ServerRoles_GetServerRolesEnvironments(Environment_Id, ServerRole_Id));
        }
        public global::System.Threading.Tasks.Task<IList<Tables.ServerRolesEnvironments_Merged>> ServerRoles_GetServerRolesEnvironmentsAsync(int? Environment_Id = null, int? ServerRole_Id = null)
        {
            return this.ExecuteTableAsync<Tables.ServerRolesEnvironments_Merged>(@"ServerRoles_GetServerRolesEnvironments", DB.Context.ArgFactory.ServerRoles_GetServerRolesEnvironments(Environment_Id, ServerRole_Id));
        }
        /// <summary>
        /// Lists role-to-server rows, optionally for one ServerRole_Id.
        /// </summary>
        public IEnumerable<Tables.ServerRoleServers> ServerRoles_GetServerRoleServers(int? ServerRole_Id = null)
        {
            return this.EnumerateTable<Tables.ServerRoleServers>(@"ServerRoles_GetServerRoleServers", DB.Context.ArgFactory.ServerRoles_GetServerRoleServers(ServerRole_Id));
        }
        public global::System.Threading.Tasks.Task<IList<Tables.ServerRoleServers>> ServerRoles_GetServerRoleServersAsync(int? ServerRole_Id = null)
        {
            return this.ExecuteTableAsync<Tables.ServerRoleServers>(@"ServerRoles_GetServerRoleServers", DB.Context.ArgFactory.ServerRoles_GetServerRoleServers(ServerRole_Id));
        }
        /// <summary>
        /// Uses a different procedure from ServerRoles_GetServerRoles but returns the same
        /// ServerRoles_Extended rows, taking an optional Environment_Id.
        /// </summary>
        public IEnumerable<Tables.ServerRoles_Extended> ServerRoles_SearchServerRoles(int? Environment_Id = null)
        {
            return this.EnumerateTable<Tables.ServerRoles_Extended>(@"ServerRoles_SearchServerRoles", DB.Context.ArgFactory.ServerRoles_SearchServerRoles(Environment_Id));
        }
        public global::System.Threading.Tasks.Task<IList<Tables.ServerRoles_Extended>> ServerRoles_SearchServerRolesAsync(int? Environment_Id = null)
        {
            return this.ExecuteTableAsync<Tables.ServerRoles_Extended>(@"ServerRoles_SearchServerRoles", DB.Context.ArgFactory.ServerRoles_SearchServerRoles(Environment_Id));
        }
        /// <summary>
        /// Creates or updates a server. Only Server_Name is required; every other argument defaults
        /// to null. Environments and server roles are each passed as one comma-separated id string,
        /// EnvironmentIds_Csv and ServerRoleIds_Csv.
        /// </summary>
        public int? Servers_CreateOrUpdateServer(string Server_Name, string Agent_Configuration = null, YNIndicator? Active_Indicator = null, YNIndicator? Restricted_Indicator = null, string EnvironmentIds_Csv = null, string ServerRoleIds_Csv = null, YNIndicator? LogServerErrors_Indicator = null, int? Server_Id = null)
        {
            // The trailing 7 equals the zero-based position of Server_Id, the last of the eight
            // arguments passed to ArgFactory.
            return this.ExecuteScalar<int?>("Servers_CreateOrUpdateServer", DB.Context.ArgFactory.Servers_CreateOrUpdateServer(Server_Name, Agent_Configuration, Active_Indicator, Restricted_Indicator, EnvironmentIds_Csv, ServerRoleIds_Csv, LogServerErrors_Indicator, Server_Id), 7);
        }
    }
}
