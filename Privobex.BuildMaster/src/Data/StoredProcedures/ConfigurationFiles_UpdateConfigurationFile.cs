using Privobex.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs ConfigurationFiles_UpdateConfigurationFile through <see cref="DB.ConfigurationFiles_UpdateConfigurationFile"/>.
/// </summary>
public sealed class ConfigurationFiles_UpdateConfigurationFile(int? ConfigurationFile_Id, YNIndicator? Active_Indicator, string ConfigurationFile_Name, string FilePath_Text, string Description_Text, string ConfigType_Code, string VariableReplacement_Code)
{
    public void Execute() => DB.ConfigurationFiles_UpdateConfigurationFile(ConfigurationFile_Id, Active_Indicator, ConfigurationFile_Name, FilePath_Text, Description_Text, ConfigType_Code, VariableReplacement_Code);
    public void ExecuteNonQuery() => DB.ConfigurationFiles_UpdateConfigurationFile(ConfigurationFile_Id, Active_Indicator, ConfigurationFile_Name, FilePath_Text, Description_Text, ConfigType_Code, VariableReplacement_Code);
}
