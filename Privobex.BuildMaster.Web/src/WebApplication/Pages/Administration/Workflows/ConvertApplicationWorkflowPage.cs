/*
 * Shows a modal form that turns one application workflow into a global workflow by passing its id
 * to Workflows_MakeGlobal. The dropdown is filled from Workflows_GetWorkflows. The button's click
 * handler reads the selection on postback, runs the procedure and closes the modal.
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

using InfoBox = Privobex.Web.Controls.InfoBox;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Workflows
{
    [ModalPage]
    [PageTitle("Convert Application Workflow")]
    [CanonicalUrl("/administration/workflows/convert")]
    [SecuredTaskRequired(SecuredTask.ViewProcessTemplates)]
    [Tag("workflows")]
    internal sealed class ConvertApplicationWorkflowPage : BuildMasterPage
    {
        internal static String BuildUrl()
        {
            return PageBase.BuildBaseUrl<ConvertApplicationWorkflowPage>();
        }

        protected override void CreateChildControls()
        {
            var ddlWorkflow = new ComboSelect { OptionGroupSeparator = ":" };
            // A blank first option; an empty SelectedValue makes the click handler return without
            // calling the procedure.
            ddlWorkflow.Items.Add(new System.Web.UI.WebControls.ListItem());
            // Option text is the application name, a colon and the workflow name, using the same
            // ':' set as OptionGroupSeparator above; the value is the workflow id. Example:
            // application Web with workflow Main gives the text "Web:Main".
            ddlWorkflow.Items.AddRange(
                Data.StoredProcs.Workflows_GetWorkflows(null, YNIndicator.No, YNIndicator.No)
                .Execute().Select(
                    w => new System.Web.UI.WebControls.ListItem(
                        w.Single_Application_Name + ":" + w.Workflow_Name,
                        w.Workflow_Id.ToString()
                    )
                ).ToArray()
            );

            var lbConvert = new PostBackButtonLink { InnerText = "Convert Workflow" };
            // There is no confirmation step: one click with a selection runs Workflows_MakeGlobal
            // and closes the modal, with no redirect address given.
            lbConvert.Click += (s, e) =>
            {
                if (String.IsNullOrEmpty(ddlWorkflow.SelectedValue))
                    return;
                StoredProcs.Workflows_MakeGlobal(Int32.Parse(ddlWorkflow.SelectedValue)).Execute();
                CloseModalWindow();
            };

            MainContent.Add(
                new InfoBox(
                    InfoBox.InfoBoxTypes.Information,
                    new P(new B("NOTE: Converting an Application Workflow to a Global Workflow will also convert the Deployment Plans to Global Plans.")),
                    new P("Global Workflows are designed to share a workflow *and* deployment plans against multiple applications; the use case for this is primarily a set of identically- or similarly-designed components that utilize variables in the deployment plans, such as $ApplicationName and $DeployableName.")
                ),
                new SlimFormField("Workflow to convert:", ddlWorkflow),
                new ActionButtonContainer(
                    lbConvert,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
