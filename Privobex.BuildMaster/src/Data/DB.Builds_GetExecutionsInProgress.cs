/*
 * Wraps an optional application id as the single input parameter for listing executions in
 * progress.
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
                public static global::Privobex.Data.GenericDbParameter[] Builds_GetExecutionsInProgress(int? Application_Id = default)
                {
                    return new global::Privobex.Data.GenericDbParameter[]
                    {
                        new global::Privobex.Data.GenericDbParameter("@Application_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Application_Id),
                    };
                }
            }
        }
    }
}
