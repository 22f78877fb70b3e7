/*
 * Lists stored artifacts in a table that the query string filters by count, application, release
 * and build. The same arguments drive both the database query and the dropdowns, which cascade:
 * releases fill only once an application is chosen, and builds only once a release is chosen as
 * well. The dropdowns are registered with a SimpleFilter in the head content and shown in the
 * banner, so choosing a value comes back as the matching argument. Each row links to the artifact
 * details modal, and that link is checked against the row's own application.
 */
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.Web.Controls.InfoBox;
using StyledTable = Privobex.Web.Controls.StyledTable;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Applications
{
    /// <summary>
    /// The page requires EditBuilds, and each row's view link is also checked per application.
    /// </summary>
    [SecuredTaskRequired(BuildMasterSecuredTask.EditBuilds)]
    [CanonicalUrl("/administration/artifacts/overview")]
    [PageTitle("Artifacts Overview")]
    internal sealed class ArtifactsOverviewPage : BuildMasterSimplePage
    {
        /// <summary>
        /// Builds the URL with no arguments, so every filter starts from its default.
        /// </summary>
        public static string BuildUrl() => HttpArgumentProvider.BuildUrl<ArtifactsOverviewPage>();

        /// <summary>
        /// Count is a string rather than an int so that "all" can be passed alongside the numeric
        /// limits.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public string Count { get; set; }
        /// <summary>
        /// While ApplicationId is null, the where clauses below leave the release and build
        /// dropdowns with only "any".
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public int? ApplicationId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string ReleaseNumber { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string BuildNumber { get; set; }

        protected override void CreateChildControls()
        {
            // Options are the row limits; "all" removes the limit.
            var count = new Select(
                new[] { 25, 50, 100, 250, 500, 1000 }.Select(n => new Option(n.ToString())),
                new Option("all", "all")
            );

            // Only applications in which the user may edit builds are offered. The "any" option
            // has an empty value.
            var appFilter = new Select(
                new Option("any", ""),
                ApplicationCache.GetApplications(false)
                    .Where(a => WebUserContext.CanPerformTask(BuildMasterSecuredTask.EditBuilds, applicationId: a.Application_Id))
                    .Select(a => new Option(a.Application_Name, a.Application_Id.ToString()))
            );
            // The query still runs without an application, but the where clause then drops every
            // row, leaving just "any".
            var relFilter = new Select(
                new Option("any", ""),
                from r in DB.Releases_GetReleasesSlim(this.ApplicationId)
                where this.ApplicationId != null
                select new Option(r.Release_Name, r.Release_Number)
            );

            // Builds are listed only once both an application and a release are chosen.
            var buildFilter = new Select(
                new Option("any", ""),
                from b in DB.Builds_GetBuilds(this.ApplicationId, this.ReleaseNumber)
                where this.ApplicationId != null && this.ReleaseNumber != null
                select new Option(b.Build_Number)
            );

            // Count="all" passes a null limit. Otherwise the parsed number is used, so Count=100
            // gives 100, and 25 applies whenever parsing yields null, as for an omitted Count.
            var artifacts = DB.Artifacts_GetArtifacts(
                Application_Id: this.ApplicationId,
                Release_Number: this.ReleaseNumber,
                Build_Number: this.BuildNumber,
                Artifact_Count: this.Count == "all" ? (int?)null : (AH.ParseInt(this.Count) ?? 25)
            );

            // The Deployable column appears only under legacy deployables or when some listed
            // artifact has one.
            var hasDeployables = BuildMasterConfig.Legacy.Deployables || artifacts.Any(a => a.Deployable_Id != null);

            // The Deployable header and each row's Deployable cell become null together when
            // hasDeployables is false, so headers and cells stay in step.
            var table = new StyledTable(
                new StyledTableHeaderRow("Name", "Created", "Application", hasDeployables ? "Deployable" : null, "Release", "Build", new StyledTableHeaderCell())
            )
            { ID = "tblArtifacts" };

            // The span of 7 matches the header when it includes the Deployable column.
            if (!artifacts.Any())
                table.Rows.Add(new StyledTableRow(new StyledTableCell("There are no artifacts in the system that match the specified criteria.") { ColumnSpan = 7 }));

            foreach (var artifact in artifacts)
            {
                // An unnamed artifact shows "-". The view link is hidden, not disabled, when the
                // user lacks EditBuilds for that artifact's application, so a page-level
                // permission alone does not expose every row.
                table.Rows.Add(
                    new StyledTableRow(
                        artifact.Artifact_Name ?? "-",
                        WUtil.FormatUtcDateTime(artifact.Created_Date),
                        artifact.Application_Name,
                        hasDeployables ? (artifact.Deployable_Name ?? "-") : null,
                        artifact.Release_Number,
                        artifact.Build_Number,
                        new ActionButtonContainer(new SecuredModalHyperLink { Tasks = new[] { BuildMasterSecuredTask.EditBuilds }, ApplicationId = artifact.Application_Id, HideIfUnauthorized = true, Href = ArtifactDetailsPage.BuildUrl(artifact.Build_Id, artifact.Artifact_Name), InnerText = "view" })
                    )
                );
            }

            // The filter keys are the property names, so the chosen values come back as these
            // query string arguments.
            var filter = new SimpleFilter(table)
            {
                { nameof(this.Count), count },
                { nameof(this.ApplicationId), appFilter },
                { nameof(this.ReleaseNumber), relFilter },
                { nameof(this.BuildNumber), buildFilter }
            };

            // The filter goes into the head content, while its dropdowns are placed in the banner
            // below, so the same Select instances appear in both.
            this.HeadContent.Add(filter);

            // The warning shows the configured artifact base path and links to the settings page
            // where that path can be changed.
            this.MainContent.Add(
                new SimpleAdministrationBanner(this.Title,
                    new BannerSection("Count:", count),
                    new BannerSection("Application:", appFilter),
                    new BannerSection("Release:", relFilter),
                    new BannerSection("Build:", buildFilter)
                ),
                new ContentContainer(
                    InfoBox.Warning(
                        new P("Your ", PrivobexDocsLink.Artifacts("BuildMaster-hosted Artifacts"), " are being stored in  ", new Element("code", BuildMasterConfig.Artifacts.BasePath)),
                        new P("You can change this location on the ", new A(AllSettingsPage.BuildUrl(), "All Settings Page"))
                    ),
                    table
                )
            );
        }
    }
}
