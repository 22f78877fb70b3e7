/*
 * Builds underlined tabs for a release overview and its active builds, with one tab selected; for
 * a build it adds the tabs only when the build belongs to a release.
 */
using Privobex.BuildMaster.DataModels;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds;
using Privobex.BuildMaster.Web.WebApplication.Pages.Releases;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    internal sealed class ReleaseAndBuildTabs : SimpleVirtualCompositeControl
    {
        private UnderlinedTabs tabs;

        public ReleaseAndBuildTabs(BuildModel model)
        {
            // Without a release no tabs are created and the control stays empty.
            if (!model.Build.Release_Id.HasValue)
                return;

            this.CreateTabs(model.ReleaseModel, model.Build.Build_Id);

            // A build that is not Active gets its own selected tab appended after the active ones.
            if (model.Build.BuildStatus_Name != Data.Domains.BuildStatus.Active)
            {
                this.tabs.Add("#" + model.Build.Build_Number, BuildOverviewPage.BuildUrl(model.Build), selected: true);
            }
        }
        public ReleaseAndBuildTabs(ReleaseModel model, int? selectedBuildId  = null)
        {
            this.CreateTabs(model, selectedBuildId);
        }

        private void CreateTabs(ReleaseModel model, int? selectedBuildId)
        {
            this.tabs = new UnderlinedTabs();
            this.Controls.Add(this.tabs);

            var release = model.Release;
            // The overview tab is selected only when no build id is given.
            this.tabs.Add("Release Overview", ReleaseOverviewPage.BuildUrl(release.Application_Id, release.Release_Id), !selectedBuildId.HasValue);


            foreach (var build in model.ActiveBuilds)
            {
                this.tabs.Add("#" + build.Build_Number, BuildOverviewPage.BuildUrl(build), build.Build_Id == selectedBuildId);
            }
        }

    }
}
