using System.Data;
using Privobex.Data;

namespace Privobex.BuildMaster.Data
{
    public static partial class DB
    {
        public static IList<Tables.BuildTestResults_TestGroupResults> BuildTestResults_GetTestGroupResultsForBuild(int? Build_Id) => Context.Default.BuildTestResults_GetTestGroupResultsForBuild(Build_Id).ToList();
        public static IList<Tables.BuildOutputs> BuildOutputs_GetOutputsForBuild(int? Build_Id) => Context.Default.BuildOutputs_GetOutputsForBuild(Build_Id).ToList();

        public sealed partial class Context
        {
            /// <summary>
            /// Builds_InitiateBuildExecution under the argument names the Deploy-Target operation uses: the
            /// target's plan, its scheduled date, its index in the stage, and the stage deployment execution
            /// it runs under as its parent.
            /// </summary>
            public Task<int?> Builds_InitiateBuildExecutionAsync(string Plan, int? PromotionId, DateTime? ScheduledDate_Utc, string Environment_Name, int? PipelineTarget_Index, int? ParentExecution_Id)
                => this.Builds_InitiateBuildExecutionAsync(PromotionId, Plan, ScheduledDate_Utc, Environment_Name, PipelineTarget_Index, ParentExecution_Id);

            /// <summary>The build's test groups (each execution's) with their test counts.</summary>
            public IEnumerable<Tables.BuildTestResults_TestGroupResults> BuildTestResults_GetTestGroupResultsForBuild(int? Build_Id)
                => EnumerateTable<Tables.BuildTestResults_TestGroupResults>("BuildTestResults_GetTestGroupResultsForBuild", ArgFactory.Build(Build_Id));

            /// <summary>The reports the build's executions published.</summary>
            public IEnumerable<Tables.BuildOutputs> BuildOutputs_GetOutputsForBuild(int? Build_Id)
                => EnumerateTable<Tables.BuildOutputs>("BuildOutputs_GetOutputsForBuild", ArgFactory.Build(Build_Id));

            private static partial class ArgFactory
            {
                public static GenericDbParameter[] Build(int? Build_Id)
                    => [new GenericDbParameter("@Build_Id", DbType.Int32, -1, ParameterDirection.Input, Build_Id)];
            }
        }
    }
}
