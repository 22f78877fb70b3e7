/*
 * Lists the text templates stored as raft items for either an application or the global scope,
 * with a count filter, scope tabs, create links and a per-row delete. The application id and the
 * Global flag together decide the scope that is listed and used for creating new templates. The
 * ManageScriptAssets permission is checked against the page's application to decide whether the
 * create and delete controls are shown. The AJAX delete handler checks privileges again against
 * the item's own application before deleting anything.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Web.UI;
using Privobex.BuildMaster.Rafts;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.Layout;
using Privobex.BuildMaster.Web.WebApplication.Pages.Rafts;
using Privobex.BuildMaster.Web.WebApplication.Pages.ScriptAssets;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Diagnostics;
using Privobex.Extensibility.RaftRepositories;
using Privobex.IO;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.TextTemplates
{
    [CanonicalUrl("/text-templates")]
    [PageTitle("Text Templates")]
    [AllowGlobalAccess]
    internal sealed class TextTemplatesOverviewPage : BuildMasterSimplePage, ISecuredByApplication, IApplicationHandler
    {

        /// <summary>
        /// Count is kept as a string so that the literal "all" can be accepted along with numbers.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public string Count { get; set; }
        [IdQueryStringArgument(IsOptional = true)]
        public ApplicationId ApplicationId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public bool Global { get; set; }

        /// <summary>
        /// The explicit interface member hands the page's ApplicationId to ISecuredByApplication as
        /// a nullable int.
        /// </summary>
        int? ISecuredByApplication.ApplicationId => this.ApplicationId;
        public static string BuildUrl(ApplicationId applicationId = default, bool? global = null)
        {
            return BuildUrlBase<TextTemplatesOverviewPage>(applicationId, Arg("Global", global));
        }

        protected override async Task CreateChildControlsAsync()
        {
            using var raftItems = new RaftItemSource();
            
            // For example, application 5 with Global=true lists global templates, while
            // application 5 alone lists that application's own templates.
            var appIdInContext = this.ApplicationId.IsGlobal || this.Global ? ApplicationId.Global : this.ApplicationId;

            // Permission is checked against the page's ApplicationId, not against appIdInContext,
            // even when the global tab is shown.
            bool canManageScripts = UserContext.Current.CanPerformTask(BuildMasterSecuredTask.ManageScriptAssets, applicationId: this.ApplicationId);
            // "all" maps to int.MaxValue and "250" to 250; a null parse result, including a
            // missing argument, falls back to 50.
            int count = this.Count == "all" ? int.MaxValue : AH.ParseInt(this.Count) ?? 50;

            // Materializing the list means the items are enumerated only once for both the row
            // loop and the Any check below.
            var items = (await raftItems.GetItemsAsync(appIdInContext, RaftItemType.TextTemplate)).Take(count).ToList();

            var itemTable = new StyledTable(new StyledTableHeaderRow("Name", "Type", "Last Modified", " "));
            foreach (var i in items)
            {
                itemTable.Rows.Add(
                    new StyledTableRow(
                        new PopupHyperlink(EditTextTemplatePage.BuildUrl(i.RaftItemId), i.GetScopedName(appIdInContext)),
                        "Text Template (generic)",
                        new A(ListRaftItemVersionsPage.BuildUrl(i.RaftItemId), WUtil.FormatFriendlyUserActionTime(i.ModifiedByUser, i.LastWriteTime.UtcDateTime)),
                        new ActionButtonContainer(
                            new SmallDeleteActionButton(
                                ActionHandlerDirective.Create<string>(DeleteScript, i.RaftItemId.ToString()),
                                "Are you sure you want to delete this text template?"
                            )
                            {
                                // UpdateOnClose targets the table, so after a delete only the
                                // table is refreshed.
                                Visible = canManageScripts,
                                UpdateOnClose = itemTable
                            }
                        )
                    )
                );
            }
            // When no templates exist, a single spanning message row replaces the empty body.
            if (!items.Any())
            {
                itemTable.Rows.Add(
                    new StyledTableRow(
                        new StyledTableCell("There are no text templates in the system.") { ColumnSpan = 6 }
                    )
                );
            }

            // The "all" option carries the value "all", which is exactly the string the count
            // parsing above looks for.
            var countSelect = new Select(
                from n in new[] { 50, 100, 250, 500, 1000 }
                select new Option(n.ToString()),
                new Option("all", "all")
            );

            var sf = new SimpleFilter(itemTable) { 
                { "Count", countSelect }
            };
            this.HeadContent.Add(sf);
            this.MainContent.Add(new ContentContainer(
                new BuildMasterBanner(this.ApplicationId, Title, new BannerSection("Count:", countSelect)),
                new SolidTabs(new Tab("Application", BuildUrl(this.ApplicationId), !this.Global), new Tab("Global (Shared)", BuildUrl(this.ApplicationId, true), this.Global)) { Visible = !this.ApplicationId.IsGlobal }, 
                new TitledContainer(new TitledContainerHeading("Text Templates", new ActionButtonContainer(new ModalHyperLink(CreateTextTemplatePage.BuildUrl(appIdInContext), "create") { Visible = canManageScripts })), itemTable),
                new ActionButtonContainer(
                    new OpenModalButtonLink(CreateTextTemplatePage.BuildUrl(appIdInContext), "Create Text Template")
                    {
                        Visible = canManageScripts
                    }
                )
            ));
        }

        /// <summary>
        /// The id comes in as a string and is parsed back into a RaftItemId, so privileges are
        /// checked against that item's own application before the delete. Ids of any type other
        /// than TextTemplate are ignored without error.
        /// </summary>
        [AjaxMethod]
        private static void DeleteScript(string itemIdString)
        {
            var itemId = RaftItemId.Parse(itemIdString);

            UserContext.Current.ValidatePrivileges(BuildMasterSecuredTask.ManageScriptAssets, applicationId: itemId.ApplicationId);

            if (itemId.ItemType == RaftItemType.TextTemplate)
            {
                RaftItems.DeleteItem(itemId);
            }
        }
    }
}
