/*
 * Lists the raw items of one raft, or of an application's raft, in a table that can be filtered by
 * raft, application, count and item type. The query-string properties choose the raft and filter
 * the items. Each row links to EditRaftItemPage for the item and to ListRaftItemVersionsPage for
 * its versions. The dropdowns are bound to the same argument names through SimpleFilter, so
 * choosing an option reloads the page with new arguments. The raft is synchronized if it supports
 * it and is always disposed in the finally block.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Web.UI;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility.RaftRepositories;
using Privobex.BuildMaster.Rafts;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.Layout;
using Privobex.IO;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.BuildMaster.Data;
using Privobex.Extensibility.RaftRepositories;
using AdministrationPages = Privobex.BuildMaster.Web.WebApplication.Pages;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Rafts
{
    [PageTitle("View Raw Raft Items")]
    [CanonicalUrl("/rafts/items")]

    [SecuredTaskRequired(BuildMasterSecuredTask.ManageGlobalRafts)]
    internal sealed class ListRaftItemsPage : BuildMasterSimplePage
    {
        /// <summary>
        /// A null raftId becomes RaftId.DefaultRaftId, so the URL always carries an explicit raft.
        /// </summary>
        public static string BuildUrl(RaftId? raftId = null, ApplicationId applicationId = default)
        {
            return HttpArgumentProvider.BuildUrl<ListRaftItemsPage>(
                Arg("RaftId", raftId ?? RaftId.DefaultRaftId),
                Arg("ApplicationId", (int?)applicationId)
            );
        }

        /// <summary>
        /// When the argument is omitted, the property keeps DefaultRaftId, which matches what
        /// BuildUrl writes.
        /// </summary>
        [IdQueryStringArgument(IsOptional = true)]
        public RaftId RaftId { get; set; } = RaftId.DefaultRaftId;
        /// <summary>
        /// Null means no limit, because Take is applied only when a value is present.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public int? Count { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public RaftItemType? Type { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? ApplicationId { get; set; }

        protected override async Task CreateChildControlsAsync()
        {
            // An ApplicationId takes precedence: the application's raft is opened and RaftId no
            // longer picks the source, though it is still used below to build each item's id.
            var raft = this.ApplicationId.HasValue
                ? Factory.CreateApplicationRaft(this.ApplicationId.Value)
                : Factory.CreateRaft(this.RaftId);
            try
            {
                if (raft is ISyncRaft syncRaft)
                {
                    await syncRaft.SynchronizeAsync();
                }

                var items = this.Type.HasValue ? raft.GetRaftItems(this.Type.Value) : raft.GetRaftItems();
                // For example, Count=50 keeps the first 50 items in the order GetRaftItems returns
                // them.
                if (this.Count != null) items = items.Take(this.Count.Value);

                var itemTable = new StyledTable(
                    new StyledTableHeaderRow("Name", "Type", "Version", "Size", "Last Modified")
                );

                // Each row gives two navigation targets, the item name for editing and the version
                // number for its version history.
                foreach (var i in items)
                {
                    itemTable.Rows.Add(
                        new StyledTableRow(
                            new A(
                                EditRaftItemPage.BuildUrl(
                                    RaftItemId.FromRaftItem(i, this.RaftId, this.ApplicationId)
                                ),
                                i.ItemName
                            ),
                            i.ItemType,
                            new A(
                                ListRaftItemVersionsPage.BuildUrl(
                                    RaftItemId.FromRaftItem(i, this.RaftId, this.ApplicationId ?? 0),
                                    true
                                ),
                                i.ItemVersion
                            ),
                            Math.Ceiling((i.ItemSize ?? 0) / 1024.0) + "k",
                            WUtil.FormatFriendlyUserActionTime(i.ModifiedByUser, i.LastWriteTime.UtcDateTime)
                        )
                    );
                }

                // A single row means only the header was added, so no item matched the filters.
                if (itemTable.Rows.Count == 1)
                {
                    itemTable.Rows.Add(new StyledTableRow(new StyledTableCell("No items with the selected filters.") { ColumnSpan = 5 }));
                }

                // The "all" option carries an empty value, which corresponds to leaving Count null
                // so that no limit is applied.
                var count = new Select(
                    from n in new[] { 50, 100, 250, 500, 1000 }
                    select new Option(n.ToString()),
                    new Option("all", "")
                );

                var type = new Select(
                    new Option("any", ""),
                    from s in Enum.GetNames(typeof(RaftItemType))
                    select new Option(s)
                );

                // The choices are limited to applications where the user can perform
                // ManageApplications, sorted by group and then by name, and grouped under their
                // application group in the dropdown.
                var app = new Select(
                    new Option("(global)", ""),
                    from a in ApplicationCache.GetApplications()
                    where this.User.CanPerformTask(BuildMasterSecuredTask.ManageApplications, applicationId: a.Application_Id)
                    orderby a.ApplicationGroup_Name, a.Application_Name
                    select new Option(a.Application_Name, a.Application_Id.ToString()) { OptGroup = a.ApplicationGroup_Name }
                );

                var raftSelect = new Select(
                    from r in DB.Rafts_GetRafts()
                    select new Option(r.Raft_Name, r.Raft_Id.ToString())
                );

                // The filter keys match the query-argument property names above, which is how a
                // selected option comes back as RaftId, ApplicationId, Count or Type.
                var sf = new SimpleFilter(itemTable) { { "RaftId", raftSelect }, { "ApplicationId", app }, { "Count", count }, { "Type", type } };
                this.HeadContent.Add(sf);
                this.MainContent.Add(
                    new BreadcrumbBanner(new BannerSection("Raft:", raftSelect), new BannerSection("Application:", app), new BannerSection("Count:", count), new BannerSection("Item type:", type)) {
                        { "Administration", AdministrationPages.Administration.AdministrationOverviewPage.BuildUrl() },
                        { "Rafts", ListRaftsPage.BuildUrl() }, 
                        "Items",
                    },
                    new ContentContainer(itemTable)
                );
            }
            finally
            {
                (raft as IDisposable)?.Dispose();
            }
        }
    }
}
