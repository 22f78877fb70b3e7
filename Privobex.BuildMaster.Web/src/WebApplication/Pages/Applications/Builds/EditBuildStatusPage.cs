/*
 * Renders a modal that sets a build to any status other than its current one. The build and its
 * pipeline come from a BuildModel built from the BuildId query argument, and the dropdown is
 * filled from the BuildStatus domain. The Set Status postback picks one of three write paths
 * inside one database transaction, so the release and build status changes are committed together
 * or rolled back together.
 */
using System.Linq;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.DataModels;
using Privobex.Data;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds
{
    [ModalPage]
    [CanonicalUrl("/builds/edit-status")]
    [SecuredTaskRequired(BuildMasterSecuredTask.PurgeBuildData)]
    internal sealed class EditBuildStatusPage : BuildMasterSimplePage
    {
        [QueryStringArgument]
        public int BuildId { get; set; }

        public static string BuildUrl(int buildId)
        {
            return SimplePageBase.BuildUrl<EditBuildStatusPage>(Arg(nameof(BuildId), buildId));
        }

        protected override void CreateChildControls()
        {
            var model = new BuildModel(this.BuildId);
            var build = model.Build;
            this.Title = $"Edit Build {build.Build_Number} Status";

            var tbl = new StyledTable(
                new StyledTableRow("Release:", build.Release_Name ?? "none"),
                new StyledTableRow("Build:", build.Build_Number),
                new StyledTableRow("Current status:", DataDomain<BuildStatus>.GetName(build.BuildStatus_Name))
            );

            // Leaves out the build's current status, so every offered choice differs from the
            // status the build had when the page was built.
            var ddlStatus = new SelectList(
                DataDomain<BuildStatus>.GetValues()
                    .Where(v => v != build.BuildStatus_Name)
                    .Select(v => new SelectListItem(DataDomain<BuildStatus>.GetName(v), v))
            );

            var btnSetStatus = new PostBackButtonLink
            {
                InnerText = "Set Status"
            };
            btnSetStatus.Click += (s, e) =>
            {
                using (var db = new DB.Context())
                {
                    try
                    {
                        db.BeginTransaction();

                        // Marking a build Deployed while its release is still Active also moves
                        // the release. For example, an Active build whose pipeline has
                        // DeployRelease off, or any non-Active build, takes the else branch and
                        // gets two direct status updates.
                        if (ddlStatus.SelectedValue == BuildStatus.Deployed && build.ReleaseStatus_Name == ReleaseStatus.Active)
                        {
                            if (model.Pipeline.PostDeploymentOptions.DeployRelease && build.BuildStatus_Name == BuildStatus.Active)
                            {
                                // Only an Active build on a pipeline whose post-deployment options
                                // set DeployRelease goes through the regular deploy call.
                                db.Builds_DeployBuild(build.Build_Id);
                            }
                            else
                            {
                                db.AdminEdit_UpdateReleaseStatus(build.Application_Id, build.Release_Number, ReleaseStatus.Deployed);
                                db.AdminEdit_UpdateBuildStatus(build.Build_Id, BuildStatus.Deployed);
                            }
                        }
                        else if (ddlStatus.SelectedValue == BuildStatus.Active && build.ReleaseStatus_Name != ReleaseStatus.Active)
                        {
                            // Choosing Active for a build whose release is not Active reopens the
                            // release as well, so both end Active together.
                            db.AdminEdit_UpdateReleaseStatus(build.Application_Id, build.Release_Number, ReleaseStatus.Active);
                            db.AdminEdit_UpdateBuildStatus(build.Build_Id, BuildStatus.Active);
                        }
                        else
                        {
                            // Every other choice, including Deployed on a release that is not
                            // Active, changes only the build's own status.
                            db.AdminEdit_UpdateBuildStatus(build.Build_Id, ddlStatus.SelectedValue);
                        }

                        db.CommitTransaction();
                    }
                    catch
                    {
                        // Any failure undoes all writes made so far and rethrows, so
                        // CloseModalWindow is never reached and the modal stays open.
                        db.RollbackTransaction();
                        throw;
                    }

                    this.CloseModalWindow(true);
                }
            };

            this.MainContent.Add(
                InfoBox.Warning("Changing a build's status may have unintentional effects, such as having multiple builds being deployed, ", "active builds on a canceled release, etc. "),
                new TitledContainer("Build Details", tbl),
                new SlimFormField("New status:", ddlStatus),
                new ActionButtonContainer(
                    btnSetStatus,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
