using Privobex.Data;
namespace Privobex.BuildMaster.Data
{
    public static partial class DB
    {
        /// <summary>
        /// Creates a new configuration file.
        /// </summary>
        /// <param name="Application_Id">Application ID.</param>
        /// <param name="FilePath_Text">The path to the configuration file.</param>
        /// <param name="ConfigurationFile_Name">The name of the configuration file.</param>
        /// <param name="Description_Text">Description of the configuration file.</param>
        /// <param name="ConfigType_Code">Configuration file type code.</param>
        /// <param name="VariableReplacement_Code">Variable replacement type code.</param>
        /// <param name="ConfigurationFile_Id">New configuration file version ID.</param>
        public static System.Nullable<int> ConfigurationFiles_CreateConfigurationFile(System.Nullable<int> Application_Id, string FilePath_Text, string ConfigurationFile_Name, string Description_Text, string ConfigType_Code = null, string VariableReplacement_Code = null, System.Nullable<int> ConfigurationFile_Id = null)
        {
            // ConfigType_Code and VariableReplacement_Code default to null when omitted; the
            // returned nullable int is the ID of the new file.
            return Context.Default.ConfigurationFiles_CreateConfigurationFile(Application_Id, FilePath_Text, ConfigurationFile_Name, Description_Text, ConfigType_Code, VariableReplacement_Code, ConfigurationFile_Id);
        }
        /// <summary>
        /// Creates a new configuration file.
        /// </summary>
        /// <param name="Application_Id">Application ID.</param>
        /// <param name="FilePath_Text">The path to the configuration file.</param>
        /// <param name="ConfigurationFile_Name">The name of the configuration file.</param>
        /// <param name="Description_Text">Description of the configuration file.</param>
        /// <param name="ConfigType_Code">Configuration file type code.</param>
        /// <param name="VariableReplacement_Code">Variable replacement type code.</param>
        /// <param name="ConfigurationFile_Id">New configuration file version ID.</param>
        public static System.Threading.Tasks.Task<System.Nullable<int>> ConfigurationFiles_CreateConfigurationFileAsync(System.Nullable<int> Application_Id, string FilePath_Text, string ConfigurationFile_Name, string Description_Text, string ConfigType_Code = null, string VariableReplacement_Code = null, System.Nullable<int> ConfigurationFile_Id = null)
        {
            // This forwards all seven arguments in declaration order and returns the new ID
            // through the task.
            return Context.Default.ConfigurationFiles_CreateConfigurationFileAsync(Application_Id, FilePath_Text, ConfigurationFile_Name, Description_Text, ConfigType_Code, VariableReplacement_Code, ConfigurationFile_Id);
        }
        /// <summary>
        /// Creates a new configuration file instance.
        /// </summary>
        /// <param name="ConfigurationFile_Id">Original file ID.</param>
        /// <param name="Instance_Name">Instance name.</param>
        /// <param name="Environment_Id">Environment to create the instance for.</param>
        /// <param name="Template_Indicator">Indicates if the instance is used as a template for its environment.</param>
        /// <param name="Template_Instance_Name">Template name.</param>
        /// <param name="TransformType_Code">Transform type code.</param>
        /// <param name="EditorType_Code">Editor type code.</param>
        public static void ConfigurationFiles_CreateConfigurationFileInstance(System.Nullable<int> ConfigurationFile_Id, string Instance_Name, System.Nullable<int> Environment_Id, System.Nullable<YNIndicator> Template_Indicator, string Template_Instance_Name, string TransformType_Code, string EditorType_Code)
        {
            // Nothing is returned, so the new instance is afterwards identified by the file ID
            // together with Instance_Name.
            Context.Default.ConfigurationFiles_CreateConfigurationFileInstance(ConfigurationFile_Id, Instance_Name, Environment_Id, Template_Indicator, Template_Instance_Name, TransformType_Code, EditorType_Code);
        }
        /// <summary>
        /// Creates a new configuration file instance.
        /// </summary>
        /// <param name="ConfigurationFile_Id">Original file ID.</param>
        /// <param name="Instance_Name">Instance name.</param>
        /// <param name="Environment_Id">Environment to create the instance for.</param>
        /// <param name="Template_Indicator">Indicates if the instance is used as a template for its environment.</param>
        /// <param name="Template_Instance_Name">Template name.</param>
        /// <param name="TransformType_Code">Transform type code.</param>
        /// <param name="EditorType_Code">Editor type code.</param>
        public static System.Threading.Tasks.Task ConfigurationFiles_CreateConfigurationFileInstanceAsync(System.Nullable<int> ConfigurationFile_Id, string Instance_Name, System.Nullable<int> Environment_Id, System.Nullable<YNIndicator> Template_Indicator, string Template_Instance_Name, string TransformType_Code, string EditorType_Code)
        {
            // This forwards the same seven arguments as the synchronous overload, with the
            // template fields passed through unchanged.
            return Context.Default.ConfigurationFiles_CreateConfigurationFileInstanceAsync(ConfigurationFile_Id, Instance_Name, Environment_Id, Template_Indicator, Template_Instance_Name, TransformType_Code, EditorType_Code);
        }
        /// <summary>
        /// Creates configuration file versions from a bulk table. Note that this is NOT the intended method to create single versions.
        /// </summary>
        /// <param name="ConfigurationFile_Id">Original file ID.</param>
        /// <param name="ConfigurationFiles_Xml">Table type that contains versions and their underlying raw binary files.</param>
        /// <param name="ReleaseNumbers_Csv">CSV releases to assign to the new versions.</param>
        public static void ConfigurationFiles_CreateConfigurationFileVersions(System.Nullable<int> ConfigurationFile_Id, string ConfigurationFiles_Xml, string ReleaseNumbers_Csv)
        {
            // The versions arrive as one XML string and the releases as one CSV string; this
            // wrapper passes both along exactly as received.
            Context.Default.ConfigurationFiles_CreateConfigurationFileVersions(ConfigurationFile_Id, ConfigurationFiles_Xml, ReleaseNumbers_Csv);
        }
        /// <summary>
        /// Creates configuration file versions from a bulk table. Note that this is NOT the intended method to create single versions.
        /// </summary>
        /// <param name="ConfigurationFile_Id">Original file ID.</param>
        /// <param name="ConfigurationFiles_Xml">Table type that contains versions and their underlying raw binary files.</param>
        /// <param name="ReleaseNumbers_Csv">CSV releases to assign to the new versions.</param>
        public static System.Threading.Tasks.Task ConfigurationFiles_CreateConfigurationFileVersionsAsync(System.Nullable<int> ConfigurationFile_Id, string ConfigurationFiles_Xml, string ReleaseNumbers_Csv)
        {
            // The async overload forwards the same three values without touching the XML or the
            // CSV.
            return Context.Default.ConfigurationFiles_CreateConfigurationFileVersionsAsync(ConfigurationFile_Id, ConfigurationFiles_Xml, ReleaseNumbers_Csv);
        }
        /// <summary>
        /// Creates a new configuration file deployment record.
        /// </summary>
        public static System.Nullable<int> ConfigurationFiles_DeployConfigurationFile(System.Nullable<int> Execution_Id, System.Nullable<int> ConfigurationFile_Id, string Instance_Name, System.Nullable<int> Version_Number, System.Nullable<int> Server_Id, string DeployedTo_Path, string DeployedBy_User_Name, System.Nullable<int> ConfigurationFileDeployment_Id = null)
        {
            // Leaving ConfigurationFileDeployment_Id null records a new deployment; the returned
            // nullable int is the deployment record's ID.
            return Context.Default.ConfigurationFiles_DeployConfigurationFile(Execution_Id, ConfigurationFile_Id, Instance_Name, Version_Number, Server_Id, DeployedTo_Path, DeployedBy_User_Name, ConfigurationFileDeployment_Id);
        }
        /// <summary>
        /// Creates a new configuration file deployment record.
        /// </summary>
        public static System.Threading.Tasks.Task<System.Nullable<int>> ConfigurationFiles_DeployConfigurationFileAsync(System.Nullable<int> Execution_Id, System.Nullable<int> ConfigurationFile_Id, string Instance_Name, System.Nullable<int> Version_Number, System.Nullable<int> Server_Id, string DeployedTo_Path, string DeployedBy_User_Name, System.Nullable<int> ConfigurationFileDeployment_Id = null)
        {
            // The deployment ID is only available once the caller awaits the returned task.
            return Context.Default.ConfigurationFiles_DeployConfigurationFileAsync(Execution_Id, ConfigurationFile_Id, Instance_Name, Version_Number, Server_Id, DeployedTo_Path, DeployedBy_User_Name, ConfigurationFileDeployment_Id);
        }
        /// <summary>
        /// Fills in gaps in the version numbers for a specified configuration file.
        /// </summary>
        public static void ConfigurationFiles_FillVersionGaps(System.Nullable<int> ConfigurationFile_Id)
        {
            // Only the file ID is sent; what counts as a gap and how it is filled is decided
            // inside the procedure.
            Context.Default.ConfigurationFiles_FillVersionGaps(ConfigurationFile_Id);
        }
        /// <summary>
        /// Fills in gaps in the version numbers for a specified configuration file.
        /// </summary>
        public static System.Threading.Tasks.Task ConfigurationFiles_FillVersionGapsAsync(System.Nullable<int> ConfigurationFile_Id)
        {
            // The task is returned unawaited, the same pattern as the synchronous overload.
            return Context.Default.ConfigurationFiles_FillVersionGapsAsync(ConfigurationFile_Id);
        }
        /// <summary>
        /// Retrieves configuration file metadata.
        /// </summary>
        /// <param name="ConfigurationFile_Id">Original file ID.</param>
        /// <param name="IncludeInactiveInstances_Indicator">Provides metadata for inactive instances if true.</param>
        public static DB.Outputs.ConfigurationFiles_GetConfigurationFile ConfigurationFiles_GetConfigurationFile(System.Nullable<int> ConfigurationFile_Id, System.Nullable<YNIndicator> IncludeInactiveInstances_Indicator = null)
        {
            // The result is a multi-result Outputs object rather than a single row, so it is
            // returned as is without ToList.
            return Context.Default.ConfigurationFiles_GetConfigurationFile(ConfigurationFile_Id, IncludeInactiveInstances_Indicator);
        }
        /// <summary>
        /// Retrieves configuration file metadata.
        /// </summary>
        /// <param name="ConfigurationFile_Id">Original file ID.</param>
        /// <param name="IncludeInactiveInstances_Indicator">Provides metadata for inactive instances if true.</param>
        public static System.Threading.Tasks.Task<DB.Outputs.ConfigurationFiles_GetConfigurationFile> ConfigurationFiles_GetConfigurationFileAsync(System.Nullable<int> ConfigurationFile_Id, System.Nullable<YNIndicator> IncludeInactiveInstances_Indicator = null)
        {
            // This returns the same Outputs type as the synchronous overload, wrapped in a task.
            return Context.Default.ConfigurationFiles_GetConfigurationFileAsync(ConfigurationFile_Id, IncludeInactiveInstances_Indicator);
        }
        /// <summary>
        /// Retrieves configuration file deployment history.
        /// </summary>
        /// <param name="Application_Id">Application ID.</param>
        /// <param name="ConfigurationFile_Id">Specifies the configuration file by ID, or all configuration files if not specified.</param>
        /// <param name="Instance_Name">Optionally filters results to the file instance with the specified name.</param>
        /// <param name="Server_Id">Optionally filters results to the file instance with the specified target server.</param>
        /// <param name="File_Count">Specifies the maximum number of file objects to return per configuration file or instance.</param>
        public static System.Collections.Generic.IList<Tables.ConfigurationFileDeployments_Extended> ConfigurationFiles_GetConfigurationFileDeployments(System.Nullable<int> Application_Id, System.Nullable<int> ConfigurationFile_Id = null, string Instance_Name = null, System.Nullable<int> Server_Id = null, System.Nullable<int> File_Count = null)
        {
            // Leaving the optional filters null sends nulls to the procedure; File_Count limits
            // how many records come back for each file or instance.
            return System.Linq.Enumerable.ToList(Context.Default.ConfigurationFiles_GetConfigurationFileDeployments(Application_Id, ConfigurationFile_Id, Instance_Name, Server_Id, File_Count));
        }
        /// <summary>
        /// Retrieves configuration file deployment history.
        /// </summary>
        /// <param name="Application_Id">Application ID.</param>
        /// <param name="ConfigurationFile_Id">Specifies the configuration file by ID, or all configuration files if not specified.</param>
        /// <param name="Instance_Name">Optionally filters results to the file instance with the specified name.</param>
        /// <param name="Server_Id">Optionally filters results to the file instance with the specified target server.</param>
        /// <param name="File_Count">Specifies the maximum number of file objects to return per configuration file or instance.</param>
        public static System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.ConfigurationFileDeployments_Extended>> ConfigurationFiles_GetConfigurationFileDeploymentsAsync(System.Nullable<int> Application_Id, System.Nullable<int> ConfigurationFile_Id = null, string Instance_Name = null, System.Nullable<int> Server_Id = null, System.Nullable<int> File_Count = null)
        {
            // The async overload takes the same optional filters with the same null defaults.
            return Context.Default.ConfigurationFiles_GetConfigurationFileDeploymentsAsync(Application_Id, ConfigurationFile_Id, Instance_Name, Server_Id, File_Count);
        }
        /// <summary>
        /// Retrieves configuration file instance metadata.
        /// </summary>
        /// <param name="Application_Id">Application ID.</param>
        /// <param name="Active_Indicator">Fetches instance metadata filtered to the active/inactive state indicated if true/false.</param>
        public static System.Collections.Generic.IList<Tables.ConfigurationFileInstances_Extended> ConfigurationFiles_GetConfigurationFileInstances(System.Nullable<int> Application_Id = null, System.Nullable<YNIndicator> Active_Indicator = null)
        {
            // With both arguments null, no application or active-state filter is sent.
            return System.Linq.Enumerable.ToList(Context.Default.ConfigurationFiles_GetConfigurationFileInstances(Application_Id, Active_Indicator));
        }
        /// <summary>
        /// Retrieves configuration file instance metadata.
        /// </summary>
        /// <param name="Application_Id">Application ID.</param>
        /// <param name="Active_Indicator">Fetches instance metadata filtered to the active/inactive state indicated if true/false.</param>
        public static System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.ConfigurationFileInstances_Extended>> ConfigurationFiles_GetConfigurationFileInstancesAsync(System.Nullable<int> Application_Id = null, System.Nullable<YNIndicator> Active_Indicator = null)
        {
            // This delegates to the async context call with the same two optional filters.
            return Context.Default.ConfigurationFiles_GetConfigurationFileInstancesAsync(Application_Id, Active_Indicator);
        }
        /// <summary>
        /// Retrieves configuration file metadata.
        /// </summary>
        /// <param name="Application_Id">Application ID.</param>
        /// <param name="IncludeInactive_Indicator">Provides metadata for inactive files if true.</param>
        /// <param name="IncludeInstances_Indicator">Optionally provides metadata for file instances if true.</param>
        /// <param name="IncludeVersions_Indicator">Provides metadata for all versions up to 25; otherwise provides metadata for the 5 most recent versions.</param>
        public static DB.Outputs.ConfigurationFiles_GetConfigurationFiles ConfigurationFiles_GetConfigurationFiles(System.Nullable<int> Application_Id = null, System.Nullable<YNIndicator> IncludeInactive_Indicator = null, System.Nullable<YNIndicator> IncludeInstances_Indicator = null, System.Nullable<YNIndicator> IncludeVersions_Indicator = null)
        {
            // The three indicators are independent, and IncludeVersions_Indicator switches between
            // two version limits that the procedure applies.
            return Context.Default.ConfigurationFiles_GetConfigurationFiles(Application_Id, IncludeInactive_Indicator, IncludeInstances_Indicator, IncludeVersions_Indicator);
        }
        /// <summary>
        /// Retrieves configuration file metadata.
        /// </summary>
        /// <param name="Application_Id">Application ID.</param>
        /// <param name="IncludeInactive_Indicator">Provides metadata for inactive files if true.</param>
        /// <param name="IncludeInstances_Indicator">Optionally provides metadata for file instances if true.</param>
        /// <param name="IncludeVersions_Indicator">Provides metadata for all versions up to 25; otherwise provides metadata for the 5 most recent versions.</param>
        public static System.Threading.Tasks.Task<DB.Outputs.ConfigurationFiles_GetConfigurationFiles> ConfigurationFiles_GetConfigurationFilesAsync(System.Nullable<int> Application_Id = null, System.Nullable<YNIndicator> IncludeInactive_Indicator = null, System.Nullable<YNIndicator> IncludeInstances_Indicator = null, System.Nullable<YNIndicator> IncludeVersions_Indicator = null)
        {
            // The async overload returns the same Outputs shape once the task is awaited.
            return Context.Default.ConfigurationFiles_GetConfigurationFilesAsync(Application_Id, IncludeInactive_Indicator, IncludeInstances_Indicator, IncludeVersions_Indicator);
        }
        /// <summary>
        /// Retrieves configuration file version data.
        /// </summary>
        /// <param name="ConfigurationFile_Id">Original file ID.</param>
        /// <param name="Instance_Name">Instance name, null value means return all instances.</param>
        /// <param name="Version_Number">Version to fetch, null value means return all versions.</param>
        public static System.Collections.Generic.IList<Tables.ConfigurationFileVersions_Extended> ConfigurationFiles_GetConfigurationFileVersion(System.Nullable<int> ConfigurationFile_Id, string Instance_Name = null, System.Nullable<int> Version_Number = null)
        {
            // A null Instance_Name or Version_Number widens the result, so the list can hold every
            // instance and version of the file.
            return System.Linq.Enumerable.ToList(Context.Default.ConfigurationFiles_GetConfigurationFileVersion(ConfigurationFile_Id, Instance_Name, Version_Number));
        }
        /// <summary>
        /// Retrieves configuration file version data.
        /// </summary>
        /// <param name="ConfigurationFile_Id">Original file ID.</param>
        /// <param name="Instance_Name">Instance name, null value means return all instances.</param>
        /// <param name="Version_Number">Version to fetch, null value means return all versions.</param>
        public static System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.ConfigurationFileVersions_Extended>> ConfigurationFiles_GetConfigurationFileVersionAsync(System.Nullable<int> ConfigurationFile_Id, string Instance_Name = null, System.Nullable<int> Version_Number = null)
        {
            // The task is returned directly, in the same argument order as the synchronous
            // overload.
            return Context.Default.ConfigurationFiles_GetConfigurationFileVersionAsync(ConfigurationFile_Id, Instance_Name, Version_Number);
        }
        /// <summary>
        /// Retrieves configuration file version data.
        /// </summary>
        /// <param name="ConfigurationFile_Id">Original file ID.</param>
        /// <param name="Instance_Name">Instance name, null value means return all instances.</param>
        public static System.Collections.Generic.IList<Tables.ConfigurationFileVersions_Extended> ConfigurationFiles_GetConfigurationFileVersions(System.Nullable<int> ConfigurationFile_Id, string Instance_Name = null)
        {
            // This returns the same row type as the single-version lookup, without a
            // Version_Number filter.
            return System.Linq.Enumerable.ToList(Context.Default.ConfigurationFiles_GetConfigurationFileVersions(ConfigurationFile_Id, Instance_Name));
        }
        /// <summary>
        /// Retrieves configuration file version data.
        /// </summary>
        /// <param name="ConfigurationFile_Id">Original file ID.</param>
        /// <param name="Instance_Name">Instance name, null value means return all instances.</param>
        public static System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.ConfigurationFileVersions_Extended>> ConfigurationFiles_GetConfigurationFileVersionsAsync(System.Nullable<int> ConfigurationFile_Id, string Instance_Name = null)
        {
            // This delegates to the async context call with the same optional instance filter.
            return Context.Default.ConfigurationFiles_GetConfigurationFileVersionsAsync(ConfigurationFile_Id, Instance_Name);
        }
        /// <summary>
        /// Creates a new configuration file.
        /// </summary>
        /// <param name="Application_Id">Application ID.</param>
        /// <param name="FilePath_Text">The path to the configuration file.</param>
        /// <param name="ConfigurationFile_Name">The name of the configuration file.</param>
        /// <param name="Description_Text">Description of the configuration file.</param>
        /// <param name="Active_Indicator">Indicator value.</param>
        /// <param name="CreatedBy_User_Name">Created by user.</param>
        /// <param name="CreatedOn_Date">Created on date.</param>
        /// <param name="ModifiedBy_User_Name">Modified by user.</param>
        /// <param name="ModifiedOn_Date">Modified on date.</param>
        /// <param name="ConfigType_Code">Configuration file type code.</param>
        /// <param name="VariableReplacement_Code">Variable replacement type code.</param>
        /// <param name="ConfigurationFile_Id">New configuration file version ID.</param>
        public static System.Nullable<int> ConfigurationFiles_ImportConfigurationFile(System.Nullable<int> Application_Id, string FilePath_Text, string ConfigurationFile_Name, string Description_Text, System.Nullable<YNIndicator> Active_Indicator, string CreatedBy_User_Name, System.Nullable<System.DateTime> CreatedOn_Date, string ModifiedBy_User_Name, System.Nullable<System.DateTime> ModifiedOn_Date, string ConfigType_Code = null, string VariableReplacement_Code = null, System.Nullable<int> ConfigurationFile_Id = null)
        {
            // Unlike ConfigurationFiles_CreateConfigurationFile, this also takes the active state
            // and the created and modified audit fields, so imported files can keep values
            // supplied by the caller.
            return Context.Default.ConfigurationFiles_ImportConfigurationFile(Application_Id, FilePath_Text, ConfigurationFile_Name, Description_Text, Active_Indicator, CreatedBy_User_Name, CreatedOn_Date, ModifiedBy_User_Name, ModifiedOn_Date, ConfigType_Code, VariableReplacement_Code, ConfigurationFile_Id);
        }
        /// <summary>
        /// Creates a new configuration file.
        /// </summary>
        /// <param name="Application_Id">Application ID.</param>
        /// <param name="FilePath_Text">The path to the configuration file.</param>
        /// <param name="ConfigurationFile_Name">The name of the configuration file.</param>
        /// <param name="Description_Text">Description of the configuration file.</param>
        /// <param name="Active_Indicator">Indicator value.</param>
        /// <param name="CreatedBy_User_Name">Created by user.</param>
        /// <param name="CreatedOn_Date">Created on date.</param>
        /// <param name="ModifiedBy_User_Name">Modified by user.</param>
        /// <param name="ModifiedOn_Date">Modified on date.</param>
        /// <param name="ConfigType_Code">Configuration file type code.</param>
        /// <param name="VariableReplacement_Code">Variable replacement type code.</param>
        /// <param name="ConfigurationFile_Id">New configuration file version ID.</param>
        public static System.Threading.Tasks.Task<System.Nullable<int>> ConfigurationFiles_ImportConfigurationFileAsync(System.Nullable<int> Application_Id, string FilePath_Text, string ConfigurationFile_Name, string Description_Text, System.Nullable<YNIndicator> Active_Indicator, string CreatedBy_User_Name, System.Nullable<System.DateTime> CreatedOn_Date, string ModifiedBy_User_Name, System.Nullable<System.DateTime> ModifiedOn_Date, string ConfigType_Code = null, string VariableReplacement_Code = null, System.Nullable<int> ConfigurationFile_Id = null)
        {
            // The twelve arguments are forwarded positionally; the user names and dates must stay
            // in the same slots as in the synchronous overload.
            return Context.Default.ConfigurationFiles_ImportConfigurationFileAsync(Application_Id, FilePath_Text, ConfigurationFile_Name, Description_Text, Active_Indicator, CreatedBy_User_Name, CreatedOn_Date, ModifiedBy_User_Name, ModifiedOn_Date, ConfigType_Code, VariableReplacement_Code, ConfigurationFile_Id);
        }
        /// <summary>
        /// Creates a new configuration file instance.
        /// </summary>
        /// <param name="ConfigurationFile_Id">Original file ID.</param>
        /// <param name="Instance_Name">Instance name.</param>
        /// <param name="Active_Indicator">Instance state.</param>
        /// <param name="Environment_Id">Environment to create the instance for.</param>
        /// <param name="Template_Indicator">Indicates if the instance is used as a template for its environment.</param>
        /// <param name="Template_Instance_Name">Template name.</param>
        /// <param name="TransformType_Code">Transform type code.</param>
        /// <param name="EditorType_Code">Editor type code.</param>
        public static void ConfigurationFiles_ImportConfigurationFileInstance(System.Nullable<int> ConfigurationFile_Id, string Instance_Name, System.Nullable<YNIndicator> Active_Indicator, System.Nullable<int> Environment_Id, System.Nullable<YNIndicator> Template_Indicator, string Template_Instance_Name, string TransformType_Code, string EditorType_Code)
        {
            // This is the same as ConfigurationFiles_CreateConfigurationFileInstance except that
            // Active_Indicator is supplied, and it is placed third in the argument list.
            Context.Default.ConfigurationFiles_ImportConfigurationFileInstance(ConfigurationFile_Id, Instance_Name, Active_Indicator, Environment_Id, Template_Indicator, Template_Instance_Name, TransformType_Code, EditorType_Code);
        }
        /// <summary>
        /// Creates a new configuration file instance.
        /// </summary>
        /// <param name="ConfigurationFile_Id">Original file ID.</param>
        /// <param name="Instance_Name">Instance name.</param>
        /// <param name="Active_Indicator">Instance state.</param>
        /// <param name="Environment_Id">Environment to create the instance for.</param>
        /// <param name="Template_Indicator">Indicates if the instance is used as a template for its environment.</param>
        /// <param name="Template_Instance_Name">Template name.</param>
        /// <param name="TransformType_Code">Transform type code.</param>
        /// <param name="EditorType_Code">Editor type code.</param>
        public static System.Threading.Tasks.Task ConfigurationFiles_ImportConfigurationFileInstanceAsync(System.Nullable<int> ConfigurationFile_Id, string Instance_Name, System.Nullable<YNIndicator> Active_Indicator, System.Nullable<int> Environment_Id, System.Nullable<YNIndicator> Template_Indicator, string Template_Instance_Name, string TransformType_Code, string EditorType_Code)
        {
            // The async overload keeps Active_Indicator in the same third position.
            return Context.Default.ConfigurationFiles_ImportConfigurationFileInstanceAsync(ConfigurationFile_Id, Instance_Name, Active_Indicator, Environment_Id, Template_Indicator, Template_Instance_Name, TransformType_Code, EditorType_Code);
        }
        /// <summary>
        /// Creates a new configuration file version.
        /// </summary>
        /// <param name="ConfigurationFile_Id">Original file ID.</param>
        /// <param name="Instance_Name">Instance name.</param>
        /// <param name="Version_Number">Version number to create.</param>
        /// <param name="VersionNotes_Text">Version notes.</param>
        /// <param name="File_Date">Version file data.</param>
        /// <param name="File_Bytes">Version file data.</param>
        /// <param name="CreatedBy_User_Name">Created by user.</param>
        /// <param name="CreatedOn_Date">Created on date.</param>
        public static void ConfigurationFiles_ImportConfigurationFileVersion(System.Nullable<int> ConfigurationFile_Id, string Instance_Name, System.Nullable<int> Version_Number, string VersionNotes_Text, System.Nullable<System.DateTime> File_Date, Privobex.Data.VarBinaryInput File_Bytes, string CreatedBy_User_Name, System.Nullable<System.DateTime> CreatedOn_Date)
        {
            // File_Bytes is sent as a VarBinaryInput, and Version_Number is supplied by the caller
            // instead of being left to the procedure.
            Context.Default.ConfigurationFiles_ImportConfigurationFileVersion(ConfigurationFile_Id, Instance_Name, Version_Number, VersionNotes_Text, File_Date, File_Bytes, CreatedBy_User_Name, CreatedOn_Date);
        }
        /// <summary>
        /// Creates a new configuration file version.
        /// </summary>
        /// <param name="ConfigurationFile_Id">Original file ID.</param>
        /// <param name="Instance_Name">Instance name.</param>
        /// <param name="Version_Number">Version number to create.</param>
        /// <param name="VersionNotes_Text">Version notes.</param>
        /// <param name="File_Date">Version file data.</param>
        /// <param name="File_Bytes">Version file data.</param>
        /// <param name="CreatedBy_User_Name">Created by user.</param>
        /// <param name="CreatedOn_Date">Created on date.</param>
        public static System.Threading.Tasks.Task ConfigurationFiles_ImportConfigurationFileVersionAsync(System.Nullable<int> ConfigurationFile_Id, string Instance_Name, System.Nullable<int> Version_Number, string VersionNotes_Text, System.Nullable<System.DateTime> File_Date, Privobex.Data.VarBinaryInput File_Bytes, string CreatedBy_User_Name, System.Nullable<System.DateTime> CreatedOn_Date)
        {
            // The same VarBinaryInput is passed to the async call; it must stay usable until the
            // task completes.
            return Context.Default.ConfigurationFiles_ImportConfigurationFileVersionAsync(ConfigurationFile_Id, Instance_Name, Version_Number, VersionNotes_Text, File_Date, File_Bytes, CreatedBy_User_Name, CreatedOn_Date);
        }
        /// <summary>
        /// Deletes a configuration file.
        /// </summary>
        /// <param name="ConfigurationFile_Id">Original file ID.</param>
        public static void ConfigurationFiles_PurgeConfigurationFile(System.Nullable<int> ConfigurationFile_Id)
        {
            // The whole file is purged by its ID; this wrapper adds no confirmation and returns
            // nothing.
            Context.Default.ConfigurationFiles_PurgeConfigurationFile(ConfigurationFile_Id);
        }
        /// <summary>
        /// Deletes a configuration file.
        /// </summary>
        /// <param name="ConfigurationFile_Id">Original file ID.</param>
        public static System.Threading.Tasks.Task ConfigurationFiles_PurgeConfigurationFileAsync(System.Nullable<int> ConfigurationFile_Id)
        {
            // The task is returned unawaited, so purge errors surface only when the caller awaits
            // it.
            return Context.Default.ConfigurationFiles_PurgeConfigurationFileAsync(ConfigurationFile_Id);
        }
        /// <summary>
        /// Deletes a configuration file instance. All versions are deleted, unless the UnlinkTemplate_Indicator is false and the instance is a template.
        /// </summary>
        /// <param name="ConfigurationFile_Id">Original file ID.</param>
        /// <param name="Instance_Name">Instance name.</param>
        /// <param name="UnlinkTemplate_Indicator">Indicates whether or not files for the instance should be deleted if it is a template.</param>
        public static void ConfigurationFiles_PurgeConfigurationFileInstance(System.Nullable<int> ConfigurationFile_Id, string Instance_Name, System.Nullable<YNIndicator> UnlinkTemplate_Indicator)
        {
            // UnlinkTemplate_Indicator decides whether a template instance's files are deleted, as
            // the summary describes.
            Context.Default.ConfigurationFiles_PurgeConfigurationFileInstance(ConfigurationFile_Id, Instance_Name, UnlinkTemplate_Indicator);
        }
        /// <summary>
        /// Deletes a configuration file instance. All versions are deleted, unless the UnlinkTemplate_Indicator is false and the instance is a template.
        /// </summary>
        /// <param name="ConfigurationFile_Id">Original file ID.</param>
        /// <param name="Instance_Name">Instance name.</param>
        /// <param name="UnlinkTemplate_Indicator">Indicates whether or not files for the instance should be deleted if it is a template.</param>
        public static System.Threading.Tasks.Task ConfigurationFiles_PurgeConfigurationFileInstanceAsync(System.Nullable<int> ConfigurationFile_Id, string Instance_Name, System.Nullable<YNIndicator> UnlinkTemplate_Indicator)
        {
            // This forwards the same three arguments as the synchronous overload.
            return Context.Default.ConfigurationFiles_PurgeConfigurationFileInstanceAsync(ConfigurationFile_Id, Instance_Name, UnlinkTemplate_Indicator);
        }
        /// <summary>
        /// Updates a configuration file's metadata.
        /// </summary>
        /// <param name="ConfigurationFile_Id">Original file ID.</param>
        /// <param name="Active_Indicator">Indicator value.</param>
        /// <param name="ConfigurationFile_Name">The name of the configuration file.</param>
        /// <param name="FilePath_Text">The path to the configuration file.</param>
        /// <param name="Description_Text">Description of the configuration file.</param>
        /// <param name="ConfigType_Code">Configuration file type code.</param>
        /// <param name="VariableReplacement_Code">Variable replacement type code.</param>
        public static void ConfigurationFiles_UpdateConfigurationFile(System.Nullable<int> ConfigurationFile_Id, System.Nullable<YNIndicator> Active_Indicator, string ConfigurationFile_Name, string FilePath_Text, string Description_Text, string ConfigType_Code = null, string VariableReplacement_Code = null)
        {
            // ConfigType_Code and VariableReplacement_Code default to null when left out, so
            // callers should pass the current values whenever they do not mean to send null.
            Context.Default.ConfigurationFiles_UpdateConfigurationFile(ConfigurationFile_Id, Active_Indicator, ConfigurationFile_Name, FilePath_Text, Description_Text, ConfigType_Code, VariableReplacement_Code);
        }
    }
}
