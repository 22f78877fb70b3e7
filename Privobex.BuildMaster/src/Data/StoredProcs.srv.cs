using Privobex.BuildMaster.Data.StoredProcedures;

namespace Privobex.BuildMaster.Data;

/// <summary>
/// The older execution details page's call: an execution with its plans and plan actions.
/// </summary>
public static partial class StoredProcs
{
    public static Builds_GetExecutionExtended Builds_GetExecutionExtended(int? Execution_Id) => new(Execution_Id);
}
