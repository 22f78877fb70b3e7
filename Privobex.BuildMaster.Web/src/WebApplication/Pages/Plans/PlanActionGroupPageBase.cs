using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Security;
using Privobex.Security;
using Privobex.Web.HttpArgs;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Plans
{
    /// <summary>
    /// A page about one action group of a legacy deployment plan, named by PlanActionGroupId; the
    /// user must be allowed to manage the plans of the applications and environments that use it.
    /// </summary>
    internal abstract class PlanActionGroupPageBase : BuildMasterPage, IPrivilegesValidator
    {
        private readonly Lazy<DB.Outputs.Plans_GetDeploymentPlanActionGroup> getActionGroup;

        protected PlanActionGroupPageBase()
        {
            this.getActionGroup = new Lazy<DB.Outputs.Plans_GetDeploymentPlanActionGroup>(() => DB.Plans_GetDeploymentPlanActionGroup(this.PlanActionGroupId));
        }

        [QueryStringArgument]
        public int PlanActionGroupId { get; set; }

        /// <summary>The application that alone uses the plan, or null.</summary>
        public int? ApplicationId => this.SingleUse?.Application_Id;
        /// <summary>The environment that alone uses the plan, or null.</summary>
        public int? EnvironmentId => this.SingleUse?.Environment_Id;

        /// <summary>The action group, or null when there is none with that id.</summary>
        protected DeploymentPlanActionGroups_Extended PlanActionGroup => this.getActionGroup.Value.DeploymentPlanActionGroups_Extended.FirstOrDefault();
        protected IList<ActionGroupActions_Extended> Actions => this.getActionGroup.Value.ActionGroupActions_Extended;

        private ApplicationDeploymentPlans SingleUse
        {
            get
            {
                var uses = this.getActionGroup.Value.ApplicationDeploymentPlans;
                return uses.Distinct(p => p.Application_Id).Take(2).Count() == 1 ? uses.First() : null;
            }
        }

        public virtual void ValidatePrivileges()
        {
            var uses = this.getActionGroup.Value.ApplicationDeploymentPlans;
            if (uses.Count == 0)
            {
                if (!WebUserContext.CanPerformTask(BuildMasterSecuredTask.Plans_ManagePlans))
                    throw new SecurityException();
                return;
            }

            foreach (var use in uses)
            {
                if (!WebUserContext.CanPerformTask(BuildMasterSecuredTask.Plans_ManagePlans, null, use.Application_Id, use.Environment_Id))
                    throw new SecurityException();
            }
        }
    }
}
