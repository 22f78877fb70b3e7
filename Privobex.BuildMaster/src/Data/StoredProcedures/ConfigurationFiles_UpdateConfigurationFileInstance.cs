using Privobex.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs ConfigurationFiles_UpdateConfigurationFileInstance through <see cref="DB.ConfigurationFiles_UpdateConfigurationFileInstance"/>.
/// </summary>
public sealed class ConfigurationFiles_UpdateConfigurationFileInstance(int? ConfigurationFile_Id, string Instance_Name, int? Environment_Id, YNIndicator? Active_Indicator, string Template_Instance_Name, string TransformType_Code, string EditorType_Code)
{
    public void Execute() => DB.ConfigurationFiles_UpdateConfigurationFileInstance(ConfigurationFile_Id, Instance_Name, Environment_Id, Active_Indicator, Template_Instance_Name, TransformType_Code, EditorType_Code);
    public void ExecuteNonQuery() => DB.ConfigurationFiles_UpdateConfigurationFileInstance(ConfigurationFile_Id, Instance_Name, Environment_Id, Active_Indicator, Template_Instance_Name, TransformType_Code, EditorType_Code);
}
