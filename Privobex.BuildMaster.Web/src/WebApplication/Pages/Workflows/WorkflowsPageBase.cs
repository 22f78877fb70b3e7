using System.Linq;
using System.Security;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Workflows
{
    /// <summary>
    /// Defines the base class for pages representing different views of the information about a Workflow.
    /// </summary>
    internal abstract class WorkflowsPageBase : BuildMasterPage, IPrivilegesValidater
    {
        /// <summary>
        /// Defines a querystring parameter that represents the id of a Workflow.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public int? WorkflowId { get; set; }

        /// <summary>
        /// Throws a SecurityException unless the user may manage workflows for this workflow's
        /// scope.
        /// </summary>
        void IPrivilegesValidater.ValidatePrivileges()
        {
            var workflow = StoredProcs.Workflows_GetWorkflow(this.WorkflowId).Execute().Workflows_Extended.FirstOrDefault();
            if (!WebUserContext.CanPerformTask(
                SecuredTask.WorkflowsManage,
                null,
                (workflow?.Global_Indicator == "Y") ? null : workflow?.Single_Application_Id
                , null
                , null))
                throw new SecurityException();
        }
    }
}
