/*
 * Builds the three input parameters for completing a promotion: its id, a status name and an
 * override reason text.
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
                /// The method neither trims nor checks its inputs, so a status name longer than 20
                /// characters or a reason longer than 100 reaches the parameter unchanged. The
                /// declared sizes below are the only limits stated here.
                /// </summary>
                public static global::Privobex.Data.GenericDbParameter[] Builds_CompletePromotion(int? Promotion_Id, string PromotionStatus_Name, string StatusOverriddenReason_Text)
                {
                    // Both strings are sent as non-Unicode AnsiString values, and the array order
                    // matches the argument order.
                    return new global::Privobex.Data.GenericDbParameter[]
                    {
                        new global::Privobex.Data.GenericDbParameter("@Promotion_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Promotion_Id),
                        new global::Privobex.Data.GenericDbParameter("@PromotionStatus_Name", global::System.Data.DbType.AnsiString, (int)20, global::System.Data.ParameterDirection.Input, PromotionStatus_Name),
                        new global::Privobex.Data.GenericDbParameter("@StatusOverriddenReason_Text", global::System.Data.DbType.AnsiString, (int)100, global::System.Data.ParameterDirection.Input, StatusOverriddenReason_Text),
                    };
                }
            }
        }
    }
}
