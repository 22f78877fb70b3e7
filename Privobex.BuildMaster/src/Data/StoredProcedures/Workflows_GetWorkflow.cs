using Privobex.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs Workflows_GetWorkflow by name: the workflow, then its steps.
/// </summary>
public sealed class Workflows_GetWorkflow(int? Workflow_Id) : StoredProcedure("Workflows_GetWorkflow", Arg.Int("@Workflow_Id", Workflow_Id))
{
    public new Workflows_GetWorkflow_Output Execute() => this.ReadSets(r => new Workflows_GetWorkflow_Output
    {
        Workflows_Extended = DatabaseContext.ReadAndAdvance<Tables.Workflows_Extended>(r),
        WorkflowSteps_Extended = DatabaseContext.ReadAndAdvance<Tables.WorkflowSteps_Extended>(r)
    });

    public sealed class Workflows_GetWorkflow_Output
    {
        public IList<Tables.Workflows_Extended> Workflows_Extended { get; init; }
        public IList<Tables.WorkflowSteps_Extended> WorkflowSteps_Extended { get; init; }
    }
}
