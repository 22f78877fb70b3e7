using System.Data;
using System.Linq;
using Privobex.Data;
using Privobex.BuildMaster.Data.StoredProcedures;

namespace Privobex.BuildMaster.Data
{
    /// <summary>
    /// The versions of the Plans table's plans, as the plan version pages list and compare them.
    /// </summary>
    public static partial class DB
    {
        /// <summary>The versions of a plan, newest first; at most Version_Count of them when it is given.</summary>
        public static IList<Tables.PlanVersions> Plans_GetPlanVersions(int? Plan_Id, int? Version_Count) => Context.Default.Plans_GetPlanVersions(Plan_Id, Version_Count).ToList();
        public static Tables.PlanVersions Plans_GetPlanVersion(int? Plan_Id, int? PlanVersion_Id) => Context.Default.Plans_GetPlanVersion(Plan_Id, PlanVersion_Id).FirstOrDefault();

        /// <summary>The plans of an application (of every type with no PlanType_Code), with the global ones when IncludeGlobal_Indicator is Y.</summary>
        public static IList<Tables.Plans_Extended> Plans_GetAllPlans(int? Application_Id, string PlanType_Code, YNIndicator IncludeGlobal_Indicator)
            => Context.Default.Plans_GetAllPlans(Application_Id, PlanType_Code, IncludeGlobal_Indicator).ToList();

        public sealed partial class Context
        {
            public IEnumerable<Tables.PlanVersions> Plans_GetPlanVersions(int? Plan_Id, int? Version_Count)
                => this.EnumerateTable<Tables.PlanVersions>("Plans_GetPlanVersions", [Arg.Int("@Plan_Id", Plan_Id), Arg.Int("@Version_Count", Version_Count)]);

            public IEnumerable<Tables.PlanVersions> Plans_GetPlanVersion(int? Plan_Id, int? PlanVersion_Id)
                => this.EnumerateTable<Tables.PlanVersions>("Plans_GetPlanVersion", [Arg.Int("@Plan_Id", Plan_Id), Arg.Int("@PlanVersion_Id", PlanVersion_Id)]);

            public IEnumerable<Tables.Plans_Extended> Plans_GetAllPlans(int? Application_Id, string PlanType_Code, YNIndicator IncludeGlobal_Indicator)
                => this.EnumerateTable<Tables.Plans_Extended>("Plans_GetAllPlans",
                    [Arg.Int("@Application_Id", Application_Id), Arg.Code("@PlanType_Code", PlanType_Code), Arg.YN("@IncludeGlobal_Indicator", IncludeGlobal_Indicator)]);
        }
    }
}
