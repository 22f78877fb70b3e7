/*
 * Lists the application's inactive workflows in a modal, lets the user pick some by name and
 * reactivates them by writing each back with its stored settings. If there are no inactive
 * workflows, the page shows only a notice and a close button. The overview page shows its link to
 * this page only when inactive workflows exist.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Data;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Workflows
{
    [PageTitle("Restore Workflow")]
    [ApplicationCanonicalUrl("/workflows/restore")]
    [ModalPage(MinimumHeight = 200, MinimumWidth = 640)]
    [SecuredTaskRequired(SecuredTask.ManageApplicationTemplates)]
    internal sealed class RestoreApplicationWorkflowsPage : ApplicationPageBase
    {
        public static string BuildUrl(int applicationId)
        {
            return BuildBaseUrl<RestoreApplicationWorkflowsPage>(applicationId);
        }

        protected override void CreateChildControls()
        {
            // Where is deferred, so this filter runs again each time inactiveWorkflows is
            // enumerated by Any, Select and the Join in the click handler.
            var inactiveWorkflows = StoredProcs.Workflows_GetWorkflows(this.ApplicationId, null, YN.Yes)
                .Execute()
                .Where(w => !(YNIndicator)w.Active_Indicator);

            if (inactiveWorkflows.Any())
            {
                // The tag box is seeded with the inactive names, and AllowTagCreation = false
                // keeps the choices to those names.
                var ctlWorkflows = new TagTextBox(inactiveWorkflows.Select(w => w.Workflow_Name))
                {
                    ID = "ctlWorkflows",
                    AllowTagCreation = false
                };

                var btnRestore = new PostBackButtonLink { InnerText = "Restore Workflows" };
                btnRestore.Click += (s, e) =>
                {
                    // The Join maps the chosen names back to full rows by Workflow_Name. A name
                    // that matches no inactive row is dropped, and if two inactive rows share a
                    // name, both are restored.
                    foreach (var w in ctlWorkflows.SelectedTags.Join(inactiveWorkflows, i => i, w => w.Workflow_Name, (i, w) => w))
                    {
                        // Every field is passed back as stored except the fourth argument, which
                        // is forced to Yes to make the workflow active again.
                        // AllowLocalChanges_Indicator is a bool here, so it is converted to YN.
                        StoredProcs.Workflows_CreateOrUpdateWorkflow(
                            w.Workflow_Id,
                            w.Single_Application_Id,
                            w.Workflow_Name,
                            YN.Yes,
                            w.AutoIncrementRelease_Indicator,
                            w.AutoDeployRelease_Indicator,
                            w.AllowOutOfSequencePromotions_Indicator,
                            w.AutoCancelReleases_Indicator,
                            w.Color_Code,
                            w.Build_AutoPromote_Indicator,
                            w.AllowLocalChanges_Indicator ? YN.Yes : YN.No
                        ).Execute();
                    }

                    // Unlike the other pages in this folder, this one passes true to
                    // CloseModalWindow.
                    this.CloseModalWindow(true);
                };

                MainContent.Add(
                    new SlimFormField("Workflows to restore:", ctlWorkflows),
                    new Privobex.BuildMaster.Web.Controls.ActionButtonContainer(
                        btnRestore,
                        new CloseModalButtonLink()
                    )
                );
            }
            else
            {
                MainContent.Add(
                    new Privobex.BuildMaster.Web.Controls.InfoBox(Privobex.BuildMaster.Web.Controls.InfoBox.InfoBoxTypes.Information,
                        new P("This application has no inactive workflows.")
                    ),
                    new Privobex.BuildMaster.Web.Controls.ActionButtonContainer(
                        new CloseModalButtonLink()
                    )
                );
            }
        }
    }
}
