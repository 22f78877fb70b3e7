/*
 * Wraps a single date-time as an in-and-out parameter.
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
                /// Unlike the alerts factory, Current_Date has no default, so callers must pass a
                /// value or an explicit null. Because the direction is InputOutput, the parameter
                /// can be read back after execution, so the caller should keep the returned array
                /// rather than rebuild it.
                /// </summary>
                public static global::Privobex.Data.GenericDbParameter[] BuildMaster_GetCurrentDateTime(global::System.DateTime? Current_Date)
                {
                    return new global::Privobex.Data.GenericDbParameter[]
                    {
                        new global::Privobex.Data.GenericDbParameter("@Current_Date", global::System.Data.DbType.DateTime, -1, global::System.Data.ParameterDirection.InputOutput, Current_Date),
                    };
                }
            }
        }
    }
}
