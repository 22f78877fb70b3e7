/*
 * Exposes issue, log message, cluster node message, notification, package, pipeline, promotion and
 * raft operations as static methods, each a one-line forward to the same-named method on
 * DB.Context.Default. Most operations come as a synchronous and an Async pair that take identical
 * parameters in identical order. Synchronous methods that return lists call ToList on what the
 * context returns, while their Async partners hand back the context's task untouched. No state is
 * kept here: every call reads DB.Context.Default at the moment it runs, so whatever object that
 * property yields receives all of the calls.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Privobex.Data;
using T = Privobex.BuildMaster.Data.Tables;

namespace Privobex.BuildMaster.Data
{
	public static partial class DB
	{
		/// <summary>
		/// Returns the context's task without awaiting it, so an exception thrown before the
		/// context builds its task surfaces at this call rather than when the task is awaited. Both
		/// ids are nullable and are forwarded exactly as given, null included.
		/// </summary>
		public static Task<T.Issues_Extended> Issues_GetIssueAsync(int? Application_Id, int? Issue_Id) => 
			DB.Context.Default.Issues_GetIssueAsync(Application_Id, Issue_Id);
		/// <summary>
		/// ToList copies whatever sequence the context returns into a new List before returning.
		/// Callers therefore get a list they can index and read repeatedly without the enumeration
		/// running again. Filters left at their null defaults reach the context as null.
		/// </summary>
		public static System.Collections.Generic.IList<T.Issues_Extended> Issues_GetIssues(int? Application_Id = null, int? Release_Id = null) => 
			DB.Context.Default.Issues_GetIssues(Application_Id, Release_Id).ToList();
		/// <summary>
		/// Unlike the synchronous form, no ToList is applied here. The IList inside the task is the
		/// one the context produced, so its concrete type comes from the context.
		/// </summary>
		public static Task<System.Collections.Generic.IList<T.Issues_Extended>> Issues_GetIssuesAsync(int? Application_Id = null, int? Release_Id = null) => 
			DB.Context.Default.Issues_GetIssuesAsync(Application_Id, Release_Id);
		/// <summary>
		/// Takes no arguments. The ToList copy means the returned list is a fresh List on every
		/// call, even when the context hands back the same sequence.
		/// </summary>
		public static System.Collections.Generic.IList<T.Issues_Types> Issues_GetIssueTypes() => 
			DB.Context.Default.Issues_GetIssueTypes().ToList();
		public static Task<System.Collections.Generic.IList<T.Issues_Types>> Issues_GetIssueTypesAsync() => 
			DB.Context.Default.Issues_GetIssueTypesAsync();
		/// <summary>
		/// A void forward, so nothing comes back from the context call here. A failure reaches the
		/// caller only as an exception.
		/// </summary>
		public static void Issues_ReopenIssue(int? Application_Id, int? Issue_Id) => 
			DB.Context.Default.Issues_ReopenIssue(Application_Id, Issue_Id);
		public static Task Issues_ReopenIssueAsync(int? Application_Id, int? Issue_Id) => 
			DB.Context.Default.Issues_ReopenIssueAsync(Application_Id, Issue_Id);
		/// <summary>
		/// Application_Id, Issue_Id and Release_Id are all int? and sit side by side, so swapped
		/// arguments still compile. The forward keeps the declared order exactly. Optional defaults
		/// are compiled into each caller, so a changed default only takes effect once callers are
		/// rebuilt.
		/// </summary>
		public static void Issues_UpdateIssue(int? Application_Id, int? Issue_Id, int? Release_Id, string Type_Text = null, string Title_Text = null, string Description_Text = null, YNIndicator? Closed_Indicator = null, string IssueTracker_IssueStatus_Text = null, string IssueTracker_IssueUrl_Text = null, DateTime? IssueTracker_LastSync_Date = null) => 
			DB.Context.Default.Issues_UpdateIssue(Application_Id, Issue_Id, Release_Id, Type_Text, Title_Text, Description_Text, Closed_Indicator, IssueTracker_IssueStatus_Text, IssueTracker_IssueUrl_Text, IssueTracker_LastSync_Date);
		/// <summary>
		/// Keeps the same parameter list, order and defaults as the synchronous form. Callers can
		/// then switch between the two without touching their arguments.
		/// </summary>
		public static Task Issues_UpdateIssueAsync(int? Application_Id, int? Issue_Id, int? Release_Id, string Type_Text = null, string Title_Text = null, string Description_Text = null, YNIndicator? Closed_Indicator = null, string IssueTracker_IssueStatus_Text = null, string IssueTracker_IssueUrl_Text = null, DateTime? IssueTracker_LastSync_Date = null) => 
			DB.Context.Default.Issues_UpdateIssueAsync(Application_Id, Issue_Id, Release_Id, Type_Text, Title_Text, Description_Text, Closed_Indicator, IssueTracker_IssueStatus_Text, IssueTracker_IssueUrl_Text, IssueTracker_LastSync_Date);
		/// <summary>
		/// Message_Text is the only required argument. Details_Bytes defaults to the default value
		/// of VarBinaryInput rather than to null, and that value is forwarded untouched.
		/// </summary>
		public static void LogMessages_AddMessage(string Message_Text, int? Message_Level = null, string Category_Name = null, VarBinaryInput Details_Bytes = default, int? Application_Id = null, int? EventListener_Id = null, int? Server_Id = null, YNIndicator? ShowNotification_Indicator = null) => 
			DB.Context.Default.LogMessages_AddMessage(Message_Text, Message_Level, Category_Name, Details_Bytes, Application_Id, EventListener_Id, Server_Id, ShowNotification_Indicator);
		public static Task LogMessages_AddMessageAsync(string Message_Text, int? Message_Level = null, string Category_Name = null, VarBinaryInput Details_Bytes = default, int? Application_Id = null, int? EventListener_Id = null, int? Server_Id = null, YNIndicator? ShowNotification_Indicator = null) => 
			DB.Context.Default.LogMessages_AddMessageAsync(Message_Text, Message_Level, Category_Name, Details_Bytes, Application_Id, EventListener_Id, Server_Id, ShowNotification_Indicator);
		/// <summary>
		/// Both filters are optional. A call with no arguments forwards two nulls, and what the
		/// context deletes in that case is decided there.
		/// </summary>
		public static void LogMessages_DeleteMessages(int? LogMessage_Id = null, string Category_Name = null) => 
			DB.Context.Default.LogMessages_DeleteMessages(LogMessage_Id, Category_Name);
		public static Task LogMessages_DeleteMessagesAsync(int? LogMessage_Id = null, string Category_Name = null) => 
			DB.Context.Default.LogMessages_DeleteMessagesAsync(LogMessage_Id, Category_Name);
		public static System.Collections.Generic.IList<T.LogMessages_Categories> LogMessages_GetCategories() => 
			DB.Context.Default.LogMessages_GetCategories().ToList();
		public static Task<System.Collections.Generic.IList<T.LogMessages_Categories>> LogMessages_GetCategoriesAsync() => 
			DB.Context.Default.LogMessages_GetCategoriesAsync();
		/// <summary>
		/// Returns the single record object the context returns, without copying or wrapping it.
		/// </summary>
		public static T.LogMessages_Extended LogMessages_GetMessage(int? LogMessage_Id) => 
			DB.Context.Default.LogMessages_GetMessage(LogMessage_Id);
		public static Task<T.LogMessages_Extended> LogMessages_GetMessageAsync(int? LogMessage_Id) => 
			DB.Context.Default.LogMessages_GetMessageAsync(LogMessage_Id);
		/// <summary>
		/// Row_Count has no default and must always be supplied, even if as null. The five filters
		/// after it are optional. Example: LogMessages_GetMessages(50, Category_Name: "x") forwards
		/// 50, null, "x", null, null, null, and the result is then copied by ToList.
		/// </summary>
		public static System.Collections.Generic.IList<T.LogMessages_Extended> LogMessages_GetMessages(int? Row_Count, int? Message_Level = null, string Category_Name = null, int? Application_Id = null, int? EventListener_Id = null, int? Server_Id = null) => 
			DB.Context.Default.LogMessages_GetMessages(Row_Count, Message_Level, Category_Name, Application_Id, EventListener_Id, Server_Id).ToList();
		public static Task<System.Collections.Generic.IList<T.LogMessages_Extended>> LogMessages_GetMessagesAsync(int? Row_Count, int? Message_Level = null, string Category_Name = null, int? Application_Id = null, int? EventListener_Id = null, int? Server_Id = null) => 
			DB.Context.Default.LogMessages_GetMessagesAsync(Row_Count, Message_Level, Category_Name, Application_Id, EventListener_Id, Server_Id);
		/// <summary>
		/// Max_Count is required but nullable, and it is passed through without range checks. A
		/// zero or negative value reaches the context as is.
		/// </summary>
		public static void LogMessages_PurgeOldMessages(int? Max_Count) => 
			DB.Context.Default.LogMessages_PurgeOldMessages(Max_Count);
		public static Task LogMessages_PurgeOldMessagesAsync(int? Max_Count) => 
			DB.Context.Default.LogMessages_PurgeOldMessagesAsync(Max_Count);
		/// <summary>
		/// Message_Bytes is required. ResponseExpected_Indicator and NodeType_Code default to null.
		/// The returned records are copied into a new List by ToList before reaching the caller.
		/// </summary>
		public static System.Collections.Generic.IList<T.NodeMessages> NodeMessages_BroadcastMessage(int? Source_ClusterNode_Id, VarBinaryInput Message_Bytes, YNIndicator? ResponseExpected_Indicator = null, string NodeType_Code = null) => 
			DB.Context.Default.NodeMessages_BroadcastMessage(Source_ClusterNode_Id, Message_Bytes, ResponseExpected_Indicator, NodeType_Code).ToList();
		public static Task<System.Collections.Generic.IList<T.NodeMessages>> NodeMessages_BroadcastMessageAsync(int? Source_ClusterNode_Id, VarBinaryInput Message_Bytes, YNIndicator? ResponseExpected_Indicator = null, string NodeType_Code = null) => 
			DB.Context.Default.NodeMessages_BroadcastMessageAsync(Source_ClusterNode_Id, Message_Bytes, ResponseExpected_Indicator, NodeType_Code);
		/// <summary>
		/// NodeMessage_Id is an ordinary by-value argument, so nothing the context does with it can
		/// change the caller's variable. The caller learns an id only through the int? return
		/// value, which by its type may be null.
		/// </summary>
		public static int? NodeMessages_CreateMessage(int? Source_ClusterNode_Id, int? Target_ClusterNode_Id, VarBinaryInput Message_Bytes, int? ResponseTo_NodeMessage_Id = null, YNIndicator? ResponseExpected_Indicator = null, int? NodeMessage_Id = null) => 
			DB.Context.Default.NodeMessages_CreateMessage(Source_ClusterNode_Id, Target_ClusterNode_Id, Message_Bytes, ResponseTo_NodeMessage_Id, ResponseExpected_Indicator, NodeMessage_Id);
		public static Task<int?> NodeMessages_CreateMessageAsync(int? Source_ClusterNode_Id, int? Target_ClusterNode_Id, VarBinaryInput Message_Bytes, int? ResponseTo_NodeMessage_Id = null, YNIndicator? ResponseExpected_Indicator = null, int? NodeMessage_Id = null) => 
			DB.Context.Default.NodeMessages_CreateMessageAsync(Source_ClusterNode_Id, Target_ClusterNode_Id, Message_Bytes, ResponseTo_NodeMessage_Id, ResponseExpected_Indicator, NodeMessage_Id);
		/// <summary>
		/// Target_ClusterNode_Id is forwarded as the only argument. The result is materialized with
		/// ToList, like every other synchronous list method here.
		/// </summary>
		public static System.Collections.Generic.IList<T.NodeMessages> NodeMessages_GetMessagesForNode(int? Target_ClusterNode_Id) => 
			DB.Context.Default.NodeMessages_GetMessagesForNode(Target_ClusterNode_Id).ToList();
		public static Task<System.Collections.Generic.IList<T.NodeMessages>> NodeMessages_GetMessagesForNodeAsync(int? Target_ClusterNode_Id) => 
			DB.Context.Default.NodeMessages_GetMessagesForNodeAsync(Target_ClusterNode_Id);
		/// <summary>
		/// Deleted_Count is passed by value, so it cannot carry a count back to the caller. Any
		/// count the context reports arrives only through the int? return value.
		/// </summary>
		public static int? NodeMessages_PurgeMessages(DateTime? Expiration_Date, int? Deleted_Count = null) => 
			DB.Context.Default.NodeMessages_PurgeMessages(Expiration_Date, Deleted_Count);
		public static Task<int?> NodeMessages_PurgeMessagesAsync(DateTime? Expiration_Date, int? Deleted_Count = null) => 
			DB.Context.Default.NodeMessages_PurgeMessagesAsync(Expiration_Date, Deleted_Count);
		/// <summary>
		/// Both strings are required and passed through without checks, so null or empty text
		/// reaches the context unchanged.
		/// </summary>
		public static void Notifications_AddNotification(string Subject_Text, string Body_Text) => 
			DB.Context.Default.Notifications_AddNotification(Subject_Text, Body_Text);
		public static Task Notifications_AddNotificationAsync(string Subject_Text, string Body_Text) => 
			DB.Context.Default.Notifications_AddNotificationAsync(Subject_Text, Body_Text);
		/// <summary>
		/// The id is nullable and is forwarded even when null. No check happens before the context
		/// call.
		/// </summary>
		public static void Notifications_DeleteNotification(int? Notification_Id) => 
			DB.Context.Default.Notifications_DeleteNotification(Notification_Id);
		public static Task Notifications_DeleteNotificationAsync(int? Notification_Id) => 
			DB.Context.Default.Notifications_DeleteNotificationAsync(Notification_Id);
		public static T.Notifications Notifications_GetNotification(int? Notification_Id) => 
			DB.Context.Default.Notifications_GetNotification(Notification_Id);
		public static Task<T.Notifications> Notifications_GetNotificationAsync(int? Notification_Id) => 
			DB.Context.Default.Notifications_GetNotificationAsync(Notification_Id);
		/// <summary>
		/// Unlike most list methods here, both parameters are required. Callers must pass a
		/// Row_Count and an IncludeUnread_Indicator explicitly, even if null.
		/// </summary>
		public static System.Collections.Generic.IList<T.Notifications> Notifications_GetNotifications(int? Row_Count, YNIndicator? IncludeUnread_Indicator) => 
			DB.Context.Default.Notifications_GetNotifications(Row_Count, IncludeUnread_Indicator).ToList();
		public static Task<System.Collections.Generic.IList<T.Notifications>> Notifications_GetNotificationsAsync(int? Row_Count, YNIndicator? IncludeUnread_Indicator) => 
			DB.Context.Default.Notifications_GetNotificationsAsync(Row_Count, IncludeUnread_Indicator);
		public static void Notifications_PurgeOldNotifications(int? Max_Count) => 
			DB.Context.Default.Notifications_PurgeOldNotifications(Max_Count);
		public static Task Notifications_PurgeOldNotificationsAsync(int? Max_Count) => 
			DB.Context.Default.Notifications_PurgeOldNotificationsAsync(Max_Count);
		/// <summary>
		/// Read_Indicator is a nullable YNIndicator and is forwarded unchanged. Null is therefore a
		/// value the context can receive here.
		/// </summary>
		public static void Notifications_SetReadIndicator(int? Notification_Id, YNIndicator? Read_Indicator) => 
			DB.Context.Default.Notifications_SetReadIndicator(Notification_Id, Read_Indicator);
		public static Task Notifications_SetReadIndicatorAsync(int? Notification_Id, YNIndicator? Read_Indicator) => 
			DB.Context.Default.Notifications_SetReadIndicatorAsync(Notification_Id, Read_Indicator);
		/// <summary>
		/// InitialMetadata_SHA1_Bytes is a plain byte[], unlike the VarBinaryInput used for other
		/// byte arguments in this class. It is handed on as the same array reference with no copy
		/// made here. Package_Id is passed by value, so the caller receives an id only through the
		/// int? return value.
		/// </summary>
		public static int? Packages_CreatePackage(string Package_Name, string PackageSource_Name, string Version_Text, int? Build_Id = null, int? AddedToBuildIn_Execution_Id = null, byte[] InitialMetadata_SHA1_Bytes = null, string PackageType_Code = null, int? Package_Id = null) => 
			DB.Context.Default.Packages_CreatePackage(Package_Name, PackageSource_Name, Version_Text, Build_Id, AddedToBuildIn_Execution_Id, InitialMetadata_SHA1_Bytes, PackageType_Code, Package_Id);
		public static Task<int?> Packages_CreatePackageAsync(string Package_Name, string PackageSource_Name, string Version_Text, int? Build_Id = null, int? AddedToBuildIn_Execution_Id = null, byte[] InitialMetadata_SHA1_Bytes = null, string PackageType_Code = null, int? Package_Id = null) => 
			DB.Context.Default.Packages_CreatePackageAsync(Package_Name, PackageSource_Name, Version_Text, Build_Id, AddedToBuildIn_Execution_Id, InitialMetadata_SHA1_Bytes, PackageType_Code, Package_Id);
		/// <summary>
		/// Forwards the nullable id with no check. Deletion behaviour for a null or unknown id is
		/// decided by the context.
		/// </summary>
		public static void Packages_DeletePackage(int? Package_Id) => 
			DB.Context.Default.Packages_DeletePackage(Package_Id);
		public static Task Packages_DeletePackageAsync(int? Package_Id) => 
			DB.Context.Default.Packages_DeletePackageAsync(Package_Id);
		public static T.Packages_Extended Packages_GetPackage(int? Package_Id) => 
			DB.Context.Default.Packages_GetPackage(Package_Id);
		public static Task<T.Packages_Extended> Packages_GetPackageAsync(int? Package_Id) => 
			DB.Context.Default.Packages_GetPackageAsync(Package_Id);
		/// <summary>
		/// Build_Id is required while the name filters are optional. For example,
		/// Packages_GetPackages(7) forwards 7, null, null, and the result is copied into a List.
		/// </summary>
		public static System.Collections.Generic.IList<T.Packages_Extended> Packages_GetPackages(int? Build_Id, string Package_Name = null, string PackageSource_Name = null) => 
			DB.Context.Default.Packages_GetPackages(Build_Id, Package_Name, PackageSource_Name).ToList();
		public static Task<System.Collections.Generic.IList<T.Packages_Extended>> Packages_GetPackagesAsync(int? Build_Id, string Package_Name = null, string PackageSource_Name = null) => 
			DB.Context.Default.Packages_GetPackagesAsync(Build_Id, Package_Name, PackageSource_Name);
		/// <summary>
		/// Both arguments are required nullable values. The indicator is forwarded as given, null
		/// included.
		/// </summary>
		public static void Packages_SetActive(int? Package_Id, YNIndicator? Active_Indicator) => 
			DB.Context.Default.Packages_SetActive(Package_Id, Active_Indicator);
		public static Task Packages_SetActiveAsync(int? Package_Id, YNIndicator? Active_Indicator) => 
			DB.Context.Default.Packages_SetActiveAsync(Package_Id, Active_Indicator);
		/// <summary>
		/// Takes no filters. The rows the context returns are copied with ToList into a new List.
		/// </summary>
		public static System.Collections.Generic.IList<T.Pipelines_UsedByApplications> Pipelines_GetPipelinesUsedByApplications() => 
			DB.Context.Default.Pipelines_GetPipelinesUsedByApplications().ToList();
		public static Task<System.Collections.Generic.IList<T.Pipelines_UsedByApplications>> Pipelines_GetPipelinesUsedByApplicationsAsync() => 
			DB.Context.Default.Pipelines_GetPipelinesUsedByApplicationsAsync();
		/// <summary>
		/// All five arguments are required, including both indicators. Include_Active and
		/// Include_Inactive share a type and sit next to each other, so their order must match the
		/// context method exactly or the call still compiles with the meanings swapped.
		/// </summary>
		public static void Pipelines_RenamePipeline(string Old_Pipeline_Name, string New_Pipeline_Name, int? LimitTo_Application_Id, YNIndicator? Include_Active, YNIndicator? Include_Inactive) => 
			DB.Context.Default.Pipelines_RenamePipeline(Old_Pipeline_Name, New_Pipeline_Name, LimitTo_Application_Id, Include_Active, Include_Inactive);
		public static Task Pipelines_RenamePipelineAsync(string Old_Pipeline_Name, string New_Pipeline_Name, int? LimitTo_Application_Id, YNIndicator? Include_Active, YNIndicator? Include_Inactive) => 
			DB.Context.Default.Pipelines_RenamePipelineAsync(Old_Pipeline_Name, New_Pipeline_Name, LimitTo_Application_Id, Include_Active, Include_Inactive);
		/// <summary>
		/// Build_Id and Requirement_Id are both int?, and four strings follow in a row, so
		/// positional mistakes compile silently. Comments_Text and Approval_Id are optional.
		/// Approval_Id is by value, so any id reaches the caller only through the int? return.
		/// </summary>
		public static int? Promotions_AddApproval(int? Build_Id, string PipelineStage_Name, int? Requirement_Id, string RequirementType_Code, string User_Name, string Requirement_Description, string Comments_Text = null, int? Approval_Id = null) => 
			DB.Context.Default.Promotions_AddApproval(Build_Id, PipelineStage_Name, Requirement_Id, RequirementType_Code, User_Name, Requirement_Description, Comments_Text, Approval_Id);
		public static Task<int?> Promotions_AddApprovalAsync(int? Build_Id, string PipelineStage_Name, int? Requirement_Id, string RequirementType_Code, string User_Name, string Requirement_Description, string Comments_Text = null, int? Approval_Id = null) => 
			DB.Context.Default.Promotions_AddApprovalAsync(Build_Id, PipelineStage_Name, Requirement_Id, RequirementType_Code, User_Name, Requirement_Description, Comments_Text, Approval_Id);
		/// <summary>
		/// A void forward of one nullable id. Nothing is returned, and errors come back only as
		/// exceptions.
		/// </summary>
		public static void Promotions_DeleteApproval(int? Approval_Id) => 
			DB.Context.Default.Promotions_DeleteApproval(Approval_Id);
		public static Task Promotions_DeleteApprovalAsync(int? Approval_Id) => 
			DB.Context.Default.Promotions_DeleteApprovalAsync(Approval_Id);
		/// <summary>
		/// Approval_Id is the only optional filter. Build_Id and PipelineStage_Name must be given,
		/// and the result is copied by ToList.
		/// </summary>
		public static System.Collections.Generic.IList<T.BuildApprovalsReceived_Extended> Promotions_GetApprovalsReceived(int? Build_Id, string PipelineStage_Name, int? Approval_Id = null) => 
			DB.Context.Default.Promotions_GetApprovalsReceived(Build_Id, PipelineStage_Name, Approval_Id).ToList();
		public static Task<System.Collections.Generic.IList<T.BuildApprovalsReceived_Extended>> Promotions_GetApprovalsReceivedAsync(int? Build_Id, string PipelineStage_Name, int? Approval_Id = null) => 
			DB.Context.Default.Promotions_GetApprovalsReceivedAsync(Build_Id, PipelineStage_Name, Approval_Id);
		/// <summary>
		/// Every parameter is optional. Example: Promotions_GetScheduled(Before_Date: d) forwards
		/// null, null, null, null, d, so only the date is non-null when the context receives the
		/// call.
		/// </summary>
		public static System.Collections.Generic.IList<T.BuildPromotionsScheduled_Extended> Promotions_GetScheduled(int? Application_Id = null, string Release_Number = null, string Build_Number = null, string PipelineStage_Name = null, DateTime? Before_Date = null) => 
			DB.Context.Default.Promotions_GetScheduled(Application_Id, Release_Number, Build_Number, PipelineStage_Name, Before_Date).ToList();
		public static Task<System.Collections.Generic.IList<T.BuildPromotionsScheduled_Extended>> Promotions_GetScheduledAsync(int? Application_Id = null, string Release_Number = null, string Build_Number = null, string PipelineStage_Name = null, DateTime? Before_Date = null) => 
			DB.Context.Default.Promotions_GetScheduledAsync(Application_Id, Release_Number, Build_Number, PipelineStage_Name, Before_Date);
		/// <summary>
		/// Build_Id is required, while the stage name and date default to null. The output is
		/// materialized into a new List.
		/// </summary>
		public static System.Collections.Generic.IList<T.BuildPromotionsScheduled_Extended> Promotions_GetScheduledForBuild(int? Build_Id, string PipelineStage_Name = null, DateTime? Before_Date = null) => 
			DB.Context.Default.Promotions_GetScheduledForBuild(Build_Id, PipelineStage_Name, Before_Date).ToList();
		public static Task<System.Collections.Generic.IList<T.BuildPromotionsScheduled_Extended>> Promotions_GetScheduledForBuildAsync(int? Build_Id, string PipelineStage_Name = null, DateTime? Before_Date = null) => 
			DB.Context.Default.Promotions_GetScheduledForBuildAsync(Build_Id, PipelineStage_Name, Before_Date);
		/// <summary>
		/// Takes eleven arguments, ten of them required. Five strings run consecutively from
		/// PromotedBy_Name to StatusOverriddenReason_Text, so reordering arguments compiles without
		/// warning. Promotion_Id is by value, so any id reaches the caller only through the int?
		/// return.
		/// </summary>
		public static int? Promotions_ImportPromotion(int? Build_Id, DateTime? Promoted_Date, string PromotedBy_Name, string Comments_Text, string PromotionStatus_Name, string StatusOverriddenBy_User_Name, string StatusOverriddenReason_Text, DateTime? StatusOverridden_Date, YNIndicator? Forced_Indicator, string PipelineStage_Name, int? Promotion_Id = null) => 
			DB.Context.Default.Promotions_ImportPromotion(Build_Id, Promoted_Date, PromotedBy_Name, Comments_Text, PromotionStatus_Name, StatusOverriddenBy_User_Name, StatusOverriddenReason_Text, StatusOverridden_Date, Forced_Indicator, PipelineStage_Name, Promotion_Id);
		public static Task<int?> Promotions_ImportPromotionAsync(int? Build_Id, DateTime? Promoted_Date, string PromotedBy_Name, string Comments_Text, string PromotionStatus_Name, string StatusOverriddenBy_User_Name, string StatusOverriddenReason_Text, DateTime? StatusOverridden_Date, YNIndicator? Forced_Indicator, string PipelineStage_Name, int? Promotion_Id = null) => 
			DB.Context.Default.Promotions_ImportPromotionAsync(Build_Id, Promoted_Date, PromotedBy_Name, Comments_Text, PromotionStatus_Name, StatusOverriddenBy_User_Name, StatusOverriddenReason_Text, StatusOverridden_Date, Forced_Indicator, PipelineStage_Name, Promotion_Id);
		/// <summary>
		/// Variables_Xml is a plain string passed on without parsing or validation. Malformed XML
		/// is not caught by this method.
		/// </summary>
		public static void Promotions_SchedulePromotion(int? Build_Id, string PipelineStage_Name, DateTime? PromoteOn_Date, string Comments_Text = null, string Variables_Xml = null) => 
			DB.Context.Default.Promotions_SchedulePromotion(Build_Id, PipelineStage_Name, PromoteOn_Date, Comments_Text, Variables_Xml);
		public static Task Promotions_SchedulePromotionAsync(int? Build_Id, string PipelineStage_Name, DateTime? PromoteOn_Date, string Comments_Text = null, string Variables_Xml = null) => 
			DB.Context.Default.Promotions_SchedulePromotionAsync(Build_Id, PipelineStage_Name, PromoteOn_Date, Comments_Text, Variables_Xml);
		/// <summary>
		/// All eight arguments are required. Applicable_Indicator and Met_Indicator are adjacent
		/// YNIndicator? values, so they must stay in this order for the forward to keep their
		/// meanings.
		/// </summary>
		public static void Promotions_SetAutomaticRequirementStatus(int? Requirement_Id, int? Application_Id, string Release_Number, string Build_Number, string PipelineStage_Name, YNIndicator? Applicable_Indicator, YNIndicator? Met_Indicator, string Requirement_Description) => 
			DB.Context.Default.Promotions_SetAutomaticRequirementStatus(Requirement_Id, Application_Id, Release_Number, Build_Number, PipelineStage_Name, Applicable_Indicator, Met_Indicator, Requirement_Description);
		public static Task Promotions_SetAutomaticRequirementStatusAsync(int? Requirement_Id, int? Application_Id, string Release_Number, string Build_Number, string PipelineStage_Name, YNIndicator? Applicable_Indicator, YNIndicator? Met_Indicator, string Requirement_Description) => 
			DB.Context.Default.Promotions_SetAutomaticRequirementStatusAsync(Requirement_Id, Application_Id, Release_Number, Build_Number, PipelineStage_Name, Applicable_Indicator, Met_Indicator, Requirement_Description);
		/// <summary>
		/// Raft_Configuration is forwarded as an unchecked string. Raft_Id is optional and passed
		/// by value, so the caller gets an id back only through the int? return value.
		/// </summary>
		public static int? Rafts_CreateOrUpdateRaft(string Raft_Name, int? Environment_Id, string Raft_Configuration, int? Raft_Id = null) => 
			DB.Context.Default.Rafts_CreateOrUpdateRaft(Raft_Name, Environment_Id, Raft_Configuration, Raft_Id);
		public static Task<int?> Rafts_CreateOrUpdateRaftAsync(string Raft_Name, int? Environment_Id, string Raft_Configuration, int? Raft_Id = null) => 
			DB.Context.Default.Rafts_CreateOrUpdateRaftAsync(Raft_Name, Environment_Id, Raft_Configuration, Raft_Id);
		/// <summary>
		/// ModifiedOn_Date is a DateTimeOffset?, unlike the DateTime? used elsewhere in this class.
		/// It is forwarded unchanged, so its offset travels with it. RaftItemType_Code is typed
		/// int? and passed as is.
		/// </summary>
		public static int? Rafts_CreateOrUpdateRaftItem(int? Raft_Id, int? RaftItemType_Code, string RaftItem_Name, DateTimeOffset? ModifiedOn_Date, string ModifiedBy_User_Name, VarBinaryInput Content_Bytes, int? Application_Id, int? RaftItem_Id = null) => 
			DB.Context.Default.Rafts_CreateOrUpdateRaftItem(Raft_Id, RaftItemType_Code, RaftItem_Name, ModifiedOn_Date, ModifiedBy_User_Name, Content_Bytes, Application_Id, RaftItem_Id);
		public static Task<int?> Rafts_CreateOrUpdateRaftItemAsync(int? Raft_Id, int? RaftItemType_Code, string RaftItem_Name, DateTimeOffset? ModifiedOn_Date, string ModifiedBy_User_Name, VarBinaryInput Content_Bytes, int? Application_Id, int? RaftItem_Id = null) => 
			DB.Context.Default.Rafts_CreateOrUpdateRaftItemAsync(Raft_Id, RaftItemType_Code, RaftItem_Name, ModifiedOn_Date, ModifiedBy_User_Name, Content_Bytes, Application_Id, RaftItem_Id);
		public static void Rafts_DeleteRaft(int? Raft_Id) => 
			DB.Context.Default.Rafts_DeleteRaft(Raft_Id);
		public static Task Rafts_DeleteRaftAsync(int? Raft_Id) => 
			DB.Context.Default.Rafts_DeleteRaftAsync(Raft_Id);
		/// <summary>
		/// PurgeHistory_Indicator has no default, so every caller must decide it explicitly, even
		/// if by passing null.
		/// </summary>
		public static void Rafts_DeleteRaftItem(int? RaftItem_Id, YNIndicator? PurgeHistory_Indicator) => 
			DB.Context.Default.Rafts_DeleteRaftItem(RaftItem_Id, PurgeHistory_Indicator);
		public static Task Rafts_DeleteRaftItemAsync(int? RaftItem_Id, YNIndicator? PurgeHistory_Indicator) => 
			DB.Context.Default.Rafts_DeleteRaftItemAsync(RaftItem_Id, PurgeHistory_Indicator);
		/// <summary>
		/// Both arguments are nullable ints forwarded in order. The item id comes first and the
		/// version number second, and swapping them compiles silently.
		/// </summary>
		public static void Rafts_DeleteRaftItemVersion(int? RaftItem_Id, int? RaftItemVersion_Number) => 
			DB.Context.Default.Rafts_DeleteRaftItemVersion(RaftItem_Id, RaftItemVersion_Number);
		public static Task Rafts_DeleteRaftItemVersionAsync(int? RaftItem_Id, int? RaftItemVersion_Number) => 
			DB.Context.Default.Rafts_DeleteRaftItemVersionAsync(RaftItem_Id, RaftItemVersion_Number);
		/// <summary>
		/// Both lookups are optional. A call with no arguments forwards two nulls, and a call with
		/// both forwards both, so the context alone decides which one wins.
		/// </summary>
		public static T.Rafts Rafts_GetRaft(int? Raft_Id = null, string Raft_Name = null) => 
			DB.Context.Default.Rafts_GetRaft(Raft_Id, Raft_Name);
		/// <summary>
		/// Mirrors the synchronous lookup with the same optional arguments and returns the
		/// context's task without awaiting it.
		/// </summary>
		public static Task<T.Rafts> Rafts_GetRaftAsync(int? Raft_Id = null, string Raft_Name = null) => 
			DB.Context.Default.Rafts_GetRaftAsync(Raft_Id, Raft_Name);
	}
}
