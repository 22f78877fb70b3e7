/*
 * Shows a modal page that moves a build to any status other than its current one and adjusts the
 * release status in some cases. BuildModel supplies the build row and its pipeline, and the
 * pipeline's post-deployment options decide how a deployment is recorded. On submit, every update
 * runs inside one database transaction. Any error rolls the transaction back and is rethrown, and
 * the modal closes only after a successful commit.
 */
using System.Linq;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.DataModels;
using Privobex.BuildMaster.Web.Security;
using Privobex.Data;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Builds
{
    [ModalPage, CanonicalUrl("/builds/edit-status")]
    [SecuredTaskRequired(BuildMasterSecuredTask.EditBuilds)]
    internal sealed class EditBuildStatusPage : BuildMasterSimplePage
    {
        [QueryStringArgument]
        public int BuildId { get; set; }

        public static string BuildUrl(int buildId) => HttpArgumentProvider.BuildUrl<EditBuildStatusPage>(Arg("BuildId", buildId));

        protected override void CreateChildControls()
        {
            // The pipeline from this model is consulted only when deploying a build of an active
            // release.
            var model = new BuildModel(this.BuildId);
            var build = model.Build;
            this.Title = "Edit Build " + build.Build_Number + " Status";

            var table = new StyledTable(
                new StyledTableRow("Release:", build.Release_Name ?? "none"),
                new StyledTableRow("Build:", build.Build_Number),
                new StyledTableRow("Current status:", BuildStatus.GetName(build.BuildStatus_Name))
            );

            // The current status is filtered out, so every offered choice is an actual change.
            var dll = new SelectList(
                BuildStatus.GetValues().Where(v => v != build.BuildStatus_Name).Select(v => new SelectListItem(BuildStatus.GetName(v), v))
            );

            var saveLink = new PostBackButtonLink
            {
                InnerText = "Set Status"
            };
            saveLink.Click += (s, e) =>
            {
                using (var context = new DB.Context())
                {
                    try
                    {
                        context.BeginTransaction();

                        // There are three cases: deploying into an active release, reactivating a
                        // build under a non-active release, and everything else, which touches
                        // only the build row.
                        if (dll.SelectedValue == BuildStatus.Deployed && build.ReleaseStatus_Name == ReleaseStatus.Active)
                        {
                            // An active build of a pipeline set to deploy the release goes through
                            // Builds_DeployBuild, like the deploy page does. Otherwise, such as a
                            // rejected build being marked deployed, the release and build statuses
                            // are set directly.
                            if (model.Pipeline.PostDeploymentOptions.DeployRelease && build.BuildStatus_Name == BuildStatus.Active)
                                context.Builds_DeployBuild(build.Build_Id);
                            else
                            {
                                context.AdminEdit_UpdateReleaseStatus(build.Application_Id, build.Release_Number, ReleaseStatus.Deployed);
                                context.AdminEdit_UpdateBuildStatus(build.Build_Id, BuildStatus.Deployed);
                            }
                        }
                        else if (dll.SelectedValue == BuildStatus.Active && build.ReleaseStatus_Name != ReleaseStatus.Active)
                        {
                            // Reactivating a build under any non-active release reopens the
                            // release first, so both end up active.
                            context.AdminEdit_UpdateReleaseStatus(build.Application_Id, build.Release_Number, ReleaseStatus.Active);
                            context.AdminEdit_UpdateBuildStatus(build.Build_Id, BuildStatus.Active);
                        }
                        else
                        {
                            // This branch covers every other target, such as rejecting a build or
                            // deploying when the release is already not active, and leaves the
                            // release status untouched.
                            context.AdminEdit_UpdateBuildStatus(build.Build_Id, dll.SelectedValue);
                        }

                        context.CommitTransaction();
                    }
                    catch
                    {
                        // Undoes any status update already applied in this transaction, so a
                        // release change is not kept without its build change, before rethrowing.
                        context.RollbackTransaction();
                        throw;
                    }

                    // Only reached after a successful commit, because the catch block rethrows.
                    this.CloseModalWindow();
                }
            };

            this.MainContent.Add(
                InfoBox.Warning(
                    "Changing a build's status may have unintentional effects, such as having multiple builds being deployed, ",
                    "active builds on a canceled release, etc. "
                ),
                new TitledContainer("Build Details", table),
                new SlimFormField("New status:", dll),
                new ActionButtonContainer(
                    saveLink,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
