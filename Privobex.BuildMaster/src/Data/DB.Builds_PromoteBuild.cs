/*
 * Builds six parameters for promoting a build to a named pipeline stage, with comments, two
 * YNIndicator values and an InputOutput @Promotion_Id.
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
                /// Both indicators are nullable YNIndicator values. SetFurthestStage_Indicator and
                /// Promotion_Id default to null, so a four-argument call still yields six
                /// parameters.
                /// </summary>
                public static global::Privobex.Data.GenericDbParameter[] Builds_PromoteBuild(int? Build_Id, string Comments_Text, global::Privobex.Data.YNIndicator? ForcePromotion_Indicator, string PromoteTo_PipelineStage_Name, global::Privobex.Data.YNIndicator? SetFurthestStage_Indicator = default, int? Promotion_Id = default)
                {
                    // Both indicators are sent as AnsiStringFixedLength with size -1, and the
                    // value is the YNIndicator itself; how it becomes text is left to
                    // GenericDbParameter. The stage name allows 50 characters and the comments
                    // 255.
                    return new global::Privobex.Data.GenericDbParameter[]
                    {
                        new global::Privobex.Data.GenericDbParameter("@Build_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Build_Id),
                        new global::Privobex.Data.GenericDbParameter("@Comments_Text", global::System.Data.DbType.AnsiString, (int)255, global::System.Data.ParameterDirection.Input, Comments_Text),
                        new global::Privobex.Data.GenericDbParameter("@ForcePromotion_Indicator", global::System.Data.DbType.AnsiStringFixedLength, (int)-1, global::System.Data.ParameterDirection.Input, ForcePromotion_Indicator),
                        new global::Privobex.Data.GenericDbParameter("@PromoteTo_PipelineStage_Name", global::System.Data.DbType.AnsiString, (int)50, global::System.Data.ParameterDirection.Input, PromoteTo_PipelineStage_Name),
                        new global::Privobex.Data.GenericDbParameter("@SetFurthestStage_Indicator", global::System.Data.DbType.AnsiStringFixedLength, (int)-1, global::System.Data.ParameterDirection.Input, SetFurthestStage_Indicator),
                        new global::Privobex.Data.GenericDbParameter("@Promotion_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.InputOutput, Promotion_Id),
                    };
                }
            }
        }
    }
}
