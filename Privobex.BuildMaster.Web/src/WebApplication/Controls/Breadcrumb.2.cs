/*
 * Builds and renders a navigation trail of text/URL entries for web pages. Entries are appended in
 * order, either one at a time or by helpers that look up a release, build or execution through
 * stored procedures and add the matching entries. Render writes the entries as a list in which
 * only the last one is unlinked.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds;
using Privobex.BuildMaster.Web.WebApplication.Pages.Executions;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Releases;
using ReleaseOverviewPage = Privobex.BuildMaster.Web.WebApplication.Pages.Releases.ReleaseOverviewPage;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    /// <summary>
    /// Implementing IEnumerable alongside a public Add(string, string) lets callers fill the trail
    /// with collection-initializer syntax; the enumerator yields the private TextUrlPair entries.
    /// </summary>
    public sealed class Breadcrumb : Control, IEnumerable
    {
        /// <summary>
        /// Entries in display order; the capacity of 10 is only an initial size, not a limit.
        /// </summary>
        private readonly List<TextUrlPair> items = new List<TextUrlPair>(10);

        public void Add(string text, string url)
        {
            items.Add(new TextUrlPair { Text = text, Url = url });
        }

        /// <summary>
        /// Adds an application entry and a release entry for the release found by application id
        /// and release number; if no release is found, nothing is added.
        /// </summary>
        internal void AddReleaseLinks(int applicationId, string releaseNumber)
        {
            var release = StoredProcs
                .Releases_GetRelease(applicationId, releaseNumber)
                .Execute()
                .Releases_Extended.FirstOrDefault();

            if (release == null)
                return;

            this.Add(release.Application_Name, ApplicationOverviewPage.BuildUrl(applicationId));
            this.Add("Release " + release.Release_Name, ReleaseOverviewPage.BuildUrl(release.Application_Id, release.Release_Id));
        }

        /// <summary>
        /// Adds application, release and build entries, or none if the build lookup returns no row;
        /// a null release id links to release id 0 through GetValueOrDefault.
        /// </summary>
        internal void AddBuildLinks(int applicationId, string releaseNumber, string buildNumber)
        {
            var build = StoredProcs
                .Builds_GetBuild(applicationId, releaseNumber, buildNumber)
                .Execute()
                .FirstOrDefault();

            if (build == null)
                return;

            this.Add(build.Application_Name, ApplicationOverviewPage.BuildUrl(applicationId));
            this.Add("Release " + build.Release_Name, ReleaseOverviewPage.BuildUrl(build.Application_Id, build.Release_Id.GetValueOrDefault()));
            this.Add("Build " + build.Build_Number, BuildOverviewPage.BuildUrl(build));
        }

        internal void AddExecutionLinks(int executionId)
        {
            var execution = StoredProcs
                .Builds_GetExecution(executionId)
                .Execute()
                .FirstOrDefault();

            if (execution == null)
                return;

            // The build entries go first so the execution date ends up last; if the build lookup
            // finds nothing, the date entry is still added after any earlier entries.
            this.AddBuildLinks(execution.Application_Id, execution.Release_Number, execution.Build_Number);
            this.Add(WUtil.FormatUtcDateTime(execution.ExecutionStart_Date, DateTimeFormat.Short), Pages.Executions.ExecutionDetailsPage.BuildUrl(executionId, null));
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // With no entries nothing is written, which also keeps the last-item index below from
            // being -1.
            if (items.Count == 0 || !this.Visible)
                return;

            writer.AddAttribute(HtmlTextWriterAttribute.Class, "breadcrumb-container");
            writer.RenderBeginTag(HtmlTextWriterTag.Ul);

            // Every entry but the last becomes a link: with three entries, two are rendered as
            // anchors and the third as plain text below.
            foreach (var item in this.items.Take(items.Count - 1))
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Li);

                writer.AddAttribute(HtmlTextWriterAttribute.Href, item.Url);
                writer.RenderBeginTag(HtmlTextWriterTag.A);
                writer.WriteEncodedText(item.Text);
                writer.RenderEndTag();

                writer.RenderEndTag();
            }

            // The final entry is the current location, so its Url is ignored and only its text is
            // shown.
            writer.RenderBeginTag(HtmlTextWriterTag.Li);
            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            writer.WriteEncodedText(this.items[this.items.Count - 1].Text);
            writer.RenderEndTag();
            writer.RenderEndTag();

            writer.RenderEndTag();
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
