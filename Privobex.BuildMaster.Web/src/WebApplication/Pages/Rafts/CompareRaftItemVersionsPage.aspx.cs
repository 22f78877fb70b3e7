/*
 * Renders an inline diff between two stored versions of one raft item, with the pair picked by
 * query string and changed through two version dropdowns. The page opens the item's raft, reads
 * every version of the item in one pass, and stops with an error banner if the item has no
 * versions or either requested version is absent. Otherwise it diffs the full text of the two
 * versions and adds the dropdowns to both the page filter and the banner. The raft is released
 * when the method leaves its using block, early returns included.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privobex.BuildMaster.Files;
using static Privobex.BuildMaster.Util.Files;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Rafts
{
    [Privobex.Web.PageFree.CanonicalUrl("/rafts/items/compare")]
    [Privobex.Security.SecuredTaskRequired(Privobex.Security.BuildMasterSecuredTask.ManageSources)]
    [Privobex.Web.PageFree.PageTitle("Edit Raw Raft Item")]
    internal sealed class CompareRaftItemVersionsPage : RaftItemPage
    {
        /// <summary>
        /// The argument names must match the query-string properties so the page can bind them
        /// back; SourceVersion and TargetVersion here match the properties below.
        /// </summary>
        public static string BuildUrl(Privobex.BuildMaster.Rafts.RaftItemId raftitemId, string sourceVersion, string targetVersion)
        {
            return HttpArgumentProvider.BuildUrl<CompareRaftItemVersionsPage>(
                Arg("RaftItemId", raftitemId),
                Arg("SourceVersion", sourceVersion),
                Arg("TargetVersion", targetVersion)
            );
        }

        /// <summary>
        /// When the argument is absent, the value stays false; it is passed to the banner in each
        /// of the three outcomes.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public bool AdminView { get; set; }

        /// <summary>
        /// Compared with the stored version strings by exact, case-sensitive equality, so "1.0"
        /// does not match "1.00".
        /// </summary>
        [QueryStringArgument]
        public string SourceVersion { get; set; }
        [QueryStringArgument]
        public string TargetVersion { get; set; }

        protected override async Task CreateChildControlsAsync()
        {
            // The title is set before the raft is opened, so the error banners carry the item name
            // too.
            this.Title = "Compare " + ItemName + " Versions";

            using (var raft = await CreateRaftAsync())
            {
                // Keeps the order the raft returns, and both dropdowns list the versions in that
                // same order.
                var allVersions = new List<string>();

                Privobex.Extensibility.RaftRepositories.RaftItem2 sourceItem = null;
                Privobex.Extensibility.RaftRepositories.RaftItem2 targetItem = null;

                // Collects every version for the dropdowns and picks out the source and target in
                // the same pass; if a version string occurs twice, the last match wins.
                foreach (var v in await raft.GetRaftItemVersionsAsync(this.ItemType, this.ItemName))
                {
                    allVersions.Add(v.ItemVersion);
                    if (v.ItemVersion == this.SourceVersion)
                        sourceItem = v;
                    if (v.ItemVersion == this.TargetVersion)
                        targetItem = v;
                }

                // No versions at all means the item is missing, which is reported before any
                // per-version error.
                if (!allVersions.Any())
                {
                    this.MainContent.Add(
                        this.CreateBannerControl(Title, AdminView),
                        new ContentContainer(
                            InfoBox.Error(this.ItemName + " does not exist.")
                        )
                    );
                    return;
                }
                else if (sourceItem == null || targetItem == null)
                {
                    // Each box shows only for its own missing side; e.g. with source "3" missing
                    // and target "5" present, only "v3 does not exist." is visible.
                    this.MainContent.Add(
                        this.CreateBannerControl(Title, AdminView),
                        new ContentContainer(
                            new InfoBox(InfoBoxType.Error, this.ItemName + " v" + this.SourceVersion + " does not exist.")
                            {
                                Visible = sourceItem == null
                            },
                            new InfoBox(InfoBoxType.Error, this.ItemName + " v" + this.TargetVersion + " does not exist.")
                            {
                                Visible = targetItem == null
                            }
                        )
                    );
                    return;
                }

                // Two separate Select controls are built because each one is bound to a different
                // query argument in the filter below.
                var sourceVersionDropdown = new Select(allVersions.Select(s => new Option(s)));
                var targetVersionDropdown = new Select(allVersions.Select(s => new Option(s)));

                var diffs = new Pre() { Class = "diffs" };

                // Each difference segment becomes a span whose class marks removed or added text,
                // and unchanged text gets no class; the order of segments is kept.
                foreach (var d in Diff.FindDifferences(sourceItem.ReadAllText(), targetItem.ReadAllText()))
                {
                    // Any difference type other than Delete or Insert is rendered as unchanged
                    // text.
                    if (d.DifferenceType == TextDifferenceType.Delete)
                        diffs.Controls.Add(new Span(d.Text) { Class = "delete" });
                    else if (d.DifferenceType == TextDifferenceType.Insert)
                        diffs.Controls.Add(new Span(d.Text) { Class = "insert" });
                    else
                        diffs.Controls.Add(new Span(d.Text));
                }

                // Times are converted to UTC before formatting so both sides show the same zone.
                var diffsBox = new TitledContainer("Differences between #" + this.SourceVersion + " (" + WUtil.FormatUtcDateTime(sourceItem.LastWriteTime.UtcDateTime) + ") and #" + this.TargetVersion + " (" + WUtil.FormatUtcDateTime(targetItem.LastWriteTime.UtcDateTime) + ")", new Div(diffs));

                // The filter binds the dropdowns to the SourceVersion and TargetVersion query
                // arguments, so changing one reloads the comparison with the new pair.
                this.HeadContent.Add(
                    new SimpleFilter(diffsBox)
                    {
                        { "SourceVersion", sourceVersionDropdown },
                        { "TargetVersion", targetVersionDropdown }
                    }
                );

                // The banner holds the same dropdown instances that the filter binds, so the user
                // picks versions there.
                this.MainContent.Add(
                   this.CreateBannerControl(Title, AdminView,
                        new BannerSection("Source Version:", sourceVersionDropdown),
                        new BannerSection("Target Version:", targetVersionDropdown)
                    ),
                    new ContentContainer(diffsBox)
                );
            }
        }
    }
}
