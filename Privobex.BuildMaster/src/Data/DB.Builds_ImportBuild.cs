/*
 * Builds fourteen parameters for importing a build together with its recorded details. These are
 * the ids, number and status, rejection notes, the created, modified and rejected user names and
 * dates, a sequence number and a furthest stage name. Only the final @Build_Id is InputOutput; the
 * other thirteen are plain inputs. The dates are passed exactly as supplied, nulls included.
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
                /// Release_Id comes before Application_Id here, the reverse of Builds_CreateBuild.
                /// Because the array order follows the argument order, swapping the two at a call
                /// site silently swaps their values. Build_Id is the only argument with a default,
                /// so callers can omit it and read a value back from the returned parameter after
                /// execution.
                /// </summary>
                public static global::Privobex.Data.GenericDbParameter[] Builds_ImportBuild(int? Release_Id, int? Application_Id, string Build_Number, string BuildStatus_Name, string Rejection_Notes, string CreatedBy_User_Name, global::System.DateTime? CreatedOn_Date, string ModifiedBy_User_Name, global::System.DateTime? ModifiedOn_Date, string RejectedBy_User_Name, global::System.DateTime? Rejected_Date, int? Build_Sequence, string Furthest_PipelineStage_Name, int? Build_Id = default)
                {
                    // User names and rejection notes are each sized 255, while the build number is
                    // 50, the status name 8 and the stage name 50, all as non-Unicode text. The
                    // three dates are DateTime inputs and any of them may be null.
                    return new global::Privobex.Data.GenericDbParameter[]
                    {
                        new global::Privobex.Data.GenericDbParameter("@Release_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Release_Id),
                        new global::Privobex.Data.GenericDbParameter("@Application_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Application_Id),
                        new global::Privobex.Data.GenericDbParameter("@Build_Number", global::System.Data.DbType.AnsiString, (int)50, global::System.Data.ParameterDirection.Input, Build_Number),
                        new global::Privobex.Data.GenericDbParameter("@BuildStatus_Name", global::System.Data.DbType.AnsiString, (int)8, global::System.Data.ParameterDirection.Input, BuildStatus_Name),
                        new global::Privobex.Data.GenericDbParameter("@Rejection_Notes", global::System.Data.DbType.AnsiString, (int)255, global::System.Data.ParameterDirection.Input, Rejection_Notes),
                        new global::Privobex.Data.GenericDbParameter("@CreatedBy_User_Name", global::System.Data.DbType.AnsiString, (int)255, global::System.Data.ParameterDirection.Input, CreatedBy_User_Name),
                        new global::Privobex.Data.GenericDbParameter("@CreatedOn_Date", global::System.Data.DbType.DateTime, -1, global::System.Data.ParameterDirection.Input, CreatedOn_Date),
                        new global::Privobex.Data.GenericDbParameter("@ModifiedBy_User_Name", global::System.Data.DbType.AnsiString, (int)255, global::System.Data.ParameterDirection.Input, ModifiedBy_User_Name),
                        new global::Privobex.Data.GenericDbParameter("@ModifiedOn_Date", global::System.Data.DbType.DateTime, -1, global::System.Data.ParameterDirection.Input, ModifiedOn_Date),
                        new global::Privobex.Data.GenericDbParameter("@RejectedBy_User_Name", global::System.Data.DbType.AnsiString, (int)255, global::System.Data.ParameterDirection.Input, RejectedBy_User_Name),
                        new global::Privobex.Data.GenericDbParameter("@Rejected_Date", global::System.Data.DbType.DateTime, -1, global::System.Data.ParameterDirection.Input, Rejected_Date),
                        new global::Privobex.Data.GenericDbParameter("@Build_Sequence", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Build_Sequence),
                        new global::Privobex.Data.GenericDbParameter("@Furthest_PipelineStage_Name", global::System.Data.DbType.AnsiString, (int)50, global::System.Data.ParameterDirection.Input, Furthest_PipelineStage_Name),
                        new global::Privobex.Data.GenericDbParameter("@Build_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.InputOutput, Build_Id),
                    };
                }
            }
        }
    }
}
