/*
 * Shows the pipelines of one application, or the global pipelines, in a table. When an application
 * is in context, tabs switch between the two lists. CreateChildControls picks the scope from the
 * Global flag and ApplicationId, drops that scope's cache entries, reloads its pipelines and
 * renders one row per pipeline. The create button is shown only to users allowed to edit pipelines
 * for the application.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.WebControls;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.Layout;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.BuildMaster.Web.WebApplication.Pages.Rafts;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Pipelines
{
    [CanonicalUrl("/pipelines")]
    [AllowGlobalAccess]
    internal sealed class ListPipelinesPage : BuildMasterSimplePage, IApplicationHandler
    {
        /// <summary>
        /// The page's application context; it may itself be global, in which case the tabs are
        /// hidden.
        /// </summary>
        public ApplicationId ApplicationId { get; set; }

        [QueryStringArgument(IsOptional = true)]
        public bool Global { get; set; }

        /// <summary>
        /// Both tabs are built with the same applicationId and differ only in the Global flag.
        /// </summary>
        public static string BuildUrl(ApplicationId applicationId = default, bool global = false)
        {
            return BuildUrlBase<ListPipelinesPage>(applicationId, Arg(nameof(Global), global));
        }

        protected override void CreateChildControls()
        {
            // Global=true overrides the application context, so the same page serves both tabs.
            var appId = this.Global ? ApplicationId.Global : this.ApplicationId;
            // Filled by exactly one of the two branches below, depending on the effective scope.
            IEnumerable<PipelineLoadResults> pipelines;
            if (appId.IsGlobal)
            {
                // The cache is invalidated before each read so the list reflects changes made
                // outside this server process.
                PipelineCache.InvalidateGlobals();
                pipelines = PipelineCache.GetGlobalPipelines(true, true);
                this.Title = "Global Pipelines";
            }
            else
            {
                // The title and banner use ApplicationId even when the global tab is selected, so
                // the page stays within the application context.
                this.Title = $"{ApplicationId.Name} Pipelines";
                // In this branch appId equals ApplicationId, so invalidating and reading by
                // ApplicationId targets the same scope.
                PipelineCache.InvalidateApplication(this.ApplicationId);
                pipelines = PipelineCache.GetApplicationPipelines(this.ApplicationId, true, true);
            }

            // Tabs are hidden when the context itself is global, because there is no application
            // list to switch to.
            this.MainContent.Add(
                new BuildMasterBanner(this.ApplicationId, "Pipelines"),
                new ContentContainer(
                    new SolidTabs(
                        new Tab("Application", BuildUrl(this.ApplicationId, false), selected: !this.Global),
                        new Tab("Global (Shared)", BuildUrl(this.ApplicationId, true), selected: this.Global)
                    ) { Visible = !ApplicationId.IsGlobal },
                    new StyledTable(
                        new StyledTableHeaderRow("Pipeline Name", "Description", "Last Modified"),
                        pipelines.Select(p => new StyledTableRow(
                            new PipelineHyperlink(p, ApplicationId),
                            AH.CoalesceString(p.Error, p.Pipeline?.Description, "N/A"), 
                            new A(ListRaftItemVersionsPage.BuildUrl(p.PipelineId), WUtil.FormatFriendlyUserActionTime(p.ModifiedByUser, p.LastWriteTime.UtcDateTime, DateTimeFormat.R))
                        )),
                        new StyledTableRow("There are no pipelines configured.", string.Empty) { Visible = !pipelines.Any() }
                    ),
                    new ActionButtonContainer(
                        new OpenModalButtonLink(CreatePipelinePage.BuildUrl(appId, this.ApplicationId), "Create Pipeline")
                    ) { Visible = Web.Security.WebUserContext.CanPerformTask(BuildMasterSecuredTask.EditPipelines, applicationId: this.ApplicationId) }
                )
            );
        }
    }
}
