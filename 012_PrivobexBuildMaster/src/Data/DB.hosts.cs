using System.Data;
using Privobex.Data;

namespace Privobex.BuildMaster.Data
{
    /// <summary>
    /// Providers and extension configuration profiles, as the extension editor hosts read and save them.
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

        public sealed partial class Context
        {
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
