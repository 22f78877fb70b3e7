/*
 * Renders a table of the plans, modules and scripts stored as raft items, for either one
 * application or the global scope. The query-string arguments pick the scope, an optional
 * item-type filter and a row limit. Each loaded item is wrapped in a UnifiedScriptItem, which
 * works out the current user's permissions, opener link, delete URL and version cell once.
 * CreateChildControls then turns each wrapper into one table row.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Rafts;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Controls.Layout;
using Privobex.BuildMaster.Web.WebApplication.Controls.Layout;
using ModalHyperLink = Privobex.Web.Controls.ModalHyperLink;
using StyledTable = Privobex.Web.Controls.StyledTable;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Ap = Privobex.BuildMaster.Web.WebApplication.Pages.Plans;
using Rp = Privobex.BuildMaster.Web.WebApplication.Pages.Rafts;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Scripts
{
    [AllowGlobalAccess]
    [CanonicalUrl("/scripts/all"), PageTitle("Scripts")]
    internal sealed class ListScriptsPage : BuildMasterSimplePage, IApplicationHandler
    {
        [QueryStringArgument(IsOptional = true)]
        public string Count { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public RaftItemType? Type { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public bool Global { get; set; }

        public ApplicationId ApplicationId { get; set; }

        /// <summary>
        /// Builds this page's URL for the given application, with the Global argument passed
        /// through to the base builder.
        /// </summary>
        public static string BuildUrl(ApplicationId applicationId = default, bool? global = default)
        {
            return BuildUrlBase<ListScriptsPage>(applicationId, Arg("Global", global));
        }

        protected override void CreateChildControls()
        {
            // The plans, modules and scripts of the application (or the global ones), filtered by Type, at most Count of them (50 by default).
            var appId = this.Global ? ApplicationId.Global : this.ApplicationId;
            // The text "all" removes the limit. Other text goes through AH.ParseInt, and a null
            // result falls back to the default; for example, Count="10" gives 10.
            int count = this.Count == "all" ? int.MaxValue : AH.ParseInt(this.Count) ?? 50;
            // The type filter runs before Take. This means the limit counts only matching items,
            // so Type=Script with Count=5 yields up to five scripts however many plans come first.
            var items = RaftItems.GetItems(appId, RaftItemType.Plan, RaftItemType.Module, RaftItemType.Script).Where(this.IsValidItem).Take(count).Select(i => new UnifiedScriptItem(i)).ToList();

            var table = new StyledTable(new StyledTableHeaderRow("Name", "Type", "Version", "Last Modified", " "));
            foreach (var i in items)
            {
                // Without permission to open an item, the name appears as plain text. The delete
                // link is built even when no delete URL function exists, in which case the URL is
                // null, but it is shown only if the user can manage the item and a function is
                // present.
                table.Rows.Add(
                    new StyledTableRow(
                        i.OpenerLink ?? new Span(i.Name),
                        i.TypeName,
                        i.VersionsControl,
                        WUtil.FormatFriendlyUserActionTime(i.LastModifiedBy, i.LastModifiedDate),
                        new ModalHyperLink(i.GetDeleteUrl?.Invoke(i.ItemId), "delete") { Visible = i.CanManage && i.GetDeleteUrl != null }
                    )
                );
            }
            // A single cell spanning all five header columns stands in for the empty list.
            if (items.Count == 0)
                table.Rows.Add(new StyledTableRow(new StyledTableCell("There are no scripts.") { ColumnSpan = 5 }));

            // The banner receives the ApplicationId property, not the Global-adjusted appId used
            // for loading.
            this.MainContent.Add(new BuildMasterBanner(this.ApplicationId, this.Title), new ContentContainer(table));
        }

        /// <summary>
        /// With no Type argument, every loaded item passes.
        /// </summary>
        private bool IsValidItem(RaftItemLoadResults itm)
        {
            if (this.Type.HasValue)
            {
                return this.Type == itm.RaftItemId.ItemType;
            }

            return true;
        }

        private sealed class UnifiedScriptItem
        {
            public UnifiedScriptItem(RaftItemLoadResults loadResults)
                : this(loadResults.Item, loadResults)
            {
            }
            /// <summary>
            /// An item that is neither plan, module nor script leaves CanManage false and all links
            /// and controls null. Its row then shows only the plain name and hides delete.
            /// </summary>
            public UnifiedScriptItem(RaftItem2 s, RaftItemLoadResults loadResults)
            {
                this.ItemId = loadResults.RaftItemId;
                this.script = loadResults;

                if (s.ItemType == RaftItemType.Plan || s.ItemType == RaftItemType.Module)
                {
                    // Permission checks are scoped to the item's own application id, not the
                    // page's.
                    this.CanManage = WebUserContext.CanPerformTask(BuildMasterSecuredTask.LibraryManageScriptModules, null, (int?)loadResults.ApplicationId);

                    if (WebUserContext.CanPerformTask(BuildMasterSecuredTask.UtilityExecuteScriptModules, null, (int?)loadResults.ApplicationId))
                    {
                        this.OpenerLink = new PlanHyperlink(loadResults);
                    }

                    this.GetDeleteUrl = Ap.DeletePlanPage.BuildUrl;
                    // The version number links to the item's version history page.
                    this.VersionsControl = new A(Rp.ListRaftItemVersionsPage.BuildUrl(loadResults.RaftItemId), s.ItemVersion.ToString());
                }
                else if (s.ItemType == RaftItemType.Script)
                {
                    this.CanManage = WebUserContext.CanPerformTask(BuildMasterSecuredTask.LibraryManageScripts, null, (int?)loadResults.ApplicationId);
                    if (WebUserContext.CanPerformTask(BuildMasterSecuredTask.AdminManageScripts, null, (int?)loadResults.ApplicationId))
                    {
                        this.OpenerLink = new A(ScriptAssets.EditScriptPage.BuildUrl(loadResults.RaftItemId), loadResults.Name);
                    }

                    this.GetDeleteUrl = Ap.DeletePlanPage.BuildUrl;
                    // Scripts show a dash instead of a version link.
                    this.VersionsControl = new Span("-");
                }
            }

            private RaftItemLoadResults script { get; }

            public string Name => this.script.Name;
            public RaftItemType Type => this.script.Item.ItemType;
            public RaftItemType ItemType => this.script.Item.ItemType;
            /// <summary>
            /// The enum member name is used as display text, so Plan shows as "Plan".
            /// </summary>
            public string TypeName => this.Type.ToString();
            /// <summary>
            /// The stored timestamp is converted to a UTC DateTime before being formatted alongside
            /// the modifying user.
            /// </summary>
            public DateTime LastModifiedDate => this.script.Item.LastWriteTime.UtcDateTime;
            public string LastModifiedBy => this.script.Item.ModifiedByUser;
            public bool CanManage { get; }
            public Func<RaftItemId, string> GetDeleteUrl { get; }
            public ISimpleControl OpenerLink { get; }
            public ISimpleControl VersionsControl { get; }
            public RaftItemId ItemId { get; }
        }
    }
}
