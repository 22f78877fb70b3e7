/*
 * Modal page that shows a PowerShell or shell script raft item in a code editor and lets users
 * with RaftWrite permission on the script's application save or rename it. The script is loaded
 * from the ScriptId query argument; a missing item gives a 404, and a name ending in neither .ps1
 * nor .sh throws. Write permission is checked separately for the title, the editor's read-only
 * state, the visibility of Save and Rename, and again inside the Save handler.
 */
using System;
using System.Threading.Tasks;
using System.Web;
using Privobex.BuildMaster.Rafts;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages.Scripts;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.ScriptAssets
{
    [CanonicalUrl("/scripts/edit")]
    [ModalPage]
    [SecuredTaskRequired(BuildMasterSecuredTask.RaftRead)]
    internal sealed class EditScriptPage : BuildMasterSimplePage, ISecuredByApplication
    {
        /// <summary>
        /// Produces this page's URL with ScriptId passed as a query argument.
        /// </summary>
        public static string BuildUrl(RaftItemId scriptId) => HttpArgumentProvider.BuildUrl<EditScriptPage>(SimplePageBase.Arg(nameof(ScriptId), scriptId));

        [RaftItemIdQueryStringArgument(ItemType = RaftItemType.Script)]
        public RaftItemId ScriptId { get; set; }
        protected override FauxMasterPage FauxMasterPage => FauxMasterPages.PopupWindowPage;
        /// <summary>
        /// Taken from ScriptId, so it is known before the item is loaded.
        /// </summary>
        int? ISecuredByApplication.ApplicationId => this.ScriptId.ApplicationId;

        protected override async Task CreateChildControlsAsync()
        {
            var scriptInfo = await RaftItems.GetItemAsync(this.ScriptId);

            if (!scriptInfo.Exists)
                throw new HttpException(404, "Invalid script ID.");

            var script = scriptInfo.Item;

            string scriptType;
            string scriptEditorType;

            // The extension test ignores case, so "Deploy.PS1" opens in powershell mode.
            if (script.ItemName.EndsWith(".ps1", StringComparison.OrdinalIgnoreCase))
            {
                scriptType = "PowerShell";
                scriptEditorType = "powershell";
            }
            else if (script.ItemName.EndsWith(".sh", StringComparison.OrdinalIgnoreCase))
            {
                scriptType = "Shell";
                scriptEditorType = "sh";
            }
            else
            {
                throw new InvalidOperationException(script.ItemName + " is an unknown script type (expected .ps1 or .sh)");
            }

            // Writers see an "Edit " prefix, for example "Edit deploy.ps1 PowerShell Script";
            // other users see the same title without it.
            if (User.CanPerformTask(BuildMasterSecuredTask.RaftWrite, applicationId: scriptInfo.ApplicationId))
                this.Title = "Edit " + script.ItemName + " " + scriptType + " Script";
            else
                this.Title = script.ItemName + " " + scriptType + " Script";

            var editor = new SimpleCodeEditor
            {
                Mode = scriptEditorType,
                ReadOnly = !User.CanPerformTask(BuildMasterSecuredTask.RaftWrite, applicationId: scriptInfo.ApplicationId),
                Text = script.ReadAllText(),
            };

            var txtScript = editor;

            var save = new PostBackButtonLink
            {
                InnerText = "Save",
                ClickAsync = async () =>
                {
                    // Checked again when the button is clicked. Without write permission, the
                    // modal closes without writing anything.
                    if (User.CanPerformTask(BuildMasterSecuredTask.RaftWrite, applicationId: scriptInfo.ApplicationId))
                        await RaftItems.WriteItemAsync(scriptInfo.RaftItemId, txtScript.Text);

                    this.CloseModalWindow();
                },
                Visible = User.CanPerformTask(BuildMasterSecuredTask.RaftWrite, applicationId: scriptInfo.ApplicationId)
            };

            // The Rename link goes to RenameScriptPage for the same ScriptId.
            var renameAssetCommand = new ButtonLink
            {
                InnerText = "Rename",
                Href = RenameScriptPage.BuildUrl(this.ScriptId),
                Visible = User.CanPerformTask(BuildMasterSecuredTask.RaftWrite, applicationId: scriptInfo.ApplicationId)
            };

            this.MainContent.Add(
                new FlexPopupEditor(
                    txtScript,
                    new FlexActionButtonContainer(
                        new LeftAlignedButtonContainer(renameAssetCommand) { Style = "flex-grow: 1;" },
                        save,
                        new CloseModalButtonLink()
                    )
                )
            );
        }
    }
}
