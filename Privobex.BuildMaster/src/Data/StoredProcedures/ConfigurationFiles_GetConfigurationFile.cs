using System.Data;
using Privobex.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs ConfigurationFiles_GetConfigurationFile through <see cref="DB.ConfigurationFiles_GetConfigurationFile"/>.
/// </summary>
public sealed class ConfigurationFiles_GetConfigurationFile(int? ConfigurationFile_Id, YNIndicator? IncludeInactiveInstances_Indicator)
{
    public DB.Outputs.ConfigurationFiles_GetConfigurationFile Execute() => DB.ConfigurationFiles_GetConfigurationFile(ConfigurationFile_Id, IncludeInactiveInstances_Indicator);
    public DataRow ExecuteDataRow() => ResultForms.Row(this.Execute());
    public DataSet ExecuteDataSet(params string[] tableNames) => ResultForms.Set(this.Execute(), tableNames);
}
