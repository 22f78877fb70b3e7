/*
 * Builds six input parameters that filter build-completion executions by application, release
 * number, build number or build id, with an optional count and status code.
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
                /// Execution_Count and ExecutionStatus_Code default to null, so a call that passes
                /// only the first four arguments still yields all six parameters, with the last two
                /// null. All four identifiers are always sent; which of them the command uses is
                /// not decided here.
                /// </summary>
                public static global::Privobex.Data.GenericDbParameter[] Builds_GetBuildCompletionExecutions(int? Application_Id, string Release_Number, string Build_Number, int? Build_Id, int? Execution_Count = default, string ExecutionStatus_Code = default)
                {
                    // @ExecutionStatus_Code is a fixed-length non-Unicode string of size 1, a
                    // single character, while the release and build numbers are variable-length up
                    // to 50 characters.
                    return new global::Privobex.Data.GenericDbParameter[]
                    {
                        new global::Privobex.Data.GenericDbParameter("@Application_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Application_Id),
                        new global::Privobex.Data.GenericDbParameter("@Release_Number", global::System.Data.DbType.AnsiString, (int)50, global::System.Data.ParameterDirection.Input, Release_Number),
                        new global::Privobex.Data.GenericDbParameter("@Build_Number", global::System.Data.DbType.AnsiString, (int)50, global::System.Data.ParameterDirection.Input, Build_Number),
                        new global::Privobex.Data.GenericDbParameter("@Build_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Build_Id),
                        new global::Privobex.Data.GenericDbParameter("@Execution_Count", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Execution_Count),
                        new global::Privobex.Data.GenericDbParameter("@ExecutionStatus_Code", global::System.Data.DbType.AnsiStringFixedLength, (int)1, global::System.Data.ParameterDirection.Input, ExecutionStatus_Code),
                    };
                }
            }
        }
    }
}
