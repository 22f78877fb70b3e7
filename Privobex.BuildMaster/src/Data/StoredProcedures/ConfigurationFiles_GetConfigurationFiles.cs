using System.Data;
using Privobex.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs ConfigurationFiles_GetConfigurationFiles through <see cref="DB.ConfigurationFiles_GetConfigurationFiles"/>.
/// </summary>
public sealed class ConfigurationFiles_GetConfigurationFiles(int? Application_Id, YNIndicator? IncludeInactive_Indicator, YNIndicator? IncludeInstances_Indicator, YNIndicator? IncludeVersions_Indicator)
{
    public DB.Outputs.ConfigurationFiles_GetConfigurationFiles Execute() => DB.ConfigurationFiles_GetConfigurationFiles(Application_Id, IncludeInactive_Indicator, IncludeInstances_Indicator, IncludeVersions_Indicator);
    public DataTable ExecuteDataTable() => ResultForms.Set(this.Execute()).Tables[0];
}
