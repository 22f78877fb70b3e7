/*
 * Builds the parameters for adding or changing a note on a build.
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
                /// BuildNote_Sequence defaults to null, so a call like
                /// Builds_CreateOrUpdateBuildNote(5, "text") sends a null sequence. Because that
                /// parameter is InputOutput, it can come back holding a value after execution.
                /// </summary>
                public static global::Privobex.Data.GenericDbParameter[] Builds_CreateOrUpdateBuildNote(int? Build_Id, string Notes_Text, int? BuildNote_Sequence = default)
                {
                    // @Notes_Text is the one string here sized -1 instead of a character count
                    // such as 50.
                    return new global::Privobex.Data.GenericDbParameter[]
                    {
                        new global::Privobex.Data.GenericDbParameter("@Build_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Build_Id),
                        new global::Privobex.Data.GenericDbParameter("@Notes_Text", global::System.Data.DbType.AnsiString, (int)-1, global::System.Data.ParameterDirection.Input, Notes_Text),
                        new global::Privobex.Data.GenericDbParameter("@BuildNote_Sequence", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.InputOutput, BuildNote_Sequence),
                    };
                }
            }
        }
    }
}
