/*
 * Shows a modal menu of three ways to add a workflow to the current application: start an empty
 * one, duplicate an existing one or use a global one. Each choice links to another modal page in
 * this folder, built for the same application ID. This page saves nothing itself.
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
    [PageTitle("Create Application Workflow")]
    [ApplicationCanonicalUrl("/workflows/create")]
    [Tag("workflows"), SecuredTaskRequired(SecuredTask.ManageApplicationTemplates)]
    internal sealed class CreateApplicationWorkflowPage : ApplicationPageBase
    {
        internal static string BuildUrl(int applicationId)
        {
            return BuildBaseUrl<CreateApplicationWorkflowPage>(applicationId);
        }

        protected override void CreateChildControls()
        {
            // Each anonymous object holds one choice's text, description and link, and the three
            // lambdas tell ItemPickList.Create which property plays which role. Every link is
            // built from this.ApplicationId, so the page that opens stays on the same application.
            MainContent.Add(
                Privobex.BuildMaster.Web.Controls.ItemPickList.Create(
                    new[]
                    {
                        new { Text = "Create Empty Workflow", Description = "Create a workflow with no steps or requirements.", Href = CreateEmptyApplicationWorkflowPage.BuildUrl(this.ApplicationId) },
                        new { Text = "Duplicate Existing Workflow", Description = "Copy an existing application-level or global workflow into a new application workflow.", Href = CloneApplicationWorkflowPage.BuildUrl(this.ApplicationId) },
                        new { Text = "Use Global Workflow", Description = "Select a global workflow to use in this application.", Href = SelectGlobalWorkflowPage.BuildUrl(this.ApplicationId) }
                    },
                    g => g.Text, g => g.Description, g => g.Href),
                new Privobex.BuildMaster.Web.Controls.ActionButtonContainer(
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
