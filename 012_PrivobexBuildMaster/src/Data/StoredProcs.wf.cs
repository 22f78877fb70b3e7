using Privobex.BuildMaster.Data.StoredProcedures;

namespace Privobex.BuildMaster.Data;

/// <summary>
/// The older calls of the "My Tasks" page.
/// </summary>
public static partial class StoredProcs
{
    public static StoredProcedure Executions_CompleteManualAction(int? ManualAction_Id, string CompletedBy_User_Name)
        => new("Executions_CompleteManualAction", Arg.Int("@ManualAction_Id", ManualAction_Id), Arg.Text("@CompletedBy_User_Name", CompletedBy_User_Name));
}
