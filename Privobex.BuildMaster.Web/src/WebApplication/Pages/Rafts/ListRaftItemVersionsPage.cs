/*
 * Shows the stored versions of one raft item as a table, optionally limited to the first Count
 * entries. Each row links to a popup with that version's raw content. Every row except the first
 * also links to a comparison against the first row's version, which the page treats as current. A
 * count selector in the banner is tied to the Count query string argument.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Rafts;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Rafts
{
    [PageTitle("View Raw Raft Items")]
    [CanonicalUrl("/rafts/item/versions")]
    internal sealed class ListRaftItemVersionsPage : RaftItemPage, IPrivilegesValidator
    {
        public static string BuildUrl(RaftItemId raftItemId, bool? adminView = null) => HttpArgumentProvider.BuildUrl<ListRaftItemVersionsPage>(Arg(nameof(RaftItemId), raftItemId), Arg(nameof(AdminView), adminView));

        [QueryStringArgument(IsOptional = true)]
        public bool AdminView { get; set; }
        /// <summary>
        /// A null value leaves the version list unlimited.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public int? Count { get; set; }

        protected override async Task CreateChildControlsAsync()
        {
            using (var raft = await this.CreateRaftAsync())
            {
                var items = await raft.GetRaftItemVersionsAsync(this.RaftItemId.ItemType, this.RaftItemId.ItemName);
                if (this.Count != null)
                    items = items.Take(this.Count.Value);

                // The list is materialized once, so rows can be indexed and the first entry reused
                // as the comparison target without enumerating the source again.
                var itemsArray = items.ToList();

                var versionGrid = new StyledTable(new StyledTableHeaderRow("Version", "Size", "Last Modified", " "));

                for (int i = 0; i < itemsArray.Count; i++)
                {
                    // Row 0 is the comparison target itself, so its compare link is hidden through
                    // Visible = i > 0.
                    var version = itemsArray[i];

                    // Size is rounded up to whole kilobytes: 1,500 bytes gives 1.46 and shows
                    // "2k", and a null size counts as 0 and shows "0k".
                    versionGrid.Rows.Add(
                        new StyledTableRow(
                            new PopupHyperlink(ViewRaftItemPage.BuildUrl(this.RaftItemId, version.ItemVersion), "#" + version.ItemVersion),
                            Math.Ceiling(version.ItemSize.GetValueOrDefault() / 1024.0).ToString() + "k",
                            WUtil.FormatFriendlyUserActionTime(version.ModifiedByUser, version.LastWriteTime.UtcDateTime),
                            new A(CompareRaftItemVersionsPage.BuildUrl(this.RaftItemId, version.ItemVersion, itemsArray[0].ItemVersion), "compare with current")
                            {
                                Visible = i > 0
                            }
                        )
                    );
                }

                // Offers 25, 50 or 100 rows, plus "all", whose value is empty.
                var selCount = new Select(
                    from n in new[] { 25, 50, 100 }
                    select new Option(n.ToString()),
                    new Option("all", "")
                );
                // The selector is registered under the name Count, the same name as the query
                // string argument read above.
                this.HeadContent.Add(new SimpleFilter(versionGrid) { { nameof(Count), selCount } });

                this.MainContent.Add(
                    this.CreateBannerControl(this.ItemName + " Versions", this.AdminView, new BannerSection("Count:", selCount)),
                    new ContentContainer(
                        versionGrid
                    )
                );
            }
        }

        void IPrivilegesValidator.ValidatePrivileges()
        {
        }
    }
}
