/*
 * A modal confirmation page deletes one plan, module or script, named by a raft item id in the
 * query string. Privileges are checked against the item's type and application. Only the Delete
 * Script postback calls RaftItems.DeleteItem, and it then closes the modal.
 */
using System;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Rafts;
using Privobex.BuildMaster.Web.Security;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Scripts
{
    [ModalPage, CanonicalUrl("/scripts/delete"), PageTitle("Delete Script")]
    internal sealed class DeleteScriptPage : BuildMasterSimplePage, IPrivilegesValidator
    {
        public static string BuildUrl(RaftItemId scriptId)
        {
            return HttpArgumentProvider.BuildUrl<DeleteScriptPage>(Arg("ScriptId", scriptId));
        }

        [RaftItemIdQueryStringArgument]
        public RaftItemId ScriptId { get; set; }

        protected override void CreateChildControls()
        {
            this.MainContent.Add(
                InfoBox.Warning(
                    new P(new B($"Are you sure you want to delete {this.ScriptId.ToAppRelativeId(this.ScriptId.ApplicationId)}?")),
                    new P($"Deleting a {this.ScriptId.ItemType} may affect pipelines and other things that reference it. Are you sure you want to delete this {this.ScriptId.ItemType}?")
                ),
                new ActionButtonContainer(
                    new PostBackButtonLink("Delete Script", () =>
                    {
                        // The delete runs only on the button's postback. Opening the page only
                        // shows the warning.
                        RaftItems.DeleteItem(this.ScriptId);
                        this.CloseModalWindow(true);
                    }),
                    new CloseModalButtonLink()
                )
            );
        }

        /// <summary>
        /// Modules and plans both need LibraryManageScriptModules. Scripts need
        /// LibraryManageScripts. In each case the task is scoped to the item's application. Any
        /// other item type throws, so the page cannot be used for it.
        /// </summary>
        void IPrivilegesValidator.ValidatePrivileges()
        {
            switch (this.ScriptId.ItemType)
            {
                case RaftItemType.Module:
                case RaftItemType.Plan:
                    UserContext.Current.ValidatePrivileges(new ScopedTask(BuildMasterSecuredTask.LibraryManageScriptModules, this.ScriptId.ApplicationId));
                    break;
                case RaftItemType.Script:
                    UserContext.Current.ValidatePrivileges(new ScopedTask(BuildMasterSecuredTask.LibraryManageScripts, this.ScriptId.ApplicationId));
                    break;
                default:
                    throw new InvalidOperationException();
            }
        }
    }
}
