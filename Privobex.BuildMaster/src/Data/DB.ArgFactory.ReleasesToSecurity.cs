/*
 * Builds the ordered parameter arrays for database commands about releases, remote repositories,
 * resource monitors, retention policies, secure resources and security. Each static method takes
 * its arguments and wraps each one in a GenericDbParameter with an '@'-prefixed name, a DbType, a
 * size and a direction. It then returns them in a new array, in the order they are declared. No
 * method validates input, touches the database or shares state, so they can be called in any
 * order. The class is private and nested in Context, so only Context code reaches it. Some id
 * parameters are marked InputOutput so the executed command can write a value back into them.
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
                public static GenericDbParameter[] Releases_GetReleaseById(int? Release_Id)
                {
                    // Every Int32, Int64, DateTime and Xml parameter in this file gets -1 as its
                    // size argument; only some string parameters get a positive length.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Release_Id", DbType.Int32, -1, ParameterDirection.Input, Release_Id)
                    };
                }

                /// <summary>
                /// Takes two required arguments, the release id and the note sequence, and returns
                /// them as two Int32 inputs in that order.
                /// </summary>
                public static GenericDbParameter[] Releases_GetReleaseNote(int? Release_Id, int? ReleaseNote_Sequence)
                {
                    // The array order follows the argument order, so any code that reads these
                    // parameters by index sees @Release_Id at 0 and @ReleaseNote_Sequence at 1.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Release_Id", DbType.Int32, -1, ParameterDirection.Input, Release_Id),
                        new GenericDbParameter("@ReleaseNote_Sequence", DbType.Int32, -1, ParameterDirection.Input, ReleaseNote_Sequence)
                    };
                }

                public static GenericDbParameter[] Releases_GetReleaseNotes(int? Release_Id, int? Build_Id = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Release_Id", DbType.Int32, -1, ParameterDirection.Input, Release_Id),
                        new GenericDbParameter("@Build_Id", DbType.Int32, -1, ParameterDirection.Input, Build_Id)
                    };
                }

                public static GenericDbParameter[] Releases_GetReleases(int? Application_Id, string ReleaseStatus_Name = null, string Pipeline_Name = null, int? Release_Count = null)
                {
                    // The status name is sent as a non-Unicode string with size 9 and the pipeline
                    // name with size 50. The count goes as a plain Int32 input.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                        new GenericDbParameter("@ReleaseStatus_Name", DbType.AnsiString, 9, ParameterDirection.Input, ReleaseStatus_Name),
                        new GenericDbParameter("@Pipeline_Name", DbType.AnsiString, 50, ParameterDirection.Input, Pipeline_Name),
                        new GenericDbParameter("@Release_Count", DbType.Int32, -1, ParameterDirection.Input, Release_Count)
                    };
                }

                /// <summary>
                /// Identifies a release by its application id and release number instead of by
                /// release id. The number is sent as a non-Unicode string with size 50.
                /// </summary>
                public static GenericDbParameter[] Releases_GetReleaseSlim(int? Application_Id, string Release_Number)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                        new GenericDbParameter("@Release_Number", DbType.AnsiString, 50, ParameterDirection.Input, Release_Number)
                    };
                }

                public static GenericDbParameter[] Releases_GetReleaseSlimById(int? Release_Id)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Release_Id", DbType.Int32, -1, ParameterDirection.Input, Release_Id)
                    };
                }

                /// <summary>
                /// Same as Releases_GetReleases but without the pipeline filter, so it returns
                /// three parameters. The two optional filters are still present and hold null when
                /// omitted.
                /// </summary>
                public static GenericDbParameter[] Releases_GetReleasesSlim(int? Application_Id, string ReleaseStatus_Name = null, int? Release_Count = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                        new GenericDbParameter("@ReleaseStatus_Name", DbType.AnsiString, 9, ParameterDirection.Input, ReleaseStatus_Name),
                        new GenericDbParameter("@Release_Count", DbType.Int32, -1, ParameterDirection.Input, Release_Count)
                    };
                }

                public static GenericDbParameter[] Releases_GetReleaseTargetDates(int? Release_Id = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Release_Id", DbType.Int32, -1, ParameterDirection.Input, Release_Id)
                    };
                }

                /// <summary>
                /// Returns fifteen parameters, covering the release fields, audit user names and
                /// dates, cancellation details, sequence, pipeline and furthest build. Release_Id
                /// is optional, comes last and is InputOutput, so the executed command can write an
                /// id back into that element.
                /// </summary>
                public static GenericDbParameter[] Releases_ImportRelease(int? Application_Id, string Release_Number, string ReleaseStatus_Name, string Release_Name, string CreatedBy_User_Name, DateTime? CreatedOn_Date, string ModifiedBy_User_Name, DateTime? ModifiedOn_Date, string CancelledBy_User_Name, DateTime? CancelledOn_Date, string CancelledReason_Text, long? Release_Sequence, string Pipeline_Name, string Furthest_Build_Number, int? Release_Id = null)
                {
                    // Nullable DateTime arguments map to DbType.DateTime and the long sequence to
                    // DbType.Int64. All strings are non-Unicode: user names get size 255, the
                    // cancel reason 500, and the pipeline name 100.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                        new GenericDbParameter("@Release_Number", DbType.AnsiString, 50, ParameterDirection.Input, Release_Number),
                        new GenericDbParameter("@ReleaseStatus_Name", DbType.AnsiString, 9, ParameterDirection.Input, ReleaseStatus_Name),
                        new GenericDbParameter("@Release_Name", DbType.AnsiString, 50, ParameterDirection.Input, Release_Name),
                        new GenericDbParameter("@CreatedBy_User_Name", DbType.AnsiString, 255, ParameterDirection.Input, CreatedBy_User_Name),
                        new GenericDbParameter("@CreatedOn_Date", DbType.DateTime, -1, ParameterDirection.Input, CreatedOn_Date),
                        new GenericDbParameter("@ModifiedBy_User_Name", DbType.AnsiString, 255, ParameterDirection.Input, ModifiedBy_User_Name),
                        new GenericDbParameter("@ModifiedOn_Date", DbType.DateTime, -1, ParameterDirection.Input, ModifiedOn_Date),
                        new GenericDbParameter("@CancelledBy_User_Name", DbType.AnsiString, 255, ParameterDirection.Input, CancelledBy_User_Name),
                        new GenericDbParameter("@CancelledOn_Date", DbType.DateTime, -1, ParameterDirection.Input, CancelledOn_Date),
                        new GenericDbParameter("@CancelledReason_Text", DbType.AnsiString, 500, ParameterDirection.Input, CancelledReason_Text),
                        new GenericDbParameter("@Release_Sequence", DbType.Int64, -1, ParameterDirection.Input, Release_Sequence),
                        new GenericDbParameter("@Pipeline_Name", DbType.AnsiString, 100, ParameterDirection.Input, Pipeline_Name),
                        new GenericDbParameter("@Furthest_Build_Number", DbType.AnsiString, 50, ParameterDirection.Input, Furthest_Build_Number),
                        new GenericDbParameter("@Release_Id", DbType.Int32, -1, ParameterDirection.InputOutput, Release_Id)
                    };
                }

                /// <summary>
                /// Keyed by the application id and release number pair; it builds the same two
                /// parameters as Releases_UnCancelRelease.
                /// </summary>
                public static GenericDbParameter[] Releases_PurgeReleaseData(int? Application_Id, string Release_Number)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                        new GenericDbParameter("@Release_Number", DbType.AnsiString, 50, ParameterDirection.Input, Release_Number)
                    };
                }

                /// <summary>
                /// Adds the new sequence as an Int64 to match its long argument, after the
                /// application id and release number that identify the release.
                /// </summary>
                public static GenericDbParameter[] Releases_ResequenceRelease(int? Application_Id, string Release_Number, long? Release_Sequence)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                        new GenericDbParameter("@Release_Number", DbType.AnsiString, 50, ParameterDirection.Input, Release_Number),
                        new GenericDbParameter("@Release_Sequence", DbType.Int64, -1, ParameterDirection.Input, Release_Sequence)
                    };
                }

                /// <summary>
                /// Keyed by release id. The CI project name is sent as a non-Unicode string of size
                /// 50 and the scope name with size 255.
                /// </summary>
                public static GenericDbParameter[] Releases_SetCIInfo(int? Release_Id, string CIProject_Name, string CIScope_Name)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Release_Id", DbType.Int32, -1, ParameterDirection.Input, Release_Id),
                        new GenericDbParameter("@CIProject_Name", DbType.AnsiString, 50, ParameterDirection.Input, CIProject_Name),
                        new GenericDbParameter("@CIScope_Name", DbType.AnsiString, 255, ParameterDirection.Input, CIScope_Name)
                    };
                }

                /// <summary>
                /// Returns four inputs: the release is identified by application id and number, and
                /// the file id and version number are passed as Int32 values.
                /// </summary>
                public static GenericDbParameter[] Releases_SetConfigurationFileVersion(int? Application_Id, string Release_Number, int? ConfigurationFile_Id, int? Version_Number)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                        new GenericDbParameter("@Release_Number", DbType.AnsiString, 50, ParameterDirection.Input, Release_Number),
                        new GenericDbParameter("@ConfigurationFile_Id", DbType.Int32, -1, ParameterDirection.Input, ConfigurationFile_Id),
                        new GenericDbParameter("@Version_Number", DbType.Int32, -1, ParameterDirection.Input, Version_Number)
                    };
                }

                /// <summary>
                /// The build number uses the same non-Unicode size 50 as the release number that
                /// comes before it.
                /// </summary>
                public static GenericDbParameter[] Releases_SetFurthestBuild(int? Application_Id, string Release_Number, string Build_Number)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                        new GenericDbParameter("@Release_Number", DbType.AnsiString, 50, ParameterDirection.Input, Release_Number),
                        new GenericDbParameter("@Build_Number", DbType.AnsiString, 50, ParameterDirection.Input, Build_Number)
                    };
                }

                /// <summary>
                /// Same shape as Releases_SetCIInfo: release id, then a repository name of size 50
                /// and a branch name of size 255.
                /// </summary>
                public static GenericDbParameter[] Releases_SetGitInfo(int? Release_Id, string GitRepository_Name, string GitBranch_Name)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Release_Id", DbType.Int32, -1, ParameterDirection.Input, Release_Id),
                        new GenericDbParameter("@GitRepository_Name", DbType.AnsiString, 50, ParameterDirection.Input, GitRepository_Name),
                        new GenericDbParameter("@GitBranch_Name", DbType.AnsiString, 255, ParameterDirection.Input, GitBranch_Name)
                    };
                }

                /// <summary>
                /// Identifies the release by application id and release number, as
                /// Releases_PurgeReleaseData does.
                /// </summary>
                public static GenericDbParameter[] Releases_UnCancelRelease(int? Application_Id, string Release_Number)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                        new GenericDbParameter("@Release_Number", DbType.AnsiString, 50, ParameterDirection.Input, Release_Number)
                    };
                }

                /// <summary>
                /// Looks up by SecureResource_Id and sends it as a single Int32 input.
                /// </summary>
                public static GenericDbParameter[] RemoteRepositories_GetRemoteRepository(int? SecureResource_Id)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@SecureResource_Id", DbType.Int32, -1, ParameterDirection.Input, SecureResource_Id)
                    };
                }

                /// <summary>
                /// The branch data sequence uses the two-argument GenericDbParameter constructor,
                /// which takes only a name and a value. No DbType, size or direction is given here
                /// for that parameter.
                /// </summary>
                public static GenericDbParameter[] RemoteRepositories_UpdateRemoteRepository(int? SecureResource_Id, System.Collections.IEnumerable RemoteRepositoryBranchData_Table)
                {
                    // The sequence is passed as the parameter value without being enumerated, so
                    // it is not read at this point.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@SecureResource_Id", DbType.Int32, -1, ParameterDirection.Input, SecureResource_Id),
                        new GenericDbParameter("@RemoteRepositoryBranchData_Table", RemoteRepositoryBranchData_Table)
                    };
                }

                /// <summary>
                /// Both configuration strings are sent as DbType.Xml, and Inactive_Indicator is a
                /// nullable YNIndicator sent as a fixed-length non-Unicode value.
                /// ResourceMonitor_Id is optional, comes last and is InputOutput, so the command
                /// can write an id back into it.
                /// </summary>
                public static GenericDbParameter[] ResourceMonitors_CreateOrUpdateResourceMonitor(string ResourceMonitor_Configuration, string Trigger_Configuration, int? Application_Id, int? SecureResource_Id, Privobex.Data.YNIndicator? Inactive_Indicator, int? ResourceMonitor_Id = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@ResourceMonitor_Configuration", DbType.Xml, -1, ParameterDirection.Input, ResourceMonitor_Configuration),
                        new GenericDbParameter("@Trigger_Configuration", DbType.Xml, -1, ParameterDirection.Input, Trigger_Configuration),
                        new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                        new GenericDbParameter("@SecureResource_Id", DbType.Int32, -1, ParameterDirection.Input, SecureResource_Id),
                        new GenericDbParameter("@Inactive_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, Inactive_Indicator),
                        new GenericDbParameter("@ResourceMonitor_Id", DbType.Int32, -1, ParameterDirection.InputOutput, ResourceMonitor_Id)
                    };
                }

                /// <summary>
                /// A single Int32 input identifies the monitor to delete.
                /// </summary>
                public static GenericDbParameter[] ResourceMonitors_DeleteResourceMonitor(int? ResourceMonitor_Id)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@ResourceMonitor_Id", DbType.Int32, -1, ParameterDirection.Input, ResourceMonitor_Id)
                    };
                }

                public static GenericDbParameter[] ResourceMonitors_GetResourceMonitor(int? ResourceMonitor_Id)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@ResourceMonitor_Id", DbType.Int32, -1, ParameterDirection.Input, ResourceMonitor_Id)
                    };
                }

                /// <summary>
                /// Both filters are optional, and both parameters are always returned. Calling with
                /// no arguments gives two null-valued inputs.
                /// </summary>
                public static GenericDbParameter[] ResourceMonitors_GetResourceMonitors(int? Application_Id = null, int? SecureResource_Id = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                        new GenericDbParameter("@SecureResource_Id", DbType.Int32, -1, ParameterDirection.Input, SecureResource_Id)
                    };
                }

                /// <summary>
                /// The state data sequence goes through the two-argument constructor like the
                /// branch table above. The error message gets size 1000, and the error stack gets
                /// -1, unlike the other sized strings.
                /// </summary>
                public static GenericDbParameter[] ResourceMonitors_UpdateStates(int? ResourceMonitor_Id, System.Collections.IEnumerable ResourceMonitorStateData_Table, string LastRunErrorMessage_Text, string LastRunErrorStack_Text)
                {
                    // The parameters keep the argument order: id, state table, message, stack.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@ResourceMonitor_Id", DbType.Int32, -1, ParameterDirection.Input, ResourceMonitor_Id),
                        new GenericDbParameter("@ResourceMonitorStateData_Table", ResourceMonitorStateData_Table),
                        new GenericDbParameter("@LastRunErrorMessage_Text", DbType.AnsiString, 1000, ParameterDirection.Input, LastRunErrorMessage_Text),
                        new GenericDbParameter("@LastRunErrorStack_Text", DbType.AnsiString, -1, ParameterDirection.Input, LastRunErrorStack_Text)
                    };
                }

                public static GenericDbParameter[] RetentionPolicies_CreateOrUpdateRetentionPolicy(string RetentionPolicy_Name, string PurgeType_Code, int? PurgeIn_Application_Id, int? PurgeIn_ApplicationGroup_Id, Privobex.Data.YNIndicator? PurgeIn_OnlyDeployedReleases_Indicator, Privobex.Data.YNIndicator? PurgeIn_OnlyRejectedBuilds_Indicator, Privobex.Data.YNIndicator? PurgeOrphanedArtifacts_Indicator, string PurgeIn_Pipeline_Name, int? PurgeIn_Environment_Id, int? Retention_Count, long? Retention_Size, int? Retention_Days_Count, int? PurgeWindow_Start_Minutes, int? PurgeWindow_Duration_Minutes, Privobex.Data.YNIndicator? Active_Indicator, int? RetentionPolicy_Id = null)
                {
                    // The policy name is DbType.String, a Unicode string, with size 50, while the
                    // pipeline name is non-Unicode with size 100. PurgeType_Code is a fixed-length
                    // string of size 1. Retention_Size is the only Int64 here, matching its long
                    // argument; the other counts and minute values are Int32. The four indicator
                    // arguments are nullable YNIndicator values sent as fixed-length strings with
                    // size -1.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@RetentionPolicy_Name", DbType.String, 50, ParameterDirection.Input, RetentionPolicy_Name),
                        new GenericDbParameter("@PurgeType_Code", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, PurgeType_Code),
                        new GenericDbParameter("@PurgeIn_Application_Id", DbType.Int32, -1, ParameterDirection.Input, PurgeIn_Application_Id),
                        new GenericDbParameter("@PurgeIn_ApplicationGroup_Id", DbType.Int32, -1, ParameterDirection.Input, PurgeIn_ApplicationGroup_Id),
                        new GenericDbParameter("@PurgeIn_OnlyDeployedReleases_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, PurgeIn_OnlyDeployedReleases_Indicator),
                        new GenericDbParameter("@PurgeIn_OnlyRejectedBuilds_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, PurgeIn_OnlyRejectedBuilds_Indicator),
                        new GenericDbParameter("@PurgeOrphanedArtifacts_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, PurgeOrphanedArtifacts_Indicator),
                        new GenericDbParameter("@PurgeIn_Pipeline_Name", DbType.AnsiString, 100, ParameterDirection.Input, PurgeIn_Pipeline_Name),
                        new GenericDbParameter("@PurgeIn_Environment_Id", DbType.Int32, -1, ParameterDirection.Input, PurgeIn_Environment_Id),
                        new GenericDbParameter("@Retention_Count", DbType.Int32, -1, ParameterDirection.Input, Retention_Count),
                        new GenericDbParameter("@Retention_Size", DbType.Int64, -1, ParameterDirection.Input, Retention_Size),
                        new GenericDbParameter("@Retention_Days_Count", DbType.Int32, -1, ParameterDirection.Input, Retention_Days_Count),
                        new GenericDbParameter("@PurgeWindow_Start_Minutes", DbType.Int32, -1, ParameterDirection.Input, PurgeWindow_Start_Minutes),
                        new GenericDbParameter("@PurgeWindow_Duration_Minutes", DbType.Int32, -1, ParameterDirection.Input, PurgeWindow_Duration_Minutes),
                        new GenericDbParameter("@Active_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, Active_Indicator),
                        new GenericDbParameter("@RetentionPolicy_Id", DbType.Int32, -1, ParameterDirection.InputOutput, RetentionPolicy_Id)
                    };
                }

                /// <summary>
                /// A single Int32 input identifies the policy to delete.
                /// </summary>
                public static GenericDbParameter[] RetentionPolicies_DeleteRetentionPolicy(int? RetentionPolicy_Id)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@RetentionPolicy_Id", DbType.Int32, -1, ParameterDirection.Input, RetentionPolicy_Id)
                    };
                }

                /// <summary>
                /// Takes the policy id as its only input; the other GetXToPurge methods below build
                /// the same single parameter.
                /// </summary>
                public static GenericDbParameter[] RetentionPolicies_GetArtifactsToPurge(int? RetentionPolicy_Id)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@RetentionPolicy_Id", DbType.Int32, -1, ParameterDirection.Input, RetentionPolicy_Id)
                    };
                }

                public static GenericDbParameter[] RetentionPolicies_GetBuildsToPurge(int? RetentionPolicy_Id)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@RetentionPolicy_Id", DbType.Int32, -1, ParameterDirection.Input, RetentionPolicy_Id)
                    };
                }

                public static GenericDbParameter[] RetentionPolicies_GetBuildsWithLogsToPurge(int? RetentionPolicy_Id)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@RetentionPolicy_Id", DbType.Int32, -1, ParameterDirection.Input, RetentionPolicy_Id)
                    };
                }

                public static GenericDbParameter[] RetentionPolicies_GetReleasesToPurge(int? RetentionPolicy_Id)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@RetentionPolicy_Id", DbType.Int32, -1, ParameterDirection.Input, RetentionPolicy_Id)
                    };
                }

                /// <summary>
                /// The indicator argument has no default, so callers must pass a value or null
                /// explicitly. It is sent as a fixed-length non-Unicode string.
                /// </summary>
                public static GenericDbParameter[] RetentionPolicies_GetRetentionPolicies(Privobex.Data.YNIndicator? IncludeInactive_Indicator)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@IncludeInactive_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, IncludeInactive_Indicator)
                    };
                }

                /// <summary>
                /// A single Int32 input identifies the policy to read.
                /// </summary>
                public static GenericDbParameter[] RetentionPolicies_GetRetentionPolicy(int? RetentionPolicy_Id)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@RetentionPolicy_Id", DbType.Int32, -1, ParameterDirection.Input, RetentionPolicy_Id)
                    };
                }

                /// <summary>
                /// Returns seven parameters. The description is a Unicode DbType.String with size
                /// -1, the configuration is DbType.Xml, and the type code is fixed length 1.
                /// SecureResource_Id is optional, comes last and is InputOutput.
                /// </summary>
                public static GenericDbParameter[] SecureResources_CreateOrUpdateSecureResource(string SecureResource_Name, string SecureResource_Description, int? Application_Id, string ResourceType_Code, string Configuration_Xml, string Credential_Name, int? SecureResource_Id = null)
                {
                    // The name and credential name are both non-Unicode strings of size 50. The
                    // application id is a nullable Int32 passed unchanged.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@SecureResource_Name", DbType.AnsiString, 50, ParameterDirection.Input, SecureResource_Name),
                        new GenericDbParameter("@SecureResource_Description", DbType.String, -1, ParameterDirection.Input, SecureResource_Description),
                        new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                        new GenericDbParameter("@ResourceType_Code", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, ResourceType_Code),
                        new GenericDbParameter("@Configuration_Xml", DbType.Xml, -1, ParameterDirection.Input, Configuration_Xml),
                        new GenericDbParameter("@Credential_Name", DbType.AnsiString, 50, ParameterDirection.Input, Credential_Name),
                        new GenericDbParameter("@SecureResource_Id", DbType.Int32, -1, ParameterDirection.InputOutput, SecureResource_Id)
                    };
                }

                /// <summary>
                /// A single Int32 input identifies the resource to delete.
                /// </summary>
                public static GenericDbParameter[] SecureResources_DeleteSecureResource(int? SecureResource_Id)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@SecureResource_Id", DbType.Int32, -1, ParameterDirection.Input, SecureResource_Id)
                    };
                }

                public static GenericDbParameter[] SecureResources_GetSecureResource(int? SecureResource_Id)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@SecureResource_Id", DbType.Int32, -1, ParameterDirection.Input, SecureResource_Id)
                    };
                }

                /// <summary>
                /// The name is required, while the application id and type code default to null;
                /// all three parameters are always in the array. The type code is fixed length 1.
                /// </summary>
                public static GenericDbParameter[] SecureResources_GetSecureResourceByName(string SecureResource_Name, int? Application_Id = null, string ResourceType_Code = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@SecureResource_Name", DbType.AnsiString, 50, ParameterDirection.Input, SecureResource_Name),
                        new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                        new GenericDbParameter("@ResourceType_Code", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, ResourceType_Code)
                    };
                }

                public static GenericDbParameter[] SecureResources_GetSecureResources(int? Application_Id = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id)
                    };
                }

                /// <summary>
                /// The user name is sent as a non-Unicode string of size 255, the same size used
                /// for principal names below.
                /// </summary>
                public static GenericDbParameter[] Security_AddNamedUser(string User_Name)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@User_Name", DbType.AnsiString, 255, ParameterDirection.Input, User_Name)
                    };
                }

                /// <summary>
                /// Privilege_Id comes first and is InputOutput, and, unlike the create-or-update
                /// ids above, it has no default, so callers pass it explicitly, null included. The
                /// principal and privilege type codes are fixed length 1. The role, group,
                /// application and environment ids are nullable Int32 inputs.
                /// </summary>
                public static GenericDbParameter[] Security_AddPrivilege(int? Privilege_Id, string Principal_Name, string PrincipalType_Code, int? Role_Id, int? ApplicationGroup_Id, int? Application_Id, int? Environment_Id, string PrivilegeType_Code)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Privilege_Id", DbType.Int32, -1, ParameterDirection.InputOutput, Privilege_Id),
                        new GenericDbParameter("@Principal_Name", DbType.AnsiString, 255, ParameterDirection.Input, Principal_Name),
                        new GenericDbParameter("@PrincipalType_Code", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, PrincipalType_Code),
                        new GenericDbParameter("@Role_Id", DbType.Int32, -1, ParameterDirection.Input, Role_Id),
                        new GenericDbParameter("@ApplicationGroup_Id", DbType.Int32, -1, ParameterDirection.Input, ApplicationGroup_Id),
                        new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                        new GenericDbParameter("@Environment_Id", DbType.Int32, -1, ParameterDirection.Input, Environment_Id),
                        new GenericDbParameter("@PrivilegeType_Code", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, PrivilegeType_Code)
                    };
                }

                /// <summary>
                /// Role_Id comes first, is InputOutput and has no default. The role name is a
                /// Unicode string of size 50, while the description and Tasks_Csv are non-Unicode
                /// with size -1. Tasks_Csv is passed as one string and is not split here.
                /// </summary>
                public static GenericDbParameter[] Security_CreateOrUpdateRole(int? Role_Id, string Role_Name, string Role_Description, string Tasks_Csv)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Role_Id", DbType.Int32, -1, ParameterDirection.InputOutput, Role_Id),
                        new GenericDbParameter("@Role_Name", DbType.String, 50, ParameterDirection.Input, Role_Name),
                        new GenericDbParameter("@Role_Description", DbType.AnsiString, -1, ParameterDirection.Input, Role_Description),
                        new GenericDbParameter("@Tasks_Csv", DbType.AnsiString, -1, ParameterDirection.Input, Tasks_Csv)
                    };
                }
            }
        }
    }
}
