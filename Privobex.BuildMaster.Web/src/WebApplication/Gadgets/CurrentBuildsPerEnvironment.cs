/*
 * Builds an application-scoped dashboard gadget that draws a timeline of the latest deployed
 * builds. Each row of the Applications_LatestDeployedReleases result becomes one timeline item.
 * Rows with a build number also get three list entries: the release, the status plus build, and
 * the start time. The release and build entries are links only when the current user may drill
 * down. The finished timeline sits in a one-column styled table under a header.
 */
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.StoredProcedures;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility.Gadgets;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Releases;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using StyledTable = Privobex.Web.Controls.StyledTable;

namespace Privobex.BuildMaster.Web.WebApplication.Gadgets
{
    [GadgetProperties("Latest Builds Per Environment Timeline", "Displays a timeline of the current builds in each environment.", GadgetScope.Application)]
    public sealed class CurrentBuildsPerEnvironment : GadgetBase
    {
        public override System.Web.UI.Control CreateFullSizeGadgetControl(GadgetContext context)
        {
            // The query is filtered by the gadget's application id, and every row it returns is
            // read in order.
            var dataReader = StoredProcs.Dashboards_GetApplications(context.ApplicationId, null).Execute().Applications_LatestDeployedReleases;

            var timeline = new Timeline3 { DisplayTriangles = false };

            foreach (var build in dataReader)
            {
                // A row with no environment is titled "Build" and gets the "build" CSS class, so
                // it reads as a build-only entry.
                var environment = new Timeline3Item { Title = build.Environment_Name ?? "Build" };
                if (build.Environment_Id == null)
                    environment.Class = "build";

                // The status is set only for a non-empty status name; the StatusImg built below
                // reuses this value.
                if (!string.IsNullOrEmpty(build.ExecutionStatus_Name))
                    environment.Status = StatusImg.GetExecutionStatus(build.ExecutionStatus_Name);

                // Rows without a build number still appear on the timeline, but with only a title
                // and no detail entries.
                if (!string.IsNullOrEmpty(build.Build_Number))
                {
                    // The cast to object lets the variable hold either plain text or the A link
                    // that may replace it.
                    var buildLink = (object)("Build " + build.Build_Number);

                    if (WebUserContext.CanPerformTask(SecuredTask.BuildDrilldown, null, context.ApplicationId, null, null))
                    {
                        // Permission is checked against the gadget's application, but the link
                        // uses the row's own ids; a null Build_Id becomes 0 in the URL.
                        buildLink = new A(buildLink) { Href = BuildOverviewPage.BuildUrl(build.Application_Id, build.Build_Id.GetValueOrDefault()) };
                    }

                    var releaseLink = (object)build.Release_Name;

                    if (WebUserContext.CanPerformTask(SecuredTask.ReleaseDrilldown, null, context.ApplicationId, null, null))
                    {
                        // As with builds, a missing Release_Id becomes 0 in the link.
                        releaseLink = new A(releaseLink) { Href = Pages.Releases.ReleaseOverviewPage.BuildUrl(build.Application_Id, build.Release_Id.GetValueOrDefault()) };
                    }
                    environment.AddItems(
                        new Li(releaseLink),
                        new Li(new object[]{
                            new StatusImg{ Status = environment.Status}," ",
                            buildLink
                        }),
                        new Li(WUtil.FormatUtcDateTime(build.ExecutionStart_Date, DateTimeFormat.CondensedFullDateTime))
                    );
                }
                timeline.AddItems(environment);
            }
            return new StyledTable(
                new StyledTableHeaderRow("Current Builds Per Environment"),
                new StyledTableRow(timeline)
            );

        }
    }
}
