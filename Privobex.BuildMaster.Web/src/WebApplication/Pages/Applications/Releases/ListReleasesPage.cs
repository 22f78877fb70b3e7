/*
 * Builds the release list page, either across all applications or scoped to one, from optional
 * query-string filters. The application context set through IApplicationHandler decides the scope,
 * which filter dropdowns appear and whether the Create Release button shows. The filter values are
 * handed to a ReleaseList grid. The same dropdown instances are registered with a SimpleFilter in
 * the head content and shown again as banner sections in the main content.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.Layout;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.BuildMaster.Web.WebApplication.Pages.Releases;
using Privobex.Security;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Releases
{
    [CanonicalUrl("/releases")]
    [AllowGlobalAccess]
    [SecuredTaskRequired(BuildMasterSecuredTask.ViewApplication)]
    internal sealed class ListReleasesPage : BuildMasterSimplePage, IApplicationHandler
    {
        /// <summary>
        /// Only status and pipeline are carried as query arguments; count and deployable are left
        /// for the filter dropdowns to supply.
        /// </summary>
        public static string BuildUrl(ApplicationId applicationId = default, string status = null, string pipeline = null)
        {
            return BuildUrlBase<ListReleasesPage>(applicationId, Arg(nameof(Status), status), Arg(nameof(Pipeline), pipeline));
        }

        [QueryStringArgument(IsOptional = true)]
        public string Count { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string Status { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string Pipeline { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string Deployable { get; set; }
        [IdQueryStringArgument(IsOptional = true)]
        public ApplicationId ApplicationId { get; set; }

        /// <summary>
        /// Explicit implementation kept apart from the public ApplicationId: this one holds the
        /// page's application context, while the public one holds the query-string value.
        /// </summary>
        ApplicationId IApplicationHandler.ApplicationId { get; set; }

        protected override void CreateChildControls()
        {
            // In an application context the query-string ApplicationId is overwritten, so the
            // grid, pipeline list, deployables and Create Release link all use the context
            // application. In the global context the query-string value, chosen from the
            // application dropdown, is kept.
            var contextApp = ((IApplicationHandler)this).ApplicationId;
            if (!contextApp.IsGlobal)
            {
                this.ApplicationId = contextApp;
            }

            // A context with no name gives the title "All Releases".
            this.Title = (contextApp.Name ?? "All") + " Releases";

            // Count "all" becomes null. Any other value is parsed, and if that yields null the
            // count falls back to 25; for example "100" gives 100 and a missing value gives 25.
            // The 25 matches the first count option.
            var grid = new ReleaseList
            {
                Count = this.Count == "all" ? null : AH.ParseInt(this.Count) ?? 25,
                ReleaseStatus = this.Status,
                ApplicationId = this.ApplicationId,
                PipelineName = AH.NullIf(this.Pipeline, String.Empty),
                DeployableName = AH.NullIf(this.Deployable, String.Empty),
                ShowApplicationName = contextApp.IsGlobal
            };

            // The empty "any" option comes first; applications are added only in the global
            // context and only those the user may view.
            var ddlApplication = new Select(
                new Option("any", String.Empty)
            );

            if (contextApp.IsGlobal)
            {
                ddlApplication.Controls.AddRange(
                    ApplicationCache.GetApplications(false)
                    .Where(a => WebUserContext.CanPerformTask(BuildMasterSecuredTask.ViewApplication, null, a.Application_Id, null, null))
                    .Select(a => new Option(a.Application_Name, a.Application_Id.ToString()))
                );
            }

            var ddlCount = new Select(
                new[] { 25, 50, 100, 250 }.Select(n => new Option(n.ToString())),
                new Option("all", "all")
            );

            // Each status option shows its name and uses the status value as its option value.
            var ddlStatus = new Select(
                new Option("any", String.Empty),
                Privobex.BuildMaster.Data.Domains.ReleaseStatus.GetValues().Select(v => new Option(Privobex.BuildMaster.Data.Domains.ReleaseStatus.GetName(v), v))
            );

            // Pipelines are listed for this.ApplicationId, which by now holds the context
            // application when there is one.
            var ddlPipeline = new Select(
                new Option("any", String.Empty),
                PipelineCache.GetPipelinesAccessibleToApplication(this.ApplicationId, false, false).Select(p => new Option(p.ToAppRelativeId(this.ApplicationId)))
            );

            var ddlDeployable = new Select(
                new Option("any", String.Empty)
            );

            // Deployables belong to one application, so they are loaded only inside an application
            // context.
            if (!contextApp.IsGlobal)
            {
                ddlDeployable.Controls.AddRange(
                    Privobex.BuildMaster.Data.DB.Applications_GetDeployables(this.ApplicationId)
                    .Select(d => new Option(d.Deployable_Name))
                );
            }

            // The filter keys match the query-string argument names Count, Status and Pipeline;
            // ApplicationId and Deployable are added below depending on context.
            var body = new SimpleFilter(grid)
            {
                {
                    "Count",
                    ddlCount
                },
                {
                    "Status",
                    ddlStatus
                },
                {
                    "Pipeline",
                    ddlPipeline
                }
            };

            // The application filter applies only globally; the deployable filter applies only in
            // an application context with the legacy deployables setting on.
            if (contextApp.IsGlobal)
            {
                body.Add(
                    "ApplicationId",
                    ddlApplication
                );
            }
            else if (BuildMasterConfig.Legacy.Deployables)
            {
                body.Add(
                    "Deployable",
                    ddlDeployable
                );
            }

            this.HeadContent.Add(body);

            // The banner's Visible conditions mirror the filter additions above, so a dropdown is
            // shown only when its filter is registered.
            this.MainContent.Add(
                new BuildMasterBanner(
                    contextApp, 
                    "Releases",
                    new BannerSection("Application:", ddlApplication) { Visible = contextApp.IsGlobal },
                    new BannerSection("Count:", ddlCount),
                    new BannerSection("Status:", ddlStatus),
                    new BannerSection("Pipeline:", ddlPipeline),
                    new BannerSection("Deployable:", ddlDeployable) { Visible = !contextApp.IsGlobal && BuildMasterConfig.Legacy.Deployables }
                )
            );

            // The Create Release link is built from this.ApplicationId.Id, the context application
            // when the button is visible.
            this.MainContent.Add(
                new ContentContainer(
                    grid,
                    new ActionButtonContainer(
                        new OpenModalButtonLink
                        {
                            InnerText = "Create Release",
                            Href = CreateOrEditReleasePage.BuildUrl(this.ApplicationId.Id)
                        }
                    )
                    { 
                        // The Create Release button shows only on an application's page and only when
                        // the user can manage releases for this.ApplicationId.
                        Visible = !contextApp.IsGlobal && WebUserContext.CanPerformTask(BuildMasterSecuredTask.ManageReleases, null, (int?)this.ApplicationId, null, null)
                    }
                )
            );
        }
    }
}
