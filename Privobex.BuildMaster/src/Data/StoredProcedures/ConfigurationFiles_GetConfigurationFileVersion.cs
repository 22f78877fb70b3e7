using System.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs ConfigurationFiles_GetConfigurationFileVersion through <see cref="DB.ConfigurationFiles_GetConfigurationFileVersion"/>.
/// </summary>
public sealed class ConfigurationFiles_GetConfigurationFileVersion(int? ConfigurationFile_Id, string Instance_Name, int? Version_Number)
{
    public IList<Tables.ConfigurationFileVersions_Extended> Execute() => DB.ConfigurationFiles_GetConfigurationFileVersion(ConfigurationFile_Id, Instance_Name, Version_Number);
    public DataRow ExecuteDataRow() => ResultForms.Row(this.Execute());
}
