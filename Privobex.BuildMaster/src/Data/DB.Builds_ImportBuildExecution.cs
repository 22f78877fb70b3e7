/*
 * Builds thirteen parameters for importing one build execution: its recorded times, status and
 * run-state codes, the creating and canceling users, environment, promotion, plan name and
 * stage-target index. The last one, @Execution_Id, is the only InputOutput parameter; the rest are
 * inputs.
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
                /// Apart from the execution's own id, the only ids passed are Environment_Id and
                /// Promotion_Id; no build or release id appears. Execution_Id alone has a default,
                /// so omitting it sends null in while leaving the parameter able to receive a value
                /// back.
                /// </summary>
                public static global::Privobex.Data.GenericDbParameter[] Builds_ImportBuildExecution(global::System.DateTime? Start_Date, global::System.DateTime? End_Date, string ExecutionStatus_Code, string ExecutionRunState_Code, string CreatedBy_User_Name, global::System.DateTime? CreatedOn_Date, string CanceledBy_User_Name, global::System.DateTime? CanceledOn_Date, int? Environment_Id, int? Promotion_Id, string Plan_Name, int? PipelineStageTarget_Index, int? Execution_Id = default)
                {
                    // ExecutionStatus_Code and ExecutionRunState_Code are each a single
                    // fixed-length non-Unicode character, while the user names and plan name allow
                    // 255. The four DateTime parameters (start, end, created and canceled) are
                    // passed as given, nulls included, in argument order.
                    return new global::Privobex.Data.GenericDbParameter[]
                    {
                        new global::Privobex.Data.GenericDbParameter("@Start_Date", global::System.Data.DbType.DateTime, -1, global::System.Data.ParameterDirection.Input, Start_Date),
                        new global::Privobex.Data.GenericDbParameter("@End_Date", global::System.Data.DbType.DateTime, -1, global::System.Data.ParameterDirection.Input, End_Date),
                        new global::Privobex.Data.GenericDbParameter("@ExecutionStatus_Code", global::System.Data.DbType.AnsiStringFixedLength, (int)1, global::System.Data.ParameterDirection.Input, ExecutionStatus_Code),
                        new global::Privobex.Data.GenericDbParameter("@ExecutionRunState_Code", global::System.Data.DbType.AnsiStringFixedLength, (int)1, global::System.Data.ParameterDirection.Input, ExecutionRunState_Code),
                        new global::Privobex.Data.GenericDbParameter("@CreatedBy_User_Name", global::System.Data.DbType.AnsiString, (int)255, global::System.Data.ParameterDirection.Input, CreatedBy_User_Name),
                        new global::Privobex.Data.GenericDbParameter("@CreatedOn_Date", global::System.Data.DbType.DateTime, -1, global::System.Data.ParameterDirection.Input, CreatedOn_Date),
                        new global::Privobex.Data.GenericDbParameter("@CanceledBy_User_Name", global::System.Data.DbType.AnsiString, (int)255, global::System.Data.ParameterDirection.Input, CanceledBy_User_Name),
                        new global::Privobex.Data.GenericDbParameter("@CanceledOn_Date", global::System.Data.DbType.DateTime, -1, global::System.Data.ParameterDirection.Input, CanceledOn_Date),
                        new global::Privobex.Data.GenericDbParameter("@Environment_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Environment_Id),
                        new global::Privobex.Data.GenericDbParameter("@Promotion_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Promotion_Id),
                        new global::Privobex.Data.GenericDbParameter("@Plan_Name", global::System.Data.DbType.AnsiString, (int)255, global::System.Data.ParameterDirection.Input, Plan_Name),
                        new global::Privobex.Data.GenericDbParameter("@PipelineStageTarget_Index", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, PipelineStageTarget_Index),
                        new global::Privobex.Data.GenericDbParameter("@Execution_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.InputOutput, Execution_Id),
                    };
                }
            }
        }
    }
}
