/*
 * Builds a modal form for copying an existing workflow into the current application. The form has
 * a grouped drop-down of the application's workflows, a name box and a check box for sharing
 * deployment plans. When the user clicks, the choices are packed into an XML document and passed
 * to the clone procedure, and then the modal closes. Every control is created inside
 * CreateChildControls, and the click handler reads the values the user posted back into them.
 */
using System;
using System.Linq;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Data;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Workflows
{
    [ModalPage]
    [PageTitle("Duplicate Existing Workflow")]
    [ApplicationCanonicalUrl("/workflows/clone")]
    [Tag("workflows"), SecuredTaskRequired(SecuredTask.ManageApplicationTemplates)]
    internal sealed class CloneApplicationWorkflowPage : ApplicationPageBase
    {
        internal static string BuildUrl(int applicationId)
        {
            return BuildBaseUrl<CloneApplicationWorkflowPage>(applicationId);
        }

        protected override void CreateChildControls()
        {
            var workflows = StoredProcs.Workflows_GetWorkflows(this.ApplicationId, (string)YNIndicator.Yes, null).Execute();

            var ddlWorkflow = new ComboSelect
            {
                OptionGroupSeparator = ":"
            };
            // The blank first item makes "nothing selected" the default. An empty SelectedValue
            // then lets the click handler stop before anything is cloned.
            ddlWorkflow.Items.Add(new ListItem());
            // Each option's text is a group name, a colon and the workflow name, for example
            // "Global Workflows:Nightly", which matches the ':' set as OptionGroupSeparator. The
            // option's value is the workflow ID as a string.
            ddlWorkflow.Items.AddRange(workflows.Select(w => new ListItem((YNIndicator.Yes == w.Global_Indicator ? "Global Workflows" : "Application Workflows") + ":" + w.Workflow_Name, w.Workflow_Id.ToString())).ToArray());

            var txtNewName = new ValidatingTextBox { Required = true };
            // The box starts checked, so by default the copy shares deployment plans with the
            // source workflow.
            var chkShareDeploymentPlans = new CheckBox
            {
                Text = "Share deployment plans for both workflows",
                Checked = true
            };

            var btnCreate = new PostBackButtonLink { InnerText = "Clone Workflow" };
            btnCreate.Click += (s, e) =>
            {
                // With no workflow chosen, the handler returns without saving and without closing
                // the modal.
                if (String.IsNullOrEmpty(ddlWorkflow.SelectedValue))
                    return;

                // The attribute's meaning runs opposite to the check box. Checked (share) sends
                // CloneDeploymentPlans_Indicator = No, and unchecked sends Yes, which asks for
                // copies of the plans. The Workflow element carries the new name, the source ID
                // taken from the drop-down and this application's ID.
                var clonedWorkflowId = int.Parse(
                    StoredProcs.Workflows_CloneWorkflow(
                        new XElement("WorkflowCloneData",
                            new XAttribute("CloneDeploymentPlans_Indicator", chkShareDeploymentPlans.Checked ? YNIndicator.No : YNIndicator.Yes),
                            new XElement("Workflow",
                                new XElement("New_Workflow_Name", txtNewName.Text),
                                new XElement("Workflow_Id", ddlWorkflow.SelectedValue),
                                new XElement("New_Application_Id", this.ApplicationId)
                            )
                        ).ToString(),
                        null
                    ).Execute()
                );

                // This runs only if the procedure call and int.Parse both succeed, so an exception
                // leaves the modal open.
                this.CloseModalWindow();
            };

            // The help text under Options restates the share/copy meaning of the check box for the
            // user.
            MainContent.Add(
                new Privobex.BuildMaster.Web.Controls.InfoBox(Privobex.BuildMaster.Web.Controls.InfoBox.InfoBoxTypes.Information,
                    new P("This will clone a workflow and all of its steps. By default, the deployment plans associated with these steps will be shared, so changes to a workflow step's deployment plan will be visible in both workflows.")
                ),
                new SlimFormField("Workflow to copy:", ddlWorkflow),
                new SlimFormField("New workflow name:", txtNewName),
                new SlimFormField("Options:", chkShareDeploymentPlans)
                {
                    HelpText = "Changes to a shared deployment plan will be visible in both the source workflow and copied workflow. Uncheck the share option to create a copy of the deployment plans for each step in the workflow."
                },
                new Privobex.BuildMaster.Web.Controls.ActionButtonContainer(
                    btnCreate,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
