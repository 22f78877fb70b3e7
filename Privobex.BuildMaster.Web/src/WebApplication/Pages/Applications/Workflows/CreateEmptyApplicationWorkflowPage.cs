/*
 * Asks for a name in a modal form and, on click, creates a workflow for the current application
 * with nothing but that name set, then closes the modal.
 */
using System;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Data;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Workflows
{
    [ModalPage(Height = 450, Width = 650)]
    [PageTitle("Create Empty Workflow")]
    [ApplicationCanonicalUrl("/workflows/empty")]
    [Tag("workflows"), SecuredTaskRequired(SecuredTask.ManageApplicationTemplates)]
    internal sealed class CreateEmptyApplicationWorkflowPage : ApplicationPageBase
    {
        public static string BuildUrl(int applicationId)
        {
            return BuildBaseUrl<CreateEmptyApplicationWorkflowPage>(applicationId);
        }

        protected override void CreateChildControls()
        {
            var txtNewName = new ValidatingTextBox { Required = true };
            var btnCreate = new PostBackButtonLink { InnerText = "Create Empty Application Workflow" };
            btnCreate.Click += (s, e) =>
            {
                // The first argument is null here, whereas the restore page passes an existing
                // Workflow_Id in that slot. The fourth argument is Yes, the same slot the restore
                // page sets to Yes to reactivate a workflow. Every other setting is passed as
                // null.
                StoredProcs.Workflows_CreateOrUpdateWorkflow(null, this.ApplicationId, txtNewName.Text, YNIndicator.Yes, null, null, null, null, null, null, null).Execute();
                this.CloseModalWindow();
            };

            MainContent.Add(
                new SlimFormField("New workflow name:", txtNewName),
                new Privobex.BuildMaster.Web.Controls.ActionButtonContainer(
                    btnCreate,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
