/*
 * Builds the named parameter arrays for database commands that cover roles, named users,
 * privileges, server roles, servers, containers, temporary files, user configuration, user
 * directories, users and groups, and variables. Each method maps its C# arguments one for one, in
 * declaration order, to GenericDbParameter entries that carry an @-prefixed name, a DbType, a
 * size, a direction and the boxed value. The methods keep no state, share nothing and can be
 * called in any order. Nullable arguments are cast to object, so a null int? or YNIndicator?
 * becomes a null reference in the array and is never dropped from it. Four create-or-update
 * methods mark their id as InputOutput and put it last, so a caller must keep the returned array
 * to read any value written back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Privobex.Data;

namespace Privobex.BuildMaster.Data
{
    public static partial class DB
    {
        public sealed partial class Context : BuildMasterDatabaseContext
        {
            private static partial class ArgFactory
            {
                /// <summary>
                /// The id is a required argument but nullable: passing null still yields a
                /// one-element array whose value is a null reference. Like every Int32 parameter in
                /// this class, it is declared with size -1.
                /// </summary>
                public static GenericDbParameter[] Security_DeleteRole(int? Role_Id)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Role_Id", DbType.Int32, -1, ParameterDirection.Input, (object)Role_Id)
                    };
                }

                public static GenericDbParameter[] Security_GetNamedUser(string User_Name, YNIndicator? SetLastAccessed_Indicator = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@User_Name", DbType.AnsiString, 255, ParameterDirection.Input, (object)User_Name),
                        new GenericDbParameter("@SetLastAccessed_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, (object)SetLastAccessed_Indicator)
                    };
                }

                /// <summary>
                /// Returns the shared zero-length array from Array.Empty, so no allocation happens
                /// and every call returns the same instance; the other parameterless methods in
                /// this class do the same.
                /// </summary>
                public static GenericDbParameter[] Security_GetNamedUsers()
                {
                    return Array.Empty<GenericDbParameter>();
                }

                /// <summary>
                /// The code is declared fixed-length ANSI with size 1 but is passed through as
                /// given: a longer string is neither trimmed nor rejected here. Leaving the default
                /// sends a null value rather than omitting the parameter.
                /// </summary>
                public static GenericDbParameter[] Security_GetPrivileges(string PrincipalType_Code = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@PrincipalType_Code", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, (object)PrincipalType_Code)
                    };
                }

                public static GenericDbParameter[] Security_GetRoles(int? Role_Id = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Role_Id", DbType.Int32, -1, ParameterDirection.Input, (object)Role_Id)
                    };
                }

                public static GenericDbParameter[] Security_GetRoleTasks(int? Role_Id = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Role_Id", DbType.Int32, -1, ParameterDirection.Input, (object)Role_Id)
                    };
                }

                /// <summary>
                /// No arguments, so the cached empty array is returned instead of a new one.
                /// </summary>
                public static GenericDbParameter[] Security_GetTasks()
                {
                    return Array.Empty<GenericDbParameter>();
                }

                /// <summary>
                /// Single required user name, ANSI with size 255; a null name still produces a
                /// one-element array.
                /// </summary>
                public static GenericDbParameter[] Security_RemoveNamedUser(string User_Name)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@User_Name", DbType.AnsiString, 255, ParameterDirection.Input, (object)User_Name)
                    };
                }

                /// <summary>
                /// One Int32 privilege id, required by position but nullable, so null is carried
                /// through as a null value.
                /// </summary>
                public static GenericDbParameter[] Security_RemovePrivilege(int? Privilege_Id)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Privilege_Id", DbType.Int32, -1, ParameterDirection.Input, (object)Privilege_Id)
                    };
                }

                /// <summary>
                /// Produces three entries: a Unicode String name of size 50, an ANSI _Csv string of
                /// size -1 passed through unparsed, and the id. The id is the only InputOutput
                /// entry and sits at index 2, so any value the command writes back must be read
                /// from element [2] of this same array.
                /// </summary>
                public static GenericDbParameter[] ServerRoles_CreateOrUpdateServerRole(string ServerRole_Name, string ServerIds_Csv = null, int? ServerRole_Id = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@ServerRole_Name", DbType.String, 50, ParameterDirection.Input, (object)ServerRole_Name),
                        new GenericDbParameter("@ServerIds_Csv", DbType.AnsiString, -1, ParameterDirection.Input, (object)ServerIds_Csv),
                        new GenericDbParameter("@ServerRole_Id", DbType.Int32, -1, ParameterDirection.InputOutput, (object)ServerRole_Id)
                    };
                }

                /// <summary>
                /// Single input-only id; unlike the create-or-update method, nothing is expected
                /// back through it.
                /// </summary>
                public static GenericDbParameter[] ServerRoles_DeleteServerRole(int? ServerRole_Id)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@ServerRole_Id", DbType.Int32, -1, ParameterDirection.Input, (object)ServerRole_Id)
                    };
                }

                public static GenericDbParameter[] ServerRoles_GetServerRole(int? ServerRole_Id = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@ServerRole_Id", DbType.Int32, -1, ParameterDirection.Input, (object)ServerRole_Id)
                    };
                }

                /// <summary>
                /// No arguments, so the shared empty array is returned.
                /// </summary>
                public static GenericDbParameter[] ServerRoles_GetServerRoles()
                {
                    return Array.Empty<GenericDbParameter>();
                }

                public static GenericDbParameter[] ServerRoles_GetServerRolesEnvironments(int? Environment_Id = null, int? ServerRole_Id = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Environment_Id", DbType.Int32, -1, ParameterDirection.Input, (object)Environment_Id),
                        new GenericDbParameter("@ServerRole_Id", DbType.Int32, -1, ParameterDirection.Input, (object)ServerRole_Id)
                    };
                }

                public static GenericDbParameter[] ServerRoles_GetServerRoleServers(int? ServerRole_Id = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@ServerRole_Id", DbType.Int32, -1, ParameterDirection.Input, (object)ServerRole_Id)
                    };
                }

                /// <summary>
                /// One optional Int32 filter, sent as a null value when omitted.
                /// </summary>
                public static GenericDbParameter[] ServerRoles_SearchServerRoles(int? Environment_Id = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Environment_Id", DbType.Int32, -1, ParameterDirection.Input, (object)Environment_Id)
                    };
                }

                public static GenericDbParameter[] Servers_CreateOrUpdateServer(string Server_Name, string Agent_Configuration = null, YNIndicator? Active_Indicator = null, YNIndicator? Restricted_Indicator = null, string EnvironmentIds_Csv = null, string ServerRoleIds_Csv = null, YNIndicator? LogServerErrors_Indicator = null, int? Server_Id = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Server_Name", DbType.AnsiString, 50, ParameterDirection.Input, (object)Server_Name),
                        new GenericDbParameter("@Agent_Configuration", DbType.AnsiString, -1, ParameterDirection.Input, (object)Agent_Configuration),
                        new GenericDbParameter("@Active_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, (object)Active_Indicator),
                        new GenericDbParameter("@Restricted_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, (object)Restricted_Indicator),
                        new GenericDbParameter("@EnvironmentIds_Csv", DbType.AnsiString, -1, ParameterDirection.Input, (object)EnvironmentIds_Csv),
                        new GenericDbParameter("@ServerRoleIds_Csv", DbType.AnsiString, -1, ParameterDirection.Input, (object)ServerRoleIds_Csv),
                        new GenericDbParameter("@LogServerErrors_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, (object)LogServerErrors_Indicator),
                        new GenericDbParameter("@Server_Id", DbType.Int32, -1, ParameterDirection.InputOutput, (object)Server_Id)
                    };
                }

                /// <summary>
                /// One required-but-nullable id, input only.
                /// </summary>
                public static GenericDbParameter[] Servers_DeleteServer(int? Server_Id)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Server_Id", DbType.Int32, -1, ParameterDirection.Input, (object)Server_Id)
                    };
                }

                public static GenericDbParameter[] Servers_GetContainers(int? Server_Id)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Server_Id", DbType.Int32, -1, ParameterDirection.Input, (object)Server_Id)
                    };
                }

                /// <summary>
                /// The digest is declared ANSI with size 100; longer strings are not checked here.
                /// </summary>
                public static GenericDbParameter[] Servers_GetContainersByDigest(string Image_Digest)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Image_Digest", DbType.AnsiString, 100, ParameterDirection.Input, (object)Image_Digest)
                    };
                }

                /// <summary>
                /// Single Int32 input; a null id is carried as a null value.
                /// </summary>
                public static GenericDbParameter[] Servers_GetServer(int? Server_Id)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Server_Id", DbType.Int32, -1, ParameterDirection.Input, (object)Server_Id)
                    };
                }

                public static GenericDbParameter[] Servers_GetServerByName(string Server_Name)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Server_Name", DbType.AnsiString, 50, ParameterDirection.Input, (object)Server_Name)
                    };
                }

                /// <summary>
                /// The count is optional and defaults to null, while the id is required by
                /// position; both are always sent, at indexes 0 and 1.
                /// </summary>
                public static GenericDbParameter[] Servers_GetServerLogs(int? Server_Id, int? LogMessage_Count = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Server_Id", DbType.Int32, -1, ParameterDirection.Input, (object)Server_Id),
                        new GenericDbParameter("@LogMessage_Count", DbType.Int32, -1, ParameterDirection.Input, (object)LogMessage_Count)
                    };
                }

                /// <summary>
                /// The optional indicator is boxed as a YNIndicator?, so leaving it out sends a
                /// null value rather than any particular letter.
                /// </summary>
                public static GenericDbParameter[] Servers_GetServers(YNIndicator? IncludeInactive_Indicator = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@IncludeInactive_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, (object)IncludeInactive_Indicator)
                    };
                }

                public static GenericDbParameter[] Servers_GetServersByRoleName(string ServerRole_Name)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@ServerRole_Name", DbType.String, 50, ParameterDirection.Input, (object)ServerRole_Name)
                    };
                }

                /// <summary>
                /// The second entry uses the two-argument GenericDbParameter constructor, which
                /// takes only a name and the IEnumerable, so no DbType, size or direction is set
                /// here. The sequence is stored as given and not enumerated by this method, so a
                /// lazy sequence is only evaluated later, if at all.
                /// </summary>
                public static GenericDbParameter[] Servers_RecordRunningContainers(int? Server_Id, System.Collections.IEnumerable Containers_Table)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Server_Id", DbType.Int32, -1, ParameterDirection.Input, (object)Server_Id),
                        new GenericDbParameter("@Containers_Table", Containers_Table)
                    };
                }

                /// <summary>
                /// Both filters are optional and always sent; for example,
                /// Servers_SearchServers(In_Environment_Id: 4) yields a null at index 0 and 4 at
                /// index 1.
                /// </summary>
                public static GenericDbParameter[] Servers_SearchServers(int? Has_ServerRole_Id = null, int? In_Environment_Id = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Has_ServerRole_Id", DbType.Int32, -1, ParameterDirection.Input, (object)Has_ServerRole_Id),
                        new GenericDbParameter("@In_Environment_Id", DbType.Int32, -1, ParameterDirection.Input, (object)In_Environment_Id)
                    };
                }

                /// <summary>
                /// The status code is fixed-length ANSI with size 5 and the agent version ANSI with
                /// size 20. The configuration string is tagged DbType.Xml but is neither parsed nor
                /// validated here, and both trailing arguments default to null.
                /// </summary>
                public static GenericDbParameter[] Servers_UpdateServerStatus(int? Server_Id, string ServerStatus_Code, string Agent_Version = null, string ServerInformation_Configuration = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Server_Id", DbType.Int32, -1, ParameterDirection.Input, (object)Server_Id),
                        new GenericDbParameter("@ServerStatus_Code", DbType.AnsiStringFixedLength, 5, ParameterDirection.Input, (object)ServerStatus_Code),
                        new GenericDbParameter("@Agent_Version", DbType.AnsiString, 20, ParameterDirection.Input, (object)Agent_Version),
                        new GenericDbParameter("@ServerInformation_Configuration", DbType.Xml, -1, ParameterDirection.Input, (object)ServerInformation_Configuration)
                    };
                }

                public static GenericDbParameter[] TemporaryFiles_DeleteFile(string File_Name)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@File_Name", DbType.AnsiString, 250, ParameterDirection.Input, (object)File_Name)
                    };
                }

                /// <summary>
                /// The optional name defaults to null and is declared as a Unicode String of size
                /// 250.
                /// </summary>
                public static GenericDbParameter[] TemporaryFiles_GetFiles(string File_Name = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@File_Name", DbType.String, 250, ParameterDirection.Input, (object)File_Name)
                    };
                }

                /// <summary>
                /// Content_Bytes.ToSqlValue() is called while the array is being built, so the
                /// conversion happens as soon as this method runs, and its result, not the
                /// VarBinaryInput itself, is stored as a Binary value with size -1.
                /// </summary>
                public static GenericDbParameter[] TemporaryFiles_WriteFile(string File_Name, VarBinaryInput Content_Bytes)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@File_Name", DbType.String, 250, ParameterDirection.Input, (object)File_Name),
                        new GenericDbParameter("@Content_Bytes", DbType.Binary, -1, ParameterDirection.Input, (object)Content_Bytes.ToSqlValue())
                    };
                }

                /// <summary>
                /// The optional user name defaults to null and is sent as a null value when
                /// omitted.
                /// </summary>
                public static GenericDbParameter[] UserConfiguration_GetUserConfiguration(string User_Name = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@User_Name", DbType.AnsiString, 255, ParameterDirection.Input, (object)User_Name)
                    };
                }

                public static GenericDbParameter[] UserConfiguration_SetValue(string User_Name, string Key_Name, string Value_Text = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@User_Name", DbType.AnsiString, 255, ParameterDirection.Input, (object)User_Name),
                        new GenericDbParameter("@Key_Name", DbType.AnsiString, 250, ParameterDirection.Input, (object)Key_Name),
                        new GenericDbParameter("@Value_Text", DbType.AnsiString, -1, ParameterDirection.Input, (object)Value_Text)
                    };
                }

                public static GenericDbParameter[] UserDirectories_CreateOrUpdateDirectory(string UserDirectory_Name, string UserDirectory_Configuration, YNIndicator? Enabled_Indicator = null, int? UserDirectory_Id = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@UserDirectory_Name", DbType.String, 50, ParameterDirection.Input, (object)UserDirectory_Name),
                        new GenericDbParameter("@UserDirectory_Configuration", DbType.Xml, -1, ParameterDirection.Input, (object)UserDirectory_Configuration),
                        new GenericDbParameter("@Enabled_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, (object)Enabled_Indicator),
                        new GenericDbParameter("@UserDirectory_Id", DbType.Int32, -1, ParameterDirection.InputOutput, (object)UserDirectory_Id)
                    };
                }

                /// <summary>
                /// Single input-only id for the delete; no value comes back through it.
                /// </summary>
                public static GenericDbParameter[] UserDirectories_DeleteDirectory(int? UserDirectory_Id)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@UserDirectory_Id", DbType.Int32, -1, ParameterDirection.Input, (object)UserDirectory_Id)
                    };
                }

                /// <summary>
                /// No arguments, so the shared empty array is returned.
                /// </summary>
                public static GenericDbParameter[] UserDirectories_GetDirectories()
                {
                    return Array.Empty<GenericDbParameter>();
                }

                /// <summary>
                /// Both arguments are required by position but nullable, so the array always holds
                /// two entries, even when either value is null.
                /// </summary>
                public static GenericDbParameter[] UserDirectories_SetEnabled(int? UserDirectory_Id, YNIndicator? Enabled_Indicator)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@UserDirectory_Id", DbType.Int32, -1, ParameterDirection.Input, (object)UserDirectory_Id),
                        new GenericDbParameter("@Enabled_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, (object)Enabled_Indicator)
                    };
                }

                public static GenericDbParameter[] Users_CreateGroup(string Group_Name)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Group_Name", DbType.String, 50, ParameterDirection.Input, (object)Group_Name)
                    };
                }

                /// <summary>
                /// All four arguments are required and all are Input: the user is keyed by name, so
                /// no id is written back. Groups_Xml is a string tagged DbType.Xml and is passed
                /// unparsed.
                /// </summary>
                public static GenericDbParameter[] Users_CreateOrUpdateUser(string User_Name, string Display_Name, string Email_Address, string Groups_Xml)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@User_Name", DbType.AnsiString, 255, ParameterDirection.Input, (object)User_Name),
                        new GenericDbParameter("@Display_Name", DbType.AnsiString, 100, ParameterDirection.Input, (object)Display_Name),
                        new GenericDbParameter("@Email_Address", DbType.AnsiString, 250, ParameterDirection.Input, (object)Email_Address),
                        new GenericDbParameter("@Groups_Xml", DbType.Xml, -1, ParameterDirection.Input, (object)Groups_Xml)
                    };
                }

                /// <summary>
                /// The group name is ANSI with size 50.
                /// </summary>
                public static GenericDbParameter[] Users_DeleteGroup(string Group_Name)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Group_Name", DbType.AnsiString, 50, ParameterDirection.Input, (object)Group_Name)
                    };
                }

                public static GenericDbParameter[] Users_DeleteUser(string User_Name)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@User_Name", DbType.AnsiString, 255, ParameterDirection.Input, (object)User_Name)
                    };
                }

                /// <summary>
                /// No arguments, so the cached empty array is returned.
                /// </summary>
                public static GenericDbParameter[] Users_GetGroups()
                {
                    return Array.Empty<GenericDbParameter>();
                }

                public static GenericDbParameter[] Users_GetUserGroups(string User_Name = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@User_Name", DbType.AnsiString, 255, ParameterDirection.Input, (object)User_Name)
                    };
                }

                public static GenericDbParameter[] Users_GetUsers(string User_Name = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@User_Name", DbType.AnsiString, 255, ParameterDirection.Input, (object)User_Name)
                    };
                }

                /// <summary>
                /// The group name is required by position and is ANSI with size 50.
                /// </summary>
                public static GenericDbParameter[] Users_GetUsersInGroup(string Group_Name)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Group_Name", DbType.AnsiString, 50, ParameterDirection.Input, (object)Group_Name)
                    };
                }

                /// <summary>
                /// The two byte arrays are declared Binary with sizes 20 and 10 and are placed in
                /// the array as given, with no length check in this method.
                /// </summary>
                public static GenericDbParameter[] Users_SetPassword(string User_Name, byte[] Password_Bytes, byte[] Salt_Bytes)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@User_Name", DbType.AnsiString, 255, ParameterDirection.Input, (object)User_Name),
                        new GenericDbParameter("@Password_Bytes", DbType.Binary, 20, ParameterDirection.Input, (object)Password_Bytes),
                        new GenericDbParameter("@Salt_Bytes", DbType.Binary, 10, ParameterDirection.Input, (object)Salt_Bytes)
                    };
                }

                /// <summary>
                /// Builds six input entries: the execution id, a name (ANSI, size 50), a type code
                /// (fixed-length ANSI, size 1), the value converted by ToSqlValue() and stored as
                /// Binary with size -1, and two indicators that are required by position but
                /// nullable.
                /// </summary>
                public static GenericDbParameter[] Variables_CreateDeploymentVariable(int? Execution_Id, string Variable_Name, string ValueType_Code, VarBinaryInput Variable_Value, YNIndicator? Sensitive_Indicator, YNIndicator? EvaluateVariables_Indicator)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Execution_Id", DbType.Int32, -1, ParameterDirection.Input, (object)Execution_Id),
                        new GenericDbParameter("@Variable_Name", DbType.AnsiString, 50, ParameterDirection.Input, (object)Variable_Name),
                        new GenericDbParameter("@ValueType_Code", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, (object)ValueType_Code),
                        new GenericDbParameter("@Variable_Value", DbType.Binary, -1, ParameterDirection.Input, (object)Variable_Value.ToSqlValue()),
                        new GenericDbParameter("@Sensitive_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, (object)Sensitive_Indicator),
                        new GenericDbParameter("@EvaluateVariables_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, (object)EvaluateVariables_Indicator)
                    };
                }

                public static GenericDbParameter[] Variables_CreateOrUpdateBuildVariable(int? Build_Id, string Variable_Name, string ValueType_Code, VarBinaryInput Variable_Value, YNIndicator? Sensitive_Indicator, YNIndicator? EvaluateVariables_Indicator)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Build_Id", DbType.Int32, -1, ParameterDirection.Input, (object)Build_Id),
                        new GenericDbParameter("@Variable_Name", DbType.AnsiString, 50, ParameterDirection.Input, (object)Variable_Name),
                        new GenericDbParameter("@ValueType_Code", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, (object)ValueType_Code),
                        new GenericDbParameter("@Variable_Value", DbType.Binary, -1, ParameterDirection.Input, (object)Variable_Value.ToSqlValue()),
                        new GenericDbParameter("@Sensitive_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, (object)Sensitive_Indicator),
                        new GenericDbParameter("@EvaluateVariables_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, (object)EvaluateVariables_Indicator)
                    };
                }

                public static GenericDbParameter[] Variables_CreateOrUpdateReleaseVariable(int? Release_Id, string Variable_Name, string ValueType_Code, VarBinaryInput Variable_Value, YNIndicator? Sensitive_Indicator, YNIndicator? EvaluateVariables_Indicator)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Release_Id", DbType.Int32, -1, ParameterDirection.Input, (object)Release_Id),
                        new GenericDbParameter("@Variable_Name", DbType.AnsiString, 50, ParameterDirection.Input, (object)Variable_Name),
                        new GenericDbParameter("@ValueType_Code", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, (object)ValueType_Code),
                        new GenericDbParameter("@Variable_Value", DbType.Binary, -1, ParameterDirection.Input, (object)Variable_Value.ToSqlValue()),
                        new GenericDbParameter("@Sensitive_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, (object)Sensitive_Indicator),
                        new GenericDbParameter("@EvaluateVariables_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, (object)EvaluateVariables_Indicator)
                    };
                }

                public static GenericDbParameter[] Variables_CreateOrUpdateVariable(string Variable_Name, string ValueType_Code, VarBinaryInput Variable_Value, int? Environment_Id = null, int? ServerRole_Id = null, int? Server_Id = null, int? ApplicationGroup_Id = null, int? Application_Id = null, YNIndicator? Sensitive_Indicator = null, YNIndicator? EvaluateVariables_Indicator = null, int? Variable_Id = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Variable_Name", DbType.AnsiString, 50, ParameterDirection.Input, (object)Variable_Name),
                        new GenericDbParameter("@ValueType_Code", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, (object)ValueType_Code),
                        new GenericDbParameter("@Variable_Value", DbType.Binary, -1, ParameterDirection.Input, (object)Variable_Value.ToSqlValue()),
                        new GenericDbParameter("@Environment_Id", DbType.Int32, -1, ParameterDirection.Input, (object)Environment_Id),
                        new GenericDbParameter("@ServerRole_Id", DbType.Int32, -1, ParameterDirection.Input, (object)ServerRole_Id),
                        new GenericDbParameter("@Server_Id", DbType.Int32, -1, ParameterDirection.Input, (object)Server_Id),
                        new GenericDbParameter("@ApplicationGroup_Id", DbType.Int32, -1, ParameterDirection.Input, (object)ApplicationGroup_Id),
                        new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, (object)Application_Id),
                        new GenericDbParameter("@Sensitive_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, (object)Sensitive_Indicator),
                        new GenericDbParameter("@EvaluateVariables_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, (object)EvaluateVariables_Indicator),
                        new GenericDbParameter("@Variable_Id", DbType.Int32, -1, ParameterDirection.InputOutput, (object)Variable_Id)
                    };
                }

                /// <summary>
                /// Two input entries: the build id and the ANSI size-50 name, which together
                /// identify the variable.
                /// </summary>
                public static GenericDbParameter[] Variables_DeleteBuildVariable(int? Build_Id, string Variable_Name)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Build_Id", DbType.Int32, -1, ParameterDirection.Input, (object)Build_Id),
                        new GenericDbParameter("@Variable_Name", DbType.AnsiString, 50, ParameterDirection.Input, (object)Variable_Name)
                    };
                }

                public static GenericDbParameter[] Variables_DeleteReleaseVariable(int? Release_Id, string Variable_Name)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Release_Id", DbType.Int32, -1, ParameterDirection.Input, (object)Release_Id),
                        new GenericDbParameter("@Variable_Name", DbType.AnsiString, 50, ParameterDirection.Input, (object)Variable_Name)
                    };
                }

                /// <summary>
                /// Deletes by id alone; the id is the same Int32 that
                /// Variables_CreateOrUpdateVariable can write back at index 10.
                /// </summary>
                public static GenericDbParameter[] Variables_DeleteVariable(int? Variable_Id)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Variable_Id", DbType.Int32, -1, ParameterDirection.Input, (object)Variable_Id)
                    };
                }

                public static GenericDbParameter[] Variables_GetBuildVariables(int? Build_Id)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Build_Id", DbType.Int32, -1, ParameterDirection.Input, (object)Build_Id)
                    };
                }

                public static GenericDbParameter[] Variables_GetDeploymentVariables(int? Execution_Id)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Execution_Id", DbType.Int32, -1, ParameterDirection.Input, (object)Execution_Id)
                    };
                }

                public static GenericDbParameter[] Variables_GetReleaseVariables(int? Release_Id)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Release_Id", DbType.Int32, -1, ParameterDirection.Input, (object)Release_Id)
                    };
                }
            }
        }
    }
}
