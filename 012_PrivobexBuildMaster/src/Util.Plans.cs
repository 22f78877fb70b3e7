using Privobex.BuildMaster.Data;

namespace Privobex.BuildMaster
{
    public static partial class Util
    {
        /// <summary>
        /// The action groups of the older deployment plans, linked or copied from one plan into another.
        /// </summary>
        public static class Plans
        {
            /// <summary>
            /// Adds the action group to the end of the deployment plan as a link: both plans share the
            /// group and its actions. Returns the plan's new action group id.
            /// </summary>
            public static int LinkActionGroup(int planActionGroupId, int? deploymentPlanId)
            {
                var group = GetActionGroup(planActionGroupId);
                return (int)DB.Plans_CreateDeploymentPlanActionGroup(deploymentPlanId, group.ActionGroup_Id, null, null, null, null, null, null, null, null, null, null);
            }

            /// <summary>
            /// Adds a copy of the action group and its actions to the end of the deployment plan.
            /// Returns the plan's new action group id.
            /// </summary>
            public static int CopyActionGroup(int planActionGroupId, int? deploymentPlanId)
            {
                var source = DB.Plans_GetDeploymentPlanActionGroup(planActionGroupId);
                var group = source.DeploymentPlanActionGroups_Extended.FirstOrDefault()
                    ?? throw new ArgumentException("There is no action group with id " + planActionGroupId + ".", nameof(planActionGroupId));

                var newId = (int)DB.Plans_CreateDeploymentPlanActionGroup(deploymentPlanId, null, group.ActionGroup_Name, group.ActionGroup_Description, group.Server_Id,
                    group.Server_Variable_Name, (string)group.Active_Indicator, (string)group.Parallel_Indicator, (string)group.Iterate_Servers_Indicator,
                    (string)group.Iterate_Deployables_Indicator, group.Predicate_Configuration, null);
                var newGroupId = GetActionGroup(newId).ActionGroup_Id;

                foreach (var action in source.ActionGroupActions_Extended.OrderBy(a => a.Action_Sequence))
                {
                    DB.Plans_CreateOrUpdateAction(newGroupId, null, action.Server_Id, action.Server_Variable_Name, action.Long_Description, action.ResumeNextOnFailure_Indicator,
                        action.Action_Configuration, action.Short_Description, action.Active_Indicator, action.Retry_Count, action.LogFailureAsWarning_Indicator,
                        action.Target_Server_Id, action.Target_Server_Variable_Name, action.ExtensionConfiguration_Id);
                }

                return newId;
            }

            private static Data.Tables.DeploymentPlanActionGroups_Extended GetActionGroup(int planActionGroupId)
                => DB.Plans_GetDeploymentPlanActionGroup(planActionGroupId).DeploymentPlanActionGroups_Extended.FirstOrDefault()
                    ?? throw new ArgumentException("There is no action group with id " + planActionGroupId + ".", nameof(planActionGroupId));
        }
    }
}
