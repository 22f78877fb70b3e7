using System.Data;
using Privobex.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs Environments_GetEnvironmentsAndServers through <see cref="DB.Environments_GetEnvironmentsAndServers"/>.
/// </summary>
public sealed class Environments_GetEnvironmentsAndServers(YNIndicator? IncludeInactive_Servers_Indicator)
{
    private readonly YNIndicator? includeInactiveEnvironments = (YNIndicator)Domains.YN.Yes;

    /// <summary>The older call, which also says whether inactive environments are returned.</summary>
    public Environments_GetEnvironmentsAndServers(YNIndicator? IncludeInactive_Environments_Indicator, YNIndicator? IncludeInactive_Servers_Indicator)
        : this(IncludeInactive_Servers_Indicator) => this.includeInactiveEnvironments = IncludeInactive_Environments_Indicator;

    public DB.Outputs.Environments_GetEnvironmentsAndServers Execute() => DB.Environments_GetEnvironmentsAndServers(this.includeInactiveEnvironments, IncludeInactive_Servers_Indicator);
    public DataSet ExecuteDataSet(params string[] tableNames) => ResultForms.Set(this.Execute(), tableNames);
}
