/*
 * Shows one raft item's raw stored contents for editing, alongside its details and up to ten
 * recent versions. The raft comes from CreateRaftAsync, is synchronized if it supports that, and
 * is read once to build the page. It is disposed in the finally block on every path, including the
 * early return for a missing item. Three actions act on it: "Delete Raft Item" and "Save Raw
 * Contents" are postbacks that call RaftItems and then redirect to the item list, and each listed
 * version has a separate AJAX delete.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility.RaftRepositories;
using Privobex.BuildMaster.Rafts;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.Layout;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Rafts
{
    [CanonicalUrl("/rafts/items/edit")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageGlobalRafts)]
    [PageTitle("Edit Raw Raft Item")]

    internal sealed class EditRaftItemPage : RaftItemPage
    {
        /// <summary>
        /// ListRaftItemsPage uses this to link each item name here, so the item's whole identity
        /// travels as the single "RaftItemId" query argument.
        /// </summary>
        public static string BuildUrl(RaftItemId raftItemId)
        {
            return HttpArgumentProvider.BuildUrl<EditRaftItemPage>(Arg("RaftItemId", raftItemId));
        }

        protected override async Task CreateChildControlsAsync()
        {
            // The raft is created fresh for each request, and the finally block below disposes it
            // whenever it implements IDisposable.
            var raft = await this.CreateRaftAsync();
            try
            {
                if (raft is ISyncRaft syncRaft)
                {
                    // Repositories that implement ISyncRaft are synchronized before any read, so
                    // the versions below are read only after synchronization completes.
                    await syncRaft.SynchronizeAsync();
                }

                var versionsEnumerable = await raft.GetRaftItemVersionsAsync(this.ItemType, this.ItemName);
                // At most ten versions are listed, and the first one returned drives everything
                // else, so the order from GetRaftItemVersionsAsync decides which version is shown
                // and edited.
                var versions = versionsEnumerable.Take(10).ToList();

                // An empty result is treated as a nonexistent item: only a warning is rendered,
                // and the finally block still disposes the raft.
                if (versions.Count == 0)
                {
                    this.MainContent.Add(new InfoBox(InfoBoxType.Warning, new P("The raft item does not exist.")));
                    return;
                }

                var firstVersion = versions.First();

                // The box is prefilled with the first version's text, and SaveClicked later reads
                // its posted Text back through the closure passed to the save button.
                var txtContents = new ValidatingTextBox()
                {
                    Text = firstVersion.ReadAllText(),
                    TextMode = TextBoxMode.MultiLine
                };
                txtContents.Attributes["style"] = "width:100%; height:500px";

                this.MainContent.Add(
                    new BreadcrumbBanner()
                    {
                        { "Administration", AdministrationOverviewPage.BuildUrl() },
                        { "Rafts", "#" },
                        { "Items", ListRaftItemsPage.BuildUrl(this.RaftId, this.ApplicationId) },
                        $"{firstVersion.ItemName} {firstVersion.ItemType}"
                    },
                    new ContentContainer(
                        new InfoBox(
                            InfoBoxType.Warning,
                            new H2("Caution: Diagnostic Purposes"),
                            new P("This page allows you to directly edit the raw contents of a raft item, or permanently delete it. You should use the item-specific pages ", "whenever possible: the content you save will not be validated, so it may break things unexpectedly.")
                        ),
                        new TwoColumnContainer(
                            new TitledContainer(
                                "Item Details",
                                new StyledTable(
                                    new StyledTableRow("Raft:", raft.RaftName),
                                    new StyledTableRow("Application:", this.ApplicationId.Name ?? "(global)"),
                                    new StyledTableRow("Type:", firstVersion.ItemType),
                                    new StyledTableRow("Name:", firstVersion.ItemName),
                                    new StyledTableRow("Last modified:", WUtil.FormatFriendlyUserActionTime(firstVersion.ModifiedByUser, firstVersion.LastWriteTime.UtcDateTime))
                                )
                            ),
                            new TitledContainer(
                                "Recent Versions",
                                new StyledTable(
                                    versions.Select(ver =>
                                        new StyledTableRow(
                                            new PopupHyperlink(ViewRaftItemPage.BuildUrl(this.RaftItemId, ver.ItemVersion), "#" + ver.ItemVersion),
                                            WUtil.FormatFriendlyUserActionTime(ver.ModifiedByUser, ver.LastWriteTime.UtcDateTime),
                                            new SmallDeleteActionButton(
                                                ActionHandlerDirective.Create<int?, string>(DeleteVersion, (ver as DatabaseRaftItem2)?.RaftItemId, ver.ItemVersion)
                                            )
                                            {
                                                // The delete button shows only when more than one
                                                // version is listed and the raft is a
                                                // DatabaseRaftRepository2, so a single remaining
                                                // version has no button here. The id argument is
                                                // null unless the version is a DatabaseRaftItem2,
                                                // and RefreshOnClose reloads the page so the table
                                                // matches.
                                                ConfirmationMessage = "Are you sure you want to delete the specific version?",
                                                Visible = versions.Count > 1 && raft is DatabaseRaftRepository2,
                                                RefreshOnClose = true
                                            }
                                        )
                                    )
                                )
                            )
                        ),
                        new TitledContainer("Raw Content", txtContents, new ActionButtonContainer(new PostBackButtonLink("Delete Raft Item", this.DeleteClicked), new PostBackButtonLink("Save Raw Contents", () => this.SaveClicked(txtContents))))
                    )
                );
            }
            finally
            {
                (raft as IDisposable)?.Dispose();
            }
        }

        /// <summary>
        /// This static AJAX handler receives the version number as a string, and int.Parse throws
        /// on any non-numeric value before the database call is made.
        /// </summary>
        [AjaxMethod]
        private static void DeleteVersion(int? raftItemId, string version)
        {
            DB.Rafts_DeleteRaftItemVersion(raftItemId, int.Parse(version));
        }

        private void DeleteClicked()
        {
            // The whole item is deleted through RaftItems, not one version, and the user is then
            // sent to the list for the same raft and application.
            RaftItems.DeleteItem(this.RaftItemId);
            this.Context.Response.Redirect(ListRaftItemsPage.BuildUrl(this.RaftId, this.ApplicationId));
        }

        private void SaveClicked(ValidatingTextBox txtContents)
        {
            // The posted text is written exactly as typed, with no validation, which is what the
            // caution box on the page warns about.
            RaftItems.WriteItem(this.RaftItemId, txtContents.Text);
            this.Context.Response.Redirect(ListRaftItemsPage.BuildUrl(this.RaftId, this.ApplicationId));
        }
    }
}
