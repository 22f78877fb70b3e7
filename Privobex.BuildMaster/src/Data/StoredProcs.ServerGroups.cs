using Privobex.BuildMaster.Data.StoredProcedures;

namespace Privobex.BuildMaster.Data;

public static partial class StoredProcs
{
    public static Environments_GetServersInGroup Environments_GetServersInGroup(int? ServerGroup_Id, string IncludeInactive_Indicator) => new(ServerGroup_Id, IncludeInactive_Indicator);
}
