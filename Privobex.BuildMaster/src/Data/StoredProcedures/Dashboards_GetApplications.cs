using Privobex.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// The older dashboards' applications (active and inactive, of one application or group when given),
/// then each one's latest deployment to each environment, read by Dashboards_GetApplications.
/// </summary>
public sealed class Dashboards_GetApplications(int? Application_Id, int? ApplicationGroup_Id)
    : StoredProcedure("Dashboards_GetApplications", Arg.Int("@Application_Id", Application_Id), Arg.Int("@ApplicationGroup_Id", ApplicationGroup_Id))
{
    public new Dashboards_GetApplications_Output Execute() => new()
    {
        Applications_Extended = DB.Applications_GetApplications(null, YNIndicator.Yes)
            .Where(a => (Application_Id == null || a.Application_Id == Application_Id) && (ApplicationGroup_Id == null || a.ApplicationGroup_Id == ApplicationGroup_Id))
            .ToList(),
        Applications_LatestDeployedReleases = this.Read<Tables.Applications_LatestDeployedReleases>()
    };

    public sealed class Dashboards_GetApplications_Output
    {
        public IList<Tables.Applications_Extended> Applications_Extended { get; init; }
        public IList<Tables.Applications_LatestDeployedReleases> Applications_LatestDeployedReleases { get; init; }
    }
}
