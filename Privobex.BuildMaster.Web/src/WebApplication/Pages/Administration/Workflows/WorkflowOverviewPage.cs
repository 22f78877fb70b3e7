/*
 * Lists all global workflows in an active and an inactive group. Each is shown with a color
 * swatch, an edit link to EditWorkflowPage and a small timeline of its steps' environments. One
 * Workflows_GetGlobalWorkflows call returns both workflows and steps; a group join pairs them and
 * a lookup keyed on the active flag splits them. The inactive section and the empty-state text
 * appear only when their conditions hold. A button opens CreateGlobalWorkflowPage in a modal.
 */
using System;
using System.Linq;
using TH = System.Threading;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Extensions;
using Privobex.Data;
using Privobex.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Workflows
{
    [PageTitle("Manage Global Workflows")]
    [CanonicalUrl("/administration/workflows")]
    [SecuredTaskRequired(SecuredTask.ViewProcessTemplates)]
    [Tag("workflows")]
    internal sealed class WorkflowOverviewPage : BuildMasterPage
    {
        public static string BuildUrl() { return PageBase.BuildBaseUrl<WorkflowOverviewPage>(); }

        protected override void CreateChildControls()
        {
            this.IncludeClientResource(
                new StylesheetResource()
                {
                    ResourcePath = "~/resources/mapped/Pages/Administration/Workflows/WorkflowOverviewPage.css",
                    CompatibleVersions = { PrivobexLibCR.Versions.jq171 }
                }
            );

            // This single result supplies both the workflow rows and the step rows used in the
            // join below.
            var results = StoredProcs.Workflows_GetGlobalWorkflows(YN.Yes).Execute();

            // The join ... into is a group join, so a workflow with no steps still appears, with
            // an empty Steps sequence. Steps are ordered by Step_Sequence.
            var workflows = from w in results.Workflows_Extended
                            join s in results.WorkflowSteps_Extended on w.Workflow_Id equals s.Workflow_Id into g
                            select new { Id = w.Workflow_Id, Name = w.Workflow_Name, Color = w.Color_Code, Active = (w.Active_Indicator == YN.Yes), InUse = (w.InUse_Indicator == YN.Yes), Steps = g.OrderBy(_s => _s.Step_Sequence) };

            // Keys are the Active booleans, and indexing a key that has no entries returns an
            // empty sequence, so a loop below simply runs zero times when its group is absent.
            // Count is the number of distinct keys present, so it is 0 only when there are no
            // workflows at all.
            var workflowListsByActivity = workflows.ToLookup(w => w.Active);

            var activeWorkflows = new Ul { Class = "global-workflows", IsIdRequired = false };
            // Active workflows are sorted by name, and each of their steps becomes a timeline item
            // titled with its environment name.
            foreach (var workflow in workflowListsByActivity[true].OrderBy(w => w.Name))
            {
                var steps = from s in workflow.Steps
                            select new Timeline3Item
                            {
                                Title = s.Environment_Name
                            };

                // The swatch style is "#" followed by Util.CoalesceStr of the stored color code
                // and "f7f7f7".
                activeWorkflows.Controls.Add(
                    new Li(
                        new Div
                        {
                            Class = "color",
                            Style = "background-color: #" + Util.CoalesceStr(workflow.Color, "f7f7f7")
                        },
                        new H2(
                            workflow.Name,
                            new A("edit")
                            {
                                Href = EditWorkflowPage.BuildUrl(workflow.Id)
                            },
                            new Timeline3(steps)
                            {
                                Class = "small"
                            }
                        )
                    )
                );
            }


            var inactiveWorkflows = new Ul { Class = "global-workflows", IsIdRequired = false };
            // Rendered the same way as the active loop; the number of items added here decides
            // whether the inactive section is shown.
            foreach (var workflow in workflowListsByActivity[false].OrderBy(w => w.Name))
            {
                var steps = from s in workflow.Steps
                            select new Timeline3Item
                            {
                                Title = s.Environment_Name
                            };

                inactiveWorkflows.Controls.Add(
                    new Li(
                        new Div
                        {
                            Class = "color",
                            Style = "background-color: #" + Util.CoalesceStr(workflow.Color, "f7f7f7")
                        },

                        new H2(
                            workflow.Name,
                            new A("edit")
                            {
                                Href = EditWorkflowPage.BuildUrl(workflow.Id)
                            },
                            new Timeline3(steps)
                            {
                                Class = "small"
                            }
                        )
                    )
                );
            }

            // The empty-state paragraph checks the lookup's key count, not the active list. So
            // when every workflow is inactive, that text stays hidden and only the inactive
            // section appears.
            this.MainContent.Add(
                new Breadcrumb
                {
                    { "Admin", AdministrationOverviewPage.BuildUrl() },
                    { "Global Workflows", String.Empty }
                },
                new WhiteBox(
                    activeWorkflows,
                    new P("There are no global workflows.")
                    {
                        Visible = workflowListsByActivity.Count == 0
                    },
                    new Div(
                        new H1("Inactive Workflows"),
                        inactiveWorkflows
                    )
                    {
                        Visible = (inactiveWorkflows.Controls.Count > 0)
                    },
                    new ActionButtonContainer(
                        new OpenModalButtonLink()
                        {
                            InnerText = "Create Global Workflow",
                            Href = CreateGlobalWorkflowPage.BuildUrl()
                        }
                    )
                )
            );
        }
    }
}
