/*
 * Builds five input parameters for finding builds by application and Git repository, optionally
 * narrowed by branch, commit hash and a maximum count.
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
                /// GitCommit_Hash is raw bytes, not a text string. It defaults to null, as do the
                /// branch name and the count, so Builds_GetBuildsWithGitInfo(1, "repo") still
                /// yields five parameters.
                /// </summary>
                public static global::Privobex.Data.GenericDbParameter[] Builds_GetBuildsWithGitInfo(int? Application_Id, string GitRepository_Name, string GitBranch_Name = default, byte[] GitCommit_Hash = default, int? Max_Count = default)
                {
                    // The hash parameter is Binary with size 20, so a 20-byte array matches it
                    // exactly. Branch names may run to 255 non-Unicode characters and repository
                    // names to 50.
                    return new global::Privobex.Data.GenericDbParameter[]
                    {
                        new global::Privobex.Data.GenericDbParameter("@Application_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Application_Id),
                        new global::Privobex.Data.GenericDbParameter("@GitRepository_Name", global::System.Data.DbType.AnsiString, (int)50, global::System.Data.ParameterDirection.Input, GitRepository_Name),
                        new global::Privobex.Data.GenericDbParameter("@GitBranch_Name", global::System.Data.DbType.AnsiString, (int)255, global::System.Data.ParameterDirection.Input, GitBranch_Name),
                        new global::Privobex.Data.GenericDbParameter("@GitCommit_Hash", global::System.Data.DbType.Binary, (int)20, global::System.Data.ParameterDirection.Input, GitCommit_Hash),
                        new global::Privobex.Data.GenericDbParameter("@Max_Count", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Max_Count),
                    };
                }
            }
        }
    }
}
