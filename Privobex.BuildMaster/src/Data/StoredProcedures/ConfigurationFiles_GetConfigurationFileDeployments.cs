using System.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs ConfigurationFiles_GetConfigurationFileDeployments through <see cref="DB.ConfigurationFiles_GetConfigurationFileDeployments"/>.
/// </summary>
public sealed class ConfigurationFiles_GetConfigurationFileDeployments(int? Application_Id, int? ConfigurationFile_Id, string Instance_Name, int? Server_Id, int? File_Count)
{
    public IList<Tables.ConfigurationFileDeployments_Extended> Execute() => DB.ConfigurationFiles_GetConfigurationFileDeployments(Application_Id, ConfigurationFile_Id, Instance_Name, Server_Id, File_Count);
    public DataRow ExecuteDataRow() => ResultForms.Row(this.Execute());
    public DataTable ExecuteDataTable() => ResultForms.Table(this.Execute());
}
