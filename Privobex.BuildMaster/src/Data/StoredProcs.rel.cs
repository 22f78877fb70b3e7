using Privobex.BuildMaster.Data.StoredProcedures;

namespace Privobex.BuildMaster.Data;

public static partial class StoredProcs
{
    public static ChangeControls_GetChangeControls ChangeControls_GetChangeControls(int? applicationId, string releaseNumber, string finishedOnlyIndicator) => new(applicationId, releaseNumber, finishedOnlyIndicator);
    public static StoredProcedure ChangeControlPerformances_GetReleaseSummary(int? ChangeControl_Id)
        => new("ChangeControlPerformances_GetReleaseSummary", Arg.Int("@ChangeControl_Id", ChangeControl_Id));
}
