/*
 * Asks in a modal for confirmation before deleting one variable declaration, named by its id in
 * the query string. CreateChildControls loads the declaration up front, titles the page with its
 * name and wires the delete button. The permission check and the deletion run only when that
 * button posts back.
 */
using System;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;
using Privobex.BuildMaster.Web.ScriptTemplates;
using Privobex.BuildMaster.Web.WebApplication.Pages.ScriptAssets;
using Privobex.Documentation;

using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.Web.Controls.InfoBox;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Variables
{
    [Tag("variables")]
    [ModalPage]
    [CanonicalUrl("/administration/variables/delete")]
    internal sealed class DeleteVariablePage : BuildMasterPage, IPrivilegesValidator
    {
        public static string BuildUrl(int variableDeclarationId)
        {
            return BuildMasterPage.BuildBaseUrl<DeleteVariablePage>(Arg("VariableDeclarationId", variableDeclarationId));
        }

        [QueryStringArgument]
        public int VariableDeclarationId { get; set; }

        protected override void CreateChildControls()
        {
            var declaration = DB.Variables_GetVariableDeclaration(this.VariableDeclarationId);
            // An unknown id stops page construction with an exception instead of showing a page
            // with no variable to name.
            if (declaration == null)
                throw new ArgumentException("Invalid variable declaration ID.");

            this.Title = string.Format("Delete '{0}' Variable", declaration.Variable_Name);

            var btn = new PostBackButtonLink { InnerText = "Delete Variable" };
            btn.Click += (s, e) =>
            {
                // Checked at click time against the declaration loaded above, and ordered before
                // the delete call.
                Privobex.BuildMaster.Util.Variables.ValidateManagePermissions(declaration);

                DB.Variables_DeleteVariableDeclaration(declaration.VariableDeclaration_Id);

                // Closing the modal after the delete ends the flow; the declaration captured by
                // this handler is not used again.
                this.CloseModalWindow();
            };

            this.MainContent.Add(
                new InfoBox
                {
                    BoxType = InfoBoxType.Question,
                    Controls = 
                    { 
                        new P("Deleting a variable cannot be undone. Are you sure?")
                    }
                },
                new ActionButtonContainer(
                    btn,
                    new CloseModalButtonLink()
                )
            );
        }

        /// <summary>
        /// Required by the privileges interface; it does nothing, and the manage check happens in
        /// the delete handler instead.
        /// </summary>
        public void ValidatePrivileges()
        {

        }
    }
}
