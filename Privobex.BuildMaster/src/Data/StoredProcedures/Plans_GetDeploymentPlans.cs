using Privobex.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs Plans_GetDeploymentPlans by name: the plans, then the applications' plans.
/// </summary>
public sealed class Plans_GetDeploymentPlans(string IncludeGlobal_Indicator) : StoredProcedure("Plans_GetDeploymentPlans", Arg.YN("@IncludeGlobal_Indicator", IncludeGlobal_Indicator))
{
    public new Plans_GetDeploymentPlans_Output Execute() => this.ReadSets(r => new Plans_GetDeploymentPlans_Output
    {
        DeploymentPlans = DatabaseContext.ReadAndAdvance<Tables.DeploymentPlans>(r),
        ApplicationDeploymentPlans = DatabaseContext.ReadAndAdvance<Tables.ApplicationDeploymentPlans>(r)
    });

    public sealed class Plans_GetDeploymentPlans_Output
    {
        public IList<Tables.DeploymentPlans> DeploymentPlans { get; init; }
        public IList<Tables.ApplicationDeploymentPlans> ApplicationDeploymentPlans { get; init; }
    }
}
