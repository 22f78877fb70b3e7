/*
 * Builds two input parameters for rejecting a build, with optional notes.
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
                public static global::Privobex.Data.GenericDbParameter[] Builds_RejectBuild(int? Build_Id, string Rejection_Notes = default)
                {
                    // The notes use DbType.String, a Unicode type, whereas Builds_ImportBuild
                    // sends @Rejection_Notes as non-Unicode AnsiString; both are sized 255.
                    return new global::Privobex.Data.GenericDbParameter[]
                    {
                        new global::Privobex.Data.GenericDbParameter("@Build_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Build_Id),
                        new global::Privobex.Data.GenericDbParameter("@Rejection_Notes", global::System.Data.DbType.String, (int)255, global::System.Data.ParameterDirection.Input, Rejection_Notes),
                    };
                }
            }
        }
    }
}
