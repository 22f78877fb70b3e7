/*
 * Builds five parameters for purging execution logs, filtered by build, environment, stage name
 * and a cutoff date, with an InputOutput count.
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
                /// The count is a long sent as Int64, the only 64-bit parameter in these factories.
                /// It defaults to null and can come back from the command through its InputOutput
                /// direction.
                /// </summary>
                public static global::Privobex.Data.GenericDbParameter[] Builds_PurgeExecutionLogs(int? Build_Id, int? Environment_Id, string PipelineStage_Name, global::System.DateTime? Before_Date, long? LogMessagesDeleted_Count = default)
                {
                    // The four filters have no defaults, so each must be passed, though any may be
                    // null. Before_Date is a DateTime input and the stage name allows 50
                    // characters.
                    return new global::Privobex.Data.GenericDbParameter[]
                    {
                        new global::Privobex.Data.GenericDbParameter("@Build_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Build_Id),
                        new global::Privobex.Data.GenericDbParameter("@Environment_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Environment_Id),
                        new global::Privobex.Data.GenericDbParameter("@PipelineStage_Name", global::System.Data.DbType.AnsiString, (int)50, global::System.Data.ParameterDirection.Input, PipelineStage_Name),
                        new global::Privobex.Data.GenericDbParameter("@Before_Date", global::System.Data.DbType.DateTime, -1, global::System.Data.ParameterDirection.Input, Before_Date),
                        new global::Privobex.Data.GenericDbParameter("@LogMessagesDeleted_Count", global::System.Data.DbType.Int64, -1, global::System.Data.ParameterDirection.InputOutput, LogMessagesDeleted_Count),
                    };
                }
            }
        }
    }
}
