using Privobex.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs ConfigurationFiles_CreateConfigurationFileInstance through <see cref="DB.ConfigurationFiles_CreateConfigurationFileInstance"/>.
/// </summary>
public sealed class ConfigurationFiles_CreateConfigurationFileInstance(int? ConfigurationFile_Id, string Instance_Name, int? Environment_Id, YNIndicator? Template_Indicator, string Template_Instance_Name, string TransformType_Code, string EditorType_Code)
{
    public void Execute() => DB.ConfigurationFiles_CreateConfigurationFileInstance(ConfigurationFile_Id, Instance_Name, Environment_Id, Template_Indicator, Template_Instance_Name, TransformType_Code, EditorType_Code);
    public void ExecuteNonQuery() => DB.ConfigurationFiles_CreateConfigurationFileInstance(ConfigurationFile_Id, Instance_Name, Environment_Id, Template_Indicator, Template_Instance_Name, TransformType_Code, EditorType_Code);
}
