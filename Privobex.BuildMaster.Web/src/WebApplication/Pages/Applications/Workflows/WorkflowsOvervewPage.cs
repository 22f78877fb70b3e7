/*
 * Shows an application's workflows page: it checks that the application exists, sets the title and
 * breadcrumb, and hosts a WorkflowEditor bound to the application ID. BuildUrl can append a hash
 * fragment naming a workflow to select.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls.LegacyPlan;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.Applications;
using Privobex.BuildMaster.Web.WebApplication.Controls.CoreLayout;
using Privobex.BuildMaster.Web.WebApplication.Controls.Workflows;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Workflows
{
    [SecuredTaskRequired(SecuredTask.Workflows_Manage)]
    [Tag("workflows")]
    [ApplicationCanonicalUrl("/workflows")]
    [ApplicationNavigationCategory(PrimaryApplicationNavigationCategory.Workflows)]
    internal sealed class WorkflowsOvervewPage : ApplicationPageBase
    {
        /// <summary>
        /// Requests the jQuery 1.7.1 compatible client resources for this page.
        /// </summary>
        public override ResourceVersion TargetClientResourceVersion
        {
            get
            {
                return PrivobexLibCR.Versions.jq171;
            }
        }

        public static string BuildUrl(int applicationId)
        {
            return BuildUrl(applicationId, null);
        }
        public static string BuildUrl(int applicationId, string selectedWorkflowName)
        {
            var baseUrl = BuildBaseUrl<WorkflowsOvervewPage>(applicationId);

            if (string.IsNullOrEmpty(selectedWorkflowName))
                return baseUrl;

            // Replaces each character other than letters, digits and underscore with an
            // underscore, ignoring case, so "Build & Deploy" becomes "Build___Deploy"; different
            // names can map to the same fragment.
            string hash = Regex.Replace(selectedWorkflowName, "[^a-z0-9_]", "_", RegexOptions.IgnoreCase);

            return string.Format("{0}#{1}",
                                 baseUrl,
                                 hash);
        }
        protected override void CreateChildControls()
        {
            // An unknown application ID yields no row and ends the request with an
            // ArgumentException instead of rendering an empty page.
            var application = StoredProcs.Applications_GetApplication(this.ApplicationId).Execute().FirstOrDefault();
            if (application == null)
                throw new ArgumentException("Invalid application ID.");

            StoredProcs.Workflows_GetWorkflows(this.ApplicationId, "Y", null).Execute();

            this.Title = application.Application_Name + " Workflows";

            // The Workflows breadcrumb entry has an empty URL, while the application name links to
            // its overview page.
            this.MainContent.Add(
                new Breadcrumb
                {
                    { ApplicationName, ApplicationOverviewPage.BuildUrl(this.ApplicationId) },
                    { "Workflows", string.Empty }
                },
                new WorkflowEditor { ApplicationId = this.ApplicationId }
            );
        }
    }
}
