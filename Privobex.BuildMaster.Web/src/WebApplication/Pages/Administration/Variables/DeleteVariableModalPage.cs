/*
 * Confirms and deletes a single variable declaration, loaded by the ID in the query string. The
 * declaration is fetched while the controls are built. The Delete button's postback handler uses
 * that same record for its permission check and for the delete call, then closes the modal.
 */
using System;
using System.Linq;
using System.Security;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Variables
{
    [SecuredTaskRequired(SecuredTask.ManageVariablesAndRoles)]
    [ModalPage]
    [Tag("variables")]
    [CanonicalUrl("/administration/variables/delete")]
    internal sealed class DeleteVariableModalPage : CanonicalPageBase
    {
        /// <summary>
        /// Title is set in CreateChildControls once the declaration's name is known.
        /// </summary>
        public DeleteVariableModalPage()
        {
        }

        public override ResourceVersion TargetClientResourceVersion => PrivobexLibCR.Versions.jq161;

        public static string BuildUrl(int variableDeclarationId)
        {
            return BuildBaseUrl<DeleteVariableModalPage>(
                Arg("VariableDeclarationId", variableDeclarationId)
            );
        }

        [QueryStringArgument]
        public int VariableDeclarationId { get; set; }

        protected override void CreateChildControls()
        {
            // An unknown ID fails the page before any controls are built.
            var declaration = StoredProcs.Variables_GetVariableDeclaration(this.VariableDeclarationId)
                .Execute()
                .FirstOrDefault();
            if (declaration == null)
                throw new ArgumentException("Invalid variable declaration ID.");

            this.Title = string.Format("Delete '{0}' Variable", declaration.Variable_Name);

            var btnDelete = new PostBackButtonLink
            {
                InnerText = "Delete"
            };

            btnDelete.Click += (s, e) =>
            {
                // Checked again on click, beyond the page-level attribute. A declaration scoped to
                // an application needs the task in that application; otherwise the global task is
                // required. On failure a SecurityException is thrown and nothing is deleted.
                bool authorized = declaration.Scoped_Application_Id.HasValue
                    ? WebUserContext.Current.IsAuthorizedForTaskInApp(SecuredTask.ManageVariablesAndRoles, declaration.Scoped_Application_Id.Value)
                    : WebUserContext.Current.IsAuthorizedForTask(SecuredTask.ManageVariablesAndRoles);
                if (!authorized)
                    throw new SecurityException();

                // Deletes by the ID of the loaded record, which equals the query argument once the
                // lookup above has succeeded.
                StoredProcs.Variables_DeleteVariableDeclaration(declaration.VariableDeclaration_Id).Execute();

                this.CloseModalWindow(false);
            };

            this.MainContent.Add(
                new PageHeading
                {
                    Title = this.Title
                },
                new InfoBox
                {
                    BoxType = InfoBox.InfoBoxTypes.Information,
                    Controls =
                    {
                        new P("Deleting a variable cannot be undone. Are you sure?"),
                    }
                },
                btnDelete,
                new LiteralControl("&nbsp;"),
                new CloseModalButtonLink()
                {
                    InnerText = "Cancel"
                }
            );
        }
    }
}
