/*
 * Each method here wraps one database stored procedure as a method on the shared Context class.
 * Each passes the procedure's name as a string, plus the parameter object that the matching
 * ArgFactory method builds from its own arguments, to one of Context's execution helpers. The
 * helper is chosen by the shape of the result: a scalar, a single row, a table of rows, or
 * nothing. No method holds state or does any other work, so for each wrapper the name string, the
 * ArgFactory call and the helper must agree. Warning CS0108 (a member hiding an inherited one
 * without new) is turned off for this file and restored after it.
 */
#pragma warning disable 108 // new keyword hiding

namespace Privobex.BuildMaster.Data
{
    public static partial class DB
    {
        public partial class Context
        {
            /// <summary>
            /// The final 5 is the zero-based position of NodeMessage_Id among the six arguments
            /// given to ArgFactory. Every scalar call in this file pairs that number with its last
            /// argument in the same way: Deleted_Count is 1 of 2, Package_Id and Approval_Id are 7
            /// of 8, Promotion_Id is 10 of 11, and Raft_Id is 3 of 4. So adding, removing or
            /// reordering a parameter also means updating the number. ResponseTo_NodeMessage_Id,
            /// ResponseExpected_Indicator and NodeMessage_Id are sent as null when the caller
            /// leaves them out.
            /// </summary>
            public System.Threading.Tasks.Task<int?> NodeMessages_CreateMessageAsync(int? Source_ClusterNode_Id, int? Target_ClusterNode_Id, Privobex.Data.VarBinaryInput Message_Bytes, int? ResponseTo_NodeMessage_Id = null, Privobex.Data.YNIndicator? ResponseExpected_Indicator = null, int? NodeMessage_Id = null)
            {
                // The task from ExecuteScalarAsync is returned as is, not awaited. Because this
                // method is not marked async, an exception thrown while ArgFactory builds the
                // arguments reaches the caller at once instead of being stored in the returned
                // task. The same holds for every Async method in this class.
                return this.ExecuteScalarAsync<int?>("NodeMessages_CreateMessage", ArgFactory.NodeMessages_CreateMessage(Source_ClusterNode_Id, Target_ClusterNode_Id, Message_Bytes, ResponseTo_NodeMessage_Id, ResponseExpected_Indicator, NodeMessage_Id), 5);
            }

            /// <summary>
            /// The synchronous read returns the IEnumerable that EnumerateTable gives back, while
            /// its async twin returns an IList. Code that switches between the two gets a different
            /// collection type, with Count and indexing only on the async side.
            /// </summary>
            public System.Collections.Generic.IEnumerable<Tables.NodeMessages> NodeMessages_GetMessagesForNode(int? Target_ClusterNode_Id)
            {
                return this.EnumerateTable<Tables.NodeMessages>("NodeMessages_GetMessagesForNode", ArgFactory.NodeMessages_GetMessagesForNode(Target_ClusterNode_Id));
            }

            /// <summary>
            /// Uses the same procedure name and ArgFactory call as the synchronous read above. A
            /// change to either string or argument list has to be made in both methods, or the two
            /// will query different things.
            /// </summary>
            public System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.NodeMessages>> NodeMessages_GetMessagesForNodeAsync(int? Target_ClusterNode_Id)
            {
                return this.ExecuteTableAsync<Tables.NodeMessages>("NodeMessages_GetMessagesForNode", ArgFactory.NodeMessages_GetMessagesForNode(Target_ClusterNode_Id));
            }

            /// <summary>
            /// Expiration_Date is required by position but nullable, so null compiles and is passed
            /// on unchanged. Deleted_Count is the second of two arguments and sits at index 1,
            /// which matches the 1 given to ExecuteScalar. If it is omitted, null is sent for it.
            /// </summary>
            public int? NodeMessages_PurgeMessages(System.DateTime? Expiration_Date, int? Deleted_Count = null)
            {
                return this.ExecuteScalar<int?>("NodeMessages_PurgeMessages", ArgFactory.NodeMessages_PurgeMessages(Expiration_Date, Deleted_Count), 1);
            }

            /// <summary>
            /// Mirrors the synchronous purge exactly, including the index 1 for Deleted_Count. Keep
            /// both the index and the argument order the same in the two methods.
            /// </summary>
            public System.Threading.Tasks.Task<int?> NodeMessages_PurgeMessagesAsync(System.DateTime? Expiration_Date, int? Deleted_Count = null)
            {
                return this.ExecuteScalarAsync<int?>("NodeMessages_PurgeMessages", ArgFactory.NodeMessages_PurgeMessages(Expiration_Date, Deleted_Count), 1);
            }

            /// <summary>
            /// Subject and body go through ExecuteNonQuery and nothing comes back. A caller that
            /// needs the new notification's id gets none from this call.
            /// </summary>
            public void Notifications_AddNotification(string Subject_Text, string Body_Text)
            {
                this.ExecuteNonQuery("Notifications_AddNotification", ArgFactory.Notifications_AddNotification(Subject_Text, Body_Text));
            }

            /// <summary>
            /// Returns the non-generic Task from ExecuteNonQueryAsync. A caller has to await or
            /// otherwise observe it to know the procedure call has finished.
            /// </summary>
            public System.Threading.Tasks.Task Notifications_AddNotificationAsync(string Subject_Text, string Body_Text)
            {
                return this.ExecuteNonQueryAsync("Notifications_AddNotification", ArgFactory.Notifications_AddNotification(Subject_Text, Body_Text));
            }

            /// <summary>
            /// Notification_Id is int?, so a null id compiles and is handed to ArgFactory
            /// unchanged; nothing here checks it before the call.
            /// </summary>
            public void Notifications_DeleteNotification(int? Notification_Id)
            {
                this.ExecuteNonQuery("Notifications_DeleteNotification", ArgFactory.Notifications_DeleteNotification(Notification_Id));
            }

            public System.Threading.Tasks.Task Notifications_DeleteNotificationAsync(int? Notification_Id)
            {
                return this.ExecuteNonQueryAsync("Notifications_DeleteNotification", ArgFactory.Notifications_DeleteNotification(Notification_Id));
            }

            /// <summary>
            /// Reads a single row into a Tables.Notifications through ExecuteRow. What is returned
            /// when no row matches the id is decided by that helper, not here.
            /// </summary>
            public Tables.Notifications Notifications_GetNotification(int? Notification_Id)
            {
                return this.ExecuteRow<Tables.Notifications>("Notifications_GetNotification", ArgFactory.Notifications_GetNotification(Notification_Id));
            }

            public System.Threading.Tasks.Task<Tables.Notifications> Notifications_GetNotificationAsync(int? Notification_Id)
            {
                return this.ExecuteRowAsync<Tables.Notifications>("Notifications_GetNotification", ArgFactory.Notifications_GetNotification(Notification_Id));
            }

            /// <summary>
            /// Row_Count and IncludeUnread_Indicator have no defaults, so callers must pass both,
            /// even if only as null. YNIndicator? lets the indicator be left unset.
            /// </summary>
            public System.Collections.Generic.IEnumerable<Tables.Notifications> Notifications_GetNotifications(int? Row_Count, Privobex.Data.YNIndicator? IncludeUnread_Indicator)
            {
                return this.EnumerateTable<Tables.Notifications>("Notifications_GetNotifications", ArgFactory.Notifications_GetNotifications(Row_Count, IncludeUnread_Indicator));
            }

            public System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.Notifications>> Notifications_GetNotificationsAsync(int? Row_Count, Privobex.Data.YNIndicator? IncludeUnread_Indicator)
            {
                return this.ExecuteTableAsync<Tables.Notifications>("Notifications_GetNotifications", ArgFactory.Notifications_GetNotifications(Row_Count, IncludeUnread_Indicator));
            }

            /// <summary>
            /// Takes only Max_Count and returns nothing. The caller is not told how many
            /// notifications were removed, unlike NodeMessages_PurgeMessages, which returns an
            /// int?.
            /// </summary>
            public void Notifications_PurgeOldNotifications(int? Max_Count)
            {
                this.ExecuteNonQuery("Notifications_PurgeOldNotifications", ArgFactory.Notifications_PurgeOldNotifications(Max_Count));
            }

            public System.Threading.Tasks.Task Notifications_PurgeOldNotificationsAsync(int? Max_Count)
            {
                return this.ExecuteNonQueryAsync("Notifications_PurgeOldNotifications", ArgFactory.Notifications_PurgeOldNotifications(Max_Count));
            }

            /// <summary>
            /// The id and the YNIndicator? are passed through unchanged. A null Read_Indicator is
            /// not rejected here; it goes to ArgFactory as is.
            /// </summary>
            public void Notifications_SetReadIndicator(int? Notification_Id, Privobex.Data.YNIndicator? Read_Indicator)
            {
                this.ExecuteNonQuery("Notifications_SetReadIndicator", ArgFactory.Notifications_SetReadIndicator(Notification_Id, Read_Indicator));
            }

            public System.Threading.Tasks.Task Notifications_SetReadIndicatorAsync(int? Notification_Id, Privobex.Data.YNIndicator? Read_Indicator)
            {
                return this.ExecuteNonQueryAsync("Notifications_SetReadIndicator", ArgFactory.Notifications_SetReadIndicator(Notification_Id, Read_Indicator));
            }

            /// <summary>
            /// Package_Id is the eighth argument and so index 7, matching the 7 passed to
            /// ExecuteScalar. Everything from Build_Id onward is optional and defaults to null. The
            /// SHA-1 metadata hash is taken as a plain byte[], while binary content elsewhere in
            /// this class uses VarBinaryInput.
            /// </summary>
            public int? Packages_CreatePackage(string Package_Name, string PackageSource_Name, string Version_Text, int? Build_Id = null, int? AddedToBuildIn_Execution_Id = null, byte[] InitialMetadata_SHA1_Bytes = null, string PackageType_Code = null, int? Package_Id = null)
            {
                return this.ExecuteScalar<int?>("Packages_CreatePackage", ArgFactory.Packages_CreatePackage(Package_Name, PackageSource_Name, Version_Text, Build_Id, AddedToBuildIn_Execution_Id, InitialMetadata_SHA1_Bytes, PackageType_Code, Package_Id), 7);
            }

            /// <summary>
            /// Same argument list, defaults and index 7 as the synchronous create. Keep both in
            /// step when parameters change.
            /// </summary>
            public System.Threading.Tasks.Task<int?> Packages_CreatePackageAsync(string Package_Name, string PackageSource_Name, string Version_Text, int? Build_Id = null, int? AddedToBuildIn_Execution_Id = null, byte[] InitialMetadata_SHA1_Bytes = null, string PackageType_Code = null, int? Package_Id = null)
            {
                return this.ExecuteScalarAsync<int?>("Packages_CreatePackage", ArgFactory.Packages_CreatePackage(Package_Name, PackageSource_Name, Version_Text, Build_Id, AddedToBuildIn_Execution_Id, InitialMetadata_SHA1_Bytes, PackageType_Code, Package_Id), 7);
            }

            public void Packages_DeletePackage(int? Package_Id)
            {
                this.ExecuteNonQuery("Packages_DeletePackage", ArgFactory.Packages_DeletePackage(Package_Id));
            }

            public System.Threading.Tasks.Task Packages_DeletePackageAsync(int? Package_Id)
            {
                return this.ExecuteNonQueryAsync("Packages_DeletePackage", ArgFactory.Packages_DeletePackage(Package_Id));
            }

            /// <summary>
            /// Returns the Packages_Extended row type, the same type Packages_GetPackages yields.
            /// Rows from the single read and the list read can therefore be handled by the same
            /// code.
            /// </summary>
            public Tables.Packages_Extended Packages_GetPackage(int? Package_Id)
            {
                return this.ExecuteRow<Tables.Packages_Extended>("Packages_GetPackage", ArgFactory.Packages_GetPackage(Package_Id));
            }

            public System.Threading.Tasks.Task<Tables.Packages_Extended> Packages_GetPackageAsync(int? Package_Id)
            {
                return this.ExecuteRowAsync<Tables.Packages_Extended>("Packages_GetPackage", ArgFactory.Packages_GetPackage(Package_Id));
            }

            /// <summary>
            /// Build_Id has no default but is nullable. Package_Name and PackageSource_Name default
            /// to null, so a call with just a build id sends two null filters along with it.
            /// </summary>
            public System.Collections.Generic.IEnumerable<Tables.Packages_Extended> Packages_GetPackages(int? Build_Id, string Package_Name = null, string PackageSource_Name = null)
            {
                return this.EnumerateTable<Tables.Packages_Extended>("Packages_GetPackages", ArgFactory.Packages_GetPackages(Build_Id, Package_Name, PackageSource_Name));
            }

            public System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.Packages_Extended>> Packages_GetPackagesAsync(int? Build_Id, string Package_Name = null, string PackageSource_Name = null)
            {
                return this.ExecuteTableAsync<Tables.Packages_Extended>("Packages_GetPackages", ArgFactory.Packages_GetPackages(Build_Id, Package_Name, PackageSource_Name));
            }

            /// <summary>
            /// The id and the YNIndicator? go straight to ArgFactory. Nothing here checks that the
            /// package exists or that the indicator is set.
            /// </summary>
            public void Packages_SetActive(int? Package_Id, Privobex.Data.YNIndicator? Active_Indicator)
            {
                this.ExecuteNonQuery("Packages_SetActive", ArgFactory.Packages_SetActive(Package_Id, Active_Indicator));
            }

            public System.Threading.Tasks.Task Packages_SetActiveAsync(int? Package_Id, Privobex.Data.YNIndicator? Active_Indicator)
            {
                return this.ExecuteNonQueryAsync("Packages_SetActive", ArgFactory.Packages_SetActive(Package_Id, Active_Indicator));
            }

            /// <summary>
            /// There are no arguments, yet ArgFactory is still called, with none. That keeps every
            /// procedure call in this class on the same name-plus-ArgFactory pattern.
            /// </summary>
            public System.Collections.Generic.IEnumerable<Tables.Pipelines_UsedByApplications> Pipelines_GetPipelinesUsedByApplications()
            {
                return this.EnumerateTable<Tables.Pipelines_UsedByApplications>("Pipelines_GetPipelinesUsedByApplications", ArgFactory.Pipelines_GetPipelinesUsedByApplications());
            }

            public System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.Pipelines_UsedByApplications>> Pipelines_GetPipelinesUsedByApplicationsAsync()
            {
                return this.ExecuteTableAsync<Tables.Pipelines_UsedByApplications>("Pipelines_GetPipelinesUsedByApplications", ArgFactory.Pipelines_GetPipelinesUsedByApplications());
            }

            /// <summary>
            /// Old_Pipeline_Name and New_Pipeline_Name are both strings, and Include_Active and
            /// Include_Inactive are both YNIndicator?. Swapping either pair by position compiles
            /// without error, so named arguments guard against silently inverting a rename or a
            /// filter. LimitTo_Application_Id can be null.
            /// </summary>
            public void Pipelines_RenamePipeline(string Old_Pipeline_Name, string New_Pipeline_Name, int? LimitTo_Application_Id, Privobex.Data.YNIndicator? Include_Active, Privobex.Data.YNIndicator? Include_Inactive)
            {
                this.ExecuteNonQuery("Pipelines_RenamePipeline", ArgFactory.Pipelines_RenamePipeline(Old_Pipeline_Name, New_Pipeline_Name, LimitTo_Application_Id, Include_Active, Include_Inactive));
            }

            public System.Threading.Tasks.Task Pipelines_RenamePipelineAsync(string Old_Pipeline_Name, string New_Pipeline_Name, int? LimitTo_Application_Id, Privobex.Data.YNIndicator? Include_Active, Privobex.Data.YNIndicator? Include_Inactive)
            {
                return this.ExecuteNonQueryAsync("Pipelines_RenamePipeline", ArgFactory.Pipelines_RenamePipeline(Old_Pipeline_Name, New_Pipeline_Name, LimitTo_Application_Id, Include_Active, Include_Inactive));
            }

            /// <summary>
            /// Approval_Id is the eighth argument and so index 7, which is what ExecuteScalar
            /// receives. Build_Id and Requirement_Id are both int?, and the six strings share one
            /// type, so positional mistakes among them are not caught by the compiler.
            /// Comments_Text and Approval_Id default to null.
            /// </summary>
            public int? Promotions_AddApproval(int? Build_Id, string PipelineStage_Name, int? Requirement_Id, string RequirementType_Code, string User_Name, string Requirement_Description, string Comments_Text = null, int? Approval_Id = null)
            {
                return this.ExecuteScalar<int?>("Promotions_AddApproval", ArgFactory.Promotions_AddApproval(Build_Id, PipelineStage_Name, Requirement_Id, RequirementType_Code, User_Name, Requirement_Description, Comments_Text, Approval_Id), 7);
            }

            public System.Threading.Tasks.Task<int?> Promotions_AddApprovalAsync(int? Build_Id, string PipelineStage_Name, int? Requirement_Id, string RequirementType_Code, string User_Name, string Requirement_Description, string Comments_Text = null, int? Approval_Id = null)
            {
                return this.ExecuteScalarAsync<int?>("Promotions_AddApproval", ArgFactory.Promotions_AddApproval(Build_Id, PipelineStage_Name, Requirement_Id, RequirementType_Code, User_Name, Requirement_Description, Comments_Text, Approval_Id), 7);
            }

            /// <summary>
            /// Deletes by a nullable id, passed through unchecked. Nothing is returned to say
            /// whether an approval row was found.
            /// </summary>
            public void Promotions_DeleteApproval(int? Approval_Id)
            {
                this.ExecuteNonQuery("Promotions_DeleteApproval", ArgFactory.Promotions_DeleteApproval(Approval_Id));
            }

            public System.Threading.Tasks.Task Promotions_DeleteApprovalAsync(int? Approval_Id)
            {
                return this.ExecuteNonQueryAsync("Promotions_DeleteApproval", ArgFactory.Promotions_DeleteApproval(Approval_Id));
            }

            /// <summary>
            /// PipelineStage_Name has no default, while Approval_Id does. A caller that only has a
            /// build and stage must still pass the stage name, even if only as null.
            /// </summary>
            public System.Collections.Generic.IEnumerable<Tables.BuildApprovalsReceived_Extended> Promotions_GetApprovalsReceived(int? Build_Id, string PipelineStage_Name, int? Approval_Id = null)
            {
                return this.EnumerateTable<Tables.BuildApprovalsReceived_Extended>("Promotions_GetApprovalsReceived", ArgFactory.Promotions_GetApprovalsReceived(Build_Id, PipelineStage_Name, Approval_Id));
            }

            public System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.BuildApprovalsReceived_Extended>> Promotions_GetApprovalsReceivedAsync(int? Build_Id, string PipelineStage_Name, int? Approval_Id = null)
            {
                return this.ExecuteTableAsync<Tables.BuildApprovalsReceived_Extended>("Promotions_GetApprovalsReceived", ArgFactory.Promotions_GetApprovalsReceived(Build_Id, PipelineStage_Name, Approval_Id));
            }

            /// <summary>
            /// All five filters default to null. Calling with no arguments therefore sends five
            /// nulls to ArgFactory, and any combination of them can be supplied by name.
            /// </summary>
            public System.Collections.Generic.IEnumerable<Tables.BuildPromotionsScheduled_Extended> Promotions_GetScheduled(int? Application_Id = null, string Release_Number = null, string Build_Number = null, string PipelineStage_Name = null, System.DateTime? Before_Date = null)
            {
                return this.EnumerateTable<Tables.BuildPromotionsScheduled_Extended>("Promotions_GetScheduled", ArgFactory.Promotions_GetScheduled(Application_Id, Release_Number, Build_Number, PipelineStage_Name, Before_Date));
            }

            public System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.BuildPromotionsScheduled_Extended>> Promotions_GetScheduledAsync(int? Application_Id = null, string Release_Number = null, string Build_Number = null, string PipelineStage_Name = null, System.DateTime? Before_Date = null)
            {
                return this.ExecuteTableAsync<Tables.BuildPromotionsScheduled_Extended>("Promotions_GetScheduled", ArgFactory.Promotions_GetScheduled(Application_Id, Release_Number, Build_Number, PipelineStage_Name, Before_Date));
            }

            /// <summary>
            /// Returns the same BuildPromotionsScheduled_Extended row type as
            /// Promotions_GetScheduled, but is keyed by Build_Id rather than by application,
            /// release and build numbers. Results from the two reads can be combined or handled by
            /// one routine.
            /// </summary>
            public System.Collections.Generic.IEnumerable<Tables.BuildPromotionsScheduled_Extended> Promotions_GetScheduledForBuild(int? Build_Id, string PipelineStage_Name = null, System.DateTime? Before_Date = null)
            {
                return this.EnumerateTable<Tables.BuildPromotionsScheduled_Extended>("Promotions_GetScheduledForBuild", ArgFactory.Promotions_GetScheduledForBuild(Build_Id, PipelineStage_Name, Before_Date));
            }

            public System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.BuildPromotionsScheduled_Extended>> Promotions_GetScheduledForBuildAsync(int? Build_Id, string PipelineStage_Name = null, System.DateTime? Before_Date = null)
            {
                return this.ExecuteTableAsync<Tables.BuildPromotionsScheduled_Extended>("Promotions_GetScheduledForBuild", ArgFactory.Promotions_GetScheduledForBuild(Build_Id, PipelineStage_Name, Before_Date));
            }

            /// <summary>
            /// Promotion_Id is the eleventh argument and so index 10, matching the 10 given to
            /// ExecuteScalar. Only Promotion_Id has a default. Seven of the preceding parameters
            /// are strings or DateTime? values next to one another, so misordered positional
            /// arguments compile silently.
            /// </summary>
            public int? Promotions_ImportPromotion(int? Build_Id, System.DateTime? Promoted_Date, string PromotedBy_Name, string Comments_Text, string PromotionStatus_Name, string StatusOverriddenBy_User_Name, string StatusOverriddenReason_Text, System.DateTime? StatusOverridden_Date, Privobex.Data.YNIndicator? Forced_Indicator, string PipelineStage_Name, int? Promotion_Id = null)
            {
                return this.ExecuteScalar<int?>("Promotions_ImportPromotion", ArgFactory.Promotions_ImportPromotion(Build_Id, Promoted_Date, PromotedBy_Name, Comments_Text, PromotionStatus_Name, StatusOverriddenBy_User_Name, StatusOverriddenReason_Text, StatusOverridden_Date, Forced_Indicator, PipelineStage_Name, Promotion_Id), 10);
            }

            /// <summary>
            /// Same eleven arguments and index 10 as the synchronous import. A parameter added to
            /// one must be added to both, at the same position.
            /// </summary>
            public System.Threading.Tasks.Task<int?> Promotions_ImportPromotionAsync(int? Build_Id, System.DateTime? Promoted_Date, string PromotedBy_Name, string Comments_Text, string PromotionStatus_Name, string StatusOverriddenBy_User_Name, string StatusOverriddenReason_Text, System.DateTime? StatusOverridden_Date, Privobex.Data.YNIndicator? Forced_Indicator, string PipelineStage_Name, int? Promotion_Id = null)
            {
                return this.ExecuteScalarAsync<int?>("Promotions_ImportPromotion", ArgFactory.Promotions_ImportPromotion(Build_Id, Promoted_Date, PromotedBy_Name, Comments_Text, PromotionStatus_Name, StatusOverriddenBy_User_Name, StatusOverriddenReason_Text, StatusOverridden_Date, Forced_Indicator, PipelineStage_Name, Promotion_Id), 10);
            }

            /// <summary>
            /// Variables_Xml is passed as a plain string, and nothing here parses or validates it
            /// before it reaches ArgFactory. Comments_Text and Variables_Xml default to null, while
            /// PromoteOn_Date is required by position but nullable.
            /// </summary>
            public void Promotions_SchedulePromotion(int? Build_Id, string PipelineStage_Name, System.DateTime? PromoteOn_Date, string Comments_Text = null, string Variables_Xml = null)
            {
                this.ExecuteNonQuery("Promotions_SchedulePromotion", ArgFactory.Promotions_SchedulePromotion(Build_Id, PipelineStage_Name, PromoteOn_Date, Comments_Text, Variables_Xml));
            }

            public System.Threading.Tasks.Task Promotions_SchedulePromotionAsync(int? Build_Id, string PipelineStage_Name, System.DateTime? PromoteOn_Date, string Comments_Text = null, string Variables_Xml = null)
            {
                return this.ExecuteNonQueryAsync("Promotions_SchedulePromotion", ArgFactory.Promotions_SchedulePromotion(Build_Id, PipelineStage_Name, PromoteOn_Date, Comments_Text, Variables_Xml));
            }

            /// <summary>
            /// The build is identified by Application_Id, Release_Number and Build_Number, not by
            /// the Build_Id the other promotion methods use. Applicable_Indicator and Met_Indicator
            /// are separate YNIndicator? values of the same type, so swapping them positionally
            /// compiles.
            /// </summary>
            public void Promotions_SetAutomaticRequirementStatus(int? Requirement_Id, int? Application_Id, string Release_Number, string Build_Number, string PipelineStage_Name, Privobex.Data.YNIndicator? Applicable_Indicator, Privobex.Data.YNIndicator? Met_Indicator, string Requirement_Description)
            {
                this.ExecuteNonQuery("Promotions_SetAutomaticRequirementStatus", ArgFactory.Promotions_SetAutomaticRequirementStatus(Requirement_Id, Application_Id, Release_Number, Build_Number, PipelineStage_Name, Applicable_Indicator, Met_Indicator, Requirement_Description));
            }

            public System.Threading.Tasks.Task Promotions_SetAutomaticRequirementStatusAsync(int? Requirement_Id, int? Application_Id, string Release_Number, string Build_Number, string PipelineStage_Name, Privobex.Data.YNIndicator? Applicable_Indicator, Privobex.Data.YNIndicator? Met_Indicator, string Requirement_Description)
            {
                return this.ExecuteNonQueryAsync("Promotions_SetAutomaticRequirementStatus", ArgFactory.Promotions_SetAutomaticRequirementStatus(Requirement_Id, Application_Id, Release_Number, Build_Number, PipelineStage_Name, Applicable_Indicator, Met_Indicator, Requirement_Description));
            }

            /// <summary>
            /// Raft_Id is the fourth argument and so index 3, which matches the 3 given to
            /// ExecuteScalar. It defaults to null when omitted.
            /// </summary>
            public int? Rafts_CreateOrUpdateRaft(string Raft_Name, int? Environment_Id, string Raft_Configuration, int? Raft_Id = null)
            {
                return this.ExecuteScalar<int?>("Rafts_CreateOrUpdateRaft", ArgFactory.Rafts_CreateOrUpdateRaft(Raft_Name, Environment_Id, Raft_Configuration, Raft_Id), 3);
            }

            public System.Threading.Tasks.Task<int?> Rafts_CreateOrUpdateRaftAsync(string Raft_Name, int? Environment_Id, string Raft_Configuration, int? Raft_Id = null)
            {
                return this.ExecuteScalarAsync<int?>("Rafts_CreateOrUpdateRaft", ArgFactory.Rafts_CreateOrUpdateRaft(Raft_Name, Environment_Id, Raft_Configuration, Raft_Id), 3);
            }

            /// <summary>
            /// RaftItem_Id is the eighth argument and so index 7. ModifiedOn_Date is a
            /// DateTimeOffset?, unlike the DateTime? used elsewhere here, so callers keep the
            /// offset. The content goes in as a VarBinaryInput, and every parameter except
            /// RaftItem_Id must be supplied, if only as null.
            /// </summary>
            public int? Rafts_CreateOrUpdateRaftItem(int? Raft_Id, int? RaftItemType_Code, string RaftItem_Name, System.DateTimeOffset? ModifiedOn_Date, string ModifiedBy_User_Name, Privobex.Data.VarBinaryInput Content_Bytes, int? Application_Id, int? RaftItem_Id = null)
            {
                return this.ExecuteScalar<int?>("Rafts_CreateOrUpdateRaftItem", ArgFactory.Rafts_CreateOrUpdateRaftItem(Raft_Id, RaftItemType_Code, RaftItem_Name, ModifiedOn_Date, ModifiedBy_User_Name, Content_Bytes, Application_Id, RaftItem_Id), 7);
            }

            /// <summary>
            /// Same arguments and index 7 as the synchronous create-or-update.
            /// </summary>
            public System.Threading.Tasks.Task<int?> Rafts_CreateOrUpdateRaftItemAsync(int? Raft_Id, int? RaftItemType_Code, string RaftItem_Name, System.DateTimeOffset? ModifiedOn_Date, string ModifiedBy_User_Name, Privobex.Data.VarBinaryInput Content_Bytes, int? Application_Id, int? RaftItem_Id = null)
            {
                return this.ExecuteScalarAsync<int?>("Rafts_CreateOrUpdateRaftItem", ArgFactory.Rafts_CreateOrUpdateRaftItem(Raft_Id, RaftItemType_Code, RaftItem_Name, ModifiedOn_Date, ModifiedBy_User_Name, Content_Bytes, Application_Id, RaftItem_Id), 7);
            }

            /// <summary>
            /// Takes only the raft id and returns nothing. Any effect on the raft's items depends
            /// on the procedure, not on this wrapper.
            /// </summary>
            public void Rafts_DeleteRaft(int? Raft_Id)
            {
                this.ExecuteNonQuery("Rafts_DeleteRaft", ArgFactory.Rafts_DeleteRaft(Raft_Id));
            }

            public System.Threading.Tasks.Task Rafts_DeleteRaftAsync(int? Raft_Id)
            {
                return this.ExecuteNonQueryAsync("Rafts_DeleteRaft", ArgFactory.Rafts_DeleteRaft(Raft_Id));
            }

            /// <summary>
            /// PurgeHistory_Indicator has no default, so every call must choose a value, or pass
            /// null explicitly, alongside the item id.
            /// </summary>
            public void Rafts_DeleteRaftItem(int? RaftItem_Id, Privobex.Data.YNIndicator? PurgeHistory_Indicator)
            {
                this.ExecuteNonQuery("Rafts_DeleteRaftItem", ArgFactory.Rafts_DeleteRaftItem(RaftItem_Id, PurgeHistory_Indicator));
            }

            public System.Threading.Tasks.Task Rafts_DeleteRaftItemAsync(int? RaftItem_Id, Privobex.Data.YNIndicator? PurgeHistory_Indicator)
            {
                return this.ExecuteNonQueryAsync("Rafts_DeleteRaftItem", ArgFactory.Rafts_DeleteRaftItem(RaftItem_Id, PurgeHistory_Indicator));
            }

            /// <summary>
            /// A version is addressed by the pair of item id and version number, both int?.
            /// Swapping them compiles, since they share a type.
            /// </summary>
            public void Rafts_DeleteRaftItemVersion(int? RaftItem_Id, int? RaftItemVersion_Number)
            {
                this.ExecuteNonQuery("Rafts_DeleteRaftItemVersion", ArgFactory.Rafts_DeleteRaftItemVersion(RaftItem_Id, RaftItemVersion_Number));
            }

            public System.Threading.Tasks.Task Rafts_DeleteRaftItemVersionAsync(int? RaftItem_Id, int? RaftItemVersion_Number)
            {
                return this.ExecuteNonQueryAsync("Rafts_DeleteRaftItemVersion", ArgFactory.Rafts_DeleteRaftItemVersion(RaftItem_Id, RaftItemVersion_Number));
            }

            /// <summary>
            /// Both arguments are optional, so the raft can be looked up by id, by name, or with
            /// both sent as null. Which one wins when both are given is decided by the procedure.
            /// </summary>
            public Tables.Rafts Rafts_GetRaft(int? Raft_Id = null, string Raft_Name = null)
            {
                return this.ExecuteRow<Tables.Rafts>("Rafts_GetRaft", ArgFactory.Rafts_GetRaft(Raft_Id, Raft_Name));
            }

            public System.Threading.Tasks.Task<Tables.Rafts> Rafts_GetRaftAsync(int? Raft_Id = null, string Raft_Name = null)
            {
                return this.ExecuteRowAsync<Tables.Rafts>("Rafts_GetRaft", ArgFactory.Rafts_GetRaft(Raft_Id, Raft_Name));
            }

            /// <summary>
            /// Takes Raft_Id before Application_Id, while Rafts_GetRaftItemsAccessibleToApplication
            /// takes them in the reverse order. Both are int?, so copying a positional call from
            /// one method to the other compiles but sends each id to the wrong parameter.
            /// </summary>
            public System.Collections.Generic.IEnumerable<Tables.RaftItems_Extended> Rafts_GetRaftItems(int? Raft_Id, int? Application_Id, int? RaftItemType_Code = null, string RaftItem_Name = null)
            {
                return this.EnumerateTable<Tables.RaftItems_Extended>("Rafts_GetRaftItems", ArgFactory.Rafts_GetRaftItems(Raft_Id, Application_Id, RaftItemType_Code, RaftItem_Name));
            }

            public System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.RaftItems_Extended>> Rafts_GetRaftItemsAsync(int? Raft_Id, int? Application_Id, int? RaftItemType_Code = null, string RaftItem_Name = null)
            {
                return this.ExecuteTableAsync<Tables.RaftItems_Extended>("Rafts_GetRaftItems", ArgFactory.Rafts_GetRaftItems(Raft_Id, Application_Id, RaftItemType_Code, RaftItem_Name));
            }

            /// <summary>
            /// Application_Id comes first here, the reverse of Rafts_GetRaftItems. The same
            /// RaftItems_Extended row type is returned, so callers can treat both results alike.
            /// </summary>
            public System.Collections.Generic.IEnumerable<Tables.RaftItems_Extended> Rafts_GetRaftItemsAccessibleToApplication(int? Application_Id, int? Raft_Id, int? RaftItemType_Code = null, string RaftItem_Name = null)
            {
                return this.EnumerateTable<Tables.RaftItems_Extended>("Rafts_GetRaftItemsAccessibleToApplication", ArgFactory.Rafts_GetRaftItemsAccessibleToApplication(Application_Id, Raft_Id, RaftItemType_Code, RaftItem_Name));
            }

            public System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.RaftItems_Extended>> Rafts_GetRaftItemsAccessibleToApplicationAsync(int? Application_Id, int? Raft_Id, int? RaftItemType_Code = null, string RaftItem_Name = null)
            {
                return this.ExecuteTableAsync<Tables.RaftItems_Extended>("Rafts_GetRaftItemsAccessibleToApplication", ArgFactory.Rafts_GetRaftItemsAccessibleToApplication(Application_Id, Raft_Id, RaftItemType_Code, RaftItem_Name));
            }

            /// <summary>
            /// Lists versions for one item through EnumerateTable. Each row is a RaftItemVersions,
            /// a different type from the RaftItems_Extended rows the item reads return.
            /// </summary>
            public System.Collections.Generic.IEnumerable<Tables.RaftItemVersions> Rafts_GetRaftItemVersions(int? RaftItem_Id)
            {
                return this.EnumerateTable<Tables.RaftItemVersions>("Rafts_GetRaftItemVersions", ArgFactory.Rafts_GetRaftItemVersions(RaftItem_Id));
            }

            public System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.RaftItemVersions>> Rafts_GetRaftItemVersionsAsync(int? RaftItem_Id)
            {
                return this.ExecuteTableAsync<Tables.RaftItemVersions>("Rafts_GetRaftItemVersions", ArgFactory.Rafts_GetRaftItemVersions(RaftItem_Id));
            }

            /// <summary>
            /// No arguments. ArgFactory.Rafts_GetRafts is still called so the call keeps the shared
            /// name-plus-arguments shape.
            /// </summary>
            public System.Collections.Generic.IEnumerable<Tables.Rafts> Rafts_GetRafts()
            {
                return this.EnumerateTable<Tables.Rafts>("Rafts_GetRafts", ArgFactory.Rafts_GetRafts());
            }

            public System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.Rafts>> Rafts_GetRaftsAsync()
            {
                return this.ExecuteTableAsync<Tables.Rafts>("Rafts_GetRafts", ArgFactory.Rafts_GetRafts());
            }

            /// <summary>
            /// The whole sequence goes to ArgFactory as a single argument, and one procedure call
            /// carries all entries. The generic parameter accepts a sequence of any type
            /// implementing IDiscoveredRaftItemEntry, including structs, where IEnumerable
            /// covariance alone would not.
            /// </summary>
            public void Rafts_RecordDiscoveredItems<TDiscoveredRaftItemEntry>(System.Collections.Generic.IEnumerable<TDiscoveredRaftItemEntry> DiscoveredRaftItemEntry_Table) where TDiscoveredRaftItemEntry : TableTypes.IDiscoveredRaftItemEntry
            {
                this.ExecuteNonQuery("Rafts_RecordDiscoveredItems", ArgFactory.Rafts_RecordDiscoveredItems(DiscoveredRaftItemEntry_Table));
            }

            /// <summary>
            /// Same single-argument, whole-sequence call as the synchronous form. The constraint on
            /// the type parameter is repeated, because each generic method declares its own.
            /// </summary>
            public System.Threading.Tasks.Task Rafts_RecordDiscoveredItemsAsync<TDiscoveredRaftItemEntry>(System.Collections.Generic.IEnumerable<TDiscoveredRaftItemEntry> DiscoveredRaftItemEntry_Table) where TDiscoveredRaftItemEntry : TableTypes.IDiscoveredRaftItemEntry
            {
                return this.ExecuteNonQueryAsync("Rafts_RecordDiscoveredItems", ArgFactory.Rafts_RecordDiscoveredItems(DiscoveredRaftItemEntry_Table));
            }

            /// <summary>
            /// The item id and name are passed to ExecuteNonQuery. Nothing is returned, so the
            /// caller gets no confirmation beyond the method returning normally.
            /// </summary>
            public void Rafts_RenameRaftItem(int? RaftItem_Id, string RaftItem_Name)
            {
                this.ExecuteNonQuery("Rafts_RenameRaftItem", ArgFactory.Rafts_RenameRaftItem(RaftItem_Id, RaftItem_Name));
            }
        }
    }
}
#pragma warning restore 108
