/*
 * Supplies predicate editors with data about the deployment plan action group they belong to. The
 * parameterless constructor leaves every lazy field null, so ApplicationId and DeployableId read 0
 * and the other properties read null. With a group id, each value is loaded from the database on
 * first read and then cached. Reading DeployableId needs PlanActionGroup and ApplicationId, and
 * ApplicationId in turn needs the plan found through PlanActionGroup.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls.Extensions.Internal;

#pragma warning disable 0169, 0414, 0649

namespace Privobex.BuildMaster.Web.Controls.Extensions
{
    internal sealed class PredicateEditorContext : ExtensionEditorContext, IPredicateEditorContext
    {
        private int? planActionGroupId;

        private Lazy<DeploymentPlanActionGroups_Extended> planActionGroup;
        private Lazy<int> getDeployableId;
        private Lazy<ApplicationDeploymentPlans> getUsage;

        public PredicateEditorContext()
        {
        }
        public PredicateEditorContext(int planActionGroupId)
        {
            this.planActionGroupId = planActionGroupId;
            this.planActionGroup = new Lazy<DeploymentPlanActionGroups_Extended>(() => DB.Plans_GetDeploymentPlanActionGroup(this.planActionGroupId).DeploymentPlanActionGroups_Extended.FirstOrDefault());
            this.getDeployableId = new Lazy<int>(() =>
            {
                // The lookup runs only when the group exists, names a deployable and the plan
                // belongs to an application with an id above 0; otherwise the id is 0.
                if (this.PlanActionGroup != null && !string.IsNullOrEmpty(this.PlanActionGroup.Deployable_Name) && this.ApplicationId > 0)
                {
                    // A group without a referenced application takes its deployable from the
                    // application's own list, and a group with one takes it from the imported
                    // list. Names match case-insensitively, and FirstOrDefault yields 0 when none
                    // matches.
                    if (!this.PlanActionGroup.Referenced_Application_Id.HasValue)
                    {
                        return DB.Applications_GetDeployables(this.ApplicationId)
                            .Where(d => string.Equals(d.Deployable_Name, this.PlanActionGroup.Deployable_Name, StringComparison.OrdinalIgnoreCase))
                            .Select(d => d.Deployable_Id)
                            .FirstOrDefault();
                    }
                    else
                    {
                        return DB.Applications_GetImportedDeployables(this.ApplicationId)
                            .Where(d => string.Equals(d.Deployable_Name, this.PlanActionGroup.Deployable_Name, StringComparison.OrdinalIgnoreCase))
                            .Select(d => d.Deployable_Id)
                            .FirstOrDefault();
                    }
                }
                else
                {
                    return 0;
                }
            });
            // Finds the deployment plan that owns the group; its application and environment ids
            // back ApplicationId and EnvironmentId.
            this.getUsage = new Lazy<ApplicationDeploymentPlans>(() => this.PlanActionGroup == null ? null : DB.Plans_GetDeploymentPlan(this.PlanActionGroup.DeploymentPlan_Id).ApplicationDeploymentPlans.FirstOrDefault());
        }

        public int ApplicationId => this.getUsage?.Value?.Application_Id ?? 0;
        public int? EnvironmentId => this.getUsage?.Value?.Environment_Id;
        public int? PlanActionGroupId => this.planActionGroupId;
        public DeploymentPlanActionGroups_Extended PlanActionGroup => planActionGroup?.Value;
        public int DeployableId => this.getDeployableId == null ? 0 : this.getDeployableId.Value;
    }
}
