using Privobex.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs Workflows_GetWorkflowStep by name: the workflow's step for the environment.
/// </summary>
public sealed class Workflows_GetWorkflowStep(int? Workflow_Id, int? Environment_Id)
    : StoredProcedure("Workflows_GetWorkflowStep", Arg.Int("@Workflow_Id", Workflow_Id), Arg.Int("@Environment_Id", Environment_Id))
{
    public new Workflows_GetWorkflowStep_Output Execute() => this.ReadSets(r => new Workflows_GetWorkflowStep_Output
    {
        WorkflowSteps_Extended = DatabaseContext.ReadAndAdvance<Tables.WorkflowSteps_Extended>(r)
    });

    public sealed class Workflows_GetWorkflowStep_Output
    {
        public IList<Tables.WorkflowSteps_Extended> WorkflowSteps_Extended { get; init; }
    }
}
