/*
 * Wraps one execution id as the sole input parameter.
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
                /// The parameter shape matches Builds_GetBuildCompletionExecution exactly, but each
                /// method builds its own array, so a change to one does not carry over to the
                /// other.
                /// </summary>
                public static global::Privobex.Data.GenericDbParameter[] Builds_GetBuildExecution(int? Execution_Id)
                {
                    return new global::Privobex.Data.GenericDbParameter[]
                    {
                        new global::Privobex.Data.GenericDbParameter("@Execution_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Execution_Id),
                    };
                }
            }
        }
    }
}
