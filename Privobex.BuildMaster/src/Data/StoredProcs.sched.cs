using Privobex.BuildMaster.Data.StoredProcedures;

namespace Privobex.BuildMaster.Data;

public static partial class StoredProcs
{
    public static StoredProcedure BuildSchedules_GetBuildSchedules(int? Application_Id, string Schedule_Type)
        => new("BuildSchedules_GetBuildSchedules", Arg.Int("@Application_Id", Application_Id), Arg.Text("@Schedule_Type", Schedule_Type));
}
