using System.Data;
using System.Linq;
using Privobex.Data;

namespace Privobex.BuildMaster.Data
{
    /// <summary>
    /// Procedures that only the older StoredProcs callers run; they are wrapped here like the
    /// others so that StoredProcs and DB share one definition of each procedure.
    /// </summary>
    public static partial class DB
    {
        public static Outputs.BuildSchedules_GetBuildSchedule BuildSchedules_GetBuildSchedule(int? BuildSchedule_Id) => Context.Default.BuildSchedules_GetBuildSchedule(BuildSchedule_Id);
        public static void BuildSchedules_SetLastExecutionDate(int? BuildSchedule_Id, DateTime? LastExecution_Date) => Context.Default.BuildSchedules_SetLastExecutionDate(BuildSchedule_Id, LastExecution_Date);
        public static int? Features_GetFeatureLevel(string Feature_Code, int? Application_Id, int? Feature_Level) => Context.Default.Features_GetFeatureLevel(Feature_Code, Application_Id, Feature_Level);
        public static IList<Tables.LicenseKeys> LicenseKeys_GetLicenseKeys() => Context.Default.LicenseKeys_GetLicenseKeys().ToList();
        public static Outputs.Plans_GetDeploymentPlan Plans_GetDeploymentPlan(int? Plan_Id) => Context.Default.Plans_GetDeploymentPlan(Plan_Id);

        public sealed partial class Context
        {
            public Outputs.BuildSchedules_GetBuildSchedule BuildSchedules_GetBuildSchedule(int? BuildSchedule_Id)
            {
                var args = ArgFactory.BuildSchedules_GetBuildSchedule(BuildSchedule_Id);
                using (var rdr = this.Execute("BuildSchedules_GetBuildSchedule", args, DatabaseCommandReturnType.MultipleResultSets))
                {
                    var tableBuildSchedules_Extended = DatabaseContext.ReadAndAdvance<Tables.BuildSchedules_Extended>(rdr);
                    var tableBuildScheduleVariableDefinitions_Extended = DatabaseContext.ReadAndAdvance<Tables.BuildScheduleVariableDefinitions_Extended>(rdr);
                    rdr.CopyOutputValues(args);
                    return new Outputs.BuildSchedules_GetBuildSchedule
                    {
                        BuildSchedules_Extended = tableBuildSchedules_Extended,
                        BuildScheduleVariableDefinitions_Extended = tableBuildScheduleVariableDefinitions_Extended
                    };
                }
            }

            public void BuildSchedules_SetLastExecutionDate(int? BuildSchedule_Id, DateTime? LastExecution_Date)
                => this.ExecuteNonQuery("BuildSchedules_SetLastExecutionDate", ArgFactory.BuildSchedules_SetLastExecutionDate(BuildSchedule_Id, LastExecution_Date));

            /// <summary>
            /// Returns the feature level the procedure sets in its Feature_Level output (null when
            /// the feature has no level).
            /// </summary>
            public int? Features_GetFeatureLevel(string Feature_Code, int? Application_Id, int? Feature_Level)
                => this.ExecuteScalar<int?>("Features_GetFeatureLevel", ArgFactory.Features_GetFeatureLevel(Feature_Code, Application_Id, Feature_Level), 2);

            public IEnumerable<Tables.LicenseKeys> LicenseKeys_GetLicenseKeys()
                => this.EnumerateTable<Tables.LicenseKeys>("LicenseKeys_GetLicenseKeys", ArgFactory.LicenseKeys_GetLicenseKeys());

            public Outputs.Plans_GetDeploymentPlan Plans_GetDeploymentPlan(int? Plan_Id)
            {
                var args = ArgFactory.Plans_GetDeploymentPlan(Plan_Id);
                using (var rdr = this.Execute("Plans_GetDeploymentPlan", args, DatabaseCommandReturnType.MultipleResultSets))
                {
                    var tableDeploymentPlans = DatabaseContext.ReadAndAdvance<Tables.DeploymentPlans>(rdr);
                    var tableDeploymentPlanActionGroups_Extended = DatabaseContext.ReadAndAdvance<Tables.DeploymentPlanActionGroups_Extended>(rdr);
                    var tableActionGroupActions_Extended = DatabaseContext.ReadAndAdvance<Tables.ActionGroupActions_Extended>(rdr);
                    var tableApplicationDeploymentPlans = DatabaseContext.ReadAndAdvance<Tables.ApplicationDeploymentPlans>(rdr);
                    rdr.CopyOutputValues(args);
                    return new Outputs.Plans_GetDeploymentPlan
                    {
                        DeploymentPlans = tableDeploymentPlans,
                        DeploymentPlanActionGroups_Extended = tableDeploymentPlanActionGroups_Extended,
                        ActionGroupActions_Extended = tableActionGroupActions_Extended,
                        ApplicationDeploymentPlans = tableApplicationDeploymentPlans
                    };
                }
            }

            private static partial class ArgFactory
            {
                public static GenericDbParameter[] BuildSchedules_GetBuildSchedule(int? BuildSchedule_Id) =>
                [
                    new GenericDbParameter("@BuildSchedule_Id", DbType.Int32, -1, ParameterDirection.Input, BuildSchedule_Id)
                ];

                public static GenericDbParameter[] BuildSchedules_SetLastExecutionDate(int? BuildSchedule_Id, DateTime? LastExecution_Date) =>
                [
                    new GenericDbParameter("@BuildSchedule_Id", DbType.Int32, -1, ParameterDirection.Input, BuildSchedule_Id),
                    new GenericDbParameter("@LastExecution_Date", DbType.DateTime, -1, ParameterDirection.Input, LastExecution_Date)
                ];

                public static GenericDbParameter[] Features_GetFeatureLevel(string Feature_Code, int? Application_Id, int? Feature_Level) =>
                [
                    new GenericDbParameter("@Feature_Code", DbType.AnsiString, 50, ParameterDirection.Input, Feature_Code),
                    new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                    new GenericDbParameter("@Feature_Level", DbType.Int32, -1, ParameterDirection.InputOutput, Feature_Level)
                ];

                public static GenericDbParameter[] LicenseKeys_GetLicenseKeys() => [];

                public static GenericDbParameter[] Plans_GetDeploymentPlan(int? Plan_Id) =>
                [
                    new GenericDbParameter("@Plan_Id", DbType.Int32, -1, ParameterDirection.Input, Plan_Id)
                ];
            }
        }
    }
}
