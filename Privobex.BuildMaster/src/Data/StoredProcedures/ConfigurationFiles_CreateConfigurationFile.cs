namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs ConfigurationFiles_CreateConfigurationFile through <see cref="DB.ConfigurationFiles_CreateConfigurationFile"/>.
/// </summary>
public sealed class ConfigurationFiles_CreateConfigurationFile(int? Application_Id, string FilePath_Text, string ConfigurationFile_Name, string Description_Text, string ConfigType_Code, string VariableReplacement_Code, int? ConfigurationFile_Id)
{
    /// <summary>
    /// Runs the procedure and returns the value of its output parameter.
    /// </summary>
    public int? Execute() => DB.ConfigurationFiles_CreateConfigurationFile(Application_Id, FilePath_Text, ConfigurationFile_Name, Description_Text, ConfigType_Code, VariableReplacement_Code, ConfigurationFile_Id);
    public void ExecuteNonQuery() => DB.ConfigurationFiles_CreateConfigurationFile(Application_Id, FilePath_Text, ConfigurationFile_Name, Description_Text, ConfigType_Code, VariableReplacement_Code, ConfigurationFile_Id);
}
