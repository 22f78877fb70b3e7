using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.WebApplication.Pages.Issues;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    /// <summary>
    /// The count of open and closed issues of one release, linked to the issues page filtered to
    /// that release.
    /// </summary>
    internal sealed class IssueSummary2 : SimpleVirtualCompositeControl
    {
        public IssueSummary2(int applicationId, string releaseNumber)
        {
            Data.Tables.Releases_Slim release;
            using (var db = new DB.Context())
                release = db.Releases_GetReleaseSlim(applicationId, releaseNumber);

            var issues = release == null ? [] : DB.Issues_GetIssues(applicationId, release.Release_Id);
            var closed = issues.Count(i => i.Closed_Indicator);

            this.Controls.Add(
                new Div(
                    new A(IssuesOverviewPage.BuildUrl(applicationId, releaseNumber), "Issues"),
                    $": {issues.Count - closed} open, {closed} closed"
                )
                { Class = "issue-summary" }
            );
        }
    }
}
