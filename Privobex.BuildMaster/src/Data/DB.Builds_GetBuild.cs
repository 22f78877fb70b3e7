/*
 * Builds the three inputs that look up a build by application, release number and build number
 * rather than by build id.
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
                public static global::Privobex.Data.GenericDbParameter[] Builds_GetBuild(int? Application_Id, string Release_Number, string Build_Number)
                {
                    // No argument has a default, so all three must be passed, though any may be
                    // null.
                    return new global::Privobex.Data.GenericDbParameter[]
                    {
                        new global::Privobex.Data.GenericDbParameter("@Application_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Application_Id),
                        new global::Privobex.Data.GenericDbParameter("@Release_Number", global::System.Data.DbType.AnsiString, (int)50, global::System.Data.ParameterDirection.Input, Release_Number),
                        new global::Privobex.Data.GenericDbParameter("@Build_Number", global::System.Data.DbType.AnsiString, (int)50, global::System.Data.ParameterDirection.Input, Build_Number),
                    };
                }
            }
        }
    }
}
