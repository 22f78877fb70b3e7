using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Privobex.Data;

namespace Privobex.BuildMaster.Data
{
    public static partial class DB
    {
        partial class Context
        {
            /// <summary>Calls dbo.ConfigurationFiles_GetConfigurationFile stored procedure.</summary>
            /// <param name="ConfigurationFile_Id">Will be matched based on equality.</param>
            /// <param name="IncludeInactiveInstances_Indicator">Will be matched based on equality.</param>
            /// <exception cref="SqlException">SQL server error.</exception>
            public Outputs.ConfigurationFiles_GetConfigurationFile ConfigurationFiles_GetConfigurationFile(int? ConfigurationFile_Id, YNIndicator? IncludeInactiveInstances_Indicator = default(YNIndicator?))
            {
                // Argument order here mirrors the procedure's parameter list, so the sync and
                // async overloads must build their arguments the same way.
                var args = ArgFactory.ConfigurationFiles_GetConfigurationFile(ConfigurationFile_Id, IncludeInactiveInstances_Indicator);
                // The result holds every result set the procedure returns. The using declaration
                // disposes it only when the method exits, after all four sets and the output
                // values have been read.
                using var result = this.Execute("ConfigurationFiles_GetConfigurationFile", args, DatabaseCommandReturnType.DataSets);
                // Each ReadAndAdvance reads the current result set and then moves to the next one.
                // The four assignments must stay in the order the procedure emits its sets.
                // Swapping two lines would map one set's rows onto another table type.
                var output = new Outputs.ConfigurationFiles_GetConfigurationFile()
                {
                    ConfigurationFiles_Extended = ReadAndAdvance<Tables.ConfigurationFiles_Extended>(result),
                    ConfigurationFileInstances_Extended = ReadAndAdvance<Tables.ConfigurationFileInstances_Extended>(result),
                    ConfigurationFileVersions_Combined = ReadAndAdvance<Tables.ConfigurationFileVersions_Combined>(result),
                    ConfigurationFileVersions_ModifiedInstances = ReadAndAdvance<Tables.ConfigurationFileVersions_ModifiedInstances>(result)
                };
                // Output parameter values are copied back into args only after every result set
                // has been read. With SqlClient, output parameters are reliably filled only once
                // the results have been consumed, so this call must stay after the reads.
                result.CopyOutputValues(args);
                return output;
            }
            /// <summary>Calls dbo.ConfigurationFiles_GetConfigurationFile stored procedure.</summary>
            /// <param name="ConfigurationFile_Id">Will be matched based on equality.</param>
            /// <param name="IncludeInactiveInstances_Indicator">Will be matched based on equality.</param>
            /// <exception cref="SqlException">SQL server error.</exception>
            public async Task<Outputs.ConfigurationFiles_GetConfigurationFile> ConfigurationFiles_GetConfigurationFileAsync(int? ConfigurationFile_Id, YNIndicator? IncludeInactiveInstances_Indicator = default(YNIndicator?))
            {
                // Builds the same arguments as the synchronous overload, so both calls send
                // identical parameters.
                var args = ArgFactory.ConfigurationFiles_GetConfigurationFile(ConfigurationFile_Id, IncludeInactiveInstances_Indicator);
                // ConfigureAwait(false) avoids resuming on the caller's synchronization context.
                // The same applies to every await in this method.
                using var result = await this.ExecuteAsync("ConfigurationFiles_GetConfigurationFile", args, DatabaseCommandReturnType.DataSets).ConfigureAwait(false);
                // Each set is awaited before the next read starts, because all of them share one
                // result and advance the same cursor. Starting the reads concurrently, or
                // reordering them, would break the mapping to the four table types.
                var output = new Outputs.ConfigurationFiles_GetConfigurationFile()
                {
                    ConfigurationFiles_Extended = await ReadAndAdvanceAsync<Tables.ConfigurationFiles_Extended>(result).ConfigureAwait(false),
                    ConfigurationFileInstances_Extended = await ReadAndAdvanceAsync<Tables.ConfigurationFileInstances_Extended>(result).ConfigureAwait(false),
                    ConfigurationFileVersions_Combined = await ReadAndAdvanceAsync<Tables.ConfigurationFileVersions_Combined>(result).ConfigureAwait(false),
                    ConfigurationFileVersions_ModifiedInstances = await ReadAndAdvanceAsync<Tables.ConfigurationFileVersions_ModifiedInstances>(result).ConfigureAwait(false)
                };
                // This must follow the last await, for the same reason as in the synchronous
                // overload.
                result.CopyOutputValues(args);
                return output;
            }

            /// <summary>Calls dbo.ConfigurationFiles_GetConfigurationFileDeployments stored procedure.</summary>
            /// <param name="Application_Id">Will be matched based on equality.</param>
            /// <param name="ConfigurationFile_Id">Will be matched based on equality.</param>
            /// <param name="Instance_Name">Will be matched based on equality.</param>
            /// <param name="Server_Id">Will be matched based on equality.</param>
            /// <param name="File_Count">Will be matched based on equality.</param>
            /// <exception cref="SqlException">SQL server error.</exception>
            public IEnumerable<Tables.ConfigurationFileDeployments_Extended> ConfigurationFiles_GetConfigurationFileDeployments(int? Application_Id, int? ConfigurationFile_Id = default(int?), string Instance_Name = default(string), int? Server_Id = default(int?), int? File_Count = default(int?))
            {
                var args = ArgFactory.ConfigurationFiles_GetConfigurationFileDeployments(Application_Id, ConfigurationFile_Id, Instance_Name, Server_Id, File_Count);
                // The synchronous form returns an IEnumerable, while the async form returns a
                // built IList. Callers of this overload should not assume they get a list or can
                // enumerate it more than once.
                return this.EnumerateTable<Tables.ConfigurationFileDeployments_Extended>("ConfigurationFiles_GetConfigurationFileDeployments", args);
            }
            /// <summary>Calls dbo.ConfigurationFiles_GetConfigurationFileDeployments stored procedure.</summary>
            /// <param name="Application_Id">Will be matched based on equality.</param>
            /// <param name="ConfigurationFile_Id">Will be matched based on equality.</param>
            /// <param name="Instance_Name">Will be matched based on equality.</param>
            /// <param name="Server_Id">Will be matched based on equality.</param>
            /// <param name="File_Count">Will be matched based on equality.</param>
            /// <exception cref="SqlException">SQL server error.</exception>
            public Task<IList<Tables.ConfigurationFileDeployments_Extended>> ConfigurationFiles_GetConfigurationFileDeploymentsAsync(int? Application_Id, int? ConfigurationFile_Id = default(int?), string Instance_Name = default(string), int? Server_Id = default(int?), int? File_Count = default(int?))
            {
                var args = ArgFactory.ConfigurationFiles_GetConfigurationFileDeployments(Application_Id, ConfigurationFile_Id, Instance_Name, Server_Id, File_Count);
                // The result is returned as an IList, so the whole table is read before the task
                // completes.
                return this.ExecuteTableAsync<Tables.ConfigurationFileDeployments_Extended>("ConfigurationFiles_GetConfigurationFileDeployments", args);
            }

            /// <summary>Calls dbo.ConfigurationFiles_GetConfigurationFileInstances stored procedure.</summary>
            /// <param name="Application_Id">Will be matched based on equality.</param>
            /// <param name="Active_Indicator">Will be matched based on equality.</param>
            /// <exception cref="SqlException">SQL server error.</exception>
            public IEnumerable<Tables.ConfigurationFileInstances_Extended> ConfigurationFiles_GetConfigurationFileInstances(int? Application_Id = default(int?), YNIndicator? Active_Indicator = default(YNIndicator?))
            {
                var args = ArgFactory.ConfigurationFiles_GetConfigurationFileInstances(Application_Id, Active_Indicator);
                return this.EnumerateTable<Tables.ConfigurationFileInstances_Extended>("ConfigurationFiles_GetConfigurationFileInstances", args);
            }
            /// <summary>Calls dbo.ConfigurationFiles_GetConfigurationFileInstances stored procedure.</summary>
            /// <param name="Application_Id">Will be matched based on equality.</param>
            /// <param name="Active_Indicator">Will be matched based on equality.</param>
            /// <exception cref="SqlException">SQL server error.</exception>
            public Task<IList<Tables.ConfigurationFileInstances_Extended>> ConfigurationFiles_GetConfigurationFileInstancesAsync(int? Application_Id = default(int?), YNIndicator? Active_Indicator = default(YNIndicator?))
            {
                var args = ArgFactory.ConfigurationFiles_GetConfigurationFileInstances(Application_Id, Active_Indicator);
                return this.ExecuteTableAsync<Tables.ConfigurationFileInstances_Extended>("ConfigurationFiles_GetConfigurationFileInstances", args);
            }

            /// <summary>Calls dbo.ConfigurationFiles_GetConfigurationFiles stored procedure.</summary>
            /// <param name="Application_Id">Will be matched based on equality.</param>
            /// <param name="IncludeInactive_Indicator">Will be matched based on equality.</param>
            /// <param name="IncludeInstances_Indicator">Will be matched based on equality.</param>
            /// <param name="IncludeVersions_Indicator">Will be matched based on equality.</param>
            /// <exception cref="SqlException">SQL server error.</exception>
            public Outputs.ConfigurationFiles_GetConfigurationFiles ConfigurationFiles_GetConfigurationFiles(int? Application_Id = default(int?), YNIndicator? IncludeInactive_Indicator = default(YNIndicator?), YNIndicator? IncludeInstances_Indicator = default(YNIndicator?), YNIndicator? IncludeVersions_Indicator = default(YNIndicator?))
            {
                var args = ArgFactory.ConfigurationFiles_GetConfigurationFiles(Application_Id, IncludeInactive_Indicator, IncludeInstances_Indicator, IncludeVersions_Indicator);
                // The include indicators are passed through to the procedure. All four result sets
                // are still read below in a fixed order, so the procedure is expected to emit all
                // four sets whatever the flags are.
                using var result = this.Execute("ConfigurationFiles_GetConfigurationFiles", args, DatabaseCommandReturnType.DataSets);
                // The sets are read in the same order as in
                // ConfigurationFiles_GetConfigurationFile. The two Outputs types share the same
                // four tables.
                var output = new Outputs.ConfigurationFiles_GetConfigurationFiles()
                {
                    ConfigurationFiles_Extended = ReadAndAdvance<Tables.ConfigurationFiles_Extended>(result),
                    ConfigurationFileInstances_Extended = ReadAndAdvance<Tables.ConfigurationFileInstances_Extended>(result),
                    ConfigurationFileVersions_Combined = ReadAndAdvance<Tables.ConfigurationFileVersions_Combined>(result),
                    ConfigurationFileVersions_ModifiedInstances = ReadAndAdvance<Tables.ConfigurationFileVersions_ModifiedInstances>(result)
                };
                // Output values are copied back only after all result sets have been read.
                result.CopyOutputValues(args);
                return output;
            }
            /// <summary>Calls dbo.ConfigurationFiles_GetConfigurationFiles stored procedure.</summary>
            /// <param name="Application_Id">Will be matched based on equality.</param>
            /// <param name="IncludeInactive_Indicator">Will be matched based on equality.</param>
            /// <param name="IncludeInstances_Indicator">Will be matched based on equality.</param>
            /// <param name="IncludeVersions_Indicator">Will be matched based on equality.</param>
            /// <exception cref="SqlException">SQL server error.</exception>
            public async Task<Outputs.ConfigurationFiles_GetConfigurationFiles> ConfigurationFiles_GetConfigurationFilesAsync(int? Application_Id = default(int?), YNIndicator? IncludeInactive_Indicator = default(YNIndicator?), YNIndicator? IncludeInstances_Indicator = default(YNIndicator?), YNIndicator? IncludeVersions_Indicator = default(YNIndicator?))
            {
                var args = ArgFactory.ConfigurationFiles_GetConfigurationFiles(Application_Id, IncludeInactive_Indicator, IncludeInstances_Indicator, IncludeVersions_Indicator);
                using var result = await this.ExecuteAsync("ConfigurationFiles_GetConfigurationFiles", args, DatabaseCommandReturnType.DataSets).ConfigureAwait(false);
                // The sets are awaited one at a time, because they advance a shared result in
                // order.
                var output = new Outputs.ConfigurationFiles_GetConfigurationFiles()
                {
                    ConfigurationFiles_Extended = await ReadAndAdvanceAsync<Tables.ConfigurationFiles_Extended>(result).ConfigureAwait(false),
                    ConfigurationFileInstances_Extended = await ReadAndAdvanceAsync<Tables.ConfigurationFileInstances_Extended>(result).ConfigureAwait(false),
                    ConfigurationFileVersions_Combined = await ReadAndAdvanceAsync<Tables.ConfigurationFileVersions_Combined>(result).ConfigureAwait(false),
                    ConfigurationFileVersions_ModifiedInstances = await ReadAndAdvanceAsync<Tables.ConfigurationFileVersions_ModifiedInstances>(result).ConfigureAwait(false)
                };
                // This must come after the final await so that output parameters are populated.
                result.CopyOutputValues(args);
                return output;
            }

            /// <summary>Calls dbo.ConfigurationFiles_GetConfigurationFileVersion stored procedure.</summary>
            /// <param name="ConfigurationFile_Id">Will be matched based on equality.</param>
            /// <param name="Instance_Name">Will be matched based on equality.</param>
            /// <param name="Version_Number">Will be matched based on equality.</param>
            /// <exception cref="SqlException">SQL server error.</exception>
            public IEnumerable<Tables.ConfigurationFileVersions_Extended> ConfigurationFiles_GetConfigurationFileVersion(int? ConfigurationFile_Id, string Instance_Name = default(string), int? Version_Number = default(int?))
            {
                // Instance_Name and Version_Number default to null. What a null filter selects is
                // decided by the procedure.
                var args = ArgFactory.ConfigurationFiles_GetConfigurationFileVersion(ConfigurationFile_Id, Instance_Name, Version_Number);
                return this.EnumerateTable<Tables.ConfigurationFileVersions_Extended>("ConfigurationFiles_GetConfigurationFileVersion", args);
            }
            /// <summary>Calls dbo.ConfigurationFiles_GetConfigurationFileVersion stored procedure.</summary>
            /// <param name="ConfigurationFile_Id">Will be matched based on equality.</param>
            /// <param name="Instance_Name">Will be matched based on equality.</param>
            /// <param name="Version_Number">Will be matched based on equality.</param>
            /// <exception cref="SqlException">SQL server error.</exception>
            public Task<IList<Tables.ConfigurationFileVersions_Extended>> ConfigurationFiles_GetConfigurationFileVersionAsync(int? ConfigurationFile_Id, string Instance_Name = default(string), int? Version_Number = default(int?))
            {
                var args = ArgFactory.ConfigurationFiles_GetConfigurationFileVersion(ConfigurationFile_Id, Instance_Name, Version_Number);
                return this.ExecuteTableAsync<Tables.ConfigurationFileVersions_Extended>("ConfigurationFiles_GetConfigurationFileVersion", args);
            }

            /// <summary>Calls dbo.ConfigurationFiles_GetConfigurationFileVersions stored procedure.</summary>
            /// <param name="ConfigurationFile_Id">Will be matched based on equality.</param>
            /// <param name="Instance_Name">Will be matched based on equality.</param>
            /// <exception cref="SqlException">SQL server error.</exception>
            public IEnumerable<Tables.ConfigurationFileVersions_Extended> ConfigurationFiles_GetConfigurationFileVersions(int? ConfigurationFile_Id, string Instance_Name = default(string))
            {
                var args = ArgFactory.ConfigurationFiles_GetConfigurationFileVersions(ConfigurationFile_Id, Instance_Name);
                return this.EnumerateTable<Tables.ConfigurationFileVersions_Extended>("ConfigurationFiles_GetConfigurationFileVersions", args);
            }
            /// <summary>Calls dbo.ConfigurationFiles_GetConfigurationFileVersions stored procedure.</summary>
            /// <param name="ConfigurationFile_Id">Will be matched based on equality.</param>
            /// <param name="Instance_Name">Will be matched based on equality.</param>
            /// <exception cref="SqlException">SQL server error.</exception>
            public Task<IList<Tables.ConfigurationFileVersions_Extended>> ConfigurationFiles_GetConfigurationFileVersionsAsync(int? ConfigurationFile_Id, string Instance_Name = default(string))
            {
                var args = ArgFactory.ConfigurationFiles_GetConfigurationFileVersions(ConfigurationFile_Id, Instance_Name);
                return this.ExecuteTableAsync<Tables.ConfigurationFileVersions_Extended>("ConfigurationFiles_GetConfigurationFileVersions", args);
            }



            /// <summary>Calls dbo.ConfigurationFiles_ImportConfigurationFile stored procedure.</summary>
            /// <param name="Application_Id">Will be matched based on equality.</param>
            /// <param name="FilePath_Text">Will be matched based on equality.</param>
            /// <param name="ConfigurationFile_Name">Will be matched based on equality.</param>
            /// <param name="Description_Text">Will be matched based on equality.</param>
            /// <param name="Active_Indicator">Will be matched based on equality.</param>
            /// <param name="CreatedBy_User_Name">Will be matched based on equality.</param>
            /// <param name="CreatedOn_Date">Will be matched based on equality.</param>
            /// <param name="ModifiedBy_User_Name">Will be matched based on equality.</param>
            /// <param name="ModifiedOn_Date">Will be matched based on equality.</param>
            /// <param name="ConfigType_Code">Will be matched based on equality.</param>
            /// <param name="VariableReplacement_Code">Will be matched based on equality.</param>
            /// <param name="ConfigurationFile_Id">Will be matched based on equality.</param>
            /// <exception cref="SqlException">SQL server error.</exception>
            public int? ConfigurationFiles_ImportConfigurationFile(int? Application_Id, string FilePath_Text, string ConfigurationFile_Name, string Description_Text, YNIndicator? Active_Indicator, string CreatedBy_User_Name, DateTime? CreatedOn_Date, string ModifiedBy_User_Name, DateTime? ModifiedOn_Date, string ConfigType_Code = default(string), string VariableReplacement_Code = default(string), int? ConfigurationFile_Id = default(int?))
            {
                var args = ArgFactory.ConfigurationFiles_ImportConfigurationFile(Application_Id, FilePath_Text, ConfigurationFile_Name, Description_Text, Active_Indicator, CreatedBy_User_Name, CreatedOn_Date, ModifiedBy_User_Name, ModifiedOn_Date, ConfigType_Code, VariableReplacement_Code, ConfigurationFile_Id);
                // The 11 is the zero-based position of ConfigurationFile_Id among the twelve
                // arguments passed to ArgFactory (Application_Id is 0 … ConfigurationFile_Id is
                // 11). If the argument order changes, this index must move with it.
                return this.ExecuteScalar<int?>("ConfigurationFiles_ImportConfigurationFile", args, 11);
            }
            /// <summary>Calls dbo.ConfigurationFiles_ImportConfigurationFile stored procedure.</summary>
            /// <param name="Application_Id">Will be matched based on equality.</param>
            /// <param name="FilePath_Text">Will be matched based on equality.</param>
            /// <param name="ConfigurationFile_Name">Will be matched based on equality.</param>
            /// <param name="Description_Text">Will be matched based on equality.</param>
            /// <param name="Active_Indicator">Will be matched based on equality.</param>
            /// <param name="CreatedBy_User_Name">Will be matched based on equality.</param>
            /// <param name="CreatedOn_Date">Will be matched based on equality.</param>
            /// <param name="ModifiedBy_User_Name">Will be matched based on equality.</param>
            /// <param name="ModifiedOn_Date">Will be matched based on equality.</param>
            /// <param name="ConfigType_Code">Will be matched based on equality.</param>
            /// <param name="VariableReplacement_Code">Will be matched based on equality.</param>
            /// <param name="ConfigurationFile_Id">Will be matched based on equality.</param>
            /// <exception cref="SqlException">SQL server error.</exception>
            public Task<int?> ConfigurationFiles_ImportConfigurationFileAsync(int? Application_Id, string FilePath_Text, string ConfigurationFile_Name, string Description_Text, YNIndicator? Active_Indicator, string CreatedBy_User_Name, DateTime? CreatedOn_Date, string ModifiedBy_User_Name, DateTime? ModifiedOn_Date, string ConfigType_Code = default(string), string VariableReplacement_Code = default(string), int? ConfigurationFile_Id = default(int?))
            {
                var args = ArgFactory.ConfigurationFiles_ImportConfigurationFile(Application_Id, FilePath_Text, ConfigurationFile_Name, Description_Text, Active_Indicator, CreatedBy_User_Name, CreatedOn_Date, ModifiedBy_User_Name, ModifiedOn_Date, ConfigType_Code, VariableReplacement_Code, ConfigurationFile_Id);
                // The same index 11 as the synchronous overload. The two must stay in step.
                return this.ExecuteScalarAsync<int?>("ConfigurationFiles_ImportConfigurationFile", args, 11);
            }

            /// <summary>Calls dbo.ConfigurationFiles_ImportConfigurationFileInstance stored procedure.</summary>
            /// <param name="ConfigurationFile_Id">Will be matched based on equality.</param>
            /// <param name="Instance_Name">Will be matched based on equality.</param>
            /// <param name="Active_Indicator">Will be matched based on equality.</param>
            /// <param name="Environment_Id">Will be matched based on equality.</param>
            /// <param name="Template_Indicator">Will be matched based on equality.</param>
            /// <param name="Template_Instance_Name">Will be matched based on equality.</param>
            /// <param name="TransformType_Code">Will be matched based on equality.</param>
            /// <param name="EditorType_Code">Will be matched based on equality.</param>
            /// <exception cref="SqlException">SQL server error.</exception>
            public void ConfigurationFiles_ImportConfigurationFileInstance(int? ConfigurationFile_Id, string Instance_Name, YNIndicator? Active_Indicator, int? Environment_Id, YNIndicator? Template_Indicator, string Template_Instance_Name, string TransformType_Code, string EditorType_Code)
            {
                var args = ArgFactory.ConfigurationFiles_ImportConfigurationFileInstance(ConfigurationFile_Id, Instance_Name, Active_Indicator, Environment_Id, Template_Indicator, Template_Instance_Name, TransformType_Code, EditorType_Code);
                this.ExecuteNonQuery("ConfigurationFiles_ImportConfigurationFileInstance", args);
            }
            /// <summary>Calls dbo.ConfigurationFiles_ImportConfigurationFileInstance stored procedure.</summary>
            /// <param name="ConfigurationFile_Id">Will be matched based on equality.</param>
            /// <param name="Instance_Name">Will be matched based on equality.</param>
            /// <param name="Active_Indicator">Will be matched based on equality.</param>
            /// <param name="Environment_Id">Will be matched based on equality.</param>
            /// <param name="Template_Indicator">Will be matched based on equality.</param>
            /// <param name="Template_Instance_Name">Will be matched based on equality.</param>
            /// <param name="TransformType_Code">Will be matched based on equality.</param>
            /// <param name="EditorType_Code">Will be matched based on equality.</param>
            /// <exception cref="SqlException">SQL server error.</exception>
            public Task ConfigurationFiles_ImportConfigurationFileInstanceAsync(int? ConfigurationFile_Id, string Instance_Name, YNIndicator? Active_Indicator, int? Environment_Id, YNIndicator? Template_Indicator, string Template_Instance_Name, string TransformType_Code, string EditorType_Code)
            {
                var args = ArgFactory.ConfigurationFiles_ImportConfigurationFileInstance(ConfigurationFile_Id, Instance_Name, Active_Indicator, Environment_Id, Template_Indicator, Template_Instance_Name, TransformType_Code, EditorType_Code);
                return this.ExecuteNonQueryAsync("ConfigurationFiles_ImportConfigurationFileInstance", args);
            }

            /// <summary>Calls dbo.ConfigurationFiles_ImportConfigurationFileVersion stored procedure.</summary>
            /// <param name="ConfigurationFile_Id">Will be matched based on equality.</param>
            /// <param name="Instance_Name">Will be matched based on equality.</param>
            /// <param name="Version_Number">Will be matched based on equality.</param>
            /// <param name="VersionNotes_Text">Will be matched based on equality.</param>
            /// <param name="File_Date">Will be matched based on equality.</param>
            /// <param name="File_Bytes">Will be matched based on equality.</param>
            /// <param name="CreatedBy_User_Name">Will be matched based on equality.</param>
            /// <param name="CreatedOn_Date">Will be matched based on equality.</param>
            /// <exception cref="SqlException">SQL server error.</exception>
            public void ConfigurationFiles_ImportConfigurationFileVersion(int? ConfigurationFile_Id, string Instance_Name, int? Version_Number, string VersionNotes_Text, DateTime? File_Date, VarBinaryInput File_Bytes, string CreatedBy_User_Name, DateTime? CreatedOn_Date)
            {
                // File_Bytes is passed as a VarBinaryInput rather than a byte array. The
                // conversion to the SQL parameter is handled by ArgFactory.
                var args = ArgFactory.ConfigurationFiles_ImportConfigurationFileVersion(ConfigurationFile_Id, Instance_Name, Version_Number, VersionNotes_Text, File_Date, File_Bytes, CreatedBy_User_Name, CreatedOn_Date);
                this.ExecuteNonQuery("ConfigurationFiles_ImportConfigurationFileVersion", args);
            }
            /// <summary>Calls dbo.ConfigurationFiles_ImportConfigurationFileVersion stored procedure.</summary>
            /// <param name="ConfigurationFile_Id">Will be matched based on equality.</param>
            /// <param name="Instance_Name">Will be matched based on equality.</param>
            /// <param name="Version_Number">Will be matched based on equality.</param>
            /// <param name="VersionNotes_Text">Will be matched based on equality.</param>
            /// <param name="File_Date">Will be matched based on equality.</param>
            /// <param name="File_Bytes">Will be matched based on equality.</param>
            /// <param name="CreatedBy_User_Name">Will be matched based on equality.</param>
            /// <param name="CreatedOn_Date">Will be matched based on equality.</param>
            /// <exception cref="SqlException">SQL server error.</exception>
            public Task ConfigurationFiles_ImportConfigurationFileVersionAsync(int? ConfigurationFile_Id, string Instance_Name, int? Version_Number, string VersionNotes_Text, DateTime? File_Date, VarBinaryInput File_Bytes, string CreatedBy_User_Name, DateTime? CreatedOn_Date)
            {
                var args = ArgFactory.ConfigurationFiles_ImportConfigurationFileVersion(ConfigurationFile_Id, Instance_Name, Version_Number, VersionNotes_Text, File_Date, File_Bytes, CreatedBy_User_Name, CreatedOn_Date);
                return this.ExecuteNonQueryAsync("ConfigurationFiles_ImportConfigurationFileVersion", args);
            }

            /// <summary>Calls dbo.ConfigurationFiles_PurgeConfigurationFile stored procedure.</summary>
            /// <param name="ConfigurationFile_Id">Will be matched based on equality.</param>
            /// <exception cref="SqlException">SQL server error.</exception>
            public void ConfigurationFiles_PurgeConfigurationFile(int? ConfigurationFile_Id)
            {
                var args = ArgFactory.ConfigurationFiles_PurgeConfigurationFile(ConfigurationFile_Id);
                // This wrapper returns nothing and reports no row count. Any failure inside the
                // procedure surfaces only as a SqlException.
                this.ExecuteNonQuery("ConfigurationFiles_PurgeConfigurationFile", args);
            }
            /// <summary>Calls dbo.ConfigurationFiles_PurgeConfigurationFile stored procedure.</summary>
            /// <param name="ConfigurationFile_Id">Will be matched based on equality.</param>
            /// <exception cref="SqlException">SQL server error.</exception>
            public Task ConfigurationFiles_PurgeConfigurationFileAsync(int? ConfigurationFile_Id)
            {
                var args = ArgFactory.ConfigurationFiles_PurgeConfigurationFile(ConfigurationFile_Id);
                return this.ExecuteNonQueryAsync("ConfigurationFiles_PurgeConfigurationFile", args);
            }

            /// <summary>Calls dbo.ConfigurationFiles_PurgeConfigurationFileInstance stored procedure.</summary>
            /// <param name="ConfigurationFile_Id">Will be matched based on equality.</param>
            /// <param name="Instance_Name">Will be matched based on equality.</param>
            /// <param name="UnlinkTemplate_Indicator">Will be matched based on equality.</param>
            /// <exception cref="SqlException">SQL server error.</exception>
            public void ConfigurationFiles_PurgeConfigurationFileInstance(int? ConfigurationFile_Id, string Instance_Name, YNIndicator? UnlinkTemplate_Indicator)
            {
                // UnlinkTemplate_Indicator is required here, unlike the optional indicators
                // elsewhere in this file.
                var args = ArgFactory.ConfigurationFiles_PurgeConfigurationFileInstance(ConfigurationFile_Id, Instance_Name, UnlinkTemplate_Indicator);
                this.ExecuteNonQuery("ConfigurationFiles_PurgeConfigurationFileInstance", args);
            }
            /// <summary>Calls dbo.ConfigurationFiles_PurgeConfigurationFileInstance stored procedure.</summary>
            /// <param name="ConfigurationFile_Id">Will be matched based on equality.</param>
            /// <param name="Instance_Name">Will be matched based on equality.</param>
            /// <param name="UnlinkTemplate_Indicator">Will be matched based on equality.</param>
            /// <exception cref="SqlException">SQL server error.</exception>
            public Task ConfigurationFiles_PurgeConfigurationFileInstanceAsync(int? ConfigurationFile_Id, string Instance_Name, YNIndicator? UnlinkTemplate_Indicator)
            {
                var args = ArgFactory.ConfigurationFiles_PurgeConfigurationFileInstance(ConfigurationFile_Id, Instance_Name, UnlinkTemplate_Indicator);
                return this.ExecuteNonQueryAsync("ConfigurationFiles_PurgeConfigurationFileInstance", args);
            }

            /// <summary>
            /// <para>Calls dbo.ConfigurationFiles_UpdateConfigurationFile stored procedure.</para>
            /// <para>Updates a ConfigurationFiles record.</para>
            /// </summary>
            /// <param name="ConfigurationFile_Id">Will be matched based on equality.</param>
            /// <param name="Active_Indicator">Will be matched based on equality.</param>
            /// <param name="ConfigurationFile_Name">Will be matched based on equality.</param>
            /// <param name="FilePath_Text">Will be matched based on equality.</param>
            /// <param name="Description_Text">Will be matched based on equality.</param>
            /// <param name="ConfigType_Code">Will be matched based on equality.</param>
            /// <param name="VariableReplacement_Code">Will be matched based on equality.</param>
            /// <exception cref="SqlException">SQL server error.</exception>
            public void ConfigurationFiles_UpdateConfigurationFile(int? ConfigurationFile_Id, YNIndicator? Active_Indicator, string ConfigurationFile_Name, string FilePath_Text, string Description_Text, string ConfigType_Code = default(string), string VariableReplacement_Code = default(string))
            {
                // ConfigType_Code and VariableReplacement_Code default to null when omitted. How
                // null is treated is left to the procedure.
                var args = ArgFactory.ConfigurationFiles_UpdateConfigurationFile(ConfigurationFile_Id, Active_Indicator, ConfigurationFile_Name, FilePath_Text, Description_Text, ConfigType_Code, VariableReplacement_Code);
                this.ExecuteNonQuery("ConfigurationFiles_UpdateConfigurationFile", args);
            }
            /// <summary>
            /// <para>Calls dbo.ConfigurationFiles_UpdateConfigurationFile stored procedure.</para>
            /// <para>Updates a ConfigurationFiles record.</para>
            /// </summary>
            /// <param name="ConfigurationFile_Id">Will be matched based on equality.</param>
            /// <param name="Active_Indicator">Will be matched based on equality.</param>
            /// <param name="ConfigurationFile_Name">Will be matched based on equality.</param>
            /// <param name="FilePath_Text">Will be matched based on equality.</param>
            /// <param name="Description_Text">Will be matched based on equality.</param>
            /// <param name="ConfigType_Code">Will be matched based on equality.</param>
            /// <param name="VariableReplacement_Code">Will be matched based on equality.</param>
            /// <exception cref="SqlException">SQL server error.</exception>
            public Task ConfigurationFiles_UpdateConfigurationFileAsync(int? ConfigurationFile_Id, YNIndicator? Active_Indicator, string ConfigurationFile_Name, string FilePath_Text, string Description_Text, string ConfigType_Code = default(string), string VariableReplacement_Code = default(string))
            {
                var args = ArgFactory.ConfigurationFiles_UpdateConfigurationFile(ConfigurationFile_Id, Active_Indicator, ConfigurationFile_Name, FilePath_Text, Description_Text, ConfigType_Code, VariableReplacement_Code);
                return this.ExecuteNonQueryAsync("ConfigurationFiles_UpdateConfigurationFile", args);
            }

            /// <summary>Calls dbo.ConfigurationFiles_UpdateConfigurationFileInstance stored procedure.</summary>
            /// <param name="ConfigurationFile_Id">Will be matched based on equality.</param>
            /// <param name="Instance_Name">Will be matched based on equality.</param>
            /// <param name="Environment_Id">Will be matched based on equality.</param>
            /// <param name="Active_Indicator">Will be matched based on equality.</param>
            /// <param name="Template_Instance_Name">Will be matched based on equality.</param>
            /// <param name="TransformType_Code">Will be matched based on equality.</param>
            /// <param name="EditorType_Code">Will be matched based on equality.</param>
            /// <exception cref="SqlException">SQL server error.</exception>
            public void ConfigurationFiles_UpdateConfigurationFileInstance(int? ConfigurationFile_Id, string Instance_Name, int? Environment_Id, YNIndicator? Active_Indicator, string Template_Instance_Name, string TransformType_Code, string EditorType_Code)
            {
                var args = ArgFactory.ConfigurationFiles_UpdateConfigurationFileInstance(ConfigurationFile_Id, Instance_Name, Environment_Id, Active_Indicator, Template_Instance_Name, TransformType_Code, EditorType_Code);
                this.ExecuteNonQuery("ConfigurationFiles_UpdateConfigurationFileInstance", args);
            }
            /// <summary>Calls dbo.ConfigurationFiles_UpdateConfigurationFileInstance stored procedure.</summary>
            /// <param name="ConfigurationFile_Id">Will be matched based on equality.</param>
            /// <param name="Instance_Name">Will be matched based on equality.</param>
            /// <param name="Environment_Id">Will be matched based on equality.</param>
            /// <param name="Active_Indicator">Will be matched based on equality.</param>
            /// <param name="Template_Instance_Name">Will be matched based on equality.</param>
            /// <param name="TransformType_Code">Will be matched based on equality.</param>
            /// <param name="EditorType_Code">Will be matched based on equality.</param>
            /// <exception cref="SqlException">SQL server error.</exception>
            public Task ConfigurationFiles_UpdateConfigurationFileInstanceAsync(int? ConfigurationFile_Id, string Instance_Name, int? Environment_Id, YNIndicator? Active_Indicator, string Template_Instance_Name, string TransformType_Code, string EditorType_Code)
            {
                var args = ArgFactory.ConfigurationFiles_UpdateConfigurationFileInstance(ConfigurationFile_Id, Instance_Name, Environment_Id, Active_Indicator, Template_Instance_Name, TransformType_Code, EditorType_Code);
                return this.ExecuteNonQueryAsync("ConfigurationFiles_UpdateConfigurationFileInstance", args);
            }
        }
    }
}
