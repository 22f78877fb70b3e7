namespace Privobex.BuildMaster.Data
{
    public static partial class DB
    {
        /// <summary>
        /// Returns the configuration profiles of an extension configurer ("Type.FullName,Assembly"), only the named
        /// one when a profile name is given; the default profile comes first.
        /// </summary>
        public static System.Collections.Generic.IList<Tables.ExtensionConfigurations> ExtensionConfiguration_GetConfiguration(string ExtensionConfigurer_Name, string Profile_Name)
        {
            return System.Linq.Enumerable.ToList(DB.Context.Default.ExtensionConfiguration_GetConfiguration(ExtensionConfigurer_Name, Profile_Name));
        }

        public sealed partial class Context : global::Privobex.BuildMaster.Data.BuildMasterDatabaseContext
        {
            /// <summary>Calls dbo.ExtensionConfiguration_GetConfiguration stored procedure.</summary>
            public System.Collections.Generic.IEnumerable<Tables.ExtensionConfigurations> ExtensionConfiguration_GetConfiguration(string ExtensionConfigurer_Name, string Profile_Name)
            {
                return this.EnumerateTable<Tables.ExtensionConfigurations>("ExtensionConfiguration_GetConfiguration", ArgFactory.ExtensionConfiguration_GetConfiguration(ExtensionConfigurer_Name, Profile_Name));
            }

            private static partial class ArgFactory
            {
                public static global::Privobex.Data.GenericDbParameter[] ExtensionConfiguration_GetConfiguration(string ExtensionConfigurer_Name, string Profile_Name)
                {
                    return new global::Privobex.Data.GenericDbParameter[]
                    {
                        new global::Privobex.Data.GenericDbParameter("@ExtensionConfigurer_Name", global::System.Data.DbType.AnsiString, 255, global::System.Data.ParameterDirection.Input, ExtensionConfigurer_Name),
                        new global::Privobex.Data.GenericDbParameter("@Profile_Name", global::System.Data.DbType.AnsiString, 255, global::System.Data.ParameterDirection.Input, Profile_Name),
                    };
                }
            }
        }
    }
}
