using System.Data;
using Privobex.Data;

namespace Privobex.BuildMaster.Data
{
    /// <summary>
    /// Extension configuration profiles and variable declarations, as the administration pages and the
    /// configurer and variable editor hosts read and delete them.
    /// </summary>
    public static partial class DB
    {
        public static IList<Tables.ExtensionConfigurations> ExtensionConfiguration_GetConfigurations(string ExtensionConfigurer_Name) => Context.Default.ExtensionConfiguration_GetConfigurations(ExtensionConfigurer_Name).ToList();
        public static Tables.ExtensionConfigurations ExtensionConfiguration_GetConfigurationById(int? ExtensionConfiguration_Id) => Context.Default.ExtensionConfiguration_GetConfigurationById(ExtensionConfiguration_Id);
        public static void ExtensionConfiguration_DeleteConfiguration(int? ExtensionConfiguration_Id) => Context.Default.ExtensionConfiguration_DeleteConfiguration(ExtensionConfiguration_Id);
        public static Tables.VariableDeclarations Variables_GetVariableDeclaration(int? VariableDeclaration_Id) => Context.Default.Variables_GetVariableDeclaration(VariableDeclaration_Id);
        public static void Variables_DeleteVariableDeclaration(int? VariableDeclaration_Id) => Context.Default.Variables_DeleteVariableDeclaration(VariableDeclaration_Id);

        public sealed partial class Context
        {
            /// <summary>The profiles of a configurer ("Type.FullName,Assembly"; of every configurer for null), the default first.</summary>
            public IEnumerable<Tables.ExtensionConfigurations> ExtensionConfiguration_GetConfigurations(string ExtensionConfigurer_Name)
                => this.EnumerateTable<Tables.ExtensionConfigurations>("ExtensionConfiguration_GetConfigurations", [new("@ExtensionConfigurer_Name", DbType.String, -1, ParameterDirection.Input, ExtensionConfigurer_Name)]);

            /// <summary>The profile with the id, or null.</summary>
            public Tables.ExtensionConfigurations ExtensionConfiguration_GetConfigurationById(int? ExtensionConfiguration_Id)
                => this.ExecuteRow<Tables.ExtensionConfigurations>("ExtensionConfiguration_GetConfigurationById", [IdArg("@ExtensionConfiguration_Id", ExtensionConfiguration_Id)]);

            public void ExtensionConfiguration_DeleteConfiguration(int? ExtensionConfiguration_Id)
                => this.ExecuteNonQuery("ExtensionConfiguration_DeleteConfiguration", [IdArg("@ExtensionConfiguration_Id", ExtensionConfiguration_Id)]);

            /// <summary>The declaration with the id, or null.</summary>
            public Tables.VariableDeclarations Variables_GetVariableDeclaration(int? VariableDeclaration_Id)
                => this.ExecuteRow<Tables.VariableDeclarations>("Variables_GetVariableDeclaration", [IdArg("@VariableDeclaration_Id", VariableDeclaration_Id)]);

            public void Variables_DeleteVariableDeclaration(int? VariableDeclaration_Id)
                => this.ExecuteNonQuery("Variables_DeleteVariableDeclaration", [IdArg("@VariableDeclaration_Id", VariableDeclaration_Id)]);
        }
    }
}
