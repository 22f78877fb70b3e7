/*
 * A modal page for changing a build's number, release and pipeline. The build record is loaded
 * once and shared by the application-scoped security check and by control creation. The release
 * picker is filled from the releases of the build's application. The Save handler maps the chosen
 * release number back to an id using that same list, updates the build inside a transaction, and
 * closes the modal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Rafts;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Builds
{
    [CanonicalUrl("/builds/edit")]
    [ModalPage(MinimumWidth = 640, MinimumHeight = 480)]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageBuilds)]
    [PageTitle("Edit Build Properties")]
    internal sealed class EditBuildPage : BuildMasterSimplePage, ISecuredByApplication
    {
        /// <summary>
        /// This is lazy so the build is fetched at most once per page instance, when first needed,
        /// by either the ApplicationId check or CreateChildControlsAsync.
        /// </summary>
        private readonly Lazy<Builds_Extended> getBuild;

        public EditBuildPage()
        {
            // The lambda reads BuildId when Value is first used, not when the constructor runs.
            this.getBuild = new Lazy<Builds_Extended>(() => DB.Builds_GetBuildById(this.BuildId));
        }

        [QueryStringArgument]
        public int BuildId { get; set; }

        /// <summary>
        /// This is null when no build exists for BuildId, because of the null-conditional access.
        /// </summary>
        int? ISecuredByApplication.ApplicationId => this.getBuild.Value?.Application_Id;

        /// <summary>
        /// Produces this page's URL with BuildId as a query argument; for example, BuildUrl(42)
        /// gives a URL that carries BuildId 42.
        /// </summary>
        public static string BuildUrl(int buildId)
        {
            return HttpArgumentProvider.BuildUrl<EditBuildPage>(
                Arg(nameof(BuildId), buildId)
            );
        }

        protected override async Task CreateChildControlsAsync()
        {
            var build = this.getBuild.Value;
            // The box starts with the current number; its input is limited to 10 characters and
            // cannot be left empty.
            var txtBuildNumber = new SimpleInput
            {
                Value = build.Build_Number,
                MaxLength = 10,
                Required = true
            };

            IEnumerable<IReleaseData> releases;
            using (var db = new DB.Context())
            {
                // A build with no application gets an empty release list, so the picker can offer
                // only its no-release option.
                releases = build.Application_Id != null ? await db.Releases_GetReleasesSlimAsync(build.Application_Id, null, null) : Enumerable.Empty<IReleaseData>();
                PipelineCache.GetApplicationPipelines(build.Application_Id, false, false);
            }

            // A build without a release has a null Release_Number, which maps to an empty
            // selection.
            var ddlRelease = new ReleasePicker(releases)
            {
                ShowNoReleaseOption = true,
                SelectedReleaseNumber = build.Release_Number ?? string.Empty
            };

            // The pipeline id is built from the build's application and pipeline name and passed
            // to the picker as its preselected value.
            var pipelineId = RaftItemId.TryParse(RaftItemType.Pipeline, build.Application_Id, build.Pipeline_Name);
            var ddlPipeline = new PipelinePicker(build.Application_Id, pipelineId);

            this.MainContent.Add(
                InfoBox.Warning("Editing these properties may yield unintended consequences, such as having build numbers out of order or deployments to stages in a different pipeline/release."),
                new SlimFormField("Build number:", txtBuildNumber),
                new SlimFormField("Release:", ddlRelease),
                new SlimFormField("Pipeline:", ddlPipeline),
                new ActionButtonContainer(
                    new LeftAlignedButtonContainer(
                        new ButtonLink
                        {
                            InnerText = "Set Build Status",
                            Href = EditBuildStatusPage.BuildUrl(this.BuildId),
                            Class = "button solid grey"
                        }
                    ),
                    new PostBackButtonLink
                    {
                        InnerText = "Save",
                        ClickAsync = async () =>
                        {
                            using (var db = new DB.Context())
                            {
                                // The read of the build and the update run inside one transaction,
                                // which is committed only after the update call returns.
                                db.BeginTransaction();

                                var buildSlim = await db.Builds_GetBuildByIdAsync(this.BuildId);

                                int? releaseId = null;
                                // An empty selection means no release, so releaseId stays null.
                                if (!string.IsNullOrEmpty(ddlRelease.SelectedValue))
                                {
                                    // The match is case-insensitive against the list loaded when
                                    // the controls were created; for example, "v1.2" matches
                                    // release "V1.2" with id 7, giving 7. A number with no match
                                    // leaves releaseId null.
                                    releaseId = releases.FirstOrDefault(r => string.Equals(r.Release_Number, ddlRelease.SelectedValue, StringComparison.OrdinalIgnoreCase))?.Release_Id;
                                }

                                await db.Builds_UpdateBuildAsync(
                                    Build_Id: buildSlim.Build_Id,
                                    Build_Number: txtBuildNumber.Value.Trim(),
                                    Release_Id: releaseId,
                                    Pipeline_Name: releaseId == null ? ddlPipeline.SelectedValue : null
                                );

                                db.CommitTransaction();

                                // The modal closes only after the commit, so a failure earlier
                                // leaves the dialog open.
                                this.CloseModalWindow();
                            }
                        }
                    },
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
