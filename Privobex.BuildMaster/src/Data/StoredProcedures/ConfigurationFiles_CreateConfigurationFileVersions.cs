namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs ConfigurationFiles_CreateConfigurationFileVersions through <see cref="DB.ConfigurationFiles_CreateConfigurationFileVersions"/>.
/// </summary>
public sealed class ConfigurationFiles_CreateConfigurationFileVersions(int? ConfigurationFile_Id, string ConfigurationFiles_Xml, string ReleaseNumbers_Csv)
{
    public void Execute() => DB.ConfigurationFiles_CreateConfigurationFileVersions(ConfigurationFile_Id, ConfigurationFiles_Xml, ReleaseNumbers_Csv);
    public void ExecuteNonQuery() => DB.ConfigurationFiles_CreateConfigurationFileVersions(ConfigurationFile_Id, ConfigurationFiles_Xml, ReleaseNumbers_Csv);
}
