/*
 * Lets the user attach an existing global workflow to the current application through a modal
 * drop-down. If no global workflows exist, it shows a warning that links to the global workflow
 * overview page and builds no form.
 */
using System;
using System.Linq;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Data;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.PageFree;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Workflows;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Workflows
{
    [ModalPage(Height = 450, Width = 650)]
    [PageTitle("Select a Global Workflow")]
    [ApplicationCanonicalUrl("/workflows/select-global-workflow")]
    [Tag("workflows"), SecuredTaskRequired(SecuredTask.ManageApplicationTemplates)]
    internal sealed class SelectGlobalWorkflowPage : ApplicationPageBase
    {
        public static string BuildUrl(int applicationId)
        {
            return BuildBaseUrl<SelectGlobalWorkflowPage>(applicationId);
        }

        protected override void CreateChildControls()
        {
            // Only the Workflows_Extended result set is used, and it supplies both the emptiness
            // check and the options.
            var globalWorkflows = StoredProcs.Workflows_GetGlobalWorkflows(null).Execute().Workflows_Extended;
            if (!globalWorkflows.Any())
            {
                // The link's Target is "_top", so it opens in the full browser window instead of
                // inside the modal.
                MainContent.Add(
                    new Privobex.BuildMaster.Web.Controls.InfoBox(Privobex.BuildMaster.Web.Controls.InfoBox.InfoBoxTypes.Warning,
                        new P(
                            "There are no global workflows set up in BuildMaster. Visit the ",
                            new A("Global Workflow Overview") { Href = WorkflowOverviewPage.BuildUrl(), Target = "_top" },
                            " page to manage global workflows.")
                    ),
                    new Privobex.BuildMaster.Web.Controls.ActionButtonContainer(
                        new CloseModalButtonLink()
                    )
                );
                // Returning here keeps the drop-down and Save button from being built when there
                // is nothing to choose.
                return;
            }

            var ddlWorkflow = new ComboSelect
            {
                OptionGroupSeparator = ":"
            };
            ddlWorkflow.Items.Add(new ListItem());
            // These options carry no "group:" prefix, unlike the clone page, so the ':' separator
            // finds nothing to split in them.
            ddlWorkflow.Items.AddRange(globalWorkflows.Select(w => new ListItem(w.Workflow_Name, w.Workflow_Id.ToString())).ToArray());

            var btnSelect = new PostBackButtonLink { InnerText = "Save" };
            btnSelect.Click += (s, e) =>
            {
                // With no selection, the handler returns without saving and leaves the modal open.
                if (String.IsNullOrEmpty(ddlWorkflow.SelectedValue))
                    return;

                StoredProcs.Workflows_AssignGlobalWorkflowToApplication(this.ApplicationId, int.Parse(ddlWorkflow.SelectedValue)).Execute();
                this.CloseModalWindow();
            };

            MainContent.Add(
                new SlimFormField("Global workflow:", ddlWorkflow),
                new Privobex.BuildMaster.Web.Controls.ActionButtonContainer(
                    btnSelect,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
