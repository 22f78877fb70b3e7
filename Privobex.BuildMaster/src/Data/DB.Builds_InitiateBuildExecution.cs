/*
 * Builds seven parameters for starting a build execution under a promotion, with a plan, start
 * time, environment and stage target. @Execution_Id is InputOutput, so the caller can read a value
 * back from that parameter after the command runs.
 */
namespace Privobex.BuildMaster.Data
{
    /// <summary>
    /// Contains functions for accessing the database.
    /// </summary>
    public static partial class DB
    {
        public sealed partial class Context : global::Privobex.BuildMaster.Data.BuildMasterDatabaseContext
        {
            private static partial class ArgFactory
            {
                /// <summary>
                /// Unlike Builds_ImportBuildExecution, the environment is given by name (up to 50
                /// characters) rather than by id. A PipelineStageDeploymentExecution_Id is passed
                /// alongside the stage-target index.
                /// </summary>
                public static global::Privobex.Data.GenericDbParameter[] Builds_InitiateBuildExecution(int? Promotion_Id, string Plan_Name, global::System.DateTime? Start_Date, string Environment_Name, int? PipelineStageTarget_Index, int? PipelineStageDeploymentExecution_Id, int? Execution_Id = default)
                {
                    // Execution_Id defaults to null. For example, Builds_InitiateBuildExecution(2,
                    // "plan", start, "env", 0, null) yields seven parameters that end in a null
                    // @Execution_Id.
                    return new global::Privobex.Data.GenericDbParameter[]
                    {
                        new global::Privobex.Data.GenericDbParameter("@Promotion_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Promotion_Id),
                        new global::Privobex.Data.GenericDbParameter("@Plan_Name", global::System.Data.DbType.AnsiString, (int)255, global::System.Data.ParameterDirection.Input, Plan_Name),
                        new global::Privobex.Data.GenericDbParameter("@Start_Date", global::System.Data.DbType.DateTime, -1, global::System.Data.ParameterDirection.Input, Start_Date),
                        new global::Privobex.Data.GenericDbParameter("@Environment_Name", global::System.Data.DbType.AnsiString, (int)50, global::System.Data.ParameterDirection.Input, Environment_Name),
                        new global::Privobex.Data.GenericDbParameter("@PipelineStageTarget_Index", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, PipelineStageTarget_Index),
                        new global::Privobex.Data.GenericDbParameter("@PipelineStageDeploymentExecution_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, PipelineStageDeploymentExecution_Id),
                        new global::Privobex.Data.GenericDbParameter("@Execution_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.InputOutput, Execution_Id),
                    };
                }
            }
        }
    }
}
