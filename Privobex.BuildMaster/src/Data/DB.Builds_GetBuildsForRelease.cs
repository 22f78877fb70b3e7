/*
 * Builds three input parameters for listing builds by release id, with an optional status name and
 * count.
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
                /// This factory takes a release id instead of the application id and release number
                /// that Builds_GetBuilds uses. The status and count parameters keep that method's
                /// types and its 8-character status size.
                /// </summary>
                public static global::Privobex.Data.GenericDbParameter[] Builds_GetBuildsForRelease(int? Release_Id, string BuildStatus_Name = default, int? Build_Count = default)
                {
                    // The order is release id, then status, then count, and the two optional
                    // values are null when left out.
                    return new global::Privobex.Data.GenericDbParameter[]
                    {
                        new global::Privobex.Data.GenericDbParameter("@Release_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Release_Id),
                        new global::Privobex.Data.GenericDbParameter("@BuildStatus_Name", global::System.Data.DbType.AnsiString, (int)8, global::System.Data.ParameterDirection.Input, BuildStatus_Name),
                        new global::Privobex.Data.GenericDbParameter("@Build_Count", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Build_Count),
                    };
                }
            }
        }
    }
}
