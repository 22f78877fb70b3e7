using Privobex.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs Workflows_AddOrRemoveApproval by name: with the action code "A" adds (no sequence) or
/// updates the approval of a workflow step, with "R" removes it; AlreadyExists_Indicator tells
/// whether an added approval was there already.
/// </summary>
public sealed class Workflows_AddOrRemoveApproval(int? Workflow_Id, int? Environment_Id, int? Approval_Sequence, string Principal_Name, string Approval_Description,
    string PrincipalType_Code, string OrGroup_Indicator, int? RequiredInGroup_Count, string Action_Code, string AlreadyExists_Indicator)
    : StoredProcedure("Workflows_AddOrRemoveApproval", Arg.Int("@Workflow_Id", Workflow_Id), Arg.Int("@Environment_Id", Environment_Id), Arg.Int("@Approval_Sequence", Approval_Sequence),
        Arg.Text("@Principal_Name", Principal_Name), Arg.Text("@Approval_Description", Approval_Description), Arg.Code("@PrincipalType_Code", PrincipalType_Code),
        Arg.YN("@OrGroup_Indicator", OrGroup_Indicator), Arg.Int("@RequiredInGroup_Count", RequiredInGroup_Count), Arg.Code("@Action_Code", Action_Code),
        Arg.YN("@AlreadyExists_Indicator", AlreadyExists_Indicator, System.Data.ParameterDirection.InputOutput))
{
    public string AlreadyExists_Indicator => this.Output<string>("@AlreadyExists_Indicator");
}
