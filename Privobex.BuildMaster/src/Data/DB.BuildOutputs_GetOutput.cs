/*
 * Builds two integer input parameters that pick out one output record by execution id and
 * sequence.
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
                public static global::Privobex.Data.GenericDbParameter[] BuildOutputs_GetOutput(int? Execution_Id, int? Output_Sequence)
                {
                    // Both are Int32 inputs given size -1, the same as every integer parameter in
                    // these factories.
                    return new global::Privobex.Data.GenericDbParameter[]
                    {
                        new global::Privobex.Data.GenericDbParameter("@Execution_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Execution_Id),
                        new global::Privobex.Data.GenericDbParameter("@Output_Sequence", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Output_Sequence),
                    };
                }
            }
        }
    }
}
