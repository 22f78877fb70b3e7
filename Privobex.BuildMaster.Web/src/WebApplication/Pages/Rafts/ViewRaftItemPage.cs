/*
 * Shows the raw text of one version of a raft item in a popup window, above a small table with the
 * item's name, type, version and last modification.
 */
using System.Threading.Tasks;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Rafts;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Rafts
{
    [CanonicalUrl("/rafts/items/view")]
    [PageTitle("View Raw Raft Item")]
    internal sealed class ViewRaftItemPage : RaftItemPage
    {
        public static string BuildUrl(RaftItemId raftItemId, string version) => HttpArgumentProvider.BuildUrl<ViewRaftItemPage>(Arg(nameof(RaftItemId), raftItemId), Arg(nameof(Version), version));

        [QueryStringArgument]
        public string Version { get; set; }

        protected override FauxMasterPage FauxMasterPage => FauxMasterPages.PopupWindowPage;

        protected override async Task CreateChildControlsAsync()
        {
            // The version comes straight from the required Version query string argument and is
            // passed to RaftItems unchanged.
            var item = await RaftItems.GetItemAsync(this.RaftItemId, this.Version);
            // For example, item "deploy" of type Pipeline at version 3 gets the title "deploy
            // (Pipeline) #3".
            this.Title = string.Format("{0} ({1}) #{2}", item.ItemName, item.RaftItemId.ItemType, this.Version);

            // When the item does not exist, the pre block reads "Item not found" in place of the
            // content.
            this.MainContent.Add(
                new StyledTable(
                    new StyledTableRow("Item:", this.Title),
                    new StyledTableRow("Modified:", WUtil.FormatFriendlyUserActionTime(item.ModifiedByUser, item.LastWriteTime.UtcDateTime))
                ),
                new Element("pre", item.Exists ? item.Item.ReadAllText() : "Item not found")
            );
        }
    }
}
