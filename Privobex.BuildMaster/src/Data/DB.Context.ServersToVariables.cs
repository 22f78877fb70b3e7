/*
 * Exposes database stored procedures for servers, temporary files, user configuration, user
 * directories, users and groups, and variables as typed methods on the shared database context,
 * mostly as synchronous and asynchronous pairs. Every method builds its argument set with the
 * same-named ArgFactory method and hands it, with the procedure name as a string, to a base-class
 * helper chosen by the shape of the result. ExecuteNonQuery is used when nothing comes back,
 * ExecuteScalar for one value, ExecuteRow for one row, EnumerateTable or ExecuteTableAsync for
 * rows, and Execute with ResultSetThenOutputArgs when several result sets arrive. No fields are
 * kept here, so each call builds fresh arguments and stands alone.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Privobex.Data;

#nullable enable

namespace Privobex.BuildMaster.Data
{
    public static partial class DB
    {
        public sealed partial class Context : BuildMasterDatabaseContext
        {

            // TEMPLATED PROCEDURE(Servers_CreateOrUpdateServer)
            public System.Threading.Tasks.Task<int?> Servers_CreateOrUpdateServerAsync(
				string Server_Name, string Agent_Configuration = null, Privobex.Data.YNIndicator? Active_Indicator = null, Privobex.Data.YNIndicator? Restricted_Indicator = null, string EnvironmentIds_Csv = null, string ServerRoleIds_Csv = null, Privobex.Data.YNIndicator? LogServerErrors_Indicator = null, int? Server_Id = null)
            {
                // Only an asynchronous form is declared for this procedure. outputIndices: 7
                // counts from zero over the eight values given to ArgFactory: Server_Name is 0,
                // Agent_Configuration is 1, and so on up to Server_Id at 7, so it marks the
                // Server_Id slot as the output position. Adding or reordering parameters means
                // this number must be changed with them. Server_Id defaults to null, so a caller
                // can omit it.
                return this.ExecuteScalarAsync<int?>("Servers_CreateOrUpdateServer",
                    ArgFactory.Servers_CreateOrUpdateServer(Server_Name, Agent_Configuration, Active_Indicator, Restricted_Indicator, EnvironmentIds_Csv, ServerRoleIds_Csv, LogServerErrors_Indicator, Server_Id),
					outputIndices: 7
				);
            }

            // TEMPLATED PROCEDURE(Servers_DeleteServer)
            public void Servers_DeleteServer(int? Server_Id)
            {
                // Declared void, so the caller gets no count or flag back from this method, only
                // completion or an exception from the helper.
                this.ExecuteNonQuery("Servers_DeleteServer",
                    ArgFactory.Servers_DeleteServer(Server_Id)
                );
            }
            /// <summary>
            /// Not marked async, so the helper's task is returned directly. An exception thrown
            /// while ArgFactory builds the arguments is therefore raised at the call itself, not
            /// stored in the returned task.
            /// </summary>
            public System.Threading.Tasks.Task Servers_DeleteServerAsync(int? Server_Id)
            {
                return this.ExecuteNonQueryAsync("Servers_DeleteServer",
                    ArgFactory.Servers_DeleteServer(Server_Id)
                );
            }

            // TEMPLATED PROCEDURE(Servers_GetContainers)
            public IEnumerable<Tables.ServerContainers_Extended> Servers_GetContainers(int? Server_Id)
            {
                // The synchronous row read is typed as IEnumerable through EnumerateTable, while
                // the async twin returns an IList. Code that enumerates this result more than once
                // should not assume it has list behaviour.
                return this.EnumerateTable<Tables.ServerContainers_Extended>("Servers_GetContainers",
                    ArgFactory.Servers_GetContainers(Server_Id)
                );
            }
            /// <summary>
            /// The IList type means the rows are already collected into a list when the task
            /// completes, which differs from the IEnumerable of the synchronous form.
            /// </summary>
            public System.Threading.Tasks.Task<IList<Tables.ServerContainers_Extended>> Servers_GetContainersAsync(int? Server_Id)
            {
                return this.ExecuteTableAsync<Tables.ServerContainers_Extended>("Servers_GetContainers",
                    ArgFactory.Servers_GetContainers(Server_Id)
                );
            }

            // TEMPLATED PROCEDURE(Servers_GetContainersByDigest)
            public IEnumerable<Tables.ServerContainers_Extended> Servers_GetContainersByDigest(string Image_Digest)
            {
                // Yields the same ServerContainers_Extended row type as Servers_GetContainers, so
                // callers can handle results by server id and by image digest with one code path.
                // Image_Digest is passed through unchanged.
                return this.EnumerateTable<Tables.ServerContainers_Extended>("Servers_GetContainersByDigest",
                    ArgFactory.Servers_GetContainersByDigest(Image_Digest)
                );
            }
            /// <summary>
            /// Async counterpart returning the collected list; the digest string reaches ArgFactory
            /// before the task starts.
            /// </summary>
            public System.Threading.Tasks.Task<IList<Tables.ServerContainers_Extended>> Servers_GetContainersByDigestAsync(string Image_Digest)
            {
                return this.ExecuteTableAsync<Tables.ServerContainers_Extended>("Servers_GetContainersByDigest",
                    ArgFactory.Servers_GetContainersByDigest(Image_Digest)
                );
            }

            // TEMPLATED PROCEDURE(Servers_GetServer)
            public Outputs.Servers_GetServer Servers_GetServer(int? Server_Id)
            {
                // The arguments are kept in a local, not built inline, because the same object is
                // handed both to Execute and, after the reads, to CopyOutputValues.
                var outArgs = ArgFactory.Servers_GetServer(Server_Id);

                // ResultSetThenOutputArgs tells Execute that result sets come before output
                // arguments. The using block disposes the reader when it exits, including when a
                // read throws.
                using (var outReader = this.Execute("Servers_GetServer", outArgs, DatabaseCommandReturnType.ResultSetThenOutputArgs))
                {
                    // All three reads run on the same reader with a different row type, so the
                    // order of these lines fixes which result set maps to which type: first
                    // Servers, then Environments_Extended, then ServerRoles_Extended. Swapping two
                    // lines would map rows onto the wrong type.
                    var servers = ReadAndAdvance<Tables.Servers>(outReader);
                    var environments = ReadAndAdvance<Tables.Environments_Extended>(outReader);
                    var serverRoles = ReadAndAdvance<Tables.ServerRoles_Extended>(outReader);
                    // Runs only after all three result sets are read, matching the
                    // result-sets-then-output-arguments order requested from Execute.
                    outReader.CopyOutputValues(outArgs);
                    return new Outputs.Servers_GetServer
                    {
                        Servers = servers,
                        Environments_Extended = environments,
                        ServerRoles_Extended = serverRoles
                    };
                }
            }
            /// <summary>
            /// Mirrors the synchronous method step for step. It is async because it awaits several
            /// calls and then builds the result object, rather than returning one helper task.
            /// </summary>
            public async System.Threading.Tasks.Task<Outputs.Servers_GetServer> Servers_GetServerAsync(int? Server_Id)
            {
                var outArgs = ArgFactory.Servers_GetServer(Server_Id);

                // ConfigureAwait(false) on this await and the reads below lets continuations run
                // without returning to the caller's synchronization context. The using still
                // covers every await, so the reader is disposed if a later read fails.
                using (var outReader = await this.ExecuteAsync("Servers_GetServer", outArgs, DatabaseCommandReturnType.ResultSetThenOutputArgs).ConfigureAwait(false))
                {
                    // The same ordering rule as the synchronous path applies here. Each read is
                    // awaited before the next starts, so the three result sets are taken strictly
                    // one after another.
                    var servers = await ReadAndAdvanceAsync<Tables.Servers>(outReader).ConfigureAwait(false);
                    var environments = await ReadAndAdvanceAsync<Tables.Environments_Extended>(outReader).ConfigureAwait(false);
                    var serverRoles = await ReadAndAdvanceAsync<Tables.ServerRoles_Extended>(outReader).ConfigureAwait(false);
                    // Stays synchronous even on the async path and comes after the last awaited
                    // read, keeping output values behind the result sets.
                    outReader.CopyOutputValues(outArgs);
                    return new Outputs.Servers_GetServer
                    {
                        Servers = servers,
                        Environments_Extended = environments,
                        ServerRoles_Extended = serverRoles
                    };
                }
            }

            // TEMPLATED PROCEDURE(Servers_GetServerByName)
            public Tables.Servers Servers_GetServerByName(string Server_Name)
            {
                // Returns one Servers row through ExecuteRow rather than a sequence, so a name is
                // treated as selecting a single server.
                return this.ExecuteRow<Tables.Servers>("Servers_GetServerByName",
                    ArgFactory.Servers_GetServerByName(Server_Name)
                );
            }
            /// <summary>
            /// Async single-row form; the task's result is the same Servers row type.
            /// </summary>
            public System.Threading.Tasks.Task<Tables.Servers> Servers_GetServerByNameAsync(string Server_Name)
            {
                return this.ExecuteRowAsync<Tables.Servers>("Servers_GetServerByName",
                    ArgFactory.Servers_GetServerByName(Server_Name)
                );
            }

            // TEMPLATED PROCEDURE(Servers_GetServerLogs)
            public IEnumerable<Tables.LogMessages_Extended> Servers_GetServerLogs(int? Server_Id, int? LogMessage_Count = null)
            {
                // LogMessage_Count defaults to null and is forwarded as is. Omitting it leaves any
                // limit on the number of rows to the procedure.
                return this.EnumerateTable<Tables.LogMessages_Extended>("Servers_GetServerLogs",
                    ArgFactory.Servers_GetServerLogs(Server_Id, LogMessage_Count)
                );
            }
            /// <summary>
            /// Same two arguments in the same order as the synchronous form; only the return shape
            /// differs.
            /// </summary>
            public System.Threading.Tasks.Task<IList<Tables.LogMessages_Extended>> Servers_GetServerLogsAsync(int? Server_Id, int? LogMessage_Count = null)
            {
                return this.ExecuteTableAsync<Tables.LogMessages_Extended>("Servers_GetServerLogs",
                    ArgFactory.Servers_GetServerLogs(Server_Id, LogMessage_Count)
                );
            }

            // TEMPLATED PROCEDURE(Servers_GetServers)
            public IEnumerable<Tables.Servers> Servers_GetServers(Privobex.Data.YNIndicator? IncludeInactive_Indicator = null)
            {
                // IncludeInactive_Indicator is a nullable YNIndicator with a null default, so a
                // plain call sends null rather than an explicit yes or no.
                return this.EnumerateTable<Tables.Servers>("Servers_GetServers",
                    ArgFactory.Servers_GetServers(IncludeInactive_Indicator)
                );
            }
            /// <summary>
            /// Async list form of the server listing with the same optional indicator.
            /// </summary>
            public System.Threading.Tasks.Task<IList<Tables.Servers>> Servers_GetServersAsync(Privobex.Data.YNIndicator? IncludeInactive_Indicator = null)
            {
                return this.ExecuteTableAsync<Tables.Servers>("Servers_GetServers",
                    ArgFactory.Servers_GetServers(IncludeInactive_Indicator)
                );
            }

            // TEMPLATED PROCEDURE(Servers_GetServersByRoleName)
            public IEnumerable<Tables.Servers> Servers_GetServersByRoleName(string ServerRole_Name)
            {
                // Filters by role name as a string, whereas Servers_SearchServers filters by role
                // id.
                return this.EnumerateTable<Tables.Servers>("Servers_GetServersByRoleName",
                    ArgFactory.Servers_GetServersByRoleName(ServerRole_Name)
                );
            }
            /// <summary>
            /// Async list form of the role-name lookup.
            /// </summary>
            public System.Threading.Tasks.Task<IList<Tables.Servers>> Servers_GetServersByRoleNameAsync(string ServerRole_Name)
            {
                return this.ExecuteTableAsync<Tables.Servers>("Servers_GetServersByRoleName",
                    ArgFactory.Servers_GetServersByRoleName(ServerRole_Name)
                );
            }

            // TEMPLATED PROCEDURE(Servers_RecordRunningContainers)
            public void Servers_RecordRunningContainers<TServerContainerEntry>(int? Server_Id, IEnumerable<TServerContainerEntry> Containers_Table) where TServerContainerEntry : TableTypes.IServerContainerEntry
            {
                // Generic over TServerContainerEntry instead of taking IEnumerable of the
                // interface. IEnumerable covariance does not apply to value types, so this lets
                // callers pass sequences of structs or concrete classes without converting them.
                // The sequence goes to ArgFactory with the server id.
                this.ExecuteNonQuery("Servers_RecordRunningContainers",
                    ArgFactory.Servers_RecordRunningContainers(Server_Id, Containers_Table)
                );
            }
            /// <summary>
            /// The container sequence is handed to ArgFactory when this method runs, before the
            /// returned task completes.
            /// </summary>
            public System.Threading.Tasks.Task Servers_RecordRunningContainersAsync<TServerContainerEntry>(int? Server_Id, IEnumerable<TServerContainerEntry> Containers_Table) where TServerContainerEntry : TableTypes.IServerContainerEntry
            {
                return this.ExecuteNonQueryAsync("Servers_RecordRunningContainers",
                    ArgFactory.Servers_RecordRunningContainers(Server_Id, Containers_Table)
                );
            }

            // TEMPLATED PROCEDURE(Servers_SearchServers)
            public Outputs.Servers_SearchServers Servers_SearchServers(int? Has_ServerRole_Id = null, int? In_Environment_Id = null)
            {
                // Both filters default to null, so a call with no arguments sends two nulls.
                // Unlike the single-table reads, this procedure returns three result sets.
                var outArgs = ArgFactory.Servers_SearchServers(Has_ServerRole_Id, In_Environment_Id);

                // Uses the same result-sets-then-output-arguments pattern as Servers_GetServer.
                // The reader is disposed when the block exits.
                using (var outReader = this.Execute("Servers_SearchServers", outArgs, DatabaseCommandReturnType.ResultSetThenOutputArgs))
                {
                    // Read order fixes the mapping: first Servers, then ServerRoleServers, then
                    // EnvironmentServers_Extended. A change to the procedure's result-set order
                    // must be matched here.
                    var servers = ReadAndAdvance<Tables.Servers>(outReader);
                    var serverRoleServers = ReadAndAdvance<Tables.ServerRoleServers>(outReader);
                    var environmentServers = ReadAndAdvance<Tables.EnvironmentServers_Extended>(outReader);
                    // Called only after the third result set, in line with
                    // ResultSetThenOutputArgs.
                    outReader.CopyOutputValues(outArgs);
                    return new Outputs.Servers_SearchServers
                    {
                        Servers = servers,
                        ServerRoleServers = serverRoleServers,
                        EnvironmentServers_Extended = environmentServers
                    };
                }
            }
            /// <summary>
            /// Async mirror of the search. The same filter defaults apply, and the same three
            /// result sets are read in the same order.
            /// </summary>
            public async System.Threading.Tasks.Task<Outputs.Servers_SearchServers> Servers_SearchServersAsync(int? Has_ServerRole_Id = null, int? In_Environment_Id = null)
            {
                var outArgs = ArgFactory.Servers_SearchServers(Has_ServerRole_Id, In_Environment_Id);

                // As in Servers_GetServerAsync, ConfigureAwait(false) is used throughout, and the
                // using spans every awaited read.
                using (var outReader = await this.ExecuteAsync("Servers_SearchServers", outArgs, DatabaseCommandReturnType.ResultSetThenOutputArgs).ConfigureAwait(false))
                {
                    // The awaited reads must keep the synchronous method's order so both paths map
                    // result sets to the same types.
                    var servers = await ReadAndAdvanceAsync<Tables.Servers>(outReader).ConfigureAwait(false);
                    var serverRoleServers = await ReadAndAdvanceAsync<Tables.ServerRoleServers>(outReader).ConfigureAwait(false);
                    var environmentServers = await ReadAndAdvanceAsync<Tables.EnvironmentServers_Extended>(outReader).ConfigureAwait(false);
                    outReader.CopyOutputValues(outArgs);
                    return new Outputs.Servers_SearchServers
                    {
                        Servers = servers,
                        ServerRoleServers = serverRoleServers,
                        EnvironmentServers_Extended = environmentServers
                    };
                }
            }

            // TEMPLATED PROCEDURE(Servers_UpdateServerStatus)
            public void Servers_UpdateServerStatus(int? Server_Id, string ServerStatus_Code, string Agent_Version = null, string ServerInformation_Configuration = null)
            {
                // ServerStatus_Code is required, while Agent_Version and
                // ServerInformation_Configuration default to null and are forwarded as null when
                // omitted.
                this.ExecuteNonQuery("Servers_UpdateServerStatus",
                    ArgFactory.Servers_UpdateServerStatus(Server_Id, ServerStatus_Code, Agent_Version, ServerInformation_Configuration)
                );
            }
            /// <summary>
            /// Async form with the same required and optional arguments in the same order.
            /// </summary>
            public System.Threading.Tasks.Task Servers_UpdateServerStatusAsync(int? Server_Id, string ServerStatus_Code, string Agent_Version = null, string ServerInformation_Configuration = null)
            {
                return this.ExecuteNonQueryAsync("Servers_UpdateServerStatus",
                    ArgFactory.Servers_UpdateServerStatus(Server_Id, ServerStatus_Code, Agent_Version, ServerInformation_Configuration)
                );
            }

            // TEMPLATED PROCEDURE(TemporaryFiles_DeleteFile)
            public void TemporaryFiles_DeleteFile(string File_Name)
            {
                // Identifies the file only by File_Name; no id is involved.
                this.ExecuteNonQuery("TemporaryFiles_DeleteFile",
                    ArgFactory.TemporaryFiles_DeleteFile(File_Name)
                );
            }
            public System.Threading.Tasks.Task TemporaryFiles_DeleteFileAsync(string File_Name)
            {
                return this.ExecuteNonQueryAsync("TemporaryFiles_DeleteFile",
                    ArgFactory.TemporaryFiles_DeleteFile(File_Name)
                );
            }

            // TEMPLATED PROCEDURE(TemporaryFiles_GetFiles)
            public IEnumerable<Tables.TemporaryFiles> TemporaryFiles_GetFiles(string File_Name = null)
            {
                // File_Name defaults to null and is forwarded as null, so the same procedure
                // serves both the filtered and the unfiltered call.
                return this.EnumerateTable<Tables.TemporaryFiles>("TemporaryFiles_GetFiles",
                    ArgFactory.TemporaryFiles_GetFiles(File_Name)
                );
            }
            public System.Threading.Tasks.Task<IList<Tables.TemporaryFiles>> TemporaryFiles_GetFilesAsync(string File_Name = null)
            {
                return this.ExecuteTableAsync<Tables.TemporaryFiles>("TemporaryFiles_GetFiles",
                    ArgFactory.TemporaryFiles_GetFiles(File_Name)
                );
            }

            // TEMPLATED PROCEDURE(TemporaryFiles_WriteFile)
            public void TemporaryFiles_WriteFile(string File_Name, Privobex.Data.VarBinaryInput Content_Bytes)
            {
                // Content is passed as a VarBinaryInput, the same type the variable procedures use
                // for values, and this method forwards it unchanged.
                this.ExecuteNonQuery("TemporaryFiles_WriteFile",
                    ArgFactory.TemporaryFiles_WriteFile(File_Name, Content_Bytes)
                );
            }
            public System.Threading.Tasks.Task TemporaryFiles_WriteFileAsync(string File_Name, Privobex.Data.VarBinaryInput Content_Bytes)
            {
                return this.ExecuteNonQueryAsync("TemporaryFiles_WriteFile",
                    ArgFactory.TemporaryFiles_WriteFile(File_Name, Content_Bytes)
                );
            }

            // TEMPLATED PROCEDURE(UserConfiguration_GetUserConfiguration)
            public IEnumerable<Tables.UserConfiguration> UserConfiguration_GetUserConfiguration(string User_Name = null)
            {
                // User_Name is optional and defaults to null, which is forwarded as is.
                return this.EnumerateTable<Tables.UserConfiguration>("UserConfiguration_GetUserConfiguration",
                    ArgFactory.UserConfiguration_GetUserConfiguration(User_Name)
                );
            }
            public System.Threading.Tasks.Task<IList<Tables.UserConfiguration>> UserConfiguration_GetUserConfigurationAsync(string User_Name = null)
            {
                return this.ExecuteTableAsync<Tables.UserConfiguration>("UserConfiguration_GetUserConfiguration",
                    ArgFactory.UserConfiguration_GetUserConfiguration(User_Name)
                );
            }

            // TEMPLATED PROCEDURE(UserConfiguration_SetValue)
            public void UserConfiguration_SetValue(string User_Name, string Key_Name, string Value_Text = null)
            {
                // Value_Text defaults to null, so a call with only user and key sends a null
                // value.
                this.ExecuteNonQuery("UserConfiguration_SetValue",
                    ArgFactory.UserConfiguration_SetValue(User_Name, Key_Name, Value_Text)
                );
            }
            public System.Threading.Tasks.Task UserConfiguration_SetValueAsync(string User_Name, string Key_Name, string Value_Text = null)
            {
                return this.ExecuteNonQueryAsync("UserConfiguration_SetValue",
                    ArgFactory.UserConfiguration_SetValue(User_Name, Key_Name, Value_Text)
                );
            }

            // TEMPLATED PROCEDURE(UserDirectories_CreateOrUpdateDirectory)
            public int? UserDirectories_CreateOrUpdateDirectory(string UserDirectory_Name, string UserDirectory_Configuration, Privobex.Data.YNIndicator? Enabled_Indicator = null, int? UserDirectory_Id = null)
            {
                // outputIndices: 3 counts from zero over the four values given to ArgFactory.
                // UserDirectory_Name is 0, UserDirectory_Configuration is 1, Enabled_Indicator is
                // 2 and UserDirectory_Id is 3, so the id slot is marked as the output. The async
                // form below uses the same index and must be kept in step.
                return this.ExecuteScalar<int?>("UserDirectories_CreateOrUpdateDirectory",
                    ArgFactory.UserDirectories_CreateOrUpdateDirectory(UserDirectory_Name, UserDirectory_Configuration, Enabled_Indicator, UserDirectory_Id),
					outputIndices: 3
				);
            }
            /// <summary>
            /// Same arguments and the same outputIndices: 3 as the synchronous form; the id slot
            /// stays at position 3.
            /// </summary>
            public System.Threading.Tasks.Task<int?> UserDirectories_CreateOrUpdateDirectoryAsync(string UserDirectory_Name, string UserDirectory_Configuration, Privobex.Data.YNIndicator? Enabled_Indicator = null, int? UserDirectory_Id = null)
            {
                return this.ExecuteScalarAsync<int?>("UserDirectories_CreateOrUpdateDirectory",
                    ArgFactory.UserDirectories_CreateOrUpdateDirectory(UserDirectory_Name, UserDirectory_Configuration, Enabled_Indicator, UserDirectory_Id),
					outputIndices: 3
				);
            }

            // TEMPLATED PROCEDURE(UserDirectories_DeleteDirectory)
            public void UserDirectories_DeleteDirectory(int? UserDirectory_Id)
            {
                // Deletes by UserDirectory_Id alone, a nullable int forwarded as given.
                this.ExecuteNonQuery("UserDirectories_DeleteDirectory",
                    ArgFactory.UserDirectories_DeleteDirectory(UserDirectory_Id)
                );
            }
            public System.Threading.Tasks.Task UserDirectories_DeleteDirectoryAsync(int? UserDirectory_Id)
            {
                return this.ExecuteNonQueryAsync("UserDirectories_DeleteDirectory",
                    ArgFactory.UserDirectories_DeleteDirectory(UserDirectory_Id)
                );
            }

            // TEMPLATED PROCEDURE(UserDirectories_GetDirectories)
            public IEnumerable<Tables.UserDirectories> UserDirectories_GetDirectories()
            {
                // Takes no parameters, but it still calls ArgFactory so every procedure goes
                // through the same argument-building path.
                return this.EnumerateTable<Tables.UserDirectories>("UserDirectories_GetDirectories",
                    ArgFactory.UserDirectories_GetDirectories()
                );
            }
            public System.Threading.Tasks.Task<IList<Tables.UserDirectories>> UserDirectories_GetDirectoriesAsync()
            {
                return this.ExecuteTableAsync<Tables.UserDirectories>("UserDirectories_GetDirectories",
                    ArgFactory.UserDirectories_GetDirectories()
                );
            }

            // TEMPLATED PROCEDURE(UserDirectories_SetEnabled)
            public void UserDirectories_SetEnabled(int? UserDirectory_Id, Privobex.Data.YNIndicator? Enabled_Indicator)
            {
                // Enabled_Indicator has no default here, unlike in
                // UserDirectories_CreateOrUpdateDirectory, so callers must pass it, even if only
                // as null.
                this.ExecuteNonQuery("UserDirectories_SetEnabled",
                    ArgFactory.UserDirectories_SetEnabled(UserDirectory_Id, Enabled_Indicator)
                );
            }
            public System.Threading.Tasks.Task UserDirectories_SetEnabledAsync(int? UserDirectory_Id, Privobex.Data.YNIndicator? Enabled_Indicator)
            {
                return this.ExecuteNonQueryAsync("UserDirectories_SetEnabled",
                    ArgFactory.UserDirectories_SetEnabled(UserDirectory_Id, Enabled_Indicator)
                );
            }

            // TEMPLATED PROCEDURE(Users_CreateGroup)
            public void Users_CreateGroup(string Group_Name)
            {
                // Groups are addressed by name throughout these methods; no group id appears.
                this.ExecuteNonQuery("Users_CreateGroup",
                    ArgFactory.Users_CreateGroup(Group_Name)
                );
            }
            public System.Threading.Tasks.Task Users_CreateGroupAsync(string Group_Name)
            {
                return this.ExecuteNonQueryAsync("Users_CreateGroup",
                    ArgFactory.Users_CreateGroup(Group_Name)
                );
            }

            // TEMPLATED PROCEDURE(Users_CreateOrUpdateUser)
            public void Users_CreateOrUpdateUser(string User_Name, string Display_Name, string Email_Address, string Groups_Xml)
            {
                // Groups_Xml is an XML string that the caller builds and that is forwarded
                // unchanged. All four strings are required parameters.
                this.ExecuteNonQuery("Users_CreateOrUpdateUser",
                    ArgFactory.Users_CreateOrUpdateUser(User_Name, Display_Name, Email_Address, Groups_Xml)
                );
            }
            public System.Threading.Tasks.Task Users_CreateOrUpdateUserAsync(string User_Name, string Display_Name, string Email_Address, string Groups_Xml)
            {
                return this.ExecuteNonQueryAsync("Users_CreateOrUpdateUser",
                    ArgFactory.Users_CreateOrUpdateUser(User_Name, Display_Name, Email_Address, Groups_Xml)
                );
            }

            // TEMPLATED PROCEDURE(Users_DeleteGroup)
            public void Users_DeleteGroup(string Group_Name)
            {
                // Removes a group by name only, the same key used by Users_CreateGroup.
                this.ExecuteNonQuery("Users_DeleteGroup",
                    ArgFactory.Users_DeleteGroup(Group_Name)
                );
            }
            public System.Threading.Tasks.Task Users_DeleteGroupAsync(string Group_Name)
            {
                return this.ExecuteNonQueryAsync("Users_DeleteGroup",
                    ArgFactory.Users_DeleteGroup(Group_Name)
                );
            }

            // TEMPLATED PROCEDURE(Users_DeleteUser)
            public void Users_DeleteUser(string User_Name)
            {
                // Users are addressed by User_Name here and in the other Users methods.
                this.ExecuteNonQuery("Users_DeleteUser",
                    ArgFactory.Users_DeleteUser(User_Name)
                );
            }
            public System.Threading.Tasks.Task Users_DeleteUserAsync(string User_Name)
            {
                return this.ExecuteNonQueryAsync("Users_DeleteUser",
                    ArgFactory.Users_DeleteUser(User_Name)
                );
            }

            // TEMPLATED PROCEDURE(Users_GetGroups)
            public IEnumerable<Tables.Groups> Users_GetGroups()
            {
                // Takes no parameters and returns the Groups rows.
                return this.EnumerateTable<Tables.Groups>("Users_GetGroups",
                    ArgFactory.Users_GetGroups()
                );
            }
            public System.Threading.Tasks.Task<IList<Tables.Groups>> Users_GetGroupsAsync()
            {
                return this.ExecuteTableAsync<Tables.Groups>("Users_GetGroups",
                    ArgFactory.Users_GetGroups()
                );
            }

            // TEMPLATED PROCEDURE(Users_GetUserGroups)
            public IEnumerable<Tables.UserGroups> Users_GetUserGroups(string User_Name = null)
            {
                // User_Name defaults to null and is forwarded as null when omitted.
                return this.EnumerateTable<Tables.UserGroups>("Users_GetUserGroups",
                    ArgFactory.Users_GetUserGroups(User_Name)
                );
            }
            public System.Threading.Tasks.Task<IList<Tables.UserGroups>> Users_GetUserGroupsAsync(string User_Name = null)
            {
                return this.ExecuteTableAsync<Tables.UserGroups>("Users_GetUserGroups",
                    ArgFactory.Users_GetUserGroups(User_Name)
                );
            }

            // TEMPLATED PROCEDURE(Users_GetUsers)
            public IEnumerable<Tables.Users> Users_GetUsers(string User_Name = null)
            {
                // User_Name is optional; the call sends null when no name is given.
                return this.EnumerateTable<Tables.Users>("Users_GetUsers",
                    ArgFactory.Users_GetUsers(User_Name)
                );
            }
            public System.Threading.Tasks.Task<IList<Tables.Users>> Users_GetUsersAsync(string User_Name = null)
            {
                return this.ExecuteTableAsync<Tables.Users>("Users_GetUsers",
                    ArgFactory.Users_GetUsers(User_Name)
                );
            }

            // TEMPLATED PROCEDURE(Users_GetUsersInGroup)
            public IEnumerable<Tables.Users> Users_GetUsersInGroup(string Group_Name)
            {
                // Returns the same Users row type as Users_GetUsers, so callers can handle both
                // results alike. Group_Name is required.
                return this.EnumerateTable<Tables.Users>("Users_GetUsersInGroup",
                    ArgFactory.Users_GetUsersInGroup(Group_Name)
                );
            }
            public System.Threading.Tasks.Task<IList<Tables.Users>> Users_GetUsersInGroupAsync(string Group_Name)
            {
                return this.ExecuteTableAsync<Tables.Users>("Users_GetUsersInGroup",
                    ArgFactory.Users_GetUsersInGroup(Group_Name)
                );
            }

            // TEMPLATED PROCEDURE(Users_SetPassword)
            public void Users_SetPassword(string User_Name, byte[] Password_Bytes, byte[] Salt_Bytes)
            {
                // The password and salt travel as two separate byte arrays. This method does no
                // processing on them and passes both to ArgFactory as given.
                this.ExecuteNonQuery("Users_SetPassword",
                    ArgFactory.Users_SetPassword(User_Name, Password_Bytes, Salt_Bytes)
                );
            }
            public System.Threading.Tasks.Task Users_SetPasswordAsync(string User_Name, byte[] Password_Bytes, byte[] Salt_Bytes)
            {
                return this.ExecuteNonQueryAsync("Users_SetPassword",
                    ArgFactory.Users_SetPassword(User_Name, Password_Bytes, Salt_Bytes)
                );
            }

            // TEMPLATED PROCEDURE(Variables_CreateDeploymentVariable)
            public void Variables_CreateDeploymentVariable(int? Execution_Id, string Variable_Name, string ValueType_Code, Privobex.Data.VarBinaryInput Variable_Value, Privobex.Data.YNIndicator? Sensitive_Indicator, Privobex.Data.YNIndicator? EvaluateVariables_Indicator)
            {
                // Keyed on Execution_Id. Sensitive_Indicator and EvaluateVariables_Indicator have
                // no defaults here, so every caller passes them explicitly.
                this.ExecuteNonQuery("Variables_CreateDeploymentVariable",
                    ArgFactory.Variables_CreateDeploymentVariable(Execution_Id, Variable_Name, ValueType_Code, Variable_Value, Sensitive_Indicator, EvaluateVariables_Indicator)
                );
            }
            public System.Threading.Tasks.Task Variables_CreateDeploymentVariableAsync(int? Execution_Id, string Variable_Name, string ValueType_Code, Privobex.Data.VarBinaryInput Variable_Value, Privobex.Data.YNIndicator? Sensitive_Indicator, Privobex.Data.YNIndicator? EvaluateVariables_Indicator)
            {
                return this.ExecuteNonQueryAsync("Variables_CreateDeploymentVariable",
                    ArgFactory.Variables_CreateDeploymentVariable(Execution_Id, Variable_Name, ValueType_Code, Variable_Value, Sensitive_Indicator, EvaluateVariables_Indicator)
                );
            }

            // TEMPLATED PROCEDURE(Variables_CreateOrUpdateBuildVariable)
            public void Variables_CreateOrUpdateBuildVariable(int? Build_Id, string Variable_Name, string ValueType_Code, Privobex.Data.VarBinaryInput Variable_Value, Privobex.Data.YNIndicator? Sensitive_Indicator, Privobex.Data.YNIndicator? EvaluateVariables_Indicator)
            {
                // Same value arguments as the deployment variant, but keyed on Build_Id.
                this.ExecuteNonQuery("Variables_CreateOrUpdateBuildVariable",
                    ArgFactory.Variables_CreateOrUpdateBuildVariable(Build_Id, Variable_Name, ValueType_Code, Variable_Value, Sensitive_Indicator, EvaluateVariables_Indicator)
                );
            }
            public System.Threading.Tasks.Task Variables_CreateOrUpdateBuildVariableAsync(int? Build_Id, string Variable_Name, string ValueType_Code, Privobex.Data.VarBinaryInput Variable_Value, Privobex.Data.YNIndicator? Sensitive_Indicator, Privobex.Data.YNIndicator? EvaluateVariables_Indicator)
            {
                return this.ExecuteNonQueryAsync("Variables_CreateOrUpdateBuildVariable",
                    ArgFactory.Variables_CreateOrUpdateBuildVariable(Build_Id, Variable_Name, ValueType_Code, Variable_Value, Sensitive_Indicator, EvaluateVariables_Indicator)
                );
            }

            // TEMPLATED PROCEDURE(Variables_CreateOrUpdateReleaseVariable)
            public void Variables_CreateOrUpdateReleaseVariable(int? Release_Id, string Variable_Name, string ValueType_Code, Privobex.Data.VarBinaryInput Variable_Value, Privobex.Data.YNIndicator? Sensitive_Indicator, Privobex.Data.YNIndicator? EvaluateVariables_Indicator)
            {
                // Same value arguments again, keyed on Release_Id.
                this.ExecuteNonQuery("Variables_CreateOrUpdateReleaseVariable",
                    ArgFactory.Variables_CreateOrUpdateReleaseVariable(Release_Id, Variable_Name, ValueType_Code, Variable_Value, Sensitive_Indicator, EvaluateVariables_Indicator)
                );
            }
            public System.Threading.Tasks.Task Variables_CreateOrUpdateReleaseVariableAsync(int? Release_Id, string Variable_Name, string ValueType_Code, Privobex.Data.VarBinaryInput Variable_Value, Privobex.Data.YNIndicator? Sensitive_Indicator, Privobex.Data.YNIndicator? EvaluateVariables_Indicator)
            {
                return this.ExecuteNonQueryAsync("Variables_CreateOrUpdateReleaseVariable",
                    ArgFactory.Variables_CreateOrUpdateReleaseVariable(Release_Id, Variable_Name, ValueType_Code, Variable_Value, Sensitive_Indicator, EvaluateVariables_Indicator)
                );
            }

            // TEMPLATED PROCEDURE(Variables_CreateOrUpdateVariable)
            public int? Variables_CreateOrUpdateVariable(string Variable_Name, string ValueType_Code, Privobex.Data.VarBinaryInput Variable_Value, int? Environment_Id = null, int? ServerRole_Id = null, int? Server_Id = null, int? ApplicationGroup_Id = null, int? Application_Id = null, Privobex.Data.YNIndicator? Sensitive_Indicator = null, Privobex.Data.YNIndicator? EvaluateVariables_Indicator = null, int? Variable_Id = null)
            {
                // outputIndices: 10 counts from zero over the eleven values given to ArgFactory.
                // Variable_Name is 0, ValueType_Code is 1 and Variable_Value is 2; the five scope
                // ids occupy 3 to 7, the two indicators 8 and 9, and Variable_Id is 10. So the
                // Variable_Id slot is the output, and inserting a new scope parameter would shift
                // it.
                return this.ExecuteScalar<int?>("Variables_CreateOrUpdateVariable",
                    ArgFactory.Variables_CreateOrUpdateVariable(Variable_Name, ValueType_Code, Variable_Value, Environment_Id, ServerRole_Id, Server_Id, ApplicationGroup_Id, Application_Id, Sensitive_Indicator, EvaluateVariables_Indicator, Variable_Id),
					outputIndices: 10
				);
            }
            /// <summary>
            /// The async form repeats the same eleven arguments and outputIndices: 10; both must
            /// change together.
            /// </summary>
            public System.Threading.Tasks.Task<int?> Variables_CreateOrUpdateVariableAsync(string Variable_Name, string ValueType_Code, Privobex.Data.VarBinaryInput Variable_Value, int? Environment_Id = null, int? ServerRole_Id = null, int? Server_Id = null, int? ApplicationGroup_Id = null, int? Application_Id = null, Privobex.Data.YNIndicator? Sensitive_Indicator = null, Privobex.Data.YNIndicator? EvaluateVariables_Indicator = null, int? Variable_Id = null)
            {
                return this.ExecuteScalarAsync<int?>("Variables_CreateOrUpdateVariable",
                    ArgFactory.Variables_CreateOrUpdateVariable(Variable_Name, ValueType_Code, Variable_Value, Environment_Id, ServerRole_Id, Server_Id, ApplicationGroup_Id, Application_Id, Sensitive_Indicator, EvaluateVariables_Indicator, Variable_Id),
					outputIndices: 10
				);
            }

            // TEMPLATED PROCEDURE(Variables_DeleteBuildVariable)
            public void Variables_DeleteBuildVariable(int? Build_Id, string Variable_Name)
            {
                // Deletes a build variable by the pair of Build_Id and Variable_Name, with no
                // variable id.
                this.ExecuteNonQuery("Variables_DeleteBuildVariable",
                    ArgFactory.Variables_DeleteBuildVariable(Build_Id, Variable_Name)
                );
            }
            public System.Threading.Tasks.Task Variables_DeleteBuildVariableAsync(int? Build_Id, string Variable_Name)
            {
                return this.ExecuteNonQueryAsync("Variables_DeleteBuildVariable",
                    ArgFactory.Variables_DeleteBuildVariable(Build_Id, Variable_Name)
                );
            }

            // TEMPLATED PROCEDURE(Variables_DeleteReleaseVariable)
            public void Variables_DeleteReleaseVariable(int? Release_Id, string Variable_Name)
            {
                // Deletes a release variable by the pair of Release_Id and Variable_Name.
                this.ExecuteNonQuery("Variables_DeleteReleaseVariable",
                    ArgFactory.Variables_DeleteReleaseVariable(Release_Id, Variable_Name)
                );
            }
            public System.Threading.Tasks.Task Variables_DeleteReleaseVariableAsync(int? Release_Id, string Variable_Name)
            {
                return this.ExecuteNonQueryAsync("Variables_DeleteReleaseVariable",
                    ArgFactory.Variables_DeleteReleaseVariable(Release_Id, Variable_Name)
                );
            }

            // TEMPLATED PROCEDURE(Variables_DeleteVariable)
            public void Variables_DeleteVariable(int? Variable_Id)
            {
                // Deletes a variable by Variable_Id alone.
                this.ExecuteNonQuery("Variables_DeleteVariable",
                    ArgFactory.Variables_DeleteVariable(Variable_Id)
                );
            }
        }
    }
}
