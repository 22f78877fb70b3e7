/*
 * Shows a modal menu of three ways to make a global workflow, each leading to its own page:
 * converting an application workflow, duplicating one, or creating an empty one.
 * ItemPickList.Create receives an array of anonymous objects plus three selectors that read each
 * entry's text, description and link.
 */
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls.Workflows;
using Privobex.Web.Controls;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Workflows
{
    [ModalPage]
    [PageTitle("Create Workflow")]
    [CanonicalUrl("/administration/workflows/create")]
    [SecuredTaskRequired(SecuredTask.ViewProcessTemplates)]
    [Tag("workflows")]
    internal sealed class CreateGlobalWorkflowPage : BuildMasterPage
    {
        internal static string BuildUrl() { return PageBase.BuildBaseUrl<CreateGlobalWorkflowPage>(); }

        protected override void CreateChildControls()
        {
            // All three entries share one anonymous type because their property names and order
            // match. That shared type is what lets the array be typed and the selectors below
            // compile against it.
            this.MainContent.Add(
                ItemPickList.Create(
                    new[]
                    {
                        new
                        {
                            Text = "Convert Application Workflow",
                            Description = "Convert a workflow in an application to a global workflow",
                            Href = ConvertApplicationWorkflowPage.BuildUrl()
                        },
                        new
                        {
                            Text = "Duplicate Existing Workflow",
                            Description = "Copy an existing application-level or global workflow into a new global workflow",
                            Href = CloneGlobalWorkflowPage.BuildUrl()
                        },
                        new
                        {
                            Text = "Create Empty Workflow",
                            Description = "Create a workflow with no steps or requirements.",
                            Href = CreateEmptyGlobalWorkflowPage.BuildUrl()
                        }
                    },
                    g => g.Text,
                    g => g.Description,
                    g => g.Href
                )
            );
        }
    }
}
