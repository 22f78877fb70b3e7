using Privobex.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs Applications_GetWorkflowSteps by name: the steps of the application's workflows, each with
/// the deployment plan it runs.
/// </summary>
public sealed class Applications_GetWorkflowSteps(int? Application_Id, YNIndicator IncludeInactive_Indicator)
    : StoredProcedure("Applications_GetWorkflowSteps", Arg.Int("@Application_Id", Application_Id), Arg.YN("@IncludeInactive_Indicator", IncludeInactive_Indicator))
{
    public new Applications_GetWorkflowSteps_Output Execute() => this.ReadSets(r => new Applications_GetWorkflowSteps_Output
    {
        ApplicationDeploymentPlans = DatabaseContext.ReadAndAdvance<Tables.ApplicationDeploymentPlans>(r)
    });

    public sealed class Applications_GetWorkflowSteps_Output
    {
        public IList<Tables.ApplicationDeploymentPlans> ApplicationDeploymentPlans { get; init; }
    }
}
