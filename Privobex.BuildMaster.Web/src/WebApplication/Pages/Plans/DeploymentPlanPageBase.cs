/*
 * Base class for plan pages that loads a deployment plan's data once, on demand, and exposes the
 * plan, its action groups and its actions as read-only views. Every Lazy field reads the single
 * Plans_GetDeploymentPlan result held by getPlanInfo. The database is therefore queried at most
 * once per page instance, whichever property is touched first. ValidatePrivileges chooses between
 * the view and manage privilege. It scopes the check to an application and environment when the
 * plan belongs to exactly one application.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.DB.Outputs;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Security;
using Privobex.Security;
using Privobex.Web.HttpArgs;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Plans
{
    internal abstract class DeploymentPlanPageBase : BuildMasterPage, IPrivilegesValidator
    {
        private Lazy<Plans_GetDeploymentPlan> getPlanInfo;
        private Lazy<ApplicationDeploymentPlans> getApplicationPlan;
        private Lazy<DeploymentPlans> getPlan;
        private Lazy<ReadOnlyCollection<DeploymentPlanActionGroups_Extended>> getActionGroups;
        private Lazy<ReadOnlyCollection<ActionGroupActions_Extended>> getActions;

        protected DeploymentPlanPageBase()
        {
            this.getPlanInfo = new Lazy<Plans_GetDeploymentPlan>(this.GetDeploymentPlan);
            this.getApplicationPlan = new Lazy<ApplicationDeploymentPlans>(() =>
            {
                // Take(2) stops after two distinct Application_Id values, which is enough to tell
                // one from many. Rows for applications 5 and 5 give one value and return the first
                // row. Rows for 5 and 7 give two values and return null, and no rows give zero and
                // return null.
                if (this.getPlanInfo.Value.ApplicationDeploymentPlans.Distinct(p => p.Application_Id).Take(2).Count() != 1)
                    return null;

                return this.getPlanInfo.Value.ApplicationDeploymentPlans.First();
            });
            // First throws if the result holds no plan row.
            this.getPlan = new Lazy<DeploymentPlans>(() => this.getPlanInfo.Value.DeploymentPlans.First());
            this.getActionGroups = new Lazy<ReadOnlyCollection<DeploymentPlanActionGroups_Extended>>(
                () => this.getPlanInfo.Value.DeploymentPlanActionGroups_Extended.ToList().AsReadOnly()
            );
            this.getActions = new Lazy<ReadOnlyCollection<ActionGroupActions_Extended>>(
                () => this.getPlanInfo.Value.ActionGroupActions_Extended.ToList().AsReadOnly()
            );
        }

        [QueryStringArgument(IsOptional = true)]
        public int? DeploymentPlanId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? WorkflowId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? WorkflowStepSequence { get; set; }

        public int? EnvironmentId {
            get
            {
                if (this.WorkflowStepSequence == null)
                    return null;

                throw new NotImplementedException();
            }
        }
        /// <summary>
        /// Derived pages override this to true to accept the view privilege instead of the manage
        /// privilege.
        /// </summary>
        protected virtual bool AllowViewOnlyTask => false;

        protected DeploymentPlans Plan
        {
            get { return this.getPlan.Value; }
        }
        protected ReadOnlyCollection<DeploymentPlanActionGroups_Extended> PlanActionGroups
        {
            get { return this.getActionGroups.Value; }
        }
        protected ReadOnlyCollection<ActionGroupActions_Extended> Actions
        {
            get { return this.getActions.Value; }
        }

        public virtual void ValidatePrivileges()
        {
            bool viewOnly = this.AllowViewOnlyTask;

            // When the plan maps to one application, the check uses that application and the first
            // row's Environment_Id. Otherwise it falls back to an unscoped check of the same task.
            var applicationPlan = this.getApplicationPlan.Value;
            if (applicationPlan != null)
            {
                if (!WebUserContext.CanPerformTask(viewOnly ? BuildMasterSecuredTask.Plans_ViewPlan : BuildMasterSecuredTask.Plans_ManagePlans, null, applicationPlan.Application_Id, applicationPlan.Environment_Id))
                    throw new SecurityException();
            }
            else
            {
                if (!WebUserContext.CanPerformTask(viewOnly ? BuildMasterSecuredTask.Plans_ViewPlan : BuildMasterSecuredTask.Plans_ManagePlans))
                    throw new SecurityException();
            }
        }

        private Plans_GetDeploymentPlan GetDeploymentPlan()
        {
            // The plan is loaded by DeploymentPlanId when that query argument is present.
            if (this.DeploymentPlanId != null)
                return DB.Plans_GetDeploymentPlan(this.DeploymentPlanId);

            throw new NotImplementedException();
        }
    }
}
