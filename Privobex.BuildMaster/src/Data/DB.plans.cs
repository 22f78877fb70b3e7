using System.Data;
using System.Linq;
using Privobex.Data;

namespace Privobex.BuildMaster.Data
{
    /// <summary>
    /// The plans (deployment plans and modules) the plan pages create, rename and edit.
    /// </summary>
    public static partial class DB
    {
        public static Tables.Plans_Extended Plans_GetPlan(int? Plan_Id) => Context.Default.Plans_GetPlan(Plan_Id).FirstOrDefault();
        public static int? Plans_CreatePlan(string Plan_Name, int? Application_Id, int? Environment_Id = null, string PlanType_Code = null, byte[] Plan_Bytes = null)
            => Context.Default.Plans_CreatePlan(Plan_Name, Application_Id, Environment_Id, PlanType_Code, Plan_Bytes);
        public static void Plans_UpdatePlan(int? Plan_Id, string Plan_Name, byte[] Plan_Bytes, int? Environment_Id)
            => Context.Default.Plans_UpdatePlan(Plan_Id, Plan_Name, Plan_Bytes, Environment_Id);

        /// <summary>
        /// Renames the plan or changes its bytes and keeps the environment it has.
        /// </summary>
        public static void Plans_UpdatePlan(int? Plan_Id, string Plan_Name, byte[] Plan_Bytes)
            => Plans_UpdatePlan(Plan_Id, Plan_Name, Plan_Bytes, Plans_GetPlan(Plan_Id)?.Environment_Id);

        /// <summary>Stores the OtterScript of a legacy deployment plan.</summary>
        public static void Plans_SetOtterScript(int? DeploymentPlan_Id, byte[] OtterScript_Bytes) => StoredProcs.Plans_SetOtterScript(DeploymentPlan_Id, OtterScript_Bytes).ExecuteNonQuery();
        public static Outputs.Plans_GetDeploymentPlanActionGroup Plans_GetDeploymentPlanActionGroup(int? DeploymentPlanActionGroup_Id) => Context.Default.Plans_GetDeploymentPlanActionGroup(DeploymentPlanActionGroup_Id);

        /// <summary>The deployment plans (all, or only those of applications) and the applications' uses of them.</summary>
        public static Outputs.Plans_GetDeploymentPlans Plans_GetDeploymentPlans(YNIndicator IncludeGlobal_Indicator)
        {
            var result = StoredProcs.Plans_GetDeploymentPlans((string)IncludeGlobal_Indicator).Execute();
            return new Outputs.Plans_GetDeploymentPlans { DeploymentPlans = result.DeploymentPlans, ApplicationDeploymentPlans = result.ApplicationDeploymentPlans };
        }
        public static Outputs.Plans_GetDeploymentPlans Plans_GetDeploymentPlans(string IncludeGlobal_Indicator) => Plans_GetDeploymentPlans((YNIndicator)IncludeGlobal_Indicator);

        /// <summary>The plans of one type that an application sees (its own and the global ones), or with no application the global ones.</summary>
        public static IList<Tables.Plans_Extended> Plans_GetPlans(int? Application_Id, string PlanType_Code)
            => StoredProcs.Plans_GetPlans(Application_Id, PlanType_Code).Execute();

        /// <summary>The action types the plans use most, most used first.</summary>
        public static IList<Tables.Plans_MostCommonActions> Plans_GetMostCommonActions(int? Action_Count) => StoredProcs.Plans_GetMostCommonActions(Action_Count).Execute();

        public static void Plans_ResequenceActionGroup(int? PlanActionGroup_Id, int? PlanActionGroup_Sequence) => StoredProcs.Plans_ResequenceActionGroup(PlanActionGroup_Id, PlanActionGroup_Sequence).ExecuteNonQuery();
        public static void Plans_ResequenceAction(int? PlanActionGroup_Id, int? Action_Sequence, int? New_Action_Sequence) => StoredProcs.Plans_ResequenceAction(PlanActionGroup_Id, Action_Sequence, New_Action_Sequence).ExecuteNonQuery();
        public static void Plans_ChangeActionGroup(int? PlanActionGroup_Id, int? Action_Sequence, int? New_PlanActionGroup_Id, int? New_Action_Sequence)
            => StoredProcs.Plans_ChangeActionGroup(PlanActionGroup_Id, Action_Sequence, New_PlanActionGroup_Id, New_Action_Sequence).ExecuteNonQuery();
        public static void Plans_ChangeActionGroupDeploymentPlan(int? PlanActionGroup_Id, int? DeploymentPlan_Id) => StoredProcs.Plans_ChangeActionGroupDeploymentPlan(PlanActionGroup_Id, DeploymentPlan_Id).ExecuteNonQuery();
        public static void Plans_DeleteDeploymentPlan(int? DeploymentPlan_Id) => StoredProcs.Plans_DeleteDeploymentPlan(DeploymentPlan_Id).ExecuteNonQuery();

        /// <summary>
        /// Adds an action group to the end of a deployment plan: a new group, or with ActionGroup_Id the
        /// group given (linked, so both plans share it); returns the plan's new action group id.
        /// </summary>
        public static int? Plans_CreateDeploymentPlanActionGroup(int? DeploymentPlan_Id, int? ActionGroup_Id, string ActionGroup_Name, string ActionGroup_Description, int? Server_Id,
            string Server_Variable_Name, string Active_Indicator, string Parallel_Indicator, string Iterate_Servers_Indicator, string Iterate_Deployables_Indicator, string Predicate_Configuration,
            int? DeploymentPlanActionGroup_Id)
            => StoredProcs.Plans_CreateDeploymentPlanActionGroup(DeploymentPlan_Id, ActionGroup_Id, ActionGroup_Name, ActionGroup_Description, Server_Id, Server_Variable_Name, Active_Indicator,
                Parallel_Indicator, Iterate_Servers_Indicator, Iterate_Deployables_Indicator, Predicate_Configuration, DeploymentPlanActionGroup_Id).Execute();

        /// <summary>Creates (with no DeploymentPlan_Id) or updates a deployment plan; returns its id.</summary>
        public static int? Plans_CreateOrUpdateDeploymentPlan(string DeploymentPlan_Name = null, YNIndicator? AllowLocalChanges_Indicator = null, int? Application_Id = null, int? DeploymentPlan_Id = null)
            => StoredProcs.Plans_CreateOrUpdateDeploymentPlan(DeploymentPlan_Id, DeploymentPlan_Name, null, Application_Id, AllowLocalChanges_Indicator).Execute() ?? DeploymentPlan_Id;

        /// <summary>The deployables (at most Deployable_Count) whose name or whose application's name starts with the text.</summary>
        public static IList<Tables.Deployables> Applications_FindDeployables(string Search_Text, int? Deployable_Count)
            => StoredProcs.Applications_FindDeployables(Search_Text, Deployable_Count).Execute();

        public static partial class Outputs
        {
            /// <summary>The deployment plans, then the applications' uses of them.</summary>
            public sealed class Plans_GetDeploymentPlans
            {
                public required IList<Tables.DeploymentPlans> DeploymentPlans { get; init; }
                public required IList<Tables.ApplicationDeploymentPlans> ApplicationDeploymentPlans { get; init; }
            }

            /// <summary>
            /// The action group of a deployment plan, its actions, then the applications, environments
            /// and workflow steps that use the plan.
            /// </summary>
            public sealed class Plans_GetDeploymentPlanActionGroup
            {
                public required IList<Tables.DeploymentPlanActionGroups_Extended> DeploymentPlanActionGroups_Extended { get; init; }
                public required IList<Tables.ActionGroupActions_Extended> ActionGroupActions_Extended { get; init; }
                public required IList<Tables.ApplicationDeploymentPlans> ApplicationDeploymentPlans { get; init; }
            }
        }

        public sealed partial class Context
        {
            public Outputs.Plans_GetDeploymentPlanActionGroup Plans_GetDeploymentPlanActionGroup(int? DeploymentPlanActionGroup_Id)
            {
                var args = ArgFactory.Plans_GetDeploymentPlanActionGroup(DeploymentPlanActionGroup_Id);
                using (var rdr = this.Execute("Plans_GetDeploymentPlanActionGroup", args, DatabaseCommandReturnType.MultipleResultSets))
                {
                    var tableDeploymentPlanActionGroups_Extended = DatabaseContext.ReadAndAdvance<Tables.DeploymentPlanActionGroups_Extended>(rdr);
                    var tableActionGroupActions_Extended = DatabaseContext.ReadAndAdvance<Tables.ActionGroupActions_Extended>(rdr);
                    var tableApplicationDeploymentPlans = DatabaseContext.ReadAndAdvance<Tables.ApplicationDeploymentPlans>(rdr);
                    rdr.CopyOutputValues(args);
                    return new Outputs.Plans_GetDeploymentPlanActionGroup
                    {
                        DeploymentPlanActionGroups_Extended = tableDeploymentPlanActionGroups_Extended,
                        ActionGroupActions_Extended = tableActionGroupActions_Extended,
                        ApplicationDeploymentPlans = tableApplicationDeploymentPlans
                    };
                }
            }

            public IEnumerable<Tables.Plans_Extended> Plans_GetPlan(int? Plan_Id)
                => this.EnumerateTable<Tables.Plans_Extended>("Plans_GetPlan", ArgFactory.Plans_GetPlan(Plan_Id));

            public int? Plans_CreatePlan(string Plan_Name, int? Application_Id, int? Environment_Id, string PlanType_Code, byte[] Plan_Bytes, int? Plan_Id = null)
                => this.ExecuteScalar<int?>("Plans_CreatePlan", ArgFactory.Plans_CreatePlan(Plan_Name, Application_Id, Environment_Id, PlanType_Code, Plan_Bytes, Plan_Id), 5);

            public void Plans_UpdatePlan(int? Plan_Id, string Plan_Name, byte[] Plan_Bytes, int? Environment_Id)
                => this.ExecuteNonQuery("Plans_UpdatePlan", ArgFactory.Plans_UpdatePlan(Plan_Id, Plan_Name, Plan_Bytes, Environment_Id));

            private static partial class ArgFactory
            {
                public static GenericDbParameter[] Plans_GetDeploymentPlanActionGroup(int? DeploymentPlanActionGroup_Id) =>
                [
                    new GenericDbParameter("@DeploymentPlanActionGroup_Id", DbType.Int32, -1, ParameterDirection.Input, DeploymentPlanActionGroup_Id)
                ];

                public static GenericDbParameter[] Plans_GetPlan(int? Plan_Id) =>
                [
                    new GenericDbParameter("@Plan_Id", DbType.Int32, -1, ParameterDirection.Input, Plan_Id)
                ];

                public static GenericDbParameter[] Plans_CreatePlan(string Plan_Name, int? Application_Id, int? Environment_Id, string PlanType_Code, byte[] Plan_Bytes, int? Plan_Id) =>
                [
                    new GenericDbParameter("@Plan_Name", DbType.AnsiString, 255, ParameterDirection.Input, Plan_Name),
                    new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                    new GenericDbParameter("@Environment_Id", DbType.Int32, -1, ParameterDirection.Input, Environment_Id),
                    new GenericDbParameter("@PlanType_Code", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, PlanType_Code),
                    new GenericDbParameter("@Plan_Bytes", DbType.Binary, -1, ParameterDirection.Input, Plan_Bytes),
                    new GenericDbParameter("@Plan_Id", DbType.Int32, -1, ParameterDirection.InputOutput, Plan_Id)
                ];

                public static GenericDbParameter[] Plans_UpdatePlan(int? Plan_Id, string Plan_Name, byte[] Plan_Bytes, int? Environment_Id) =>
                [
                    new GenericDbParameter("@Plan_Id", DbType.Int32, -1, ParameterDirection.Input, Plan_Id),
                    new GenericDbParameter("@Plan_Name", DbType.AnsiString, 255, ParameterDirection.Input, Plan_Name),
                    new GenericDbParameter("@Plan_Bytes", DbType.Binary, -1, ParameterDirection.Input, Plan_Bytes),
                    new GenericDbParameter("@Environment_Id", DbType.Int32, -1, ParameterDirection.Input, Environment_Id)
                ];
            }
        }
    }
}
