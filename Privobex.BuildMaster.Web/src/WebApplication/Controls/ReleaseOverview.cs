/*
 * Builds a summary panel for one release as a tree of HTML controls, all assembled in the
 * constructor from queries keyed by the release's application id, release number or release id.
 * The panel holds a heading link with a pipeline block, an issue progress bar, a stage timeline
 * and change counts, then a left column (deployables, variables) and a right column (release
 * notes). Nested helper classes each compute or render one part: issue counts, change counts,
 * merged variables and the notes list. A separate static helper picks dark or light text for a
 * given background color.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Releases;
using Privobex.BuildMaster.Web.WebApplication.Pages.Issues;
using Privobex.Data;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using static Privobex.BuildMaster.Data.DB;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    /// <summary>
    /// An overview of a release. Contains release notes, issues, variables, and change counts.
    /// </summary>
    internal sealed class ReleaseOverview : Div
    {
        /// <summary>
        /// Every query runs once here and the control tree is fixed afterwards; nothing is deferred
        /// until render time.
        /// </summary>
        public ReleaseOverview(Releases_Slim release)
        {
            this.IsIdRequired = false;
            this.Class = "release-overview";

            // Issues are counted once up front so the link text and both bar bands use the same
            // totals.
            var issueProgress = new IssueProgress(DB.Issues_GetIssues(release.Application_Id, release.Release_Number, null));

            // The issue summary is a working link only when the user may browse issues for this
            // application; otherwise Href is null.
            this.Controls.Add(
                new H2(new A(new Div(new Span(release.Release_Name) { Class = "name" }, new PipelineBlock(release))) { Href = ReleaseOverviewPage.BuildUrl(release.Application_Id, release.Release_Number) }) { Class = "heading" },
                new Div(
                    new MiniProgressBar(
                        new A(issueProgress.Summary) { Href = WebUserContext.CanPerformTask(BuildMasterSecuredTask.Issues_Browse, null, release.Application_Id, null, null) ? IssuesOverviewPage.BuildUrl(release.Application_Id, release.Release_Number) : null }
                    )
                    {
                        // Bands are added closed first, then open; integer percentages can total
                        // under 100, e.g. 1 closed of 3 gives 33 and 66.
                        Bands =
                        {
                            new MiniProgressBarBand(issueProgress.ClosedPercent, "#499E8D"),
                            new MiniProgressBarBand(issueProgress.OpenPercent, "#EE9D66")
                        }
                    }
                ) { Class = "issues-container" }
            );

            this.Controls.Add(
                new ReleaseStagesTimeline(release),
                new Changes(release.Application_Id, release.Release_Number)
            );

            Div left = new Div() { Class = "left" };
            Div right = new Div() { Class = "right" };
            this.Controls.Add(left, right);

            // The Deployables heading and list appear only when the application has at least one
            // deployable.
            if (DB.Releases_GetReleaseDeployables(release.Application_Id).Count() > 0)
            {
                left.Controls.Add(
                    new H3("Deployables"),
                    new ReleaseDeployablesList { ApplicationId = release.Application_Id, ReleaseNumber = release.Release_Number }
                );
            }

            // Merges two sources: variable values whose scope is Release get precedence 1, and
            // release variables get precedence 0. Names are grouped case-insensitively and the
            // lowest precedence wins, so if both define "foo" and "FOO", the release variable's
            // value is shown. Sensitive values display as XXXXX.
            var variables = new Context(false).Variables_GetVariableValues(null, null, null, null, release.Application_Id, null, release.Release_Number, null, null, null).Where(v => v.Scope_Code == VariableScope.Release).Select(v => new CombinedVariable(v))
                .Concat(new Context(false).Variables_GetReleaseVariables(release.Release_Id).Select(v => new CombinedVariable(v)))
                .GroupBy(v => v.Name, StringComparer.OrdinalIgnoreCase)
                .Select(g => g.OrderBy(v => v.Precedence).FirstOrDefault())
                .ToList();

            left.Controls.Add(
                new H3("Variables"),
                new Ul(variables.Select(v => new Li(new Span("$" + v.Name) { Class = "name" }, "=", v.Value))) { Class = "variables-list" }
            );
            // The list is added even when it is empty; this paragraph just follows it.
            if (variables.Count == 0)
                left.Controls.Add(new P("No variables have been configured."));

            IList<ReleaseNotes_Extended> releaseNotes;
            // The notes and both build lists come from one context, which is disposed at the end
            // of the block.
            using (var db = new Context())
            {
                releaseNotes = db.Releases_GetReleaseNotes(release.Release_Id).ToList();
                var activePackages = db.Builds_GetBuildsSlim(release.Application_Id, release.Release_Number, BuildStatus.Active).Select(b => b.Build_Id).ToHashSet();
                activePackages.UnionWith(db.Builds_GetBuildsSlim(release.Application_Id, release.Release_Number, BuildStatus.Deployed).Select(b => b.Build_Id));

                // Keeps notes that have no build, plus notes whose build is Active or Deployed;
                // notes tied to builds in any other status are dropped.
                releaseNotes = releaseNotes.Where(n => !n.Build_Id.HasValue || activePackages.Contains(n.Build_Id.Value)).ToList();
            }
            right.Controls.Add(
                new H3("Release Notes"),
                new ReleaseNotes(releaseNotes)
            );
            if (releaseNotes.Count == 0)
                right.Controls.Add(new P("No release notes have been added."));
        }

        /// <summary>
        /// Returns a near-black or near-white gray from a weighted sum of the channels. For
        /// "#FFFFFF" the sum is 0.9*255, so 1 - 0.9 = 0.1 &lt; 0.5 gives 30 and "#1E1E1E"; for
        /// "#000000" the value is 1.0, giving 245 and "#F5F5F5". The '#' is optional, but fewer
        /// than six hex digits make Substring throw and non-hex characters make Convert.ToByte
        /// throw.
        /// </summary>
        public static string GetContrastingTextColor(string backgroundHtmlColor)
        {
            var color = backgroundHtmlColor.TrimStart('#');
            var r = Convert.ToByte(color.Substring(0, 2), 16);
            var g = Convert.ToByte(color.Substring(2, 2), 16);
            var b = Convert.ToByte(color.Substring(4, 2), 16);
            var value = (1.0 - ((0.3 * r) + (0.5 * g) + (0.1 * b)) / 255) < 0.5 ? (byte)30 : (byte)245;
            // BitConverter.ToString yields "1E-1E-1E"; removing the dashes gives the six-digit hex
            // form.
            string text = '#' + BitConverter.ToString(new[] { value, value, value }).Replace("-", "");
            return text;
        }

        /// <summary>
        /// Renders one list item per note, in the order the notes are given.
        /// </summary>
        private sealed class ReleaseNotes : Ul
        {
            public ReleaseNotes(IEnumerable<ReleaseNotes_Extended> notes)
            {
                this.Class = "release-notes";

                foreach (var n in notes)
                {
                    // The build suffix appears only when the note has a build number; the "(edited
                    // ...)" suffix appears only when the modified date differs from the created
                    // date.
                    this.Controls.Add(new Li(
                        new Span("#" + n.ReleaseNote_Sequence) { Class = "number" },
                        new Div(
                            new B(
                                n.CreatedBy_User_Name,
                                n.Build_Number != null ? " (Build " + n.Build_Number + ")" : string.Empty
                            ),
                            ": ",
                            n.Notes_Text ?? string.Empty
                        ),
                        new Div("Added " + n.CreatedBy_User_Name.FormatFriendlyUserActionTime(n.CreatedOn_Date)
                            + (n.ModifiedOn_Date != n.CreatedOn_Date ? " (edited " + n.ModifiedBy_User_Name.FormatFriendlyUserActionTime(n.ModifiedOn_Date) + ")" : string.Empty)
                        ) { Class = "by" }
                    ));
                }
            }
        }

        private sealed class Changes : Div
        {
            public Changes(int applicationId, string releaseNumber)
            {
                this.IsIdRequired = false;
                this.Class = "changes";

                int changeControls = 0;
                int changeScripts = 0;
                // Both counts run concurrently, each lambda writing only its own local, and
                // Parallel.Invoke returns only after both finish. Change controls are queried only
                // when the legacy setting is on; otherwise that count stays 0.
                Parallel.Invoke(
                    () => changeControls = BuildMasterConfig.Legacy.ChangeControls ? DB.ChangeControls_GetChangeControls(applicationId, releaseNumber, YNIndicator.No, null).ChangeControls_Extended.Count : 0,
                    () => changeScripts = new Context(false).DatabaseChangeScripts_GetChangeScripts(applicationId, releaseNumber, YNIndicator.No, null).Count()
                );

                this.Controls.Add(
                    new Element("hr"),
                    new Ul(
                        Format("Database Change Script", changeScripts, true),
                        Format("Change Control", changeControls, BuildMasterConfig.Legacy.ChangeControls)
                    )
                );
            }
            /// <summary>
            /// Appends "s" for any count other than 1: 0 gives "0 Change Controls" with class
            /// "zero", 1 gives "1 Change Control", 3 gives "3 Change Controls". When show is false,
            /// an empty hidden item is returned instead.
            /// </summary>
            private static Li Format(string text, int count, bool show = true)
            {
                if (!show)
                    return new Li { Visible = false };

                if (count != 1)
                    return new Li(count + " " + text + "s") { Class = count == 0 ? "zero" : string.Empty };

                return new Li(count + " " + text);
            }
        }
        /// <summary>
        /// Normalizes both variable row types to a name, a display value and a precedence, where
        /// the lower precedence wins the merge in the constructor.
        /// </summary>
        private sealed class CombinedVariable
        {
            public CombinedVariable(ReleaseVariables v)
            {
                this.Name = v.Variable_Name;
                // Release variable values are stored as bytes and decoded as UTF-8; a null value
                // becomes an empty string.
                this.Value = v.Sensitive_Indicator ? "XXXXX" : PrivobexLib.UTF8Encoding.GetString(v.Variable_Value ?? new byte[0]);
                this.Precedence = 0;
            }
            public CombinedVariable(Variable_Values v)
            {
                this.Name = v.Variable_Name;
                this.Value = v.Sensitive_Indicator ? "XXXXX" : v.Value_Text;
                this.Precedence = 1;
            }

            public string Name { get; }
            public string Value { get; }
            public int Precedence { get; }
        }

        /// <summary>
        /// Counts issues by Closed_Indicator; the get-only Closed and Open properties are assigned
        /// only in the constructor.
        /// </summary>
        private sealed class IssueProgress
        {
            public IssueProgress(IEnumerable<Issues_Extended> issues)
            {
                foreach (var issue in issues)
                {
                    if (issue.Closed_Indicator)
                        this.Closed++;
                    else
                        this.Open++;
                }
            }

            public int Total => this.Closed + this.Open;
            public int Closed { get; }
            public int Open { get; }

            /// <summary>
            /// Integer division truncates; with no issues both percentages are 0 and Summary reads
            /// "No issues".
            /// </summary>
            public int ClosedPercent => (this.Total != 0) ? (this.Closed * 100) / this.Total : 0;
            public int OpenPercent => (this.Total != 0) ? (this.Open * 100) / this.Total : 0;

            public string Summary => (this.Total != 0) ? $"{this.Closed}/{this.Total} issues closed" : "No issues";
        }
    }
}
