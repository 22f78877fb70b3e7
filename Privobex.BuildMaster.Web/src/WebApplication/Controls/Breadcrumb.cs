/*
 * Collects text and URL pairs for a page's breadcrumb trail and renders nothing itself. Pages read
 * the trail by enumerating it or through ToBanner. The Add helpers look up a release, build or
 * execution and append the chain from the application downward. For example, AddExecutionLinks
 * appends application, release, build and then the execution's start date. Items keep the order in
 * which they were added.
 */
using System.Collections;
using System.Collections.Generic;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.WebApplication.Pages.Executions;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Releases;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using System.Web.UI;
namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    /// <summary>
    /// Implementing IEnumerable together with the public Add(text, url) lets callers fill the trail
    /// with collection-initializer syntax.
    /// </summary>
    public sealed class Breadcrumb : Control, IEnumerable
    {
        private readonly List<TextUrlPair> items = new List<TextUrlPair>(10);

        /// <summary>
        /// Needs at least one item, because the last item is read without a check. Example: with
        /// three items, the first two always keep their URLs, and the third keeps its URL only when
        /// linkLastItem is true.
        /// </summary>
        internal BreadcrumbBanner ToBanner(bool linkLastItem = false)
        {
            var banner = new BreadcrumbBanner();
            for (int i = 0; i < this.items.Count - 1; i++)
            {
                var item = this.items[i];
                banner.Add(item.Text, item.Url);
            }

            var last = this.items[this.items.Count - 1];
            banner.Add(last.Text, linkLastItem ? last.Url : null);

            return banner;
        }
        public void Add(string text, string url)
        {
            this.items.Add(new TextUrlPair { Text = text, Url = url });
        }
        internal void AddReleaseLinks(int applicationId, string releaseNumber)
        {
            var release = DB.Releases_GetReleaseSlim(applicationId, releaseNumber);
            // An unknown release adds nothing and leaves the trail as it was. The build and
            // execution helpers behave the same way.
            if (release == null)
                return;

            this.Add(release.Application_Name, ApplicationOverviewPage.BuildUrl(applicationId));
            this.Add("Release " + release.Release_Name, ReleaseOverviewPage.BuildUrl(release.Application_Id, release.Release_Number));
        }
        internal void AddBuildLinks(int applicationId, string releaseNumber, string buildNumber)
        {
            var build = DB.Builds_GetBuild(applicationId, releaseNumber, buildNumber);
            if (build == null)
                return;

            this.Add(build.Application_Name, ApplicationOverviewPage.BuildUrl(applicationId));
            this.Add("Release " + build.Release_Name, ReleaseOverviewPage.BuildUrl(build.Application_Id, build.Release_Number));
            this.Add("Build " + build.Build_Number, BuildOverviewPage.BuildUrl(build.Application_Id, build.Release_Number, build.Build_Number));
        }
        internal void AddExecutionLinks(int executionId)
        {
            var execution = DB.Builds_GetExecution(executionId);
            if (execution == null)
                return;

            this.AddBuildLinks(execution.Application_Id, execution.Release_Number, execution.Build_Number);
            // The final entry is labelled with the execution's start time, formatted with
            // DateTimeFormat.Date.
            this.Add(WUtil.FormatUtcDateTime(execution.ExecutionStart_Date, DateTimeFormat.Date), ExecutionDetailsPage.BuildUrl(executionId));
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // do nothing
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.items.GetEnumerator();
        }

        private sealed class TextUrlPair
        {
            public string Text { get; set; }
            public string Url { get; set; }
        }
    }
}
