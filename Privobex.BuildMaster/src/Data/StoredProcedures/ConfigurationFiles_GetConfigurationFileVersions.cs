using System.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs ConfigurationFiles_GetConfigurationFileVersions through <see cref="DB.ConfigurationFiles_GetConfigurationFileVersions"/>.
/// </summary>
public sealed class ConfigurationFiles_GetConfigurationFileVersions(int? ConfigurationFile_Id, string Instance_Name)
{
    public IList<Tables.ConfigurationFileVersions_Extended> Execute() => DB.ConfigurationFiles_GetConfigurationFileVersions(ConfigurationFile_Id, Instance_Name);
    public DataTable ExecuteDataTable() => ResultForms.Table(this.Execute());
}
