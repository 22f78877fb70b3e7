/*
 * Confirms and deletes one environment approval requirement, chosen by the RequirementId query
 * argument, in a modal page. It renders a warning with Delete and close buttons. Only the Delete
 * postback calls Promotions_DeleteRequirement and then closes the modal.
 */
using System;
using Privobex.BuildMaster.Data;
using Privobex.Data;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.Controls;
using InfoBox = Privobex.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Workflows
{
    [CanonicalUrl("/workflows/delete-requirement")]
    [PageTitle("Delete Environment Approval Requirement")]
    [SecuredTaskRequired(SecuredTask.WorkflowsConfigure)]
    [Tag("workflows")]
    [Tag("approvals")]
    [ModalPage(Width = 600, Height = 250)]
    internal sealed class DeleteRequirementPage : BuildMasterPage
    {
        /// <summary>
        /// Required query argument because it is not marked optional, and BuildUrl is the helper
        /// that supplies it.
        /// </summary>
        [QueryStringArgument]
        public int RequirementId { get; set; }

        public static string BuildUrl(int requirementId)
        {
            return BuildBaseUrl<DeleteRequirementPage>(Arg("RequirementId", requirementId));
        }
		
        /// <summary>
        /// Nothing is loaded before rendering, so the same warning appears whether or not a
        /// requirement with this id exists.
        /// </summary>
        protected override void CreateChildControls()
        {
            var btnDelete = new PostBackButtonLink
            {
                InnerText = "Delete",
            };
            btnDelete.Click += (s, e) =>
            {
                StoredProcs.Promotions_DeleteRequirement(this.RequirementId).Execute();
                this.CloseModalWindow(true);
            };

            this.MainContent.Add(
                new InfoBox(
                        InfoBox.InfoBoxTypes.Warning,
                        new P("Deleting this environment approval requirement will affect all build promotions to this environment for any application in BuildMaster. Are you sure you want to delete this requirement?") 
               ),
               new ActionButtonContainer(
                   btnDelete,
                   new CloseModalButtonLink()
               )
            );
		}
    }
}
