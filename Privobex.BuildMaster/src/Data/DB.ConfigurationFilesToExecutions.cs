namespace Privobex.BuildMaster.Data
{
    public static partial class DB
    {
        /// <summary>
        /// Saves configuration file definition information based on the ConfigurationFile_Id input.
        /// </summary>
        public static System.Threading.Tasks.Task ConfigurationFiles_UpdateConfigurationFileAsync(int? ConfigurationFile_Id, Privobex.Data.YNIndicator? Active_Indicator, string ConfigurationFile_Name, string FilePath_Text, string Description_Text, string ConfigType_Code = null, string VariableReplacement_Code = null)
        {
            // DB.Context.Default is read on every call, so this method uses whatever context is
            // the default at the moment it runs. Nothing here caches or holds on to a context
            // between calls.
            return DB.Context.Default.ConfigurationFiles_UpdateConfigurationFileAsync(ConfigurationFile_Id, Active_Indicator, ConfigurationFile_Name, FilePath_Text, Description_Text, ConfigType_Code, VariableReplacement_Code);
        }

        /// <summary>
        /// Saves configuration file instance information based on the Instance_Name input.
        /// </summary>
        public static void ConfigurationFiles_UpdateConfigurationFileInstance(int? ConfigurationFile_Id, string Instance_Name, int? Environment_Id, Privobex.Data.YNIndicator? Active_Indicator, string Template_Instance_Name, string TransformType_Code, string EditorType_Code)
        {
            // All seven arguments are passed by position, and four of them are strings. If the
            // order here stops matching the context method, it will still compile but the values
            // will land in the wrong columns.
            DB.Context.Default.ConfigurationFiles_UpdateConfigurationFileInstance(ConfigurationFile_Id, Instance_Name, Environment_Id, Active_Indicator, Template_Instance_Name, TransformType_Code, EditorType_Code);
        }

        /// <summary>
        /// Saves configuration file instance information based on the Instance_Name input.
        /// </summary>
        public static System.Threading.Tasks.Task ConfigurationFiles_UpdateConfigurationFileInstanceAsync(int? ConfigurationFile_Id, string Instance_Name, int? Environment_Id, Privobex.Data.YNIndicator? Active_Indicator, string Template_Instance_Name, string TransformType_Code, string EditorType_Code)
        {
            // The task is returned without being awaited, so this method has no async state
            // machine of its own. If the context throws before it creates its task, the exception
            // reaches the caller directly instead of coming back inside a faulted task.
            return DB.Context.Default.ConfigurationFiles_UpdateConfigurationFileInstanceAsync(ConfigurationFile_Id, Instance_Name, Environment_Id, Active_Indicator, Template_Instance_Name, TransformType_Code, EditorType_Code);
        }

        /// <summary>
        /// Creates a new container registry entry.
        /// </summary>
        public static int? Containers_CreateContainer(string Repository_Name, string SecureResource_Name, string Tag_Name, int? Build_Id = null, int? AddedToBuildIn_Execution_Id = null, string Image_Digest = null, Privobex.Data.YNIndicator? Active_Indicator = null, int? Container_Id = null)
        {
            // A null Container_Id is passed through unchanged. This wrapper makes no choice of its
            // own between creating a new entry and reusing an existing one.
            return DB.Context.Default.Containers_CreateContainer(Repository_Name, SecureResource_Name, Tag_Name, Build_Id, AddedToBuildIn_Execution_Id, Image_Digest, Active_Indicator, Container_Id);
        }

        /// <summary>
        /// Creates a new container registry entry.
        /// </summary>
        public static System.Threading.Tasks.Task<int?> Containers_CreateContainerAsync(string Repository_Name, string SecureResource_Name, string Tag_Name, int? Build_Id = null, int? AddedToBuildIn_Execution_Id = null, string Image_Digest = null, Privobex.Data.YNIndicator? Active_Indicator = null, int? Container_Id = null)
        {
            // The parameters come in the same order and with the same null defaults as the
            // synchronous overload. Keep the two signatures identical so callers can switch
            // between them without changing any arguments.
            return DB.Context.Default.Containers_CreateContainerAsync(Repository_Name, SecureResource_Name, Tag_Name, Build_Id, AddedToBuildIn_Execution_Id, Image_Digest, Active_Indicator, Container_Id);
        }

        /// <summary>
        /// Deletes a container.
        /// </summary>
        public static void Containers_DeleteContainer(int? Container_Id)
        {
            // A null id is forwarded as is. This wrapper does no validation of its own.
            DB.Context.Default.Containers_DeleteContainer(Container_Id);
        }

        /// <summary>
        /// Deletes a container.
        /// </summary>
        public static System.Threading.Tasks.Task Containers_DeleteContainerAsync(int? Container_Id)
        {
            // The task is returned directly rather than awaited, the same as the other
            // asynchronous wrappers in this class.
            return DB.Context.Default.Containers_DeleteContainerAsync(Container_Id);
        }

        /// <summary>
        /// Retrieves container registry entry records.
        /// </summary>
        public static System.Collections.Generic.IList<Tables.Containers_Extended> Containers_GetContainers(string Repository_Name = null, string SecureResource_Name = null, string Tag_Name = null, int? Application_Id = null, int? Build_Id = null)
        {
            // ToList reads the whole result before the method returns, and the List it builds
            // satisfies the IList return type. If the call is removed, the return type no longer
            // fits and the rows would only be read when the caller enumerates them.
            return System.Linq.Enumerable.ToList(DB.Context.Default.Containers_GetContainers(Repository_Name, SecureResource_Name, Tag_Name, Application_Id, Build_Id));
        }

        /// <summary>
        /// Retrieves container registry entry records.
        /// </summary>
        public static System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.Containers_Extended>> Containers_GetContainersAsync(string Repository_Name = null, string SecureResource_Name = null, string Tag_Name = null, int? Application_Id = null, int? Build_Id = null)
        {
            // The context already returns a Task of IList, so nothing is materialised here. Unlike
            // the synchronous overload, this method does not copy the result into a new List.
            return DB.Context.Default.Containers_GetContainersAsync(Repository_Name, SecureResource_Name, Tag_Name, Application_Id, Build_Id);
        }

        /// <summary>
        /// Sets the active status of a supplied container.
        /// </summary>
        public static void Containers_SetActive(int? Container_Id, Privobex.Data.YNIndicator? Active_Indicator)
        {
            // A null Active_Indicator is passed through without a default, so what null means is
            // decided past this layer.
            DB.Context.Default.Containers_SetActive(Container_Id, Active_Indicator);
        }

        /// <summary>
        /// Sets the active status of a supplied container.
        /// </summary>
        public static System.Threading.Tasks.Task Containers_SetActiveAsync(int? Container_Id, Privobex.Data.YNIndicator? Active_Indicator)
        {
            // This is the asynchronous counterpart of Containers_SetActive, with the same
            // arguments in the same order.
            return DB.Context.Default.Containers_SetActiveAsync(Container_Id, Active_Indicator);
        }

        /// <summary>
        /// Creates or updates a credential
        /// </summary>
        public static int? Credentials_CreateOrUpdateCredential(string Credential_Name, int? Environment_Id, int? Application_Id, string LegacyResourceCredentialType_Name, string Configuration_Xml, Privobex.Data.YNIndicator? AllowFunctionAccess_Indicator, int? Credential_Id = null)
        {
            // Credential_Id comes last and defaults to null, so callers that leave it out still
            // reach the context with an explicit null. LegacyResourceCredentialType_Name and
            // Configuration_Xml are both strings that sit next to each other, so keep their order
            // in step with the context method.
            return DB.Context.Default.Credentials_CreateOrUpdateCredential(Credential_Name, Environment_Id, Application_Id, LegacyResourceCredentialType_Name, Configuration_Xml, AllowFunctionAccess_Indicator, Credential_Id);
        }

        /// <summary>
        /// Creates or updates a credential
        /// </summary>
        public static System.Threading.Tasks.Task<int?> Credentials_CreateOrUpdateCredentialAsync(string Credential_Name, int? Environment_Id, int? Application_Id, string LegacyResourceCredentialType_Name, string Configuration_Xml, Privobex.Data.YNIndicator? AllowFunctionAccess_Indicator, int? Credential_Id = null)
        {
            // The task is returned unawaited, with the same argument order as the synchronous
            // overload.
            return DB.Context.Default.Credentials_CreateOrUpdateCredentialAsync(Credential_Name, Environment_Id, Application_Id, LegacyResourceCredentialType_Name, Configuration_Xml, AllowFunctionAccess_Indicator, Credential_Id);
        }

        /// <summary>
        /// Deletes a credential
        /// </summary>
        public static void Credentials_DeleteCredential(int? Credential_Id)
        {
            // A null id is forwarded unchanged. This wrapper adds no existence check before the
            // delete.
            DB.Context.Default.Credentials_DeleteCredential(Credential_Id);
        }

        /// <summary>
        /// Deletes a credential
        /// </summary>
        public static System.Threading.Tasks.Task Credentials_DeleteCredentialAsync(int? Credential_Id)
        {
            // The task is returned directly. Exceptions raised while the call is being set up
            // therefore surface synchronously to the caller.
            return DB.Context.Default.Credentials_DeleteCredentialAsync(Credential_Id);
        }

        /// <summary>
        /// Returns the specified credential.
        /// </summary>
        public static Tables.Credentials_Extended Credentials_GetCredential(int? Credential_Id)
        {
            // The result object is returned exactly as the context gives it. This layer adds no
            // null handling or mapping.
            return DB.Context.Default.Credentials_GetCredential(Credential_Id);
        }

        /// <summary>
        /// Returns the specified credential.
        /// </summary>
        public static System.Threading.Tasks.Task<Tables.Credentials_Extended> Credentials_GetCredentialAsync(int? Credential_Id)
        {
            // This is the asynchronous counterpart of Credentials_GetCredential, and it likewise
            // returns the context's result unchanged.
            return DB.Context.Default.Credentials_GetCredentialAsync(Credential_Id);
        }

        /// <summary>
        /// Returns the credential that has the specified name and application and environment Ids.
        /// </summary>
        public static Tables.Credentials_Extended Credentials_GetCredentialByName(string Credential_Name, int? Application_Id = null, int? Environment_Id = null)
        {
            // Application_Id and Environment_Id default to null when the caller leaves them out.
            // Whether null narrows or widens the match is decided past this layer.
            return DB.Context.Default.Credentials_GetCredentialByName(Credential_Name, Application_Id, Environment_Id);
        }

        /// <summary>
        /// Returns the credential that has the specified name and application and environment Ids.
        /// </summary>
        public static System.Threading.Tasks.Task<Tables.Credentials_Extended> Credentials_GetCredentialByNameAsync(string Credential_Name, int? Application_Id = null, int? Environment_Id = null)
        {
            // This takes the same optional arguments as the synchronous overload, in the same
            // order.
            return DB.Context.Default.Credentials_GetCredentialByNameAsync(Credential_Name, Application_Id, Environment_Id);
        }

        /// <summary>
        /// Returns all credentials.
        /// </summary>
        public static System.Collections.Generic.IList<Tables.Credentials_Extended> Credentials_GetCredentials()
        {
            // ToList fully reads the result before the method returns, and the List it builds fits
            // the IList return type.
            return System.Linq.Enumerable.ToList(DB.Context.Default.Credentials_GetCredentials());
        }

        /// <summary>
        /// Returns all credentials.
        /// </summary>
        public static System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.Credentials_Extended>> Credentials_GetCredentialsAsync()
        {
            // The context's task is returned as is, with no copy into a new List.
            return DB.Context.Default.Credentials_GetCredentialsAsync();
        }

        /// <summary>
        /// Gets information about the database
        /// </summary>
        public static Tables.DatabaseInfo_Extended Database_GetInfo()
        {
            // This method takes no arguments and returns the context's result unchanged.
            return DB.Context.Default.Database_GetInfo();
        }

        /// <summary>
        /// Gets information about the database
        /// </summary>
        public static System.Threading.Tasks.Task<Tables.DatabaseInfo_Extended> Database_GetInfoAsync()
        {
            // This is the asynchronous counterpart of Database_GetInfo.
            return DB.Context.Default.Database_GetInfoAsync();
        }

        /// <summary>
        /// Updates database statistics
        /// </summary>
        public static void Database_UpdateStats()
        {
            // This wrapper takes no arguments, so what gets updated is decided entirely by the
            // context.
            DB.Context.Default.Database_UpdateStats();
        }

        /// <summary>
        /// Updates database statistics
        /// </summary>
        public static System.Threading.Tasks.Task Database_UpdateStatsAsync()
        {
            // The task is returned unawaited.
            return DB.Context.Default.Database_UpdateStatsAsync();
        }

        /// <summary>
        /// Creates a change script execution for the supplied list of script IDs.
        /// </summary>
        public static int? DatabaseChangeScripts_CreateExecution(int? DatabaseConnection_Id, string ScriptIds_Csv, int? Execution_Id = null)
        {
            // ScriptIds_Csv is forwarded as one string. Nothing in this method splits, trims or
            // checks the list, and an empty or malformed value goes through unchanged.
            return DB.Context.Default.DatabaseChangeScripts_CreateExecution(DatabaseConnection_Id, ScriptIds_Csv, Execution_Id);
        }

        /// <summary>
        /// Creates a change script execution for the supplied list of script IDs.
        /// </summary>
        public static System.Threading.Tasks.Task<int?> DatabaseChangeScripts_CreateExecutionAsync(int? DatabaseConnection_Id, string ScriptIds_Csv, int? Execution_Id = null)
        {
            // This forwards the same single comma-separated string as the synchronous overload
            // does.
            return DB.Context.Default.DatabaseChangeScripts_CreateExecutionAsync(DatabaseConnection_Id, ScriptIds_Csv, Execution_Id);
        }

        /// <summary>
        /// Creates or updates a database change script for the supplied Script_Id or Release_Number and Script_Name
        /// </summary>
        public static int? DatabaseChangeScripts_CreateOrUpdateChangeScript(int? Application_Id, string Release_Number, string Script_Name, string Script_Text, Privobex.Data.YNIndicator? Active_Indicator, string Group_Name = null, int? Script_Id = null)
        {
            // Release_Number, Script_Name and Script_Text are neighbouring string parameters. A
            // reordering here would compile without error, so keep them in step with the context
            // method.
            return DB.Context.Default.DatabaseChangeScripts_CreateOrUpdateChangeScript(Application_Id, Release_Number, Script_Name, Script_Text, Active_Indicator, Group_Name, Script_Id);
        }

        /// <summary>
        /// Creates or updates a database change script for the supplied Script_Id or Release_Number and Script_Name
        /// </summary>
        public static System.Threading.Tasks.Task<int?> DatabaseChangeScripts_CreateOrUpdateChangeScriptAsync(int? Application_Id, string Release_Number, string Script_Name, string Script_Text, Privobex.Data.YNIndicator? Active_Indicator, string Group_Name = null, int? Script_Id = null)
        {
            // This is the asynchronous counterpart, with the same defaults for Group_Name and
            // Script_Id.
            return DB.Context.Default.DatabaseChangeScripts_CreateOrUpdateChangeScriptAsync(Application_Id, Release_Number, Script_Name, Script_Text, Active_Indicator, Group_Name, Script_Id);
        }

        /// <summary>
        /// Deletes a database change script
        /// </summary>
        public static void DatabaseChangeScripts_DeleteChangeScript(int? Script_Id)
        {
            // The id is forwarded unchanged, with no check done here.
            DB.Context.Default.DatabaseChangeScripts_DeleteChangeScript(Script_Id);
        }

        /// <summary>
        /// Deletes a database change script
        /// </summary>
        public static System.Threading.Tasks.Task DatabaseChangeScripts_DeleteChangeScriptAsync(int? Script_Id)
        {
            // The task is returned directly.
            return DB.Context.Default.DatabaseChangeScripts_DeleteChangeScriptAsync(Script_Id);
        }

        /// <summary>
        /// Retrieves information about the supplied database change script
        /// </summary>
        public static Tables.DatabaseChangeScripts_Extended DatabaseChangeScripts_GetChangeScript(int? Script_Id)
        {
            // The record is returned exactly as the context gives it.
            return DB.Context.Default.DatabaseChangeScripts_GetChangeScript(Script_Id);
        }

        /// <summary>
        /// Retrieves information about the supplied database change script
        /// </summary>
        public static System.Threading.Tasks.Task<Tables.DatabaseChangeScripts_Extended> DatabaseChangeScripts_GetChangeScriptAsync(int? Script_Id)
        {
            // This is the asynchronous counterpart of DatabaseChangeScripts_GetChangeScript.
            return DB.Context.Default.DatabaseChangeScripts_GetChangeScriptAsync(Script_Id);
        }

        /// <summary>
        /// Gets a list of Database Change scripts defined for the specified application
        /// </summary>
        public static System.Collections.Generic.IList<Tables.DatabaseChangeScripts_Extended> DatabaseChangeScripts_GetChangeScripts(int? Application_Id, string Release_Number = null, Privobex.Data.YNIndicator? IncludeInactive_Indicator = null, int? DatabaseChangeScript_Count = null)
        {
            // ToList reads every row before the method returns. DatabaseChangeScript_Count is
            // passed through as given, so a null value means no limit is applied at this layer.
            return System.Linq.Enumerable.ToList(DB.Context.Default.DatabaseChangeScripts_GetChangeScripts(Application_Id, Release_Number, IncludeInactive_Indicator, DatabaseChangeScript_Count));
        }

        /// <summary>
        /// Gets a list of Database Change scripts defined for the specified application
        /// </summary>
        public static System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.DatabaseChangeScripts_Extended>> DatabaseChangeScripts_GetChangeScriptsAsync(int? Application_Id, string Release_Number = null, Privobex.Data.YNIndicator? IncludeInactive_Indicator = null, int? DatabaseChangeScript_Count = null)
        {
            // The context's list task is returned as is.
            return DB.Context.Default.DatabaseChangeScripts_GetChangeScriptsAsync(Application_Id, Release_Number, IncludeInactive_Indicator, DatabaseChangeScript_Count);
        }

        /// <summary>
        /// Returns information about a Database Change Script Execution
        /// </summary>
        public static Tables.DatabaseChangeScriptExecutions_Extended DatabaseChangeScripts_GetExecution(int? Execution_Id)
        {
            // Execution_Id is forwarded unchanged, and the result is returned without any mapping.
            return DB.Context.Default.DatabaseChangeScripts_GetExecution(Execution_Id);
        }

        /// <summary>
        /// Returns information about a Database Change Script Execution
        /// </summary>
        public static System.Threading.Tasks.Task<Tables.DatabaseChangeScriptExecutions_Extended> DatabaseChangeScripts_GetExecutionAsync(int? Execution_Id)
        {
            // This is the asynchronous counterpart of DatabaseChangeScripts_GetExecution.
            return DB.Context.Default.DatabaseChangeScripts_GetExecutionAsync(Execution_Id);
        }

        /// <summary>
        /// Imports a change script or updates an existing change script.
        /// Returns the Script_Id of the imported change script.
        /// </summary>
        public static int? DatabaseChangeScripts_ImportChangeScript(string Script_Name, string Script_Text, Privobex.Data.YNIndicator? Active_Indicator, string CreatedBy_User_Name, System.DateTime? CreatedOn_Date, string ModifiedBy_User_Name, System.DateTime? ModifiedOn_Date, System.Guid? Script_Guid, int? Release_Id, int? Script_Id = null)
        {
            // There are ten positional arguments, including two user-name strings and two dates
            // that share a type. Swapping CreatedBy and ModifiedBy, or their dates, would compile
            // without error, so keep the order matched to the context method.
            return DB.Context.Default.DatabaseChangeScripts_ImportChangeScript(Script_Name, Script_Text, Active_Indicator, CreatedBy_User_Name, CreatedOn_Date, ModifiedBy_User_Name, ModifiedOn_Date, Script_Guid, Release_Id, Script_Id);
        }

        /// <summary>
        /// Imports a change script or updates an existing change script.
        /// Returns the Script_Id of the imported change script.
        /// </summary>
        public static System.Threading.Tasks.Task<int?> DatabaseChangeScripts_ImportChangeScriptAsync(string Script_Name, string Script_Text, Privobex.Data.YNIndicator? Active_Indicator, string CreatedBy_User_Name, System.DateTime? CreatedOn_Date, string ModifiedBy_User_Name, System.DateTime? ModifiedOn_Date, System.Guid? Script_Guid, int? Release_Id, int? Script_Id = null)
        {
            // This uses the same ten-argument order as the synchronous overload.
            return DB.Context.Default.DatabaseChangeScripts_ImportChangeScriptAsync(Script_Name, Script_Text, Active_Indicator, CreatedBy_User_Name, CreatedOn_Date, ModifiedBy_User_Name, ModifiedOn_Date, Script_Guid, Release_Id, Script_Id);
        }

        /// <summary>
        /// Creates or updates a database connection.
        /// </summary>
        public static int? DatabaseConnections_CreateOrUpdateConnection(string DatabaseConnection_Name, string DatabaseConnection_Description, string DatabaseConnection_Configuration, int? ExecuteOn_Server_Id, int? Application_Id, int? Environment_Id, Privobex.Data.YNIndicator? RestrictEnvironment_Indicator, int? DatabaseConnection_Id = null)
        {
            // The name, description and configuration strings sit next to each other, and a
            // mismatch in their order would not be caught by the compiler.
            return DB.Context.Default.DatabaseConnections_CreateOrUpdateConnection(DatabaseConnection_Name, DatabaseConnection_Description, DatabaseConnection_Configuration, ExecuteOn_Server_Id, Application_Id, Environment_Id, RestrictEnvironment_Indicator, DatabaseConnection_Id);
        }

        /// <summary>
        /// Creates or updates a database connection.
        /// </summary>
        public static System.Threading.Tasks.Task<int?> DatabaseConnections_CreateOrUpdateConnectionAsync(string DatabaseConnection_Name, string DatabaseConnection_Description, string DatabaseConnection_Configuration, int? ExecuteOn_Server_Id, int? Application_Id, int? Environment_Id, Privobex.Data.YNIndicator? RestrictEnvironment_Indicator, int? DatabaseConnection_Id = null)
        {
            // The task is returned unawaited, with the same argument order as the synchronous
            // overload.
            return DB.Context.Default.DatabaseConnections_CreateOrUpdateConnectionAsync(DatabaseConnection_Name, DatabaseConnection_Description, DatabaseConnection_Configuration, ExecuteOn_Server_Id, Application_Id, Environment_Id, RestrictEnvironment_Indicator, DatabaseConnection_Id);
        }

        /// <summary>
        /// Deletes a database connection
        /// </summary>
        public static void DatabaseConnections_DeleteConnection(int? DatabaseConnection_Id)
        {
            // The id is forwarded unchanged.
            DB.Context.Default.DatabaseConnections_DeleteConnection(DatabaseConnection_Id);
        }

        /// <summary>
        /// Deletes a database connection
        /// </summary>
        public static System.Threading.Tasks.Task DatabaseConnections_DeleteConnectionAsync(int? DatabaseConnection_Id)
        {
            // The task is returned directly.
            return DB.Context.Default.DatabaseConnections_DeleteConnectionAsync(DatabaseConnection_Id);
        }

        /// <summary>
        /// Retrieves connection information
        /// </summary>
        public static Tables.DatabaseConnections_Extended DatabaseConnections_GetConnection(int? DatabaseConnection_Id)
        {
            // The record is returned exactly as the context gives it.
            return DB.Context.Default.DatabaseConnections_GetConnection(DatabaseConnection_Id);
        }

        /// <summary>
        /// Retrieves connection information
        /// </summary>
        public static System.Threading.Tasks.Task<Tables.DatabaseConnections_Extended> DatabaseConnections_GetConnectionAsync(int? DatabaseConnection_Id)
        {
            // This is the asynchronous counterpart of DatabaseConnections_GetConnection.
            return DB.Context.Default.DatabaseConnections_GetConnectionAsync(DatabaseConnection_Id);
        }

        /// <summary>
        /// Retrieves connection information by application and environment
        /// </summary>
        public static System.Collections.Generic.IList<Tables.DatabaseConnections_Extended> DatabaseConnections_GetConnections(int? Application_Id = null, int? Environment_Id = null)
        {
            // ToList reads every row before the method returns. Both filters default to null when
            // the caller leaves them out.
            return System.Linq.Enumerable.ToList(DB.Context.Default.DatabaseConnections_GetConnections(Application_Id, Environment_Id));
        }

        /// <summary>
        /// Retrieves connection information by application and environment
        /// </summary>
        public static System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.DatabaseConnections_Extended>> DatabaseConnections_GetConnectionsAsync(int? Application_Id = null, int? Environment_Id = null)
        {
            // The context's list task is returned without being copied.
            return DB.Context.Default.DatabaseConnections_GetConnectionsAsync(Application_Id, Environment_Id);
        }

        /// <summary>
        /// Creates a new or modifies an existing environment and returns its Environment_Id.
        /// </summary>
        public static int? Environments_CreateOrUpdateEnvironment(string Environment_Name = null, string ServerIds_Csv = null, int? Parent_Environment_Id = null, int? Display_Sequence = null, int? Environment_Id = null)
        {
            // Every parameter is optional, so a call with no arguments still forwards five nulls.
            // ServerIds_Csv is passed as one unsplit string.
            return DB.Context.Default.Environments_CreateOrUpdateEnvironment(Environment_Name, ServerIds_Csv, Parent_Environment_Id, Display_Sequence, Environment_Id);
        }

        /// <summary>
        /// Creates a new or modifies an existing environment and returns its Environment_Id.
        /// </summary>
        public static System.Threading.Tasks.Task<int?> Environments_CreateOrUpdateEnvironmentAsync(string Environment_Name = null, string ServerIds_Csv = null, int? Parent_Environment_Id = null, int? Display_Sequence = null, int? Environment_Id = null)
        {
            // This is the asynchronous counterpart, with the same all-optional parameters in the
            // same order.
            return DB.Context.Default.Environments_CreateOrUpdateEnvironmentAsync(Environment_Name, ServerIds_Csv, Parent_Environment_Id, Display_Sequence, Environment_Id);
        }

        /// <summary>
        /// Deletes the specified environment.
        /// </summary>
        public static void Environments_DeleteEnvironment(int? Environment_Id)
        {
            // The id is forwarded unchanged.
            DB.Context.Default.Environments_DeleteEnvironment(Environment_Id);
        }

        /// <summary>
        /// Deletes the specified environment.
        /// </summary>
        public static System.Threading.Tasks.Task Environments_DeleteEnvironmentAsync(int? Environment_Id)
        {
            // The task is returned directly.
            return DB.Context.Default.Environments_DeleteEnvironmentAsync(Environment_Id);
        }

        /// <summary>
        /// Returns the requested environment.
        /// </summary>
        public static DB.Outputs.Environments_GetEnvironment Environments_GetEnvironment(int? Environment_Id)
        {
            // This returns a DB.Outputs type rather than a table row, exactly as the context
            // produces it.
            return DB.Context.Default.Environments_GetEnvironment(Environment_Id);
        }

        /// <summary>
        /// Returns the requested environment.
        /// </summary>
        public static System.Threading.Tasks.Task<DB.Outputs.Environments_GetEnvironment> Environments_GetEnvironmentAsync(int? Environment_Id)
        {
            // This is the asynchronous counterpart of Environments_GetEnvironment.
            return DB.Context.Default.Environments_GetEnvironmentAsync(Environment_Id);
        }

        /// <summary>
        /// Returns all environments.
        /// </summary>
        public static System.Collections.Generic.IList<Tables.Environments_Extended> Environments_GetEnvironments()
        {
            // ToList reads the whole result before the method returns, and the List fits the IList
            // return type.
            return System.Linq.Enumerable.ToList(DB.Context.Default.Environments_GetEnvironments());
        }

        /// <summary>
        /// Returns all environments.
        /// </summary>
        public static System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.Environments_Extended>> Environments_GetEnvironmentsAsync()
        {
            // The context's list task is returned as is.
            return DB.Context.Default.Environments_GetEnvironmentsAsync();
        }

        /// <summary>
        /// Returns all environments, including all servers assigned to those environments.
        /// </summary>
        public static DB.Outputs.Environments_GetEnvironmentsAndServers Environments_GetEnvironmentsAndServers(Privobex.Data.YNIndicator? IncludeInactive_Servers_Indicator)
        {
            // IncludeInactive_Servers_Indicator has no default, so every caller has to pass a
            // value, even if that value is null.
            return DB.Context.Default.Environments_GetEnvironmentsAndServers(IncludeInactive_Servers_Indicator);
        }

        /// <summary>
        /// Returns all environments, including all servers assigned to those environments.
        /// </summary>
        public static System.Threading.Tasks.Task<DB.Outputs.Environments_GetEnvironmentsAndServers> Environments_GetEnvironmentsAndServersAsync(Privobex.Data.YNIndicator? IncludeInactive_Servers_Indicator)
        {
            // This is the asynchronous counterpart, which likewise requires the indicator
            // argument.
            return DB.Context.Default.Environments_GetEnvironmentsAndServersAsync(IncludeInactive_Servers_Indicator);
        }

        /// <summary>
        /// Creates or updates an event listener trigger
        /// </summary>
        public static int? EventListeners_CreateOrUpdateEventListener(string EventListener_Description, string EventListener_Configuration, string Owner_User_Name, Privobex.Data.YNIndicator? Active_Indicator, string EventCodeList_Csv, string ApplicationIdList_Csv, string ApplicationGroupIdList_Csv, string PipelineStageNameList_Csv, string PipelineStageName_Delimeter = null, int? EventListener_Id = null)
        {
            // There are four CSV strings in a row, and then PipelineStageName_Delimeter. Each is
            // forwarded as a raw string with no splitting here, and because they share a type,
            // keep their order matched to the context method.
            return DB.Context.Default.EventListeners_CreateOrUpdateEventListener(EventListener_Description, EventListener_Configuration, Owner_User_Name, Active_Indicator, EventCodeList_Csv, ApplicationIdList_Csv, ApplicationGroupIdList_Csv, PipelineStageNameList_Csv, PipelineStageName_Delimeter, EventListener_Id);
        }

        /// <summary>
        /// Creates or updates an event listener trigger
        /// </summary>
        public static System.Threading.Tasks.Task<int?> EventListeners_CreateOrUpdateEventListenerAsync(string EventListener_Description, string EventListener_Configuration, string Owner_User_Name, Privobex.Data.YNIndicator? Active_Indicator, string EventCodeList_Csv, string ApplicationIdList_Csv, string ApplicationGroupIdList_Csv, string PipelineStageNameList_Csv, string PipelineStageName_Delimeter = null, int? EventListener_Id = null)
        {
            // This uses the same ten-argument order and the same null defaults as the synchronous
            // overload.
            return DB.Context.Default.EventListeners_CreateOrUpdateEventListenerAsync(EventListener_Description, EventListener_Configuration, Owner_User_Name, Active_Indicator, EventCodeList_Csv, ApplicationIdList_Csv, ApplicationGroupIdList_Csv, PipelineStageNameList_Csv, PipelineStageName_Delimeter, EventListener_Id);
        }

        /// <summary>
        /// Deletes an event listener trigger
        /// </summary>
        public static void EventListeners_DeleteEventListener(int? EventListener_Id)
        {
            // The id is forwarded unchanged.
            DB.Context.Default.EventListeners_DeleteEventListener(EventListener_Id);
        }

        /// <summary>
        /// Deletes an event listener trigger
        /// </summary>
        public static System.Threading.Tasks.Task EventListeners_DeleteEventListenerAsync(int? EventListener_Id)
        {
            // The task is returned directly.
            return DB.Context.Default.EventListeners_DeleteEventListenerAsync(EventListener_Id);
        }

        /// <summary>
        /// Returns a single Event Listeners record
        /// </summary>
        public static DB.Outputs.EventListeners_GetEventListener EventListeners_GetEventListener(int? EventListener_Id)
        {
            // The DB.Outputs result is returned unchanged.
            return DB.Context.Default.EventListeners_GetEventListener(EventListener_Id);
        }

        /// <summary>
        /// Returns a single Event Listeners record
        /// </summary>
        public static System.Threading.Tasks.Task<DB.Outputs.EventListeners_GetEventListener> EventListeners_GetEventListenerAsync(int? EventListener_Id)
        {
            // This is the asynchronous counterpart of EventListeners_GetEventListener.
            return DB.Context.Default.EventListeners_GetEventListenerAsync(EventListener_Id);
        }

        /// <summary>
        /// Returns event listener records
        /// </summary>
        public static DB.Outputs.EventListeners_GetEventListeners EventListeners_GetEventListeners(string Owner_User_Name = null)
        {
            // A null Owner_User_Name is forwarded as is, so what the filter does with null is
            // decided past this layer.
            return DB.Context.Default.EventListeners_GetEventListeners(Owner_User_Name);
        }

        /// <summary>
        /// Returns event listener records
        /// </summary>
        public static System.Threading.Tasks.Task<DB.Outputs.EventListeners_GetEventListeners> EventListeners_GetEventListenersAsync(string Owner_User_Name = null)
        {
            // This is the asynchronous counterpart, with the same optional owner filter.
            return DB.Context.Default.EventListeners_GetEventListenersAsync(Owner_User_Name);
        }

        /// <summary>
        /// Retrieves a single event occurrence record
        /// </summary>
        public static DB.Outputs.Events_GetEventOccurrence Events_GetEventOccurrence(int? EventOccurence_Id)
        {
            // The id parameter keeps the spelling EventOccurence_Id. Use the name as it stands
            // when passing it as a named argument.
            return DB.Context.Default.Events_GetEventOccurrence(EventOccurence_Id);
        }

        /// <summary>
        /// Retrieves a single event occurrence record
        /// </summary>
        public static System.Threading.Tasks.Task<DB.Outputs.Events_GetEventOccurrence> Events_GetEventOccurrenceAsync(int? EventOccurence_Id)
        {
            // This is the asynchronous counterpart of Events_GetEventOccurrence.
            return DB.Context.Default.Events_GetEventOccurrenceAsync(EventOccurence_Id);
        }

        /// <summary>
        /// Returns event occurrences.
        /// </summary>
        public static System.Collections.Generic.IList<Tables.EventOccurences_Extended> Events_GetEventOccurrences(int? Application_Id = null, int? Event_Count = null, int? After_EventOccurence_Id = null)
        {
            // ToList reads every row before the method returns. Event_Count and
            // After_EventOccurence_Id are forwarded as given, and both are null when the caller
            // leaves them out.
            return System.Linq.Enumerable.ToList(DB.Context.Default.Events_GetEventOccurrences(Application_Id, Event_Count, After_EventOccurence_Id));
        }

        /// <summary>
        /// Returns event occurrences.
        /// </summary>
        public static System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.EventOccurences_Extended>> Events_GetEventOccurrencesAsync(int? Application_Id = null, int? Event_Count = null, int? After_EventOccurence_Id = null)
        {
            // The context's list task is returned without being copied.
            return DB.Context.Default.Events_GetEventOccurrencesAsync(Application_Id, Event_Count, After_EventOccurence_Id);
        }

        /// <summary>
        /// Raises an event.
        /// </summary>
        public static void Events_RaiseEvent(string Event_Code, int? Application_Id = null, object detail1 = null, object detail2 = null, object detail3 = null, object detail4 = null, object detail5 = null)
        {
            // The five detail values are typed as object and forwarded unchanged. Any conversion
            // of them happens past this method.
            DB.Context.Default.Events_RaiseEvent(Event_Code, Application_Id, detail1, detail2, detail3, detail4, detail5);
        }

        /// <summary>
        /// Raises an event.
        /// </summary>
        public static System.Threading.Tasks.Task Events_RaiseEventAsync(string Event_Code, int? Application_Id = null, object detail1 = null, object detail2 = null, object detail3 = null, object detail4 = null, object detail5 = null)
        {
            // This forwards the same untyped detail values as the synchronous overload.
            return DB.Context.Default.Events_RaiseEventAsync(Event_Code, Application_Id, detail1, detail2, detail3, detail4, detail5);
        }

        /// <summary>
        /// Enters an exclusive lock and returns the Lock_Sequence identifying the lock.
        /// </summary>
        public static int? ExclusiveLocks_EnterLock(string Token_Name, int? Execution_Id, int? Lock_Sequence = null)
        {
            // Lock_Sequence defaults to null. The returned value is what later release and acquire
            // calls take as their Lock_Sequence.
            return DB.Context.Default.ExclusiveLocks_EnterLock(Token_Name, Execution_Id, Lock_Sequence);
        }

        /// <summary>
        /// Enters an exclusive lock and returns the Lock_Sequence identifying the lock.
        /// </summary>
        public static System.Threading.Tasks.Task<int?> ExclusiveLocks_EnterLockAsync(string Token_Name, int? Execution_Id, int? Lock_Sequence = null)
        {
            // This is the asynchronous counterpart, and it returns the same lock sequence value.
            return DB.Context.Default.ExclusiveLocks_EnterLockAsync(Token_Name, Execution_Id, Lock_Sequence);
        }

        /// <summary>
        /// Releases an exclusive lock.
        /// </summary>
        public static void ExclusiveLocks_ReleaseLock(string Token_Name, int? Lock_Sequence)
        {
            // Token_Name and Lock_Sequence are forwarded as given, and they should be the pair
            // that was used or returned when the lock was entered.
            DB.Context.Default.ExclusiveLocks_ReleaseLock(Token_Name, Lock_Sequence);
        }

        /// <summary>
        /// Releases an exclusive lock.
        /// </summary>
        public static System.Threading.Tasks.Task ExclusiveLocks_ReleaseLockAsync(string Token_Name, int? Lock_Sequence)
        {
            // The task is returned directly.
            return DB.Context.Default.ExclusiveLocks_ReleaseLockAsync(Token_Name, Lock_Sequence);
        }

        /// <summary>
        /// Attempts to take ownership of an exclusive lock.
        /// </summary>
        public static Privobex.Data.YNIndicator? ExclusiveLocks_TryAcquireLock(string Token_Name, int? Lock_Sequence, Privobex.Data.YNIndicator? Acquired_Indicator = null)
        {
            // The result is a nullable YNIndicator returned straight from the context.
            // Acquired_Indicator defaults to null.
            return DB.Context.Default.ExclusiveLocks_TryAcquireLock(Token_Name, Lock_Sequence, Acquired_Indicator);
        }

        /// <summary>
        /// Attempts to take ownership of an exclusive lock.
        /// </summary>
        public static System.Threading.Tasks.Task<Privobex.Data.YNIndicator?> ExclusiveLocks_TryAcquireLockAsync(string Token_Name, int? Lock_Sequence, Privobex.Data.YNIndicator? Acquired_Indicator = null)
        {
            // This is the asynchronous counterpart of ExclusiveLocks_TryAcquireLock.
            return DB.Context.Default.ExclusiveLocks_TryAcquireLockAsync(Token_Name, Lock_Sequence, Acquired_Indicator);
        }

        /// <summary>
        /// Adds log entries for the specified execution scope.
        /// </summary>
        public static void Executions_AddLogEntries<TScopedExecutionLogEntry>(int? Execution_Id, int? Scope_Sequence, System.Collections.Generic.IEnumerable<TScopedExecutionLogEntry> LogEntries_Table, int? Start_Sequence) where TScopedExecutionLogEntry : TableTypes.IScopedExecutionLogEntry
        {
            // The generic constraint lets callers pass any sequence of IScopedExecutionLogEntry
            // without converting it first. The sequence is forwarded without being enumerated
            // here.
            DB.Context.Default.Executions_AddLogEntries(Execution_Id, Scope_Sequence, LogEntries_Table, Start_Sequence);
        }

        /// <summary>
        /// Adds log entries for the specified execution scope.
        /// </summary>
        public static System.Threading.Tasks.Task Executions_AddLogEntriesAsync<TScopedExecutionLogEntry>(int? Execution_Id, int? Scope_Sequence, System.Collections.Generic.IEnumerable<TScopedExecutionLogEntry> LogEntries_Table, int? Start_Sequence) where TScopedExecutionLogEntry : TableTypes.IScopedExecutionLogEntry
        {
            // This forwards the same unenumerated sequence as the synchronous overload.
            return DB.Context.Default.Executions_AddLogEntriesAsync(Execution_Id, Scope_Sequence, LogEntries_Table, Start_Sequence);
        }

        /// <summary>
        /// Adds a log entry for the specified execution scope.
        /// </summary>
        public static void Executions_AddLogEntry(int? Execution_Id, int? Scope_Sequence, int? LogEntry_Level, Privobex.Data.VarBinaryInput LogEntry_Text, System.DateTime? LogEntry_Date, int? LogEntry_Sequence = null)
        {
            // LogEntry_Text is a VarBinaryInput rather than a string. LogEntry_Sequence defaults
            // to null.
            DB.Context.Default.Executions_AddLogEntry(Execution_Id, Scope_Sequence, LogEntry_Level, LogEntry_Text, LogEntry_Date, LogEntry_Sequence);
        }

        /// <summary>
        /// Adds a log entry for the specified execution scope.
        /// </summary>
        public static System.Threading.Tasks.Task Executions_AddLogEntryAsync(int? Execution_Id, int? Scope_Sequence, int? LogEntry_Level, Privobex.Data.VarBinaryInput LogEntry_Text, System.DateTime? LogEntry_Date, int? LogEntry_Sequence = null)
        {
            // This is the asynchronous counterpart, with the same argument order.
            return DB.Context.Default.Executions_AddLogEntryAsync(Execution_Id, Scope_Sequence, LogEntry_Level, LogEntry_Text, LogEntry_Date, LogEntry_Sequence);
        }

        /// <summary>
        /// Marks the specified execution as beginning.
        /// </summary>
        public static void Executions_BeginExecution(int? Execution_Id)
        {
            // The id is forwarded unchanged.
            DB.Context.Default.Executions_BeginExecution(Execution_Id);
        }

        /// <summary>
        /// Marks the specified execution as beginning.
        /// </summary>
        public static System.Threading.Tasks.Task Executions_BeginExecutionAsync(int? Execution_Id)
        {
            // The task is returned directly.
            return DB.Context.Default.Executions_BeginExecutionAsync(Execution_Id);
        }

        /// <summary>
        /// Cancels the specified execution.
        /// </summary>
        public static void Executions_CancelExecution(int? Execution_Id)
        {
            // The id is forwarded unchanged.
            DB.Context.Default.Executions_CancelExecution(Execution_Id);
        }

        /// <summary>
        /// Cancels the specified execution.
        /// </summary>
        public static System.Threading.Tasks.Task Executions_CancelExecutionAsync(int? Execution_Id)
        {
            // The task is returned directly.
            return DB.Context.Default.Executions_CancelExecutionAsync(Execution_Id);
        }

        /// <summary>
        /// Completes the specified execution with the specified status code.
        /// </summary>
        public static void Executions_CompleteExecution(int? Execution_Id, string ExecutionStatus_Code)
        {
            // ExecutionStatus_Code is forwarded as a raw string, with no check done here.
            DB.Context.Default.Executions_CompleteExecution(Execution_Id, ExecutionStatus_Code);
        }

        /// <summary>
        /// Completes the specified execution with the specified status code.
        /// </summary>
        public static System.Threading.Tasks.Task Executions_CompleteExecutionAsync(int? Execution_Id, string ExecutionStatus_Code)
        {
            // This is the asynchronous counterpart of Executions_CompleteExecution.
            return DB.Context.Default.Executions_CompleteExecutionAsync(Execution_Id, ExecutionStatus_Code);
        }
    }
}
