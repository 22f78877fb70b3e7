/*
 * Builds the two integer inputs that identify one note on one build for deletion.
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
                /// Both values are required arguments, but nothing here stops a null, which is
                /// passed on as a null parameter value.
                /// </summary>
                public static global::Privobex.Data.GenericDbParameter[] Builds_DeleteBuildNote(int? Build_Id, int? BuildNote_Sequence)
                {
                    // The build id comes first and the note sequence second, the same order as the
                    // get-note and create-or-update-note factories.
                    return new global::Privobex.Data.GenericDbParameter[]
                    {
                        new global::Privobex.Data.GenericDbParameter("@Build_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Build_Id),
                        new global::Privobex.Data.GenericDbParameter("@BuildNote_Sequence", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, BuildNote_Sequence),
                    };
                }
            }
        }
    }
}
