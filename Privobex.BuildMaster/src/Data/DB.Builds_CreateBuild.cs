/*
 * Builds the seven parameters for creating a build, mixing scalar inputs, a collection, an XML
 * document and one in-and-out id. The last parameter, @Build_Id, is InputOutput, so after the
 * command runs it is the slot a caller reads a value back from. Every other entry is a plain
 * input.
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
                /// Variables_Table is typed only as a non-generic IEnumerable, so any sequence
                /// compiles, and the shape of its elements is not checked here. Build_Id has no
                /// default, so callers pass null explicitly when they have no value to send in.
                /// </summary>
                public static global::Privobex.Data.GenericDbParameter[] Builds_CreateBuild(int? Application_Id, int? Release_Id, string Build_Number, global::System.Collections.IEnumerable Variables_Table, string Pipeline_Name, string BuildConfiguration_Xml, int? Build_Id)
                {
                    // @Variables_Table is the only entry built with the two-argument constructor.
                    // Its type, size and direction therefore come from GenericDbParameter rather
                    // than from this list, unlike every other entry.
                    return new global::Privobex.Data.GenericDbParameter[]
                    {
                        new global::Privobex.Data.GenericDbParameter("@Application_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Application_Id),
                        new global::Privobex.Data.GenericDbParameter("@Release_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Release_Id),
                        new global::Privobex.Data.GenericDbParameter("@Build_Number", global::System.Data.DbType.AnsiString, (int)50, global::System.Data.ParameterDirection.Input, Build_Number),
                        new global::Privobex.Data.GenericDbParameter("@Variables_Table", Variables_Table),
                        new global::Privobex.Data.GenericDbParameter("@Pipeline_Name", global::System.Data.DbType.AnsiString, (int)100, global::System.Data.ParameterDirection.Input, Pipeline_Name),
                        new global::Privobex.Data.GenericDbParameter("@BuildConfiguration_Xml", global::System.Data.DbType.Xml, -1, global::System.Data.ParameterDirection.Input, BuildConfiguration_Xml),
                        new global::Privobex.Data.GenericDbParameter("@Build_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.InputOutput, Build_Id),
                    };
                }
            }
        }
    }
}
