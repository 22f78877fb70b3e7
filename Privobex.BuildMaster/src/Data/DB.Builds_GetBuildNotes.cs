/*
 * Builds two optional integer filters for listing notes by release, by build, or by neither.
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
                /// Both arguments default to null, so Builds_GetBuildNotes() still returns two
                /// parameters, each with a null value. A call such as
                /// Builds_GetBuildNotes(Build_Id: 9) sets only the second one.
                /// </summary>
                public static global::Privobex.Data.GenericDbParameter[] Builds_GetBuildNotes(int? Release_Id = default, int? Build_Id = default)
                {
                    return new global::Privobex.Data.GenericDbParameter[]
                    {
                        new global::Privobex.Data.GenericDbParameter("@Release_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Release_Id),
                        new global::Privobex.Data.GenericDbParameter("@Build_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Build_Id),
                    };
                }
            }
        }
    }
}
