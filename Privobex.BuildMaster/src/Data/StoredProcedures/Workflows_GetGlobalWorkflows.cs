using Privobex.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs Workflows_GetGlobalWorkflows by name: the global workflows.
/// </summary>
public sealed class Workflows_GetGlobalWorkflows(string IncludeInactive_Indicator)
    : StoredProcedure("Workflows_GetGlobalWorkflows", Arg.YN("@IncludeInactive_Indicator", IncludeInactive_Indicator))
{
    public new Workflows_GetGlobalWorkflows_Output Execute() => this.ReadSets(r => new Workflows_GetGlobalWorkflows_Output
    {
        Workflows_Extended = DatabaseContext.ReadAndAdvance<Tables.Workflows_Extended>(r),
        WorkflowSteps_Extended = DatabaseContext.ReadAndAdvance<Tables.WorkflowSteps_Extended>(r)
    });

    public sealed class Workflows_GetGlobalWorkflows_Output
    {
        public IList<Tables.Workflows_Extended> Workflows_Extended { get; init; }
        public IList<Tables.WorkflowSteps_Extended> WorkflowSteps_Extended { get; init; }
    }
}
