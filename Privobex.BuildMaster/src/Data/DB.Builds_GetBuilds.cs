/*
 * Builds four input parameters for listing an application's builds, optionally narrowed by release
 * number, status name and a count.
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
                public static global::Privobex.Data.GenericDbParameter[] Builds_GetBuilds(int? Application_Id, string Release_Number = default, string BuildStatus_Name = default, int? Build_Count = default)
                {
                    // @BuildStatus_Name is capped at 8 non-Unicode characters, much shorter than
                    // the 50 allowed for @Release_Number. A longer status name exceeds the
                    // declared size, and nothing here checks it.
                    return new global::Privobex.Data.GenericDbParameter[]
                    {
                        new global::Privobex.Data.GenericDbParameter("@Application_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Application_Id),
                        new global::Privobex.Data.GenericDbParameter("@Release_Number", global::System.Data.DbType.AnsiString, (int)50, global::System.Data.ParameterDirection.Input, Release_Number),
                        new global::Privobex.Data.GenericDbParameter("@BuildStatus_Name", global::System.Data.DbType.AnsiString, (int)8, global::System.Data.ParameterDirection.Input, BuildStatus_Name),
                        new global::Privobex.Data.GenericDbParameter("@Build_Count", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Build_Count),
                    };
                }
            }
        }
    }
}
