using System.Data;
using Privobex.Data;

namespace Privobex.BuildMaster.Data
{
    /// <summary>
    /// Providers, extension configuration profiles and variable declarations, as the extension editor hosts read and save them.
    /// </summary>
    public static partial class DB
    {
        /// <summary>The provider with the id, or null.</summary>
        public static Tables.Providers Providers_GetProvider(int? Provider_Id) => StoredProcs.Providers_GetProvider(Provider_Id).Execute().FirstOrDefault();

        /// <summary>Creates the provider when no id is given, else updates it; returns its id.</summary>
        public static int? Providers_CreateOrUpdateProvider(int? Provider_Id, string ProviderType_Code, int? ExecuteOn_Server_Id, string Provider_Name, string Provider_Description, string Provider_Configuration, string Internal_Indicator)
            => StoredProcs.Providers_CreateOrUpdateProvider(Provider_Id, ProviderType_Code, ExecuteOn_Server_Id, Provider_Name, Provider_Description, Provider_Configuration, Internal_Indicator).Execute();

        /// <summary>Creates the profile when no id is given, else rewrites the one with the id; returns its id.</summary>
        public static int? ExtensionConfiguration_SaveConfiguration(int? ExtensionConfiguration_Id, string ExtensionConfigurer_Name, string Profile_Name, string Extension_Configuration, bool Default_Indicator)
            => Context.Default.ExtensionConfiguration_SaveConfiguration(ExtensionConfiguration_Id, ExtensionConfigurer_Name, Profile_Name, Extension_Configuration, Default_Indicator);

        /// <summary>Creates the declaration when no id is given, else updates the one with the id; returns its id.</summary>
        public static int? Variables_CreateOrUpdateVariableDeclaration(int? variableDeclaration_Id, string variableName, string variableScope_Code, int? scopingApplication_Id, string scopedPipelineStage_Name, int? scopedEnvironment_Id, bool requiredIndicator, string variableConfiguration, string defaultValue, bool isSensitive)
            => Context.Default.Variables_CreateOrUpdateVariableDeclaration(variableDeclaration_Id, variableName, variableScope_Code, scopingApplication_Id, scopedPipelineStage_Name, scopedEnvironment_Id, requiredIndicator, variableConfiguration, defaultValue, isSensitive);

        /// <summary>The names of the pipeline stages builds have been promoted to.</summary>
        public static IList<Tables.BuildExecutions_Extended> BuildExecutions_GetPipelineStageNames() => Context.Default.BuildExecutions_GetPipelineStageNames().ToList();

        public sealed partial class Context
        {
            public int? Variables_CreateOrUpdateVariableDeclaration(int? variableDeclaration_Id, string variableName, string variableScope_Code, int? scopingApplication_Id, string scopedPipelineStage_Name, int? scopedEnvironment_Id, bool requiredIndicator, string variableConfiguration, string defaultValue, bool isSensitive)
                => this.ExecuteScalar<int?>("Variables_CreateOrUpdateVariableDeclaration",
                [
                    new GenericDbParameter("@VariableDeclaration_Id", DbType.Int32, -1, ParameterDirection.InputOutput, variableDeclaration_Id),
                    new GenericDbParameter("@Variable_Name", DbType.String, -1, ParameterDirection.Input, variableName),
                    new GenericDbParameter("@Scope_Code", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, variableScope_Code),
                    new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, scopingApplication_Id),
                    new GenericDbParameter("@Scoped_PipelineStage_Name", DbType.String, -1, ParameterDirection.Input, scopedPipelineStage_Name),
                    new GenericDbParameter("@Scoped_Environment_Id", DbType.Int32, -1, ParameterDirection.Input, scopedEnvironment_Id),
                    new GenericDbParameter("@Required_Indicator", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, requiredIndicator),
                    new GenericDbParameter("@Variable_Configuration", DbType.String, -1, ParameterDirection.Input, variableConfiguration),
                    new GenericDbParameter("@DefaultValue_Text", DbType.String, -1, ParameterDirection.Input, defaultValue),
                    new GenericDbParameter("@Sensitive_Indicator", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, isSensitive),
                ], 0);

            public IEnumerable<Tables.BuildExecutions_Extended> BuildExecutions_GetPipelineStageNames()
                => this.EnumerateTable<Tables.BuildExecutions_Extended>("BuildExecutions_GetPipelineStageNames", []);

            public int? ExtensionConfiguration_SaveConfiguration(int? ExtensionConfiguration_Id, string ExtensionConfigurer_Name, string Profile_Name, string Extension_Configuration, bool Default_Indicator)
                => this.ExecuteScalar<int?>("ExtensionConfiguration_SaveConfiguration",
                [
                    new GenericDbParameter("@ExtensionConfiguration_Id", DbType.Int32, -1, ParameterDirection.InputOutput, ExtensionConfiguration_Id),
                    new GenericDbParameter("@ExtensionConfigurer_Name", DbType.String, -1, ParameterDirection.Input, ExtensionConfigurer_Name),
                    new GenericDbParameter("@Profile_Name", DbType.String, -1, ParameterDirection.Input, Profile_Name),
                    new GenericDbParameter("@Extension_Configuration", DbType.String, -1, ParameterDirection.Input, Extension_Configuration),
                    new GenericDbParameter("@Default_Indicator", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, Default_Indicator),
                ], 0);
        }
    }
}
