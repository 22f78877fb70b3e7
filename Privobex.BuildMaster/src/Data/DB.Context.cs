/*
 * Converts typed C# arguments into arrays of GenericDbParameter for the stored procedures of the
 * nested Context class, and does no database work itself. Each method shares its name with the
 * stored procedure its summary names. It maps its arguments, in declaration order, to parameters
 * named with an '@' prefix, with a DbType, a size and a direction. Each value is boxed to object,
 * so a null nullable becomes a null reference. ArgFactory is private to Context, so only Context
 * code can call these builders, and no method reads or writes shared state. Methods with arguments
 * return a new array on every call, while the two parameterless ones return the shared Array.Empty
 * instance.
 */
using System;
using System.Data;
using Privobex.Data;

namespace Privobex.BuildMaster.Data
{
    public static partial class DB
    {
        public sealed partial class Context : BuildMasterDatabaseContext
        {
            /// <summary>
            /// Contains methods that generate GenericDbParameter objects for this context's strored procedures.
            /// </summary>
            private static partial class ArgFactory
            {

                /// <summary>
                /// Notifications_GetNotifications stored procedure
                /// </summary>
                public static GenericDbParameter[] Notifications_GetNotifications(int? Row_Count, YNIndicator? IncludeUnread_Indicator)
                {
                    // Returns two Input parameters. Tracing Notifications_GetNotifications(10,
                    // null): the array holds @Row_Count with a boxed int 10 and
                    // @IncludeUnread_Indicator with a null reference, because boxing a null
                    // YNIndicator? gives null. The indicator is typed AnsiStringFixedLength with
                    // size -1, and turning the enum value into a character is left to
                    // GenericDbParameter.
                    return new[]
                    {
                         new GenericDbParameter("@Row_Count", DbType.Int32, -1, ParameterDirection.Input, (object)Row_Count),
                         new GenericDbParameter("@IncludeUnread_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, (object)IncludeUnread_Indicator),
                     };
                }
                /// <summary>
                /// Notifications_PurgeOldNotifications stored procedure
                /// </summary>
                public static GenericDbParameter[] Notifications_PurgeOldNotifications(int? Max_Count)
                {
                    // Builds a single Input parameter. Max_Count has no default, so callers must
                    // pass it explicitly, though null is accepted and boxes to a null value.
                    return new[]
                    {
                         new GenericDbParameter("@Max_Count", DbType.Int32, -1, ParameterDirection.Input, (object)Max_Count),
                     };
                }
                /// <summary>
                /// Notifications_SetReadIndicator stored procedure
                /// </summary>
                public static GenericDbParameter[] Notifications_SetReadIndicator(int? Notification_Id, YNIndicator? Read_Indicator)
                {
                    // Pairs the notification id with the indicator to store. Both arguments are
                    // required but nullable, so a null for either gives a null parameter value
                    // rather than an exception here.
                    return new[]
                    {
                         new GenericDbParameter("@Notification_Id", DbType.Int32, -1, ParameterDirection.Input, (object)Notification_Id),
                         new GenericDbParameter("@Read_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, (object)Read_Indicator),
                     };
                }
                /// <summary>
                /// Packages_CreatePackage stored procedure
                /// </summary>
                public static GenericDbParameter[] Packages_CreatePackage(string Package_Name, string PackageSource_Name, string Version_Text, int? Build_Id = null, int? AddedToBuildIn_Execution_Id = null, byte[] InitialMetadata_SHA1_Bytes = null, string PackageType_Code = null, int? Package_Id = null)
                {
                    // Builds eight parameters, of which the last five are optional and default to
                    // null. Package_Name and Version_Text are Unicode (DbType.String) at 255 and
                    // 50, PackageSource_Name is ANSI at 50, and PackageType_Code is one fixed ANSI
                    // character. InitialMetadata_SHA1_Bytes is sized 20, the byte length of a
                    // SHA-1 hash. @Package_Id is the only InputOutput slot, so the procedure can
                    // hand a value back through it; if omitted, it goes in as null.
                    return new[]
                    {
                         new GenericDbParameter("@Package_Name", DbType.String, 255, ParameterDirection.Input, (object)Package_Name),
                         new GenericDbParameter("@PackageSource_Name", DbType.AnsiString, 50, ParameterDirection.Input, (object)PackageSource_Name),
                         new GenericDbParameter("@Version_Text", DbType.String, 50, ParameterDirection.Input, (object)Version_Text),
                         new GenericDbParameter("@Build_Id", DbType.Int32, -1, ParameterDirection.Input, (object)Build_Id),
                         new GenericDbParameter("@AddedToBuildIn_Execution_Id", DbType.Int32, -1, ParameterDirection.Input, (object)AddedToBuildIn_Execution_Id),
                         new GenericDbParameter("@InitialMetadata_SHA1_Bytes", DbType.Binary, 20, ParameterDirection.Input, (object)InitialMetadata_SHA1_Bytes),
                         new GenericDbParameter("@PackageType_Code", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, (object)PackageType_Code),
                         new GenericDbParameter("@Package_Id", DbType.Int32, -1, ParameterDirection.InputOutput, (object)Package_Id),
                     };
                }
                /// <summary>
                /// Packages_DeletePackage stored procedure
                /// </summary>
                public static GenericDbParameter[] Packages_DeletePackage(int? Package_Id)
                {
                    // Builds an array identical in shape to the one from Packages_GetPackage.
                    // Whether it deletes or reads depends only on which procedure the caller runs
                    // it with.
                    return new[]
                    {
                         new GenericDbParameter("@Package_Id", DbType.Int32, -1, ParameterDirection.Input, (object)Package_Id),
                     };
                }
                /// <summary>
                /// Packages_GetPackage stored procedure
                /// </summary>
                public static GenericDbParameter[] Packages_GetPackage(int? Package_Id)
                {
                    // Carries one lookup key. Here @Package_Id is Input only, unlike the
                    // InputOutput @Package_Id built by Packages_CreatePackage.
                    return new[]
                    {
                         new GenericDbParameter("@Package_Id", DbType.Int32, -1, ParameterDirection.Input, (object)Package_Id),
                     };
                }
                /// <summary>
                /// Packages_GetPackages stored procedure
                /// </summary>
                public static GenericDbParameter[] Packages_GetPackages(int? Build_Id, string Package_Name = null, string PackageSource_Name = null)
                {
                    // Build_Id is required but nullable, while the two name filters default to
                    // null. An omitted filter is still sent as a parameter with a null value, so
                    // the array always has three entries. Package_Name is Unicode at 255 and
                    // PackageSource_Name is ANSI at 50, the same as in Packages_CreatePackage.
                    return new[]
                    {
                         new GenericDbParameter("@Build_Id", DbType.Int32, -1, ParameterDirection.Input, (object)Build_Id),
                         new GenericDbParameter("@Package_Name", DbType.String, 255, ParameterDirection.Input, (object)Package_Name),
                         new GenericDbParameter("@PackageSource_Name", DbType.AnsiString, 50, ParameterDirection.Input, (object)PackageSource_Name),
                     };
                }
                /// <summary>
                /// Packages_SetActive stored procedure
                /// </summary>
                public static GenericDbParameter[] Packages_SetActive(int? Package_Id, YNIndicator? Active_Indicator)
                {
                    // Has the same id-plus-indicator shape as Notifications_SetReadIndicator.
                    // @Active_Indicator is fixed-length ANSI with size -1, and a null YNIndicator?
                    // becomes a null value.
                    return new[]
                    {
                         new GenericDbParameter("@Package_Id", DbType.Int32, -1, ParameterDirection.Input, (object)Package_Id),
                         new GenericDbParameter("@Active_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, (object)Active_Indicator),
                     };
                }
                /// <summary>
                /// Pipelines_GetPipelinesUsedByApplications stored procedure
                /// </summary>
                public static GenericDbParameter[] Pipelines_GetPipelinesUsedByApplications()
                {
                    // Takes no arguments, so it returns Array.Empty instead of allocating. Every
                    // call gets the same shared zero-length instance, which cannot hold elements.
                    return Array.Empty<GenericDbParameter>();
                }
                /// <summary>
                /// Pipelines_RenamePipeline stored procedure
                /// </summary>
                public static GenericDbParameter[] Pipelines_RenamePipeline(string Old_Pipeline_Name, string New_Pipeline_Name, int? LimitTo_Application_Id, YNIndicator? Include_Active, YNIndicator? Include_Inactive)
                {
                    // Builds five parameters, none of them optional. Both pipeline names are ANSI
                    // at 255, and @Include_Active and @Include_Inactive are two separate
                    // indicators passed independently. LimitTo_Application_Id is nullable, and
                    // passing null sends a null value; what the procedure does with it is not
                    // decided here.
                    return new[]
                    {
                         new GenericDbParameter("@Old_Pipeline_Name", DbType.AnsiString, 255, ParameterDirection.Input, (object)Old_Pipeline_Name),
                         new GenericDbParameter("@New_Pipeline_Name", DbType.AnsiString, 255, ParameterDirection.Input, (object)New_Pipeline_Name),
                         new GenericDbParameter("@LimitTo_Application_Id", DbType.Int32, -1, ParameterDirection.Input, (object)LimitTo_Application_Id),
                         new GenericDbParameter("@Include_Active", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, (object)Include_Active),
                         new GenericDbParameter("@Include_Inactive", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, (object)Include_Inactive),
                     };
                }
                /// <summary>
                /// Promotions_AddApproval stored procedure
                /// </summary>
                public static GenericDbParameter[] Promotions_AddApproval(int? Build_Id, string PipelineStage_Name, int? Requirement_Id, string RequirementType_Code, string User_Name, string Requirement_Description, string Comments_Text = null, int? Approval_Id = null)
                {
                    // Builds eight parameters; the first six are required, while Comments_Text and
                    // Approval_Id default to null. RequirementType_Code is fixed ANSI of length 2,
                    // Requirement_Description and Comments_Text are Unicode at 1000, and the stage
                    // and user names are ANSI at 50 and 255. @Approval_Id is InputOutput, so the
                    // procedure can write a value back; left at its default, it is sent as null.
                    return new[]
                    {
                         new GenericDbParameter("@Build_Id", DbType.Int32, -1, ParameterDirection.Input, (object)Build_Id),
                         new GenericDbParameter("@PipelineStage_Name", DbType.AnsiString, 50, ParameterDirection.Input, (object)PipelineStage_Name),
                         new GenericDbParameter("@Requirement_Id", DbType.Int32, -1, ParameterDirection.Input, (object)Requirement_Id),
                         new GenericDbParameter("@RequirementType_Code", DbType.AnsiStringFixedLength, 2, ParameterDirection.Input, (object)RequirementType_Code),
                         new GenericDbParameter("@User_Name", DbType.AnsiString, 255, ParameterDirection.Input, (object)User_Name),
                         new GenericDbParameter("@Requirement_Description", DbType.String, 1000, ParameterDirection.Input, (object)Requirement_Description),
                         new GenericDbParameter("@Comments_Text", DbType.String, 1000, ParameterDirection.Input, (object)Comments_Text),
                         new GenericDbParameter("@Approval_Id", DbType.Int32, -1, ParameterDirection.InputOutput, (object)Approval_Id),
                     };
                }
                /// <summary>
                /// Promotions_DeleteApproval stored procedure
                /// </summary>
                public static GenericDbParameter[] Promotions_DeleteApproval(int? Approval_Id)
                {
                    // Carries one Input id. Unlike in Promotions_AddApproval, @Approval_Id here is
                    // Input only.
                    return new[]
                    {
                         new GenericDbParameter("@Approval_Id", DbType.Int32, -1, ParameterDirection.Input, (object)Approval_Id),
                     };
                }
                /// <summary>
                /// Promotions_GetApprovalsReceived stored procedure
                /// </summary>
                public static GenericDbParameter[] Promotions_GetApprovalsReceived(int? Build_Id, string PipelineStage_Name, int? Approval_Id = null)
                {
                    // Build_Id and PipelineStage_Name are required. Approval_Id defaults to null
                    // and, unlike in Promotions_AddApproval, is Input only, so a null simply sends
                    // a null value.
                    return new[]
                    {
                         new GenericDbParameter("@Build_Id", DbType.Int32, -1, ParameterDirection.Input, (object)Build_Id),
                         new GenericDbParameter("@PipelineStage_Name", DbType.AnsiString, 50, ParameterDirection.Input, (object)PipelineStage_Name),
                         new GenericDbParameter("@Approval_Id", DbType.Int32, -1, ParameterDirection.Input, (object)Approval_Id),
                     };
                }
                /// <summary>
                /// Promotions_GetScheduled stored procedure
                /// </summary>
                public static GenericDbParameter[] Promotions_GetScheduled(int? Application_Id = null, string Release_Number = null, string Build_Number = null, string PipelineStage_Name = null, DateTime? Before_Date = null)
                {
                    // All five arguments are optional, so a call with none yields five parameters
                    // whose values are all null. Release_Number, Build_Number and
                    // PipelineStage_Name are ANSI at 50, and Before_Date is DateTime with size -1.
                    // For example, Promotions_GetScheduled(Before_Date: someDate) boxes only the
                    // date and leaves the other four values null.
                    return new[]
                    {
                         new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, (object)Application_Id),
                         new GenericDbParameter("@Release_Number", DbType.AnsiString, 50, ParameterDirection.Input, (object)Release_Number),
                         new GenericDbParameter("@Build_Number", DbType.AnsiString, 50, ParameterDirection.Input, (object)Build_Number),
                         new GenericDbParameter("@PipelineStage_Name", DbType.AnsiString, 50, ParameterDirection.Input, (object)PipelineStage_Name),
                         new GenericDbParameter("@Before_Date", DbType.DateTime, -1, ParameterDirection.Input, (object)Before_Date),
                     };
                }
                /// <summary>
                /// Promotions_GetScheduledForBuild stored procedure
                /// </summary>
                public static GenericDbParameter[] Promotions_GetScheduledForBuild(int? Build_Id, string PipelineStage_Name = null, DateTime? Before_Date = null)
                {
                    // Scopes the same query to one build. Build_Id replaces the application,
                    // release and build-number arguments of Promotions_GetScheduled, while
                    // PipelineStage_Name and Before_Date keep the same types and sizes and default
                    // to null.
                    return new[]
                    {
                         new GenericDbParameter("@Build_Id", DbType.Int32, -1, ParameterDirection.Input, (object)Build_Id),
                         new GenericDbParameter("@PipelineStage_Name", DbType.AnsiString, 50, ParameterDirection.Input, (object)PipelineStage_Name),
                         new GenericDbParameter("@Before_Date", DbType.DateTime, -1, ParameterDirection.Input, (object)Before_Date),
                     };
                }
                /// <summary>
                /// Promotions_ImportPromotion stored procedure
                /// </summary>
                public static GenericDbParameter[] Promotions_ImportPromotion(int? Build_Id, DateTime? Promoted_Date, string PromotedBy_Name, string Comments_Text, string PromotionStatus_Name, string StatusOverriddenBy_User_Name, string StatusOverriddenReason_Text, DateTime? StatusOverridden_Date, YNIndicator? Forced_Indicator, string PipelineStage_Name, int? Promotion_Id = null)
                {
                    // Builds eleven parameters; ten are required and Promotion_Id is optional. Two
                    // nullable DateTime values are passed, Promoted_Date and
                    // StatusOverridden_Date. All text here is ANSI: the user names and
                    // Comments_Text at 255, PromotionStatus_Name at 20,
                    // StatusOverriddenReason_Text at 100 and PipelineStage_Name at 50.
                    // @Forced_Indicator follows the usual YNIndicator mapping, and @Promotion_Id
                    // is InputOutput, so a value can come back through it.
                    return new[]
                    {
                         new GenericDbParameter("@Build_Id", DbType.Int32, -1, ParameterDirection.Input, (object)Build_Id),
                         new GenericDbParameter("@Promoted_Date", DbType.DateTime, -1, ParameterDirection.Input, (object)Promoted_Date),
                         new GenericDbParameter("@PromotedBy_Name", DbType.AnsiString, 255, ParameterDirection.Input, (object)PromotedBy_Name),
                         new GenericDbParameter("@Comments_Text", DbType.AnsiString, 255, ParameterDirection.Input, (object)Comments_Text),
                         new GenericDbParameter("@PromotionStatus_Name", DbType.AnsiString, 20, ParameterDirection.Input, (object)PromotionStatus_Name),
                         new GenericDbParameter("@StatusOverriddenBy_User_Name", DbType.AnsiString, 255, ParameterDirection.Input, (object)StatusOverriddenBy_User_Name),
                         new GenericDbParameter("@StatusOverriddenReason_Text", DbType.AnsiString, 100, ParameterDirection.Input, (object)StatusOverriddenReason_Text),
                         new GenericDbParameter("@StatusOverridden_Date", DbType.DateTime, -1, ParameterDirection.Input, (object)StatusOverridden_Date),
                         new GenericDbParameter("@Forced_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, (object)Forced_Indicator),
                         new GenericDbParameter("@PipelineStage_Name", DbType.AnsiString, 50, ParameterDirection.Input, (object)PipelineStage_Name),
                         new GenericDbParameter("@Promotion_Id", DbType.Int32, -1, ParameterDirection.InputOutput, (object)Promotion_Id),
                     };
                }
                /// <summary>
                /// Promotions_SchedulePromotion stored procedure
                /// </summary>
                public static GenericDbParameter[] Promotions_SchedulePromotion(int? Build_Id, string PipelineStage_Name, DateTime? PromoteOn_Date, string Comments_Text = null, string Variables_Xml = null)
                {
                    // PromoteOn_Date is required but nullable. Comments_Text is ANSI at 255, and
                    // Variables_Xml is passed as a plain string typed DbType.Xml with size -1.
                    // Both trailing arguments default to null, so an omitted comment or variable
                    // set is sent as a null value rather than dropped from the array.
                    return new[]
                    {
                         new GenericDbParameter("@Build_Id", DbType.Int32, -1, ParameterDirection.Input, (object)Build_Id),
                         new GenericDbParameter("@PipelineStage_Name", DbType.AnsiString, 50, ParameterDirection.Input, (object)PipelineStage_Name),
                         new GenericDbParameter("@PromoteOn_Date", DbType.DateTime, -1, ParameterDirection.Input, (object)PromoteOn_Date),
                         new GenericDbParameter("@Comments_Text", DbType.AnsiString, 255, ParameterDirection.Input, (object)Comments_Text),
                         new GenericDbParameter("@Variables_Xml", DbType.Xml, -1, ParameterDirection.Input, (object)Variables_Xml),
                     };
                }
                /// <summary>
                /// Promotions_SetAutomaticRequirementStatus stored procedure
                /// </summary>
                public static GenericDbParameter[] Promotions_SetAutomaticRequirementStatus(int? Requirement_Id, int? Application_Id, string Release_Number, string Build_Number, string PipelineStage_Name, YNIndicator? Applicable_Indicator, YNIndicator? Met_Indicator, string Requirement_Description)
                {
                    // Takes eight required arguments with no defaults. The build is identified by
                    // Application_Id, Release_Number and Build_Number as separate values rather
                    // than by a Build_Id. The two indicators, @Applicable_Indicator and
                    // @Met_Indicator, are independent, and each boxes to null when its
                    // YNIndicator? is null. Requirement_Description is Unicode at 1000, matching
                    // Promotions_AddApproval.
                    return new[]
                    {
                         new GenericDbParameter("@Requirement_Id", DbType.Int32, -1, ParameterDirection.Input, (object)Requirement_Id),
                         new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, (object)Application_Id),
                         new GenericDbParameter("@Release_Number", DbType.AnsiString, 50, ParameterDirection.Input, (object)Release_Number),
                         new GenericDbParameter("@Build_Number", DbType.AnsiString, 50, ParameterDirection.Input, (object)Build_Number),
                         new GenericDbParameter("@PipelineStage_Name", DbType.AnsiString, 50, ParameterDirection.Input, (object)PipelineStage_Name),
                         new GenericDbParameter("@Applicable_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, (object)Applicable_Indicator),
                         new GenericDbParameter("@Met_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, (object)Met_Indicator),
                         new GenericDbParameter("@Requirement_Description", DbType.String, 1000, ParameterDirection.Input, (object)Requirement_Description),
                     };
                }
                /// <summary>
                /// Rafts_CreateOrUpdateRaft stored procedure
                /// </summary>
                public static GenericDbParameter[] Rafts_CreateOrUpdateRaft(string Raft_Name, int? Environment_Id, string Raft_Configuration, int? Raft_Id = null)
                {
                    // Raft_Configuration is passed as a string typed DbType.Xml with size -1.
                    // @Raft_Id is InputOutput and defaults to null, so the same slot carries a
                    // given id in and lets the procedure return a value.
                    return new[]
                    {
                         new GenericDbParameter("@Raft_Name", DbType.AnsiString, 50, ParameterDirection.Input, (object)Raft_Name),
                         new GenericDbParameter("@Environment_Id", DbType.Int32, -1, ParameterDirection.Input, (object)Environment_Id),
                         new GenericDbParameter("@Raft_Configuration", DbType.Xml, -1, ParameterDirection.Input, (object)Raft_Configuration),
                         new GenericDbParameter("@Raft_Id", DbType.Int32, -1, ParameterDirection.InputOutput, (object)Raft_Id),
                     };
                }
                /// <summary>
                /// Rafts_CreateOrUpdateRaftItem stored procedure
                /// </summary>
                public static GenericDbParameter[] Rafts_CreateOrUpdateRaftItem(int? Raft_Id, int? RaftItemType_Code, string RaftItem_Name, DateTimeOffset? ModifiedOn_Date, string ModifiedBy_User_Name, VarBinaryInput Content_Bytes, int? Application_Id, int? RaftItem_Id = null)
                {
                    // Seven of the eight arguments are required; RaftItem_Id defaults to null and
                    // is InputOutput. RaftItemType_Code is passed as Int32, not as a fixed-length
                    // code. ModifiedOn_Date is the only DateTimeOffset in this class, so its
                    // offset is sent along with it. Content_Bytes is the one value not boxed as
                    // given: it is first converted by VarBinaryInput.ToSqlValue, and that result
                    // becomes the @Content_Bytes value, with DbType.Binary and size -1.
                    return new[]
                    {
                         new GenericDbParameter("@Raft_Id", DbType.Int32, -1, ParameterDirection.Input, (object)Raft_Id),
                         new GenericDbParameter("@RaftItemType_Code", DbType.Int32, -1, ParameterDirection.Input, (object)RaftItemType_Code),
                         new GenericDbParameter("@RaftItem_Name", DbType.AnsiString, 255, ParameterDirection.Input, (object)RaftItem_Name),
                         new GenericDbParameter("@ModifiedOn_Date", DbType.DateTimeOffset, -1, ParameterDirection.Input, (object)ModifiedOn_Date),
                         new GenericDbParameter("@ModifiedBy_User_Name", DbType.AnsiString, 255, ParameterDirection.Input, (object)ModifiedBy_User_Name),
                         new GenericDbParameter("@Content_Bytes", DbType.Binary, -1, ParameterDirection.Input, (object)Content_Bytes.ToSqlValue()),
                         new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, (object)Application_Id),
                         new GenericDbParameter("@RaftItem_Id", DbType.Int32, -1, ParameterDirection.InputOutput, (object)RaftItem_Id),
                     };
                }
                /// <summary>
                /// Rafts_DeleteRaft stored procedure
                /// </summary>
                public static GenericDbParameter[] Rafts_DeleteRaft(int? Raft_Id)
                {
                    // Carries a single Input @Raft_Id. Here the id is Input, not the InputOutput
                    // slot used by Rafts_CreateOrUpdateRaft.
                    return new[]
                    {
                         new GenericDbParameter("@Raft_Id", DbType.Int32, -1, ParameterDirection.Input, (object)Raft_Id),
                     };
                }
                /// <summary>
                /// Rafts_DeleteRaftItem stored procedure
                /// </summary>
                public static GenericDbParameter[] Rafts_DeleteRaftItem(int? RaftItem_Id, YNIndicator? PurgeHistory_Indicator)
                {
                    // Passes @PurgeHistory_Indicator as a YNIndicator? separate from the id. Both
                    // arguments are required, and null for either sends a null value.
                    return new[]
                    {
                         new GenericDbParameter("@RaftItem_Id", DbType.Int32, -1, ParameterDirection.Input, (object)RaftItem_Id),
                         new GenericDbParameter("@PurgeHistory_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, (object)PurgeHistory_Indicator),
                     };
                }
                /// <summary>
                /// Rafts_DeleteRaftItemVersion stored procedure
                /// </summary>
                public static GenericDbParameter[] Rafts_DeleteRaftItemVersion(int? RaftItem_Id, int? RaftItemVersion_Number)
                {
                    // Identifies one version by two Int32 values, the item id and
                    // RaftItemVersion_Number. Both are Input only, and neither has a default.
                    return new[]
                    {
                         new GenericDbParameter("@RaftItem_Id", DbType.Int32, -1, ParameterDirection.Input, (object)RaftItem_Id),
                         new GenericDbParameter("@RaftItemVersion_Number", DbType.Int32, -1, ParameterDirection.Input, (object)RaftItemVersion_Number),
                     };
                }
                /// <summary>
                /// Rafts_GetRaft stored procedure
                /// </summary>
                public static GenericDbParameter[] Rafts_GetRaft(int? Raft_Id = null, string Raft_Name = null)
                {
                    // Both arguments default to null, so a call with neither still returns two
                    // parameters, both null. Raft_Name is ANSI at 50, as in
                    // Rafts_CreateOrUpdateRaft.
                    return new[]
                    {
                         new GenericDbParameter("@Raft_Id", DbType.Int32, -1, ParameterDirection.Input, (object)Raft_Id),
                         new GenericDbParameter("@Raft_Name", DbType.AnsiString, 50, ParameterDirection.Input, (object)Raft_Name),
                     };
                }
                /// <summary>
                /// Rafts_GetRaftItems stored procedure
                /// </summary>
                public static GenericDbParameter[] Rafts_GetRaftItems(int? Raft_Id, int? Application_Id, int? RaftItemType_Code = null, string RaftItem_Name = null)
                {
                    // Raft_Id and Application_Id are required but nullable, while the type code
                    // and name filters default to null. RaftItem_Name is ANSI with length 200
                    // here, whereas the other raft-item builders in this class give it 255.
                    return new[]
                    {
                         new GenericDbParameter("@Raft_Id", DbType.Int32, -1, ParameterDirection.Input, (object)Raft_Id),
                         new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, (object)Application_Id),
                         new GenericDbParameter("@RaftItemType_Code", DbType.Int32, -1, ParameterDirection.Input, (object)RaftItemType_Code),
                         new GenericDbParameter("@RaftItem_Name", DbType.AnsiString, 200, ParameterDirection.Input, (object)RaftItem_Name),
                     };
                }
                /// <summary>
                /// Rafts_GetRaftItemsAccessibleToApplication stored procedure
                /// </summary>
                public static GenericDbParameter[] Rafts_GetRaftItemsAccessibleToApplication(int? Application_Id, int? Raft_Id, int? RaftItemType_Code = null, string RaftItem_Name = null)
                {
                    // Passes the same four values as Rafts_GetRaftItems, but Application_Id comes
                    // first in both the argument list and the array, and RaftItem_Name has length
                    // 255. Callers that move between the two methods must pass positional
                    // arguments in each method's own order.
                    return new[]
                    {
                         new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, (object)Application_Id),
                         new GenericDbParameter("@Raft_Id", DbType.Int32, -1, ParameterDirection.Input, (object)Raft_Id),
                         new GenericDbParameter("@RaftItemType_Code", DbType.Int32, -1, ParameterDirection.Input, (object)RaftItemType_Code),
                         new GenericDbParameter("@RaftItem_Name", DbType.AnsiString, 255, ParameterDirection.Input, (object)RaftItem_Name),
                     };
                }
                /// <summary>
                /// Rafts_GetRaftItemVersions stored procedure
                /// </summary>
                public static GenericDbParameter[] Rafts_GetRaftItemVersions(int? RaftItem_Id)
                {
                    // Carries one Input @RaftItem_Id; the versions are requested by the item id
                    // alone.
                    return new[]
                    {
                         new GenericDbParameter("@RaftItem_Id", DbType.Int32, -1, ParameterDirection.Input, (object)RaftItem_Id),
                     };
                }
                /// <summary>
                /// Rafts_GetRafts stored procedure
                /// </summary>
                public static GenericDbParameter[] Rafts_GetRafts()
                {
                    // Like Pipelines_GetPipelinesUsedByApplications, it takes no arguments and
                    // returns the shared empty array from Array.Empty.
                    return Array.Empty<GenericDbParameter>();
                }
                /// <summary>
                /// Rafts_RecordDiscoveredItems stored procedure
                /// </summary>
                public static GenericDbParameter[] Rafts_RecordDiscoveredItems(System.Collections.IEnumerable DiscoveredRaftItemEntry_Table)
                {
                    // This is the only parameter built with the two-argument GenericDbParameter
                    // constructor. It passes the IEnumerable with no DbType, size or direction, so
                    // that constructor decides how the sequence becomes rows. The sequence is
                    // handed over as given and is not enumerated here.
                    return new[]
                    {
                         new GenericDbParameter("@DiscoveredRaftItemEntry_Table", DiscoveredRaftItemEntry_Table),
                     };
                }
                /// <summary>
                /// Rafts_RenameRaftItem stored procedure
                /// </summary>
                public static GenericDbParameter[] Rafts_RenameRaftItem(int? RaftItem_Id, string RaftItem_Name)
                {
                    // Pairs the item id with its new name. @RaftItem_Name is ANSI at 255, the same
                    // length Rafts_CreateOrUpdateRaftItem uses.
                    return new[]
                    {
                         new GenericDbParameter("@RaftItem_Id", DbType.Int32, -1, ParameterDirection.Input, (object)RaftItem_Id),
                         new GenericDbParameter("@RaftItem_Name", DbType.AnsiString, 255, ParameterDirection.Input, (object)RaftItem_Name),
                     };
                }
                /// <summary>
                /// Releases_CancelRelease stored procedure
                /// </summary>
                public static GenericDbParameter[] Releases_CancelRelease(int? Application_Id, string Release_Number, string CancelledReason_Text)
                {
                    // Addresses the release by Application_Id plus Release_Number rather than by a
                    // release id. CancelledReason_Text is ANSI at 500.
                    return new[]
                    {
                         new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, (object)Application_Id),
                         new GenericDbParameter("@Release_Number", DbType.AnsiString, 50, ParameterDirection.Input, (object)Release_Number),
                         new GenericDbParameter("@CancelledReason_Text", DbType.AnsiString, 500, ParameterDirection.Input, (object)CancelledReason_Text),
                     };
                }
                /// <summary>
                /// Releases_CreateOrUpdateRelease stored procedure
                /// </summary>
                public static GenericDbParameter[] Releases_CreateOrUpdateRelease(int? Application_Id, string Release_Number, string Pipeline_Name, string Release_Name)
                {
                    // Takes four required arguments. Pipeline_Name is ANSI at 100 here, while
                    // Pipelines_RenamePipeline sizes pipeline names at 255; Release_Number and
                    // Release_Name are both 50.
                    return new[]
                    {
                         new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, (object)Application_Id),
                         new GenericDbParameter("@Release_Number", DbType.AnsiString, 50, ParameterDirection.Input, (object)Release_Number),
                         new GenericDbParameter("@Pipeline_Name", DbType.AnsiString, 100, ParameterDirection.Input, (object)Pipeline_Name),
                         new GenericDbParameter("@Release_Name", DbType.AnsiString, 50, ParameterDirection.Input, (object)Release_Name),
                     };
                }
                /// <summary>
                /// Releases_CreateOrUpdateReleaseNote stored procedure
                /// </summary>
                public static GenericDbParameter[] Releases_CreateOrUpdateReleaseNote(int? Release_Id, string Notes_Text, int? Build_Id = null, int? ReleaseNote_Sequence = null)
                {
                    // Notes_Text is AnsiString with size -1, unlike the explicit lengths on most
                    // other text in this class. Build_Id and ReleaseNote_Sequence default to null.
                    // @ReleaseNote_Sequence is InputOutput, so the sequence number can be passed
                    // in or come back from the procedure.
                    return new[]
                    {
                         new GenericDbParameter("@Release_Id", DbType.Int32, -1, ParameterDirection.Input, (object)Release_Id),
                         new GenericDbParameter("@Notes_Text", DbType.AnsiString, -1, ParameterDirection.Input, (object)Notes_Text),
                         new GenericDbParameter("@Build_Id", DbType.Int32, -1, ParameterDirection.Input, (object)Build_Id),
                         new GenericDbParameter("@ReleaseNote_Sequence", DbType.Int32, -1, ParameterDirection.InputOutput, (object)ReleaseNote_Sequence),
                     };
                }
                /// <summary>
                /// Releases_CreateOrUpdateReleaseTargetDate stored procedure
                /// </summary>
                public static GenericDbParameter[] Releases_CreateOrUpdateReleaseTargetDate(int? Release_Id, string Target_Name, DateTime? Start_Date, DateTime? End_Date, int? ReleaseTargetDate_Id = null)
                {
                    // Target_Name is Unicode (DbType.String) at 50. Start_Date and End_Date are
                    // both nullable DateTime, and nothing here checks their order.
                    // @ReleaseTargetDate_Id is InputOutput and defaults to null.
                    return new[]
                    {
                         new GenericDbParameter("@Release_Id", DbType.Int32, -1, ParameterDirection.Input, (object)Release_Id),
                         new GenericDbParameter("@Target_Name", DbType.String, 50, ParameterDirection.Input, (object)Target_Name),
                         new GenericDbParameter("@Start_Date", DbType.DateTime, -1, ParameterDirection.Input, (object)Start_Date),
                         new GenericDbParameter("@End_Date", DbType.DateTime, -1, ParameterDirection.Input, (object)End_Date),
                         new GenericDbParameter("@ReleaseTargetDate_Id", DbType.Int32, -1, ParameterDirection.InputOutput, (object)ReleaseTargetDate_Id),
                     };
                }
                /// <summary>
                /// Releases_DeleteReleaseNote stored procedure
                /// </summary>
                public static GenericDbParameter[] Releases_DeleteReleaseNote(int? Release_Id, int? ReleaseNote_Sequence)
                {
                    // Identifies a note by the pair Release_Id and ReleaseNote_Sequence, both
                    // Input here. These are the same two values Releases_CreateOrUpdateReleaseNote
                    // passes, though that method sends the sequence as InputOutput.
                    return new[]
                    {
                         new GenericDbParameter("@Release_Id", DbType.Int32, -1, ParameterDirection.Input, (object)Release_Id),
                         new GenericDbParameter("@ReleaseNote_Sequence", DbType.Int32, -1, ParameterDirection.Input, (object)ReleaseNote_Sequence),
                     };
                }
                /// <summary>
                /// Releases_DeleteReleaseTargetDate stored procedure
                /// </summary>
                public static GenericDbParameter[] Releases_DeleteReleaseTargetDate(int? ReleaseTargetDate_Id)
                {
                    // Carries only @ReleaseTargetDate_Id, as Input. This is the id that
                    // Releases_CreateOrUpdateReleaseTargetDate exposes as InputOutput.
                    return new[]
                    {
                         new GenericDbParameter("@ReleaseTargetDate_Id", DbType.Int32, -1, ParameterDirection.Input, (object)ReleaseTargetDate_Id),
                     };
                }
                /// <summary>
                /// Releases_GetRelease stored procedure
                /// </summary>
                public static GenericDbParameter[] Releases_GetRelease(int? Application_Id, string Release_Number)
                {
                    // Uses the same Application_Id and Release_Number pair as
                    // Releases_CancelRelease, with Release_Number ANSI at 50. Both arguments are
                    // required and nullable, so null for either becomes a null parameter value.
                    return new[]
                    {
                         new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, (object)Application_Id),
                         new GenericDbParameter("@Release_Number", DbType.AnsiString, 50, ParameterDirection.Input, (object)Release_Number),
                     };
                }
            }
        }
    }
}
