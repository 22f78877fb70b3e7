/*
 * Builds underlined tabs for a release: an overview tab first, then one tab per active build of
 * the release. Each tab gets a flag that is true only for the tab matching the current page. The
 * three public constructors map a release or build row onto the private one. A release row passes
 * a null build number, which flags the overview tab; a build row flags the tab whose Build_Number
 * equals its own.
 */
using System.Collections.Generic;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Releases;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    internal sealed class ReleasePackageTabs : SimpleVirtualCompositeControl
    {
        public ReleasePackageTabs(Releases_Extended release)
            : this(release.Application_Id, release.Release_Number, null, release.ReleaseStatus_Name, release.Pipeline_Id)
        {
        }
        public ReleasePackageTabs(Releases_Slim release)
            : this(release.Application_Id, release.Release_Number, null, release.ReleaseStatus_Name, release.Pipeline_Id)
        {
        }
        public ReleasePackageTabs(Builds_Extended build)
            : this(build.Application_Id, build.Release_Number, build.Build_Number, build.ReleaseStatus_Name, build.Pipeline_Id)
        {
        }

        private ReleasePackageTabs(int applicationId, string releaseNumber, string buildNumber, string releaseStatus, int? pipelineId)
        {
            // Only builds with BuildStatus.Active get tabs, so a build in any other status has no
            // tab, not even its own.
            var builds = DB.Builds_GetBuilds(applicationId, releaseNumber, BuildStatus.Active);

            var tabs = new List<Tab>(30);

            // The overview URL takes a Release_Id, so the release is looked up again by number.
            // The flag is true exactly when buildNumber is null.
            tabs.Add(new Tab("Release Overview", Pages.Releases.ReleaseOverviewPage.BuildUrl(applicationId, DB.Context.Default.Releases_GetReleaseSlim(applicationId, releaseNumber).Release_Id), buildNumber == null));
            
            foreach (var build in builds)
                tabs.Add(new Tab("#" + build.Build_Number, BuildOverviewPage.BuildUrl(applicationId, build.Build_Id), build.Build_Number == buildNumber));

            this.Controls.Add(new UnderlinedTabs(tabs));
        }
    }
}
