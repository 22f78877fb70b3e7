/*
 * Typed C# wrappers over named database procedures for executions, image-based services,
 * infrastructure, issues, log messages and node messages. Each method passes a procedure name and
 * an argument object from DB.Context.ArgFactory to a BuildMasterDatabaseContext helper, picked by
 * the shape of the result: ExecuteNonQuery for no result, ExecuteScalar for one value, ExecuteRow
 * for one row, EnumerateTable or ExecuteTableAsync for many rows, and Execute with
 * MultipleResultSets for the infrastructure snapshot. Most operations come as a synchronous and an
 * asynchronous method that share the same procedure name and argument builder, so a change to one
 * should be made to both. These methods keep no state of their own; everything goes through the
 * inherited context.
 */
using System;
using System.Collections.Generic;
using Privobex.Data;

namespace Privobex.BuildMaster.Data
{
    public static partial class DB
    {
        public sealed partial class Context : BuildMasterDatabaseContext
        {
            /// <summary>
            /// Both filters are optional and go to the argument builder as given, so leaving both
            /// null sends two null arguments rather than leaving them out. The task completes with
            /// the whole result as an IList. No synchronous twin appears in this part of Context.
            /// </summary>
            public System.Threading.Tasks.Task<IList<Tables.ManualActionsInProgress_Extended>> Executions_GetManualActionsInProgressAsync(int? Application_Id = null, string AssignedTo_Principal_Name = null)
            {
                return this.ExecuteTableAsync<Tables.ManualActionsInProgress_Extended>("Executions_GetManualActionsInProgress", DB.Context.ArgFactory.Executions_GetManualActionsInProgress(Application_Id, AssignedTo_Principal_Name));
            }
            /// <summary>
            /// Runs the procedure and maps a single row to ManualExecutions_Extended with
            /// ExecuteRow. Execution_Id is nullable in the signature but has no default, so every
            /// caller has to pass it explicitly, even when it is null.
            /// </summary>
            public Tables.ManualExecutions_Extended Executions_GetManualExecution(int? Execution_Id)
            {
                return this.ExecuteRow<Tables.ManualExecutions_Extended>("Executions_GetManualExecution", DB.Context.ArgFactory.Executions_GetManualExecution(Execution_Id));
            }
            /// <summary>
            /// Uses the same procedure name and argument builder as Executions_GetManualExecution,
            /// so both methods return the same row for the same id. Keep the two in step if the
            /// procedure or its parameters change.
            /// </summary>
            public System.Threading.Tasks.Task<Tables.ManualExecutions_Extended> Executions_GetManualExecutionAsync(int? Execution_Id)
            {
                return this.ExecuteRowAsync<Tables.ManualExecutions_Extended>("Executions_GetManualExecution", DB.Context.ArgFactory.Executions_GetManualExecution(Execution_Id));
            }
            /// <summary>
            /// The sync variant is typed only as IEnumerable, so callers should not assume the rows
            /// are already materialized or can be enumerated twice. Max_LogEntry_Count is the only
            /// optional argument and defaults to null. Minimum_LogEntry_Sequence and
            /// IncludeDebug_Indicator are forwarded unchanged.
            /// </summary>
            public IEnumerable<Tables.ScopedExecutionLogEntries> Executions_GetPartialExecutionLog(int? Execution_Id, int? Minimum_LogEntry_Sequence, YNIndicator? IncludeDebug_Indicator, int? Max_LogEntry_Count = null)
            {
                return this.EnumerateTable<Tables.ScopedExecutionLogEntries>("Executions_GetPartialExecutionLog", DB.Context.ArgFactory.Executions_GetPartialExecutionLog(Execution_Id, Minimum_LogEntry_Sequence, IncludeDebug_Indicator, Max_LogEntry_Count));
            }
            /// <summary>
            /// Unlike the synchronous method, this returns the rows as an IList inside a task
            /// through ExecuteTableAsync. That gives a counted collection for paging by
            /// Minimum_LogEntry_Sequence. The four arguments are passed in the same order as in
            /// Executions_GetPartialExecutionLog.
            /// </summary>
            public System.Threading.Tasks.Task<IList<Tables.ScopedExecutionLogEntries>> Executions_GetPartialExecutionLogAsync(int? Execution_Id, int? Minimum_LogEntry_Sequence, YNIndicator? IncludeDebug_Indicator, int? Max_LogEntry_Count = null)
            {
                return this.ExecuteTableAsync<Tables.ScopedExecutionLogEntries>("Executions_GetPartialExecutionLog", DB.Context.ArgFactory.Executions_GetPartialExecutionLog(Execution_Id, Minimum_LogEntry_Sequence, IncludeDebug_Indicator, Max_LogEntry_Count));
            }
            /// <summary>
            /// Maps one result row to PipelineStageDeploymentExecutions_Extended. The procedure
            /// name string must match the database procedure exactly, because it is the only thing
            /// linking this method to the server-side code.
            /// </summary>
            public Tables.PipelineStageDeploymentExecutions_Extended Executions_GetPipelineStageDeploymentExecution(int? Execution_Id)
            {
                return this.ExecuteRow<Tables.PipelineStageDeploymentExecutions_Extended>("Executions_GetPipelineStageDeploymentExecution", DB.Context.ArgFactory.Executions_GetPipelineStageDeploymentExecution(Execution_Id));
            }
            /// <summary>
            /// Async counterpart of Executions_GetPipelineStageDeploymentExecution. It builds the
            /// same arguments and awaits ExecuteRowAsync instead of blocking.
            /// </summary>
            public System.Threading.Tasks.Task<Tables.PipelineStageDeploymentExecutions_Extended> Executions_GetPipelineStageDeploymentExecutionAsync(int? Execution_Id)
            {
                return this.ExecuteRowAsync<Tables.PipelineStageDeploymentExecutions_Extended>("Executions_GetPipelineStageDeploymentExecution", DB.Context.ArgFactory.Executions_GetPipelineStageDeploymentExecution(Execution_Id));
            }
            /// <summary>
            /// Maps one row to RetentionPolicyExecutions, a non-extended table type, unlike the
            /// other execution lookups in this file.
            /// </summary>
            public Tables.RetentionPolicyExecutions Executions_GetRetentionPolicyExecution(int? Execution_Id)
            {
                return this.ExecuteRow<Tables.RetentionPolicyExecutions>("Executions_GetRetentionPolicyExecution", DB.Context.ArgFactory.Executions_GetRetentionPolicyExecution(Execution_Id));
            }
            public System.Threading.Tasks.Task<Tables.RetentionPolicyExecutions> Executions_GetRetentionPolicyExecutionAsync(int? Execution_Id)
            {
                return this.ExecuteRowAsync<Tables.RetentionPolicyExecutions>("Executions_GetRetentionPolicyExecution", DB.Context.ArgFactory.Executions_GetRetentionPolicyExecution(Execution_Id));
            }
            /// <summary>
            /// Sends the whole LogEntries_Table sequence in one call. The generic constraint lets
            /// any type that implements TableTypes.IImportedScopedExecutionLogEntry be passed
            /// without copying it into a fixed class first. Nothing is returned, so success only
            /// shows as the absence of an exception.
            /// </summary>
            public void Executions_ImportLogEntries<TImportedScopedExecutionLogEntry>(IEnumerable<TImportedScopedExecutionLogEntry> LogEntries_Table) where TImportedScopedExecutionLogEntry : TableTypes.IImportedScopedExecutionLogEntry
            {
                this.ExecuteNonQuery("Executions_ImportLogEntries", DB.Context.ArgFactory.Executions_ImportLogEntries(LogEntries_Table));
            }
            /// <summary>
            /// Same constraint and argument builder as the synchronous import. The returned Task
            /// has to be awaited, or failures inside the procedure are not observed by the caller.
            /// </summary>
            public System.Threading.Tasks.Task Executions_ImportLogEntriesAsync<TImportedScopedExecutionLogEntry>(IEnumerable<TImportedScopedExecutionLogEntry> LogEntries_Table) where TImportedScopedExecutionLogEntry : TableTypes.IImportedScopedExecutionLogEntry
            {
                return this.ExecuteNonQueryAsync("Executions_ImportLogEntries", DB.Context.ArgFactory.Executions_ImportLogEntries(LogEntries_Table));
            }
            /// <summary>
            /// Scope_Name is a VarBinaryInput, not a string, so callers must supply bytes.
            /// Parent_Scope_Sequence together with Scope_Sequence lets scopes nest. All seven
            /// arguments are required in the signature even though each is nullable.
            /// </summary>
            public void Executions_ImportLogScope(int? Execution_Id, int? Scope_Sequence, int? Parent_Scope_Sequence, VarBinaryInput Scope_Name, DateTime? Start_Date, DateTime? End_Date, int? HighestLogEntry_Level)
            {
                this.ExecuteNonQuery("Executions_ImportLogScope", DB.Context.ArgFactory.Executions_ImportLogScope(Execution_Id, Scope_Sequence, Parent_Scope_Sequence, Scope_Name, Start_Date, End_Date, HighestLogEntry_Level));
            }
            /// <summary>
            /// Async counterpart of Executions_ImportLogScope, with an identical parameter order.
            /// Swapping Scope_Sequence and Parent_Scope_Sequence at a call site would still
            /// compile, because both are int?, so check call sites carefully.
            /// </summary>
            public System.Threading.Tasks.Task Executions_ImportLogScopeAsync(int? Execution_Id, int? Scope_Sequence, int? Parent_Scope_Sequence, VarBinaryInput Scope_Name, DateTime? Start_Date, DateTime? End_Date, int? HighestLogEntry_Level)
            {
                return this.ExecuteNonQueryAsync("Executions_ImportLogScope", DB.Context.ArgFactory.Executions_ImportLogScope(Execution_Id, Scope_Sequence, Parent_Scope_Sequence, Scope_Name, Start_Date, End_Date, HighestLogEntry_Level));
            }
            /// <summary>
            /// Returns the procedure's result as a string through ExecuteScalar and does not turn
            /// it into a bool. The trailing 2 is passed straight to ExecuteScalar and must stay
            /// equal to the value used in the async variant.
            /// </summary>
            public string Executions_IsManualActionComplete(int? Execution_Id, int? ManualAction_Sequence, string CompletedBy_User_Name = null)
            {
                return this.ExecuteScalar<string>("Executions_IsManualActionComplete", DB.Context.ArgFactory.Executions_IsManualActionComplete(Execution_Id, ManualAction_Sequence, CompletedBy_User_Name), 2);
            }
            /// <summary>
            /// Async twin of Executions_IsManualActionComplete. It passes the same arguments and
            /// the same trailing 2 to ExecuteScalarAsync.
            /// </summary>
            public System.Threading.Tasks.Task<string> Executions_IsManualActionCompleteAsync(int? Execution_Id, int? ManualAction_Sequence, string CompletedBy_User_Name = null)
            {
                return this.ExecuteScalarAsync<string>("Executions_IsManualActionComplete", DB.Context.ArgFactory.Executions_IsManualActionComplete(Execution_Id, ManualAction_Sequence, CompletedBy_User_Name), 2);
            }
            /// <summary>
            /// KeepLastSystemExecutionCount defaults to null and is forwarded as is. Any limit
            /// applied when it is null is decided by the procedure, not here.
            /// </summary>
            public void Executions_PurgeSystemExecutions(int? KeepLastSystemExecutionCount = null)
            {
                this.ExecuteNonQuery("Executions_PurgeSystemExecutions", DB.Context.ArgFactory.Executions_PurgeSystemExecutions(KeepLastSystemExecutionCount));
            }
            public System.Threading.Tasks.Task Executions_PurgeSystemExecutionsAsync(int? KeepLastSystemExecutionCount = null)
            {
                return this.ExecuteNonQueryAsync("Executions_PurgeSystemExecutions", DB.Context.ArgFactory.Executions_PurgeSystemExecutions(KeepLastSystemExecutionCount));
            }
            /// <summary>
            /// ClusterNode_Id is optional and is forwarded as null when omitted. The method returns
            /// nothing, so callers get no count of what was cleaned up.
            /// </summary>
            public void Executions_ServiceStartCleanup(int? ClusterNode_Id = null)
            {
                this.ExecuteNonQuery("Executions_ServiceStartCleanup", DB.Context.ArgFactory.Executions_ServiceStartCleanup(ClusterNode_Id));
            }
            public System.Threading.Tasks.Task Executions_ServiceStartCleanupAsync(int? ClusterNode_Id = null)
            {
                return this.ExecuteNonQueryAsync("Executions_ServiceStartCleanup", DB.Context.ArgFactory.Executions_ServiceStartCleanup(ClusterNode_Id));
            }
            /// <summary>
            /// Takes no parameters, yet still goes through ArgFactory.HandleError so that it uses
            /// the same argument path as every other call in Context.
            /// </summary>
            public void HandleError()
            {
                this.ExecuteNonQuery("HandleError", DB.Context.ArgFactory.HandleError());
            }
            public System.Threading.Tasks.Task HandleErrorAsync()
            {
                return this.ExecuteNonQueryAsync("HandleError", DB.Context.ArgFactory.HandleError());
            }
            /// <summary>
            /// Takes five descriptive values plus an optional ImageBasedService_Id and returns an
            /// int? from ExecuteScalar. Capabilities_Csv is passed as one string, so callers do the
            /// joining. The trailing 5 must match the async variant.
            /// </summary>
            public int? ImageBasedServices_CreateOrUpdateImageBasedService(string ImageBasedService_Name, string Capabilities_Csv, string Repository_Name, string TagFilter_Text, string Credential_Name, int? ImageBasedService_Id = null)
            {
                return this.ExecuteScalar<int?>("ImageBasedServices_CreateOrUpdateImageBasedService", DB.Context.ArgFactory.ImageBasedServices_CreateOrUpdateImageBasedService(ImageBasedService_Name, Capabilities_Csv, Repository_Name, TagFilter_Text, Credential_Name, ImageBasedService_Id), 5);
            }
            /// <summary>
            /// Same argument order and trailing 5 as the synchronous create-or-update. Because
            /// every leading parameter is a string, a reordered call site still compiles, so match
            /// the arguments by name where possible.
            /// </summary>
            public System.Threading.Tasks.Task<int?> ImageBasedServices_CreateOrUpdateImageBasedServiceAsync(string ImageBasedService_Name, string Capabilities_Csv, string Repository_Name, string TagFilter_Text, string Credential_Name, int? ImageBasedService_Id = null)
            {
                return this.ExecuteScalarAsync<int?>("ImageBasedServices_CreateOrUpdateImageBasedService", DB.Context.ArgFactory.ImageBasedServices_CreateOrUpdateImageBasedService(ImageBasedService_Name, Capabilities_Csv, Repository_Name, TagFilter_Text, Credential_Name, ImageBasedService_Id), 5);
            }
            /// <summary>
            /// Deletes by id only and returns nothing. A null ImageBasedService_Id is passed
            /// through unchanged.
            /// </summary>
            public void ImageBasedServices_DeleteImageBasedService(int? ImageBasedService_Id)
            {
                this.ExecuteNonQuery("ImageBasedServices_DeleteImageBasedService", DB.Context.ArgFactory.ImageBasedServices_DeleteImageBasedService(ImageBasedService_Id));
            }
            public System.Threading.Tasks.Task ImageBasedServices_DeleteImageBasedServiceAsync(int? ImageBasedService_Id)
            {
                return this.ExecuteNonQueryAsync("ImageBasedServices_DeleteImageBasedService", DB.Context.ArgFactory.ImageBasedServices_DeleteImageBasedService(ImageBasedService_Id));
            }
            /// <summary>
            /// Both lookup keys are optional, so a caller can look up by id, by name, or pass both.
            /// ExecuteRow maps the single row to ImageBasedServices.
            /// </summary>
            public Tables.ImageBasedServices ImageBasedServices_GetImageBasedService(int? ImageBasedService_Id = null, string ImageBasedService_Name = null)
            {
                return this.ExecuteRow<Tables.ImageBasedServices>("ImageBasedServices_GetImageBasedService", DB.Context.ArgFactory.ImageBasedServices_GetImageBasedService(ImageBasedService_Id, ImageBasedService_Name));
            }
            public System.Threading.Tasks.Task<Tables.ImageBasedServices> ImageBasedServices_GetImageBasedServiceAsync(int? ImageBasedService_Id = null, string ImageBasedService_Name = null)
            {
                return this.ExecuteRowAsync<Tables.ImageBasedServices>("ImageBasedServices_GetImageBasedService", DB.Context.ArgFactory.ImageBasedServices_GetImageBasedService(ImageBasedService_Id, ImageBasedService_Name));
            }
            /// <summary>
            /// Takes no arguments and streams ImageBasedServices rows through EnumerateTable.
            /// Materialize the result before enumerating it more than once.
            /// </summary>
            public IEnumerable<Tables.ImageBasedServices> ImageBasedServices_GetImageBasedServices()
            {
                return this.EnumerateTable<Tables.ImageBasedServices>("ImageBasedServices_GetImageBasedServices", DB.Context.ArgFactory.ImageBasedServices_GetImageBasedServices());
            }
            public System.Threading.Tasks.Task<IList<Tables.ImageBasedServices>> ImageBasedServices_GetImageBasedServicesAsync()
            {
                return this.ExecuteTableAsync<Tables.ImageBasedServices>("ImageBasedServices_GetImageBasedServices", DB.Context.ArgFactory.ImageBasedServices_GetImageBasedServices());
            }
            /// <summary>
            /// The argument object is held in a local because it is used twice, first for the call
            /// and then as the target of CopyOutputValues. The using block disposes the reader even
            /// if one of the reads throws.
            /// </summary>
            public Outputs.Infrastructure_GetInfrastructure Infrastructure_GetInfrastructure()
            {
                var args = DB.Context.ArgFactory.Infrastructure_GetInfrastructure();
                using (var rdr = this.Execute("Infrastructure_GetInfrastructure", args, DatabaseCommandReturnType.MultipleResultSets))
                {
                    // The six ReadAndAdvance calls must stay in the order the procedure emits its
                    // result sets: Servers, Environments_Extended, ServerRoles_Extended,
                    // EnvironmentServers_Extended, ServerRoleServers, Variables. Each call reads
                    // one set and moves to the next, so inserting or reordering a read would map
                    // columns onto the wrong row type.
                    var tableServers = DatabaseContext.ReadAndAdvance<Tables.Servers>(rdr);
                    var tableEnvironments_Extended = DatabaseContext.ReadAndAdvance<Tables.Environments_Extended>(rdr);
                    var tableServerRoles_Extended = DatabaseContext.ReadAndAdvance<Tables.ServerRoles_Extended>(rdr);
                    var tableEnvironmentServers_Extended = DatabaseContext.ReadAndAdvance<Tables.EnvironmentServers_Extended>(rdr);
                    var tableServerRoleServers = DatabaseContext.ReadAndAdvance<Tables.ServerRoleServers>(rdr);
                    var tableVariables = DatabaseContext.ReadAndAdvance<Tables.Variables>(rdr);
                    // Runs only after all six result sets have been read, so the reader has been
                    // fully consumed before output values are copied into args.
                    rdr.CopyOutputValues(args);
                    // Puts the six lists into a single Outputs object, so callers get one
                    // consistent snapshot from one procedure call instead of six separate queries.
                    return new Outputs.Infrastructure_GetInfrastructure
                    {
                        Servers = tableServers,
                        Environments_Extended = tableEnvironments_Extended,
                        ServerRoles_Extended = tableServerRoles_Extended,
                        EnvironmentServers_Extended = tableEnvironmentServers_Extended,
                        ServerRoleServers = tableServerRoleServers,
                        Variables = tableVariables
                    };
                }
            }
            /// <summary>
            /// Mirrors Infrastructure_GetInfrastructure step by step. Each await uses
            /// ConfigureAwait(false), so continuations do not try to resume on a captured
            /// synchronization context.
            /// </summary>
            public async System.Threading.Tasks.Task<Outputs.Infrastructure_GetInfrastructure> Infrastructure_GetInfrastructureAsync()
            {
                var args = DB.Context.ArgFactory.Infrastructure_GetInfrastructure();
                using (var rdr = await this.ExecuteAsync("Infrastructure_GetInfrastructure", args, DatabaseCommandReturnType.MultipleResultSets).ConfigureAwait(false))
                {
                    // The awaited reads must keep the same order as in the synchronous method. The
                    // reader is shared and advanced sequentially, so these reads cannot be run in
                    // parallel.
                    var tableServers = await DatabaseContext.ReadAndAdvanceAsync<Tables.Servers>(rdr).ConfigureAwait(false);
                    var tableEnvironments_Extended = await DatabaseContext.ReadAndAdvanceAsync<Tables.Environments_Extended>(rdr).ConfigureAwait(false);
                    var tableServerRoles_Extended = await DatabaseContext.ReadAndAdvanceAsync<Tables.ServerRoles_Extended>(rdr).ConfigureAwait(false);
                    var tableEnvironmentServers_Extended = await DatabaseContext.ReadAndAdvanceAsync<Tables.EnvironmentServers_Extended>(rdr).ConfigureAwait(false);
                    var tableServerRoleServers = await DatabaseContext.ReadAndAdvanceAsync<Tables.ServerRoleServers>(rdr).ConfigureAwait(false);
                    var tableVariables = await DatabaseContext.ReadAndAdvanceAsync<Tables.Variables>(rdr).ConfigureAwait(false);
                    // Called after the final await, once every result set has been read, which
                    // matches the position of this call in the synchronous version.
                    rdr.CopyOutputValues(args);
                    return new Outputs.Infrastructure_GetInfrastructure
                    {
                        Servers = tableServers,
                        Environments_Extended = tableEnvironments_Extended,
                        ServerRoles_Extended = tableServerRoles_Extended,
                        EnvironmentServers_Extended = tableEnvironmentServers_Extended,
                        ServerRoleServers = tableServerRoleServers,
                        Variables = tableVariables
                    };
                }
            }
            /// <summary>
            /// Both Application_Id and Issue_Id are forwarded, so the issue is addressed within an
            /// application rather than by Issue_Id alone.
            /// </summary>
            public void Issues_CloseIssue(int? Application_Id, int? Issue_Id)
            {
                this.ExecuteNonQuery("Issues_CloseIssue", DB.Context.ArgFactory.Issues_CloseIssue(Application_Id, Issue_Id));
            }
            public System.Threading.Tasks.Task Issues_CloseIssueAsync(int? Application_Id, int? Issue_Id)
            {
                return this.ExecuteNonQueryAsync("Issues_CloseIssue", DB.Context.ArgFactory.Issues_CloseIssue(Application_Id, Issue_Id));
            }
            /// <summary>
            /// Fourteen parameters, the last eight optional. Optional values left out are sent as
            /// null; CreatedOn_Date is not filled in here. Returns an int? from ExecuteScalar. The
            /// trailing 13 must stay identical in the async variant.
            /// </summary>
            public int? Issues_CreateIssue(int? Application_Id, int? Release_Id, string Type_Text, string Title_Text, string Description_Text, YNIndicator? Closed_Indicator, string Build_Number = null, string CreatedBy_User_Name = null, DateTime? CreatedOn_Date = null, string IssueTracker_IssueId_Text = null, string IssueTracker_IssueStatus_Text = null, DateTime? IssueTracker_LastSync_Date = null, string IssueTracker_IssueUrl_Text = null, int? Issue_Id = null)
            {
                return this.ExecuteScalar<int?>("Issues_CreateIssue", DB.Context.ArgFactory.Issues_CreateIssue(Application_Id, Release_Id, Type_Text, Title_Text, Description_Text, Closed_Indicator, Build_Number, CreatedBy_User_Name, CreatedOn_Date, IssueTracker_IssueId_Text, IssueTracker_IssueStatus_Text, IssueTracker_LastSync_Date, IssueTracker_IssueUrl_Text, Issue_Id), 13);
            }
            /// <summary>
            /// Same fourteen arguments and trailing 13 as Issues_CreateIssue. Many adjacent
            /// parameters are strings, so positional call sites can swap values without a compile
            /// error.
            /// </summary>
            public System.Threading.Tasks.Task<int?> Issues_CreateIssueAsync(int? Application_Id, int? Release_Id, string Type_Text, string Title_Text, string Description_Text, YNIndicator? Closed_Indicator, string Build_Number = null, string CreatedBy_User_Name = null, DateTime? CreatedOn_Date = null, string IssueTracker_IssueId_Text = null, string IssueTracker_IssueStatus_Text = null, DateTime? IssueTracker_LastSync_Date = null, string IssueTracker_IssueUrl_Text = null, int? Issue_Id = null)
            {
                return this.ExecuteScalarAsync<int?>("Issues_CreateIssue", DB.Context.ArgFactory.Issues_CreateIssue(Application_Id, Release_Id, Type_Text, Title_Text, Description_Text, Closed_Indicator, Build_Number, CreatedBy_User_Name, CreatedOn_Date, IssueTracker_IssueId_Text, IssueTracker_IssueStatus_Text, IssueTracker_LastSync_Date, IssueTracker_IssueUrl_Text, Issue_Id), 13);
            }
            public void Issues_DeleteIssue(int? Application_Id, int? Issue_Id)
            {
                this.ExecuteNonQuery("Issues_DeleteIssue", DB.Context.ArgFactory.Issues_DeleteIssue(Application_Id, Issue_Id));
            }
            public System.Threading.Tasks.Task Issues_DeleteIssueAsync(int? Application_Id, int? Issue_Id)
            {
                return this.ExecuteNonQueryAsync("Issues_DeleteIssue", DB.Context.ArgFactory.Issues_DeleteIssue(Application_Id, Issue_Id));
            }
            /// <summary>
            /// Uses the same application-plus-issue key as close, delete and reopen, and maps the
            /// single row to Issues_Extended.
            /// </summary>
            public Tables.Issues_Extended Issues_GetIssue(int? Application_Id, int? Issue_Id)
            {
                return this.ExecuteRow<Tables.Issues_Extended>("Issues_GetIssue", DB.Context.ArgFactory.Issues_GetIssue(Application_Id, Issue_Id));
            }
            public System.Threading.Tasks.Task<Tables.Issues_Extended> Issues_GetIssueAsync(int? Application_Id, int? Issue_Id)
            {
                return this.ExecuteRowAsync<Tables.Issues_Extended>("Issues_GetIssue", DB.Context.ArgFactory.Issues_GetIssue(Application_Id, Issue_Id));
            }
            /// <summary>
            /// Both filters are optional. Leaving both out sends two nulls, and which rows come
            /// back then is decided by the procedure.
            /// </summary>
            public IEnumerable<Tables.Issues_Extended> Issues_GetIssues(int? Application_Id = null, int? Release_Id = null)
            {
                return this.EnumerateTable<Tables.Issues_Extended>("Issues_GetIssues", DB.Context.ArgFactory.Issues_GetIssues(Application_Id, Release_Id));
            }
            public System.Threading.Tasks.Task<IList<Tables.Issues_Extended>> Issues_GetIssuesAsync(int? Application_Id = null, int? Release_Id = null)
            {
                return this.ExecuteTableAsync<Tables.Issues_Extended>("Issues_GetIssues", DB.Context.ArgFactory.Issues_GetIssues(Application_Id, Release_Id));
            }
            public IEnumerable<Tables.Issues_Types> Issues_GetIssueTypes()
            {
                return this.EnumerateTable<Tables.Issues_Types>("Issues_GetIssueTypes", DB.Context.ArgFactory.Issues_GetIssueTypes());
            }
            public System.Threading.Tasks.Task<IList<Tables.Issues_Types>> Issues_GetIssueTypesAsync()
            {
                return this.ExecuteTableAsync<Tables.Issues_Types>("Issues_GetIssueTypes", DB.Context.ArgFactory.Issues_GetIssueTypes());
            }
            /// <summary>
            /// The counterpart of Issues_CloseIssue, with the same key pair and argument shape.
            /// </summary>
            public void Issues_ReopenIssue(int? Application_Id, int? Issue_Id)
            {
                this.ExecuteNonQuery("Issues_ReopenIssue", DB.Context.ArgFactory.Issues_ReopenIssue(Application_Id, Issue_Id));
            }
            public System.Threading.Tasks.Task Issues_ReopenIssueAsync(int? Application_Id, int? Issue_Id)
            {
                return this.ExecuteNonQueryAsync("Issues_ReopenIssue", DB.Context.ArgFactory.Issues_ReopenIssue(Application_Id, Issue_Id));
            }
            /// <summary>
            /// Application_Id, Issue_Id and Release_Id are required positionally, and the rest
            /// default to null. Whether a null field leaves the stored value unchanged is decided
            /// by the procedure, not by this wrapper.
            /// </summary>
            public void Issues_UpdateIssue(int? Application_Id, int? Issue_Id, int? Release_Id, string Type_Text = null, string Title_Text = null, string Description_Text = null, YNIndicator? Closed_Indicator = null, string IssueTracker_IssueStatus_Text = null, string IssueTracker_IssueUrl_Text = null, DateTime? IssueTracker_LastSync_Date = null)
            {
                this.ExecuteNonQuery("Issues_UpdateIssue", DB.Context.ArgFactory.Issues_UpdateIssue(Application_Id, Issue_Id, Release_Id, Type_Text, Title_Text, Description_Text, Closed_Indicator, IssueTracker_IssueStatus_Text, IssueTracker_IssueUrl_Text, IssueTracker_LastSync_Date));
            }
            public System.Threading.Tasks.Task Issues_UpdateIssueAsync(int? Application_Id, int? Issue_Id, int? Release_Id, string Type_Text = null, string Title_Text = null, string Description_Text = null, YNIndicator? Closed_Indicator = null, string IssueTracker_IssueStatus_Text = null, string IssueTracker_IssueUrl_Text = null, DateTime? IssueTracker_LastSync_Date = null)
            {
                return this.ExecuteNonQueryAsync("Issues_UpdateIssue", DB.Context.ArgFactory.Issues_UpdateIssue(Application_Id, Issue_Id, Release_Id, Type_Text, Title_Text, Description_Text, Closed_Indicator, IssueTracker_IssueStatus_Text, IssueTracker_IssueUrl_Text, IssueTracker_LastSync_Date));
            }
            /// <summary>
            /// Only Message_Text is required. Details_Bytes defaults to default(VarBinaryInput)
            /// rather than null, because it is a value passed through unchanged, and the remaining
            /// optional arguments default to null.
            /// </summary>
            public void LogMessages_AddMessage(string Message_Text, int? Message_Level = null, string Category_Name = null, VarBinaryInput Details_Bytes = default, int? Application_Id = null, int? EventListener_Id = null, int? Server_Id = null, YNIndicator? ShowNotification_Indicator = null)
            {
                this.ExecuteNonQuery("LogMessages_AddMessage", DB.Context.ArgFactory.LogMessages_AddMessage(Message_Text, Message_Level, Category_Name, Details_Bytes, Application_Id, EventListener_Id, Server_Id, ShowNotification_Indicator));
            }
            public System.Threading.Tasks.Task LogMessages_AddMessageAsync(string Message_Text, int? Message_Level = null, string Category_Name = null, VarBinaryInput Details_Bytes = default, int? Application_Id = null, int? EventListener_Id = null, int? Server_Id = null, YNIndicator? ShowNotification_Indicator = null)
            {
                return this.ExecuteNonQueryAsync("LogMessages_AddMessage", DB.Context.ArgFactory.LogMessages_AddMessage(Message_Text, Message_Level, Category_Name, Details_Bytes, Application_Id, EventListener_Id, Server_Id, ShowNotification_Indicator));
            }
            /// <summary>
            /// Both selectors are optional and forwarded together, so a single call can target an
            /// id, a category, or both.
            /// </summary>
            public void LogMessages_DeleteMessages(int? LogMessage_Id = null, string Category_Name = null)
            {
                this.ExecuteNonQuery("LogMessages_DeleteMessages", DB.Context.ArgFactory.LogMessages_DeleteMessages(LogMessage_Id, Category_Name));
            }
            public System.Threading.Tasks.Task LogMessages_DeleteMessagesAsync(int? LogMessage_Id = null, string Category_Name = null)
            {
                return this.ExecuteNonQueryAsync("LogMessages_DeleteMessages", DB.Context.ArgFactory.LogMessages_DeleteMessages(LogMessage_Id, Category_Name));
            }
            public IEnumerable<Tables.LogMessages_Categories> LogMessages_GetCategories()
            {
                return this.EnumerateTable<Tables.LogMessages_Categories>("LogMessages_GetCategories", DB.Context.ArgFactory.LogMessages_GetCategories());
            }
            public System.Threading.Tasks.Task<IList<Tables.LogMessages_Categories>> LogMessages_GetCategoriesAsync()
            {
                return this.ExecuteTableAsync<Tables.LogMessages_Categories>("LogMessages_GetCategories", DB.Context.ArgFactory.LogMessages_GetCategories());
            }
            public Tables.LogMessages_Extended LogMessages_GetMessage(int? LogMessage_Id)
            {
                return this.ExecuteRow<Tables.LogMessages_Extended>("LogMessages_GetMessage", DB.Context.ArgFactory.LogMessages_GetMessage(LogMessage_Id));
            }
            public System.Threading.Tasks.Task<Tables.LogMessages_Extended> LogMessages_GetMessageAsync(int? LogMessage_Id)
            {
                return this.ExecuteRowAsync<Tables.LogMessages_Extended>("LogMessages_GetMessage", DB.Context.ArgFactory.LogMessages_GetMessage(LogMessage_Id));
            }
            /// <summary>
            /// Row_Count is required positionally and limits the result on the procedure side. The
            /// other five filters default to null.
            /// </summary>
            public IEnumerable<Tables.LogMessages_Extended> LogMessages_GetMessages(int? Row_Count, int? Message_Level = null, string Category_Name = null, int? Application_Id = null, int? EventListener_Id = null, int? Server_Id = null)
            {
                return this.EnumerateTable<Tables.LogMessages_Extended>("LogMessages_GetMessages", DB.Context.ArgFactory.LogMessages_GetMessages(Row_Count, Message_Level, Category_Name, Application_Id, EventListener_Id, Server_Id));
            }
            public System.Threading.Tasks.Task<IList<Tables.LogMessages_Extended>> LogMessages_GetMessagesAsync(int? Row_Count, int? Message_Level = null, string Category_Name = null, int? Application_Id = null, int? EventListener_Id = null, int? Server_Id = null)
            {
                return this.ExecuteTableAsync<Tables.LogMessages_Extended>("LogMessages_GetMessages", DB.Context.ArgFactory.LogMessages_GetMessages(Row_Count, Message_Level, Category_Name, Application_Id, EventListener_Id, Server_Id));
            }
            /// <summary>
            /// Max_Count is required and forwarded unchanged. Nothing is returned to say how many
            /// messages were removed.
            /// </summary>
            public void LogMessages_PurgeOldMessages(int? Max_Count)
            {
                this.ExecuteNonQuery("LogMessages_PurgeOldMessages", DB.Context.ArgFactory.LogMessages_PurgeOldMessages(Max_Count));
            }
            public System.Threading.Tasks.Task LogMessages_PurgeOldMessagesAsync(int? Max_Count)
            {
                return this.ExecuteNonQueryAsync("LogMessages_PurgeOldMessages", DB.Context.ArgFactory.LogMessages_PurgeOldMessages(Max_Count));
            }
            /// <summary>
            /// Even though it is named as a send, this returns the rows the procedure produces,
            /// typed as NodeMessages, via EnumerateTable. Enumerate it only once, or materialize it
            /// first.
            /// </summary>
            public IEnumerable<Tables.NodeMessages> NodeMessages_BroadcastMessage(int? Source_ClusterNode_Id, VarBinaryInput Message_Bytes, YNIndicator? ResponseExpected_Indicator = null, string NodeType_Code = null)
            {
                return this.EnumerateTable<Tables.NodeMessages>("NodeMessages_BroadcastMessage", DB.Context.ArgFactory.NodeMessages_BroadcastMessage(Source_ClusterNode_Id, Message_Bytes, ResponseExpected_Indicator, NodeType_Code));
            }
            public System.Threading.Tasks.Task<IList<Tables.NodeMessages>> NodeMessages_BroadcastMessageAsync(int? Source_ClusterNode_Id, VarBinaryInput Message_Bytes, YNIndicator? ResponseExpected_Indicator = null, string NodeType_Code = null)
            {
                return this.ExecuteTableAsync<Tables.NodeMessages>("NodeMessages_BroadcastMessage", DB.Context.ArgFactory.NodeMessages_BroadcastMessage(Source_ClusterNode_Id, Message_Bytes, ResponseExpected_Indicator, NodeType_Code));
            }
            /// <summary>
            /// Returns an int? from ExecuteScalar. The trailing 5 is passed straight through, as in
            /// the other scalar calls. No async counterpart of this method appears in this part of
            /// Context.
            /// </summary>
            public int? NodeMessages_CreateMessage(int? Source_ClusterNode_Id, int? Target_ClusterNode_Id, VarBinaryInput Message_Bytes, int? ResponseTo_NodeMessage_Id = null, YNIndicator? ResponseExpected_Indicator = null, int? NodeMessage_Id = null)
            {
                return this.ExecuteScalar<int?>("NodeMessages_CreateMessage", DB.Context.ArgFactory.NodeMessages_CreateMessage(Source_ClusterNode_Id, Target_ClusterNode_Id, Message_Bytes, ResponseTo_NodeMessage_Id, ResponseExpected_Indicator, NodeMessage_Id), 5);
            }
        }
    }
}
