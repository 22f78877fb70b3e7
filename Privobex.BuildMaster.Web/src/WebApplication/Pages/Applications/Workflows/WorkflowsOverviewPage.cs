/*
 * Renders the application's workflow management page: a breadcrumb, the workflow editor control
 * and, only when inactive workflows exist, a link that opens the restore modal. BuildUrl can
 * append a fragment naming a workflow, made safe for use as a tab anchor.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls.CoreLayout;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using ModalHyperLink = Privobex.BuildMaster.Web.Controls.ModalHyperLink;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Workflows
{
    [ApplicationNavigationCategory(PrimaryApplicationNavigationCategory.Workflows)]
    [ApplicationCanonicalUrl("/workflows")]
    [Tag("workflows"), SecuredTaskRequired(SecuredTask.Workflows_Manage)]
    internal sealed class WorkflowsOverviewPage : ApplicationPageBase
    {
        public static string BuildUrl(int applicationId)
        {
            // This overload passes a null name, so the URL comes back with no fragment.
            return BuildUrl(applicationId, null);
        }

        public static string BuildUrl(int applicationId, string selectedWorkflowName)
        {
            var url = BuildBaseUrl<WorkflowsOverviewPage>(applicationId);

            if (String.IsNullOrEmpty(selectedWorkflowName))
                return url;

            // convert illegal characters to safe ones
            var tabSafeWorkflowName = Regex.Replace(selectedWorkflowName, @"[^a-z0-9_]", "_", RegexOptions.IgnoreCase);

            // Case-insensitive matching keeps upper- and lower-case letters, so "Release Flow-2"
            // becomes "Release_Flow_2" and the URL ends in "#Release_Flow_2".
            return $"{url}#{tabSafeWorkflowName}";            
        }

        protected override void CreateChildControls()
        {
            var application = StoredProcs.Applications_GetApplication(this.ApplicationId).Execute().FirstOrDefault();
            // A missing application row stops page construction with an ArgumentException.
            if (application == null)
                throw new ArgumentException("Invalid application ID.");

            // This makes the same query as the restore page but only asks whether any row is not
            // active, which is all the visibility check below needs.
            var hasInactiveWorkflows = StoredProcs.Workflows_GetWorkflows(this.ApplicationId, null, YN.Yes)
                .Execute()
                .Any(w => w.Active_Indicator != YN.Yes);

            Title = application.Application_Name + " Workflows";

            MainContent.Add(
                new Privobex.BuildMaster.Web.WebApplication.Controls.Breadcrumb
                {
                    { this.ApplicationName, ApplicationOverviewPage.BuildUrl(this.ApplicationId) },
                    { "Workflows", string.Empty }
                },
                new Privobex.BuildMaster.Web.WebApplication.Controls.Workflows.WorkflowEditor { ApplicationId = this.ApplicationId },
                new P(
                    new P(new ModalHyperLink { Text = "[restore inactive workflows]", NavigateUrl = RestoreApplicationWorkflowsPage.BuildUrl(this.ApplicationId) })
                    {
                        // The restore link floats to the right, and the next paragraph holds only
                        // a non-breaking space.
                        Style = "float: right;",
                    },
                    new P(new System.Web.UI.LiteralControl("&nbsp;"))
                )
                {
                    // The whole block is hidden when there are no inactive workflows, so the
                    // restore link appears only when the restore page would have something to
                    // list.
                    Visible = hasInactiveWorkflows,
                    IsIdRequired = false
                }
            );
        }
    }
}
