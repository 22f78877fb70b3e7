using System.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs Plans_CreateOrUpdateAction by name: adds an action to an action group when no sequence is
/// given, else updates the action at that sequence.
/// </summary>
public sealed class Plans_CreateOrUpdateAction(int? ActionGroup_Id, int? Action_Sequence, int? Server_Id, string Server_Variable_Name, string Action_Description, string ResumeNextOnFailure_Indicator,
    string Action_Configuration, string ActionType_Name, string Active_Indicator, int? Retry_Count, string LogFailureAsWarning_Indicator, int? Target_Server_Id, string Target_Server_Variable_Name, int? ExtensionConfiguration_Id)
    : StoredProcedure("Plans_CreateOrUpdateAction", Arg.Int("@ActionGroup_Id", ActionGroup_Id), Arg.Int("@Action_Sequence", Action_Sequence, ParameterDirection.InputOutput), Arg.Int("@Server_Id", Server_Id),
        Arg.Text("@Server_Variable_Name", Server_Variable_Name), Arg.Text("@Action_Description", Action_Description), Arg.YN("@ResumeNextOnFailure_Indicator", ResumeNextOnFailure_Indicator),
        Arg.Text("@Action_Configuration", Action_Configuration), Arg.Text("@ActionType_Name", ActionType_Name), Arg.YN("@Active_Indicator", Active_Indicator), Arg.Int("@Retry_Count", Retry_Count),
        Arg.YN("@LogFailureAsWarning_Indicator", LogFailureAsWarning_Indicator), Arg.Int("@Target_Server_Id", Target_Server_Id), Arg.Text("@Target_Server_Variable_Name", Target_Server_Variable_Name),
        Arg.Int("@ExtensionConfiguration_Id", ExtensionConfiguration_Id))
{
    /// <summary>
    /// The action's sequence in its group, once executed (the given one, or the new one).
    /// </summary>
    public int? Action_Sequence => this.Output<int?>("@Action_Sequence");
}
