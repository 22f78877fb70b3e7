/*
 * Static forwarding layer: each method is a single expression that calls the same-named method on
 * Context.Default with the same arguments in the same order, and adds no checks, conversions or
 * state of its own. Because Context.Default is read anew on every call, whatever instance it holds
 * at that moment serves the call. Most operations come as a pair, a blocking form and an Async
 * form with identical parameters. Synchronous list queries copy the result into a new list with
 * ToList, while Async forms hand back Context's task untouched. Single-row lookups, commands and
 * id-returning writes pass the result through unchanged.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using Privobex.Data;
using Privobex.Documentation;
using Privobex.BuildMaster.Data.TableTypes;

namespace Privobex.BuildMaster.Data
{
    public static partial class DB
    {
        /// <summary>
        /// The task from Context.Default is returned as-is, without await, so this method builds no
        /// async state machine and the caller awaits Context's own task. The rows arrive already
        /// typed as IList, so no ToList step is needed; the synchronous forms below differ on
        /// exactly this point.
        /// </summary>
        public static Task<IList<Tables.Builds_Extended>> RetentionPolicies_GetBuildsWithLogsToPurgeAsync(int? RetentionPolicy_Id) => Context.Default.RetentionPolicies_GetBuildsWithLogsToPurgeAsync(RetentionPolicy_Id);
        /// <summary>
        /// ToList enumerates what Context returns once and copies it into a new List, so the caller
        /// gets a fixed snapshot. Adding to or removing from that list does not touch the source
        /// sequence, and any deferred work in the source runs here rather than later in the caller.
        /// </summary>
        public static IList<Tables.Releases_Extended> RetentionPolicies_GetReleasesToPurge(int? RetentionPolicy_Id) => Context.Default.RetentionPolicies_GetReleasesToPurge(RetentionPolicy_Id).ToList();
        public static Task<IList<Tables.Releases_Extended>> RetentionPolicies_GetReleasesToPurgeAsync(int? RetentionPolicy_Id) => Context.Default.RetentionPolicies_GetReleasesToPurgeAsync(RetentionPolicy_Id);
        /// <summary>
        /// The nullable YNIndicator is forwarded unchanged, null included, so the meaning of an
        /// omitted value is decided inside Context.Default. This parameter has no default, so
        /// callers must still write null explicitly if they want to pass it.
        /// </summary>
        public static IList<Tables.RetentionPolicies_Extended> RetentionPolicies_GetRetentionPolicies(YNIndicator? IncludeInactive_Indicator) => Context.Default.RetentionPolicies_GetRetentionPolicies(IncludeInactive_Indicator).ToList();
        public static Task<IList<Tables.RetentionPolicies_Extended>> RetentionPolicies_GetRetentionPoliciesAsync(YNIndicator? IncludeInactive_Indicator) => Context.Default.RetentionPolicies_GetRetentionPoliciesAsync(IncludeInactive_Indicator);
        /// <summary>
        /// A single-row lookup, so there is no ToList step; the returned object, or whatever
        /// Context yields when no row matches, goes straight to the caller.
        /// </summary>
        public static Tables.RetentionPolicies_Extended RetentionPolicies_GetRetentionPolicy(int? RetentionPolicy_Id) => Context.Default.RetentionPolicies_GetRetentionPolicy(RetentionPolicy_Id);
        public static Task<Tables.RetentionPolicies_Extended> RetentionPolicies_GetRetentionPolicyAsync(int? RetentionPolicy_Id) => Context.Default.RetentionPolicies_GetRetentionPolicyAsync(RetentionPolicy_Id);
        /// <summary>
        /// SecureResource_Id is the last parameter and defaults to null, so a call that supplies
        /// only the six leading values forwards null as the id. The int? result is passed back
        /// exactly as Context.Default returns it. For example, a call with name, description,
        /// application id, type code, XML and credential name sends those six values plus null.
        /// </summary>
        public static int? SecureResources_CreateOrUpdateSecureResource(string SecureResource_Name, string SecureResource_Description, int? Application_Id, string ResourceType_Code, string Configuration_Xml, string Credential_Name, int? SecureResource_Id = default) => Context.Default.SecureResources_CreateOrUpdateSecureResource(SecureResource_Name, SecureResource_Description, Application_Id, ResourceType_Code, Configuration_Xml, Credential_Name, SecureResource_Id);
        public static Task<int?> SecureResources_CreateOrUpdateSecureResourceAsync(string SecureResource_Name, string SecureResource_Description, int? Application_Id, string ResourceType_Code, string Configuration_Xml, string Credential_Name, int? SecureResource_Id = default) => Context.Default.SecureResources_CreateOrUpdateSecureResourceAsync(SecureResource_Name, SecureResource_Description, Application_Id, ResourceType_Code, Configuration_Xml, Credential_Name, SecureResource_Id);
        public static void SecureResources_DeleteSecureResource(int? SecureResource_Id) => Context.Default.SecureResources_DeleteSecureResource(SecureResource_Id);
        public static Task SecureResources_DeleteSecureResourceAsync(int? SecureResource_Id) => Context.Default.SecureResources_DeleteSecureResourceAsync(SecureResource_Id);
        /// <summary>
        /// Returns the Tables.SecureResources row type itself, not an _Extended variant, unlike the
        /// retention policy lookups above.
        /// </summary>
        public static Tables.SecureResources SecureResources_GetSecureResource(int? SecureResource_Id) => Context.Default.SecureResources_GetSecureResource(SecureResource_Id);
        public static Task<Tables.SecureResources> SecureResources_GetSecureResourceAsync(int? SecureResource_Id) => Context.Default.SecureResources_GetSecureResourceAsync(SecureResource_Id);
        /// <summary>
        /// The name is required, and the application id and resource type code default to null. A
        /// call with only a name therefore forwards (name, null, null), and any narrowing by the
        /// other two is left to Context.Default.
        /// </summary>
        public static Tables.SecureResources SecureResources_GetSecureResourceByName(string SecureResource_Name, int? Application_Id = default, string ResourceType_Code = default) => Context.Default.SecureResources_GetSecureResourceByName(SecureResource_Name, Application_Id, ResourceType_Code);
        public static Task<Tables.SecureResources> SecureResources_GetSecureResourceByNameAsync(string SecureResource_Name, int? Application_Id = default, string ResourceType_Code = default) => Context.Default.SecureResources_GetSecureResourceByNameAsync(SecureResource_Name, Application_Id, ResourceType_Code);
        /// <summary>
        /// With no argument, Application_Id is null and that null reaches Context.Default; the
        /// copied list may be empty, and ToList on an empty sequence gives an empty list rather
        /// than null.
        /// </summary>
        public static IList<Tables.SecureResources> SecureResources_GetSecureResources(int? Application_Id = default) => Context.Default.SecureResources_GetSecureResources(Application_Id).ToList();
        public static Task<IList<Tables.SecureResources>> SecureResources_GetSecureResourcesAsync(int? Application_Id = default) => Context.Default.SecureResources_GetSecureResourcesAsync(Application_Id);
        /// <summary>
        /// A command with no result, so the synchronous form returns void and the async form below
        /// returns a plain Task.
        /// </summary>
        public static void Security_AddNamedUser(string User_Name) => Context.Default.Security_AddNamedUser(User_Name);
        public static Task Security_AddNamedUserAsync(string User_Name) => Context.Default.Security_AddNamedUserAsync(User_Name);
        /// <summary>
        /// All eight parameters are required, with Privilege_Id placed first rather than last as in
        /// the other write methods. Callers that have no value for a slot must pass null in that
        /// position, for example null for Privilege_Id and for unused scope ids, and the order must
        /// match exactly because several neighbouring arguments share the type int?.
        /// </summary>
        public static int? Security_AddPrivilege(int? Privilege_Id, string Principal_Name, string PrincipalType_Code, int? Role_Id, int? ApplicationGroup_Id, int? Application_Id, int? Environment_Id, string PrivilegeType_Code) => Context.Default.Security_AddPrivilege(Privilege_Id, Principal_Name, PrincipalType_Code, Role_Id, ApplicationGroup_Id, Application_Id, Environment_Id, PrivilegeType_Code);
        public static Task<int?> Security_AddPrivilegeAsync(int? Privilege_Id, string Principal_Name, string PrincipalType_Code, int? Role_Id, int? ApplicationGroup_Id, int? Application_Id, int? Environment_Id, string PrivilegeType_Code) => Context.Default.Security_AddPrivilegeAsync(Privilege_Id, Principal_Name, PrincipalType_Code, Role_Id, ApplicationGroup_Id, Application_Id, Environment_Id, PrivilegeType_Code);
        /// <summary>
        /// Tasks_Csv is forwarded as one string; nothing here splits or checks it, so its format is
        /// whatever the caller and Context.Default agree on. Role_Id comes first and is required,
        /// unlike the optional trailing ids elsewhere.
        /// </summary>
        public static int? Security_CreateOrUpdateRole(int? Role_Id, string Role_Name, string Role_Description, string Tasks_Csv) => Context.Default.Security_CreateOrUpdateRole(Role_Id, Role_Name, Role_Description, Tasks_Csv);
        public static Task<int?> Security_CreateOrUpdateRoleAsync(int? Role_Id, string Role_Name, string Role_Description, string Tasks_Csv) => Context.Default.Security_CreateOrUpdateRoleAsync(Role_Id, Role_Name, Role_Description, Tasks_Csv);
        public static void Security_DeleteRole(int? Role_Id) => Context.Default.Security_DeleteRole(Role_Id);
        public static Task Security_DeleteRoleAsync(int? Role_Id) => Context.Default.Security_DeleteRoleAsync(Role_Id);
        /// <summary>
        /// SetLastAccessed_Indicator defaults to null, so a plain lookup by name forwards
        /// (User_Name, null).
        /// </summary>
        public static Tables.NamedUsers Security_GetNamedUser(string User_Name, YNIndicator? SetLastAccessed_Indicator = default) => Context.Default.Security_GetNamedUser(User_Name, SetLastAccessed_Indicator);
        public static Task<Tables.NamedUsers> Security_GetNamedUserAsync(string User_Name, YNIndicator? SetLastAccessed_Indicator = default) => Context.Default.Security_GetNamedUserAsync(User_Name, SetLastAccessed_Indicator);
        /// <summary>
        /// Takes no filter and forwards no arguments; the full result is copied into a new list.
        /// </summary>
        public static IList<Tables.NamedUsers> Security_GetNamedUsers() => Context.Default.Security_GetNamedUsers().ToList();
        public static Task<IList<Tables.NamedUsers>> Security_GetNamedUsersAsync() => Context.Default.Security_GetNamedUsersAsync();
        /// <summary>
        /// PrincipalType_Code defaults to null, which is forwarded unchanged.
        /// </summary>
        public static IList<Tables.Privileges_Extended> Security_GetPrivileges(string PrincipalType_Code = default) => Context.Default.Security_GetPrivileges(PrincipalType_Code).ToList();
        public static Task<IList<Tables.Privileges_Extended>> Security_GetPrivilegesAsync(string PrincipalType_Code = default) => Context.Default.Security_GetPrivilegesAsync(PrincipalType_Code);
        /// <summary>
        /// Role_Id defaults to null. Even when an id is supplied the result is still a list, so
        /// callers read the row from the list rather than getting a single object.
        /// </summary>
        public static IList<Tables.Roles> Security_GetRoles(int? Role_Id = default) => Context.Default.Security_GetRoles(Role_Id).ToList();
        public static Task<IList<Tables.Roles>> Security_GetRolesAsync(int? Role_Id = default) => Context.Default.Security_GetRolesAsync(Role_Id);
        public static IList<Tables.RoleTasks_Extended> Security_GetRoleTasks(int? Role_Id = default) => Context.Default.Security_GetRoleTasks(Role_Id).ToList();
        public static Task<IList<Tables.RoleTasks_Extended>> Security_GetRoleTasksAsync(int? Role_Id = default) => Context.Default.Security_GetRoleTasksAsync(Role_Id);
        public static IList<Tables.Tasks> Security_GetTasks() => Context.Default.Security_GetTasks().ToList();
        public static Task<IList<Tables.Tasks>> Security_GetTasksAsync() => Context.Default.Security_GetTasksAsync();
        public static void Security_RemoveNamedUser(string User_Name) => Context.Default.Security_RemoveNamedUser(User_Name);
        public static Task Security_RemoveNamedUserAsync(string User_Name) => Context.Default.Security_RemoveNamedUserAsync(User_Name);
        /// <summary>
        /// Privilege_Id is nullable but has no default, so an explicit value, possibly null, is
        /// required.
        /// </summary>
        public static void Security_RemovePrivilege(int? Privilege_Id) => Context.Default.Security_RemovePrivilege(Privilege_Id);
        public static Task Security_RemovePrivilegeAsync(int? Privilege_Id) => Context.Default.Security_RemovePrivilegeAsync(Privilege_Id);
        /// <summary>
        /// Name first, then an optional CSV of server ids and an optional role id, both defaulting
        /// to null. A call with only a name forwards (name, null, null).
        /// </summary>
        public static int? ServerRoles_CreateOrUpdateServerRole(string ServerRole_Name, string ServerIds_Csv = default, int? ServerRole_Id = default) => Context.Default.ServerRoles_CreateOrUpdateServerRole(ServerRole_Name, ServerIds_Csv, ServerRole_Id);
        public static Task<int?> ServerRoles_CreateOrUpdateServerRoleAsync(string ServerRole_Name, string ServerIds_Csv = default, int? ServerRole_Id = default) => Context.Default.ServerRoles_CreateOrUpdateServerRoleAsync(ServerRole_Name, ServerIds_Csv, ServerRole_Id);
        public static void ServerRoles_DeleteServerRole(int? ServerRole_Id) => Context.Default.ServerRoles_DeleteServerRole(ServerRole_Id);
        public static Task ServerRoles_DeleteServerRoleAsync(int? ServerRole_Id) => Context.Default.ServerRoles_DeleteServerRoleAsync(ServerRole_Id);
        /// <summary>
        /// Unlike most lookups, the id here is optional; calling with no argument forwards null as
        /// ServerRole_Id.
        /// </summary>
        public static Tables.ServerRoles_Extended ServerRoles_GetServerRole(int? ServerRole_Id = default) => Context.Default.ServerRoles_GetServerRole(ServerRole_Id);
        public static Task<Tables.ServerRoles_Extended> ServerRoles_GetServerRoleAsync(int? ServerRole_Id = default) => Context.Default.ServerRoles_GetServerRoleAsync(ServerRole_Id);
        public static IList<Tables.ServerRoles_Extended> ServerRoles_GetServerRoles() => Context.Default.ServerRoles_GetServerRoles().ToList();
        public static Task<IList<Tables.ServerRoles_Extended>> ServerRoles_GetServerRolesAsync() => Context.Default.ServerRoles_GetServerRolesAsync();
        /// <summary>
        /// Both filters default to null and are forwarded in the order Environment_Id,
        /// ServerRole_Id. Since both are int?, swapped positional arguments compile without error,
        /// so named arguments keep them straight.
        /// </summary>
        public static IList<Tables.ServerRolesEnvironments_Merged> ServerRoles_GetServerRolesEnvironments(int? Environment_Id = default, int? ServerRole_Id = default) => Context.Default.ServerRoles_GetServerRolesEnvironments(Environment_Id, ServerRole_Id).ToList();
        public static Task<IList<Tables.ServerRolesEnvironments_Merged>> ServerRoles_GetServerRolesEnvironmentsAsync(int? Environment_Id = default, int? ServerRole_Id = default) => Context.Default.ServerRoles_GetServerRolesEnvironmentsAsync(Environment_Id, ServerRole_Id);
        public static IList<Tables.ServerRoleServers> ServerRoles_GetServerRoleServers(int? ServerRole_Id = default) => Context.Default.ServerRoles_GetServerRoleServers(ServerRole_Id).ToList();
        public static Task<IList<Tables.ServerRoleServers>> ServerRoles_GetServerRoleServersAsync(int? ServerRole_Id = default) => Context.Default.ServerRoles_GetServerRoleServersAsync(ServerRole_Id);
        public static IList<Tables.ServerRoles_Extended> ServerRoles_SearchServerRoles(int? Environment_Id = default) => Context.Default.ServerRoles_SearchServerRoles(Environment_Id).ToList();
        public static Task<IList<Tables.ServerRoles_Extended>> ServerRoles_SearchServerRolesAsync(int? Environment_Id = default) => Context.Default.ServerRoles_SearchServerRolesAsync(Environment_Id);
        /// <summary>
        /// Only Server_Name is required; the seven others default to null. A call with just a name,
        /// such as ("build01"), forwards "build01" followed by seven nulls, and Server_Id is last,
        /// so changing only the id needs a named argument or all six preceding values.
        /// </summary>
        public static int? Servers_CreateOrUpdateServer(string Server_Name, string Agent_Configuration = default, YNIndicator? Active_Indicator = default, YNIndicator? Restricted_Indicator = default, string EnvironmentIds_Csv = default, string ServerRoleIds_Csv = default, YNIndicator? LogServerErrors_Indicator = default, int? Server_Id = default) => Context.Default.Servers_CreateOrUpdateServer(Server_Name, Agent_Configuration, Active_Indicator, Restricted_Indicator, EnvironmentIds_Csv, ServerRoleIds_Csv, LogServerErrors_Indicator, Server_Id);
        public static Task<int?> Servers_CreateOrUpdateServerAsync(string Server_Name, string Agent_Configuration = default, YNIndicator? Active_Indicator = default, YNIndicator? Restricted_Indicator = default, string EnvironmentIds_Csv = default, string ServerRoleIds_Csv = default, YNIndicator? LogServerErrors_Indicator = default, int? Server_Id = default) => Context.Default.Servers_CreateOrUpdateServerAsync(Server_Name, Agent_Configuration, Active_Indicator, Restricted_Indicator, EnvironmentIds_Csv, ServerRoleIds_Csv, LogServerErrors_Indicator, Server_Id);
        public static void Servers_DeleteServer(int? Server_Id) => Context.Default.Servers_DeleteServer(Server_Id);
        public static Task Servers_DeleteServerAsync(int? Server_Id) => Context.Default.Servers_DeleteServerAsync(Server_Id);
        /// <summary>
        /// Server_Id is required positionally but may be null, which is forwarded unchanged.
        /// </summary>
        public static IList<Tables.ServerContainers_Extended> Servers_GetContainers(int? Server_Id) => Context.Default.Servers_GetContainers(Server_Id).ToList();
        public static Task<IList<Tables.ServerContainers_Extended>> Servers_GetContainersAsync(int? Server_Id) => Context.Default.Servers_GetContainersAsync(Server_Id);
        /// <summary>
        /// The digest string is passed through as given; no trimming or case change is done here.
        /// </summary>
        public static IList<Tables.ServerContainers_Extended> Servers_GetContainersByDigest(string Image_Digest) => Context.Default.Servers_GetContainersByDigest(Image_Digest).ToList();
        public static Task<IList<Tables.ServerContainers_Extended>> Servers_GetContainersByDigestAsync(string Image_Digest) => Context.Default.Servers_GetContainersByDigestAsync(Image_Digest);
        /// <summary>
        /// Returns an Outputs.Servers_GetServer object rather than a table row or list, so no
        /// ToList is involved; its shape is defined by that Outputs type.
        /// </summary>
        public static Outputs.Servers_GetServer Servers_GetServer(int? Server_Id) => Context.Default.Servers_GetServer(Server_Id);
        public static Task<Outputs.Servers_GetServer> Servers_GetServerAsync(int? Server_Id) => Context.Default.Servers_GetServerAsync(Server_Id);
        public static Tables.Servers Servers_GetServerByName(string Server_Name) => Context.Default.Servers_GetServerByName(Server_Name);
        public static Task<Tables.Servers> Servers_GetServerByNameAsync(string Server_Name) => Context.Default.Servers_GetServerByNameAsync(Server_Name);
        /// <summary>
        /// LogMessage_Count is optional and defaults to null, which is forwarded as is; any limit
        /// on the number of messages is applied by Context.Default, not by this method.
        /// </summary>
        public static IList<Tables.LogMessages_Extended> Servers_GetServerLogs(int? Server_Id, int? LogMessage_Count = default) => Context.Default.Servers_GetServerLogs(Server_Id, LogMessage_Count).ToList();
        public static Task<IList<Tables.LogMessages_Extended>> Servers_GetServerLogsAsync(int? Server_Id, int? LogMessage_Count = default) => Context.Default.Servers_GetServerLogsAsync(Server_Id, LogMessage_Count);
        /// <summary>
        /// IncludeInactive_Indicator is optional here, unlike the retention policy query above
        /// where the same parameter must be supplied.
        /// </summary>
        public static IList<Tables.Servers> Servers_GetServers(YNIndicator? IncludeInactive_Indicator = default) => Context.Default.Servers_GetServers(IncludeInactive_Indicator).ToList();
        public static Task<IList<Tables.Servers>> Servers_GetServersAsync(YNIndicator? IncludeInactive_Indicator = default) => Context.Default.Servers_GetServersAsync(IncludeInactive_Indicator);
        public static IList<Tables.Servers> Servers_GetServersByRoleName(string ServerRole_Name) => Context.Default.Servers_GetServersByRoleName(ServerRole_Name).ToList();
        public static Task<IList<Tables.Servers>> Servers_GetServersByRoleNameAsync(string ServerRole_Name) => Context.Default.Servers_GetServersByRoleNameAsync(ServerRole_Name);
        /// <summary>
        /// Generic forwarder: the type argument is passed explicitly to Context.Default, so the
        /// IServerContainerEntry constraint is checked at compile time here as well as there. The
        /// sequence is handed over without being enumerated, so a lazy sequence runs only when and
        /// if Context.Default reads it.
        /// </summary>
        public static void Servers_RecordRunningContainers<TServerContainerEntry>(int? Server_Id, IEnumerable<TServerContainerEntry> Containers_Table) where TServerContainerEntry : IServerContainerEntry => Context.Default.Servers_RecordRunningContainers<TServerContainerEntry>(Server_Id, Containers_Table);
        /// <summary>
        /// The async form forwards the same sequence without enumerating it, so the caller must
        /// keep the sequence valid until the returned task finishes.
        /// </summary>
        public static Task Servers_RecordRunningContainersAsync<TServerContainerEntry>(int? Server_Id, IEnumerable<TServerContainerEntry> Containers_Table) where TServerContainerEntry : IServerContainerEntry => Context.Default.Servers_RecordRunningContainersAsync<TServerContainerEntry>(Server_Id, Containers_Table);
        /// <summary>
        /// Both filters default to null, and the result is a single Outputs.Servers_SearchServers
        /// object rather than a list, so there is no ToList step.
        /// </summary>
        public static Outputs.Servers_SearchServers Servers_SearchServers(int? Has_ServerRole_Id = default, int? In_Environment_Id = default) => Context.Default.Servers_SearchServers(Has_ServerRole_Id, In_Environment_Id);
        public static Task<Outputs.Servers_SearchServers> Servers_SearchServersAsync(int? Has_ServerRole_Id = default, int? In_Environment_Id = default) => Context.Default.Servers_SearchServersAsync(Has_ServerRole_Id, In_Environment_Id);
        /// <summary>
        /// Server_Id and ServerStatus_Code are required; the agent version and configuration
        /// default to null. A status-only update forwards (id, code, null, null).
        /// </summary>
        public static void Servers_UpdateServerStatus(int? Server_Id, string ServerStatus_Code, string Agent_Version = default, string ServerInformation_Configuration = default) => Context.Default.Servers_UpdateServerStatus(Server_Id, ServerStatus_Code, Agent_Version, ServerInformation_Configuration);
        public static Task Servers_UpdateServerStatusAsync(int? Server_Id, string ServerStatus_Code, string Agent_Version = default, string ServerInformation_Configuration = default) => Context.Default.Servers_UpdateServerStatusAsync(Server_Id, ServerStatus_Code, Agent_Version, ServerInformation_Configuration);
        public static void TemporaryFiles_DeleteFile(string File_Name) => Context.Default.TemporaryFiles_DeleteFile(File_Name);
        public static Task TemporaryFiles_DeleteFileAsync(string File_Name) => Context.Default.TemporaryFiles_DeleteFileAsync(File_Name);
        /// <summary>
        /// File_Name defaults to null; with a name supplied the result is still a list, possibly
        /// empty.
        /// </summary>
        public static IList<Tables.TemporaryFiles> TemporaryFiles_GetFiles(string File_Name = default) => Context.Default.TemporaryFiles_GetFiles(File_Name).ToList();
        public static Task<IList<Tables.TemporaryFiles>> TemporaryFiles_GetFilesAsync(string File_Name = default) => Context.Default.TemporaryFiles_GetFilesAsync(File_Name);
        /// <summary>
        /// The VarBinaryInput value is passed through unchanged; this method does not read or
        /// buffer its content.
        /// </summary>
        public static void TemporaryFiles_WriteFile(string File_Name, VarBinaryInput Content_Bytes) => Context.Default.TemporaryFiles_WriteFile(File_Name, Content_Bytes);
        public static Task TemporaryFiles_WriteFileAsync(string File_Name, VarBinaryInput Content_Bytes) => Context.Default.TemporaryFiles_WriteFileAsync(File_Name, Content_Bytes);
        public static IList<Tables.UserConfiguration> UserConfiguration_GetUserConfiguration(string User_Name = default) => Context.Default.UserConfiguration_GetUserConfiguration(User_Name).ToList();
        public static Task<IList<Tables.UserConfiguration>> UserConfiguration_GetUserConfigurationAsync(string User_Name = default) => Context.Default.UserConfiguration_GetUserConfigurationAsync(User_Name);
        /// <summary>
        /// Value_Text defaults to null, so a call with only user and key forwards (user, key,
        /// null); what a null value does is decided by Context.Default.
        /// </summary>
        public static void UserConfiguration_SetValue(string User_Name, string Key_Name, string Value_Text = default) => Context.Default.UserConfiguration_SetValue(User_Name, Key_Name, Value_Text);
        public static Task UserConfiguration_SetValueAsync(string User_Name, string Key_Name, string Value_Text = default) => Context.Default.UserConfiguration_SetValueAsync(User_Name, Key_Name, Value_Text);
        /// <summary>
        /// Name and configuration are required; the enabled flag and the id default to null and
        /// come last, so a call with two arguments forwards two nulls after them.
        /// </summary>
        public static int? UserDirectories_CreateOrUpdateDirectory(string UserDirectory_Name, string UserDirectory_Configuration, YNIndicator? Enabled_Indicator = default, int? UserDirectory_Id = default) => Context.Default.UserDirectories_CreateOrUpdateDirectory(UserDirectory_Name, UserDirectory_Configuration, Enabled_Indicator, UserDirectory_Id);
        public static Task<int?> UserDirectories_CreateOrUpdateDirectoryAsync(string UserDirectory_Name, string UserDirectory_Configuration, YNIndicator? Enabled_Indicator = default, int? UserDirectory_Id = default) => Context.Default.UserDirectories_CreateOrUpdateDirectoryAsync(UserDirectory_Name, UserDirectory_Configuration, Enabled_Indicator, UserDirectory_Id);
        public static void UserDirectories_DeleteDirectory(int? UserDirectory_Id) => Context.Default.UserDirectories_DeleteDirectory(UserDirectory_Id);
        public static Task UserDirectories_DeleteDirectoryAsync(int? UserDirectory_Id) => Context.Default.UserDirectories_DeleteDirectoryAsync(UserDirectory_Id);
        public static IList<Tables.UserDirectories> UserDirectories_GetDirectories() => Context.Default.UserDirectories_GetDirectories().ToList();
        public static Task<IList<Tables.UserDirectories>> UserDirectories_GetDirectoriesAsync() => Context.Default.UserDirectories_GetDirectoriesAsync();
        /// <summary>
        /// Both parameters are required even though both are nullable, so the caller must state the
        /// indicator explicitly, null included.
        /// </summary>
        public static void UserDirectories_SetEnabled(int? UserDirectory_Id, YNIndicator? Enabled_Indicator) => Context.Default.UserDirectories_SetEnabled(UserDirectory_Id, Enabled_Indicator);
        public static Task UserDirectories_SetEnabledAsync(int? UserDirectory_Id, YNIndicator? Enabled_Indicator) => Context.Default.UserDirectories_SetEnabledAsync(UserDirectory_Id, Enabled_Indicator);
        public static void Users_CreateGroup(string Group_Name) => Context.Default.Users_CreateGroup(Group_Name);
        public static Task Users_CreateGroupAsync(string Group_Name) => Context.Default.Users_CreateGroupAsync(Group_Name);
        /// <summary>
        /// All four values are required, and Groups_Xml is forwarded as a plain string; nothing
        /// here parses or checks the XML.
        /// </summary>
        public static void Users_CreateOrUpdateUser(string User_Name, string Display_Name, string Email_Address, string Groups_Xml) => Context.Default.Users_CreateOrUpdateUser(User_Name, Display_Name, Email_Address, Groups_Xml);
        public static Task Users_CreateOrUpdateUserAsync(string User_Name, string Display_Name, string Email_Address, string Groups_Xml) => Context.Default.Users_CreateOrUpdateUserAsync(User_Name, Display_Name, Email_Address, Groups_Xml);
        public static void Users_DeleteGroup(string Group_Name) => Context.Default.Users_DeleteGroup(Group_Name);
        public static Task Users_DeleteGroupAsync(string Group_Name) => Context.Default.Users_DeleteGroupAsync(Group_Name);
        public static void Users_DeleteUser(string User_Name) => Context.Default.Users_DeleteUser(User_Name);
        public static Task Users_DeleteUserAsync(string User_Name) => Context.Default.Users_DeleteUserAsync(User_Name);
        /// <summary>
        /// Takes no filter and copies every row Context returns into a new list.
        /// </summary>
        public static IList<Tables.Groups> Users_GetGroups() => Context.Default.Users_GetGroups().ToList();
        public static Task<IList<Tables.Groups>> Users_GetGroupsAsync() => Context.Default.Users_GetGroupsAsync();
        /// <summary>
        /// User_Name defaults to null, which is forwarded unchanged to Context.Default.
        /// </summary>
        public static IList<Tables.UserGroups> Users_GetUserGroups(string User_Name = default) => Context.Default.Users_GetUserGroups(User_Name).ToList();
        public static Task<IList<Tables.UserGroups>> Users_GetUserGroupsAsync(string User_Name = default) => Context.Default.Users_GetUserGroupsAsync(User_Name);
        /// <summary>
        /// User_Name is optional, so even a lookup by name returns a list; callers read the row
        /// from the list, and an empty list is possible.
        /// </summary>
        public static IList<Tables.Users> Users_GetUsers(string User_Name = default) => Context.Default.Users_GetUsers(User_Name).ToList();
        public static Task<IList<Tables.Users>> Users_GetUsersAsync(string User_Name = default) => Context.Default.Users_GetUsersAsync(User_Name);
    }
}
