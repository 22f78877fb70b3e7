/*
 * Shows a modal form that copies a global workflow under a new name and, optionally, copies its
 * deployment plans too. The selected workflow id, the new name and the checkbox state are packed
 * into one XML document for the Workflows_CloneWorkflow procedure. That procedure's result is read
 * as the new workflow's id. The modal then closes and the browser goes to EditWorkflowPage for the
 * copy.
 */
using System;
using System.Linq;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls.Workflows;
using Privobex.Data;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.PageFree;

using ValidatingTextBox = Privobex.Web.Controls.ValidatingTextBox;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Workflows
{
    [ModalPage]
    [PageTitle("Duplicate Existing Workflow")]
    [CanonicalUrl("/administration/workflows/clone")]
    [SecuredTaskRequired(SecuredTask.Workflows_Create)]
    [Tag("workflows")]
    internal sealed class CloneGlobalWorkflowPage : BuildMasterPage
    {
        internal static String BuildUrl()
        {
            return PageBase.BuildBaseUrl<CloneGlobalWorkflowPage>();
        }

        protected override void CreateChildControls()
        {
            var ddlWorkflow = new ComboSelect { OptionGroupSeparator = ":" };
            // The empty first item leaves nothing chosen by default, and the click handler treats
            // its empty value as no selection and does nothing.
            ddlWorkflow.Items.Add(new System.Web.UI.WebControls.ListItem());
            // Each option shows the workflow name and carries its numeric id as the value, which
            // the handler later sends as the Workflow_Id text.
            ddlWorkflow.Items.AddRange(
                StoredProcs.Workflows_GetGlobalWorkflows(null)
                .Execute().Workflows_Extended
                .Select(
                    w => new System.Web.UI.WebControls.ListItem(
                        w.Workflow_Name,
                        w.Workflow_Id.ToString()
                    )
                ).ToArray()
            );

            var txtNewName = new ValidatingTextBox { Required = true };

            // Checked by default, which matches the page text saying plans are cloned unless the
            // user says otherwise.
            var chkCloneDeploymentPlans = new System.Web.UI.WebControls.CheckBox
            {
                Text = "Clone Deployment Plans",
                Checked = true
            };

            var lbClone = new PostBackButtonLink { InnerText = "Clone Workflow" };

            MainContent.Add(
                new P("This will clone a workflow and all of its steps. By default, the deployment plans associated with these steps will also be cloned."),
                new SlimFormField("Workflow to copy:", ddlWorkflow),
                new SlimFormField("New workflow name:", txtNewName),
                new SlimFormField("Options:", chkCloneDeploymentPlans)
                { HelpText = "If these are not cloned, the deployment plans will be shared between workflow steps" },
                new ActionButtonContainer(
                    lbClone,
                    new CloseModalButtonLink()
                )
            );

            // Runs on postback after the controls above have been rebuilt, so ddlWorkflow,
            // txtNewName and the checkbox hold the posted values.
            lbClone.Click += (s, e) =>
                {
                    if (String.IsNullOrEmpty(ddlWorkflow.SelectedValue))
                        return;
                    // The XML sent is a WorkflowCloneData element with a
                    // CloneDeploymentPlans_Indicator attribute, wrapping a Workflow element with
                    // New_Workflow_Name and Workflow_Id children. The checkbox bool is cast to
                    // YNIndicator and then to string for the attribute. Int32.Parse throws if the
                    // procedure's result is not an integer string.
                    var newWorkflowId = Int32.Parse(
                        StoredProcs.Workflows_CloneWorkflow(
                            new System.Xml.Linq.XElement(
                                "WorkflowCloneData",
                                new System.Xml.Linq.XAttribute(
                                    "CloneDeploymentPlans_Indicator",
                                    (string)(YNIndicator)chkCloneDeploymentPlans.Checked
                                ),
                                new System.Xml.Linq.XElement(
                                    "Workflow",
                                    new System.Xml.Linq.XElement(
                                        "New_Workflow_Name",
                                        txtNewName.Text
                                    ),
                                    new System.Xml.Linq.XElement(
                                        "Workflow_Id",
                                        ddlWorkflow.SelectedValue
                                    )
                                )
                            ).ToString(),
                            null
                        ).Execute()
                    );

                    // Closes the dialog and sends the opener to the edit page for the id just
                    // parsed.
                    CloseModalWindow(EditWorkflowPage.BuildUrl(newWorkflowId));
                };
        }
    }
}
