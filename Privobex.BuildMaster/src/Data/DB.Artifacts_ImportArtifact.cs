/*
 * Builds the five input parameters for an artifact-import command, in the same order as the
 * method's arguments. The method lives in the private ArgFactory nested in Context, so only
 * Context code can reach it. Nothing is sent to the database here; the array is returned for the
 * caller to attach and run.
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
                /// Every argument is nullable or a reference type, so a null is passed straight
                /// through as the parameter value and is not checked here.
                /// </summary>
                public static global::Privobex.Data.GenericDbParameter[] Artifacts_ImportArtifact(int? Build_Id, string Artifact_Name, global::System.DateTime? Created_Date, string Artifact_Path, int? Execution_Id)
                {
                    // The two text values are non-Unicode strings sized 50 and 250. A fresh array
                    // is built on each call, so callers never share one.
                    return new global::Privobex.Data.GenericDbParameter[]
                    {
                        new global::Privobex.Data.GenericDbParameter("@Build_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Build_Id),
                        new global::Privobex.Data.GenericDbParameter("@Artifact_Name", global::System.Data.DbType.AnsiString, (int)50, global::System.Data.ParameterDirection.Input, Artifact_Name),
                        new global::Privobex.Data.GenericDbParameter("@Created_Date", global::System.Data.DbType.DateTime, -1, global::System.Data.ParameterDirection.Input, Created_Date),
                        new global::Privobex.Data.GenericDbParameter("@Artifact_Path", global::System.Data.DbType.AnsiString, (int)250, global::System.Data.ParameterDirection.Input, Artifact_Path),
                        new global::Privobex.Data.GenericDbParameter("@Execution_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Execution_Id),
                    };
                }
            }
        }
    }
}
