/*
 * Shows one text template from a raft in a popup code editor and lets users with edit rights save
 * it back to the raft. CreateChildControlsAsync looks the item up by the ScriptId query-string
 * argument. The Rafts_Edit check for that item's application then sets the title, makes the editor
 * read-only or not, and shows or hides Save. Saving writes the editor text back and closes the
 * modal. The explicit ApplicationId below tells the application-scoped security which
 * application's rights apply.
 */
using System.Threading.Tasks;
using System.Web;
using System.Web.UI;
using Privobex.BuildMaster.Rafts;
using Privobex.BuildMaster.Web.Security;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.ScriptAssets
{
    [CanonicalUrl("/scripts/edit-text-template")]
    [ModalPage(MinimumWidth = 800, MinimumHeight = 650)]
    [SecuredTaskRequired(BuildMasterSecuredTask.Rafts_View)]
    internal sealed class EditTextTemplatePage : BuildMasterSimplePage, ISecuredByApplication
    {
        [RaftItemIdQueryStringArgument(ItemType = RaftItemType.TextTemplate)]
        public RaftItemId ScriptId { get; set; }

        protected override FauxMasterPage FauxMasterPage => FauxMasterPages.PopupWindowPage;
        /// <summary>
        /// Returns null when ScriptId is null or carries no application id; otherwise it unwraps
        /// the nullable id to a plain int.
        /// </summary>
        int? ISecuredByApplication.ApplicationId
        {
            get
            {
                var applicationId = this.ScriptId?.ApplicationId;
                if (applicationId == null)
                    return null;
                return (int?)applicationId.Value;
            }
        }

        /// <summary>
        /// The argument is named ScriptId to match the query-string property, so the page binds it
        /// back when the URL is opened.
        /// </summary>
        public static string BuildUrl(RaftItemId scriptId)
        {
            return Privobex.Web.HttpArgs.HttpArgumentProvider.BuildUrl<EditTextTemplatePage>(Arg("ScriptId", scriptId));
        }

        protected override async Task CreateChildControlsAsync()
        {
            var scriptInfo = await RaftItems.GetItemAsync(this.ScriptId);
            // A missing item becomes a 404, so nothing below runs without an item to show.
            if (!scriptInfo.Exists)
                throw new HttpException(404, "Invalid script ID.");

            var scriptItem = scriptInfo.Item;

            // Users with edit rights get the "Edit X Text Template" title; everyone else sees "X
            // Text Template".
            if (WebUserContext.CanPerformTask(BuildMasterSecuredTask.Rafts_Edit, applicationId: (int?)scriptInfo.ApplicationId))
                this.Title = "Edit " + scriptItem.ItemName + " Text Template";
            else
                this.Title = scriptItem.ItemName + " Text Template";

            // The editor is filled with the item's full text and becomes read-only when the user
            // lacks Rafts_Edit for the item's application.
            var txtScript = new SimpleCodeEditor
            {
                Text = scriptItem.ReadAllText(),
                ReadOnly = !this.User.CanPerformTask(BuildMasterSecuredTask.Rafts_Edit, applicationId: (int?)scriptInfo.ApplicationId)
            };
            var btnSave = new PostBackButtonLink
            {
                InnerText = "Save",
                ClickAsync = async () =>
                {
                    // The right is checked again inside the click handler because Visible only
                    // hides the button; a postback that reaches this handler without edit rights
                    // gets a 403 instead of a write.
                    if (!this.User.CanPerformTask(BuildMasterSecuredTask.Rafts_Edit, applicationId: (int?)scriptInfo.ApplicationId))
                        throw new HttpException(403, "Access denied.");
                    // Writes to the id resolved by the lookup. The modal closes only after the
                    // write completes, so if the write throws, the window stays open.
                    await RaftItems.WriteItemAsync(scriptInfo.RaftItemId, txtScript.Text);
                    this.CloseModalWindow();
                },
                Visible = this.User.CanPerformTask(BuildMasterSecuredTask.Rafts_Edit, applicationId: (int?)scriptInfo.ApplicationId)
            };

            this.MainContent.Add(
                new FlexPopupEditor(
                    txtScript,
                    new FlexActionButtonContainer(
                        btnSave,
                        new CloseModalButtonLink()
                    )
                )
            );
        }
    }
}
