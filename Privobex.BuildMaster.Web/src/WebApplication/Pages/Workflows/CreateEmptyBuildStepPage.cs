/*
 * Web page that, opened for a workflow, creates a new deployment plan, sets it as that workflow's
 * build step, then closes the modal window it was shown in.
 */
using System.Web;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls.Plans;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web.PageFree;
using Privobex.Web.HttpArgs;
using System.Web.UI.WebControls;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Workflows
{
    [CanonicalUrl("/workflows/build-step/create")]
    [Tag("builds")]
    [Tag("workflows")]
    [SecuredTaskRequired(SecuredTask.ApplicationsManage)]
    internal sealed class CreateEmptyBuildStepPage : CanonicalPageBase
    {
        [QueryStringArgument]
        public int WorkflowId { get; set; }

        public static string BuildUrl(int workflowId)
        {
            // Builds the page's canonical URL with the workflow id as the WorkflowId query
            // argument, which fills the property above.
            return BuildBaseUrl<CreateEmptyBuildStepPage>(PageBase.Arg("WorkflowId", workflowId));
        }

        public override Privobex.Web.ClientResources.ResourceVersion TargetClientResourceVersion
        {
            get { return Privobex.Web.ClientResources.PrivobexLibCR.Versions.jq171; }
        }

        protected override void CreateChildControls()
        {
            // The plan is created first because its returned id is needed to link the build step;
            // all three arguments are passed as null.
            var planId = StoredProcs.Plans_CreateOrUpdateDeploymentPlan(null, null, null).Execute().Value;
            StoredProcs.Workflows_SetBuildStep(WorkflowId, planId, null).Execute();

            this.CloseModalWindow();
        }
    }
}
