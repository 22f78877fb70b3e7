namespace Privobex.BuildMaster.Data
{
    public static partial class DB
    {
        public static partial class Outputs
        {
            /// <summary>
            /// The schedule row, then the variable definitions it passes to each build.
            /// </summary>
            public sealed class BuildSchedules_GetBuildSchedule
            {
                public required IList<Tables.BuildSchedules_Extended> BuildSchedules_Extended { get; init; }
                public required IList<Tables.BuildScheduleVariableDefinitions_Extended> BuildScheduleVariableDefinitions_Extended { get; init; }
            }

            /// <summary>
            /// The plan, its action groups in order, the actions of those groups, then the applications,
            /// environments and workflow steps that use the plan.
            /// </summary>
            public sealed class Plans_GetDeploymentPlan
            {
                public required IList<Tables.DeploymentPlans> DeploymentPlans { get; init; }
                public required IList<Tables.DeploymentPlanActionGroups_Extended> DeploymentPlanActionGroups_Extended { get; init; }
                public required IList<Tables.ActionGroupActions_Extended> ActionGroupActions_Extended { get; init; }
                public required IList<Tables.ApplicationDeploymentPlans> ApplicationDeploymentPlans { get; init; }
            }
        }
    }
}
