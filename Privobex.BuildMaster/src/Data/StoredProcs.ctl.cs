using Privobex.BuildMaster.Data.StoredProcedures;

namespace Privobex.BuildMaster.Data;

public static partial class StoredProcs
{
    public static Dashboards_GetApplications Dashboards_GetApplications(int? Application_Id, int? ApplicationGroup_Id) => new(Application_Id, ApplicationGroup_Id);
}
