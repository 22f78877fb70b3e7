/*
 * Static entry points for executions, log scopes, manual actions, image-based services,
 * infrastructure and issues, each of which forwards its call unchanged to the object held in
 * DB.Context.Default. Most members come in pairs: a blocking method, and an Async method that
 * returns a Task. No method keeps state of its own, and each one reads DB.Context.Default at the
 * moment it is called, so whatever that member holds then handles the call. Each method passes
 * every one of its parameters, in declaration order, to the context method of the same name.
 * Blocking methods that return several rows copy the sequence into a list with Enumerable.ToList,
 * while their Async forms return the context's Task of IList directly.
 */
#nullable enable
namespace Privobex.BuildMaster.Data
{
    public static partial class DB
    {
        /// <summary>
        /// Forwards all five arguments to the Default context's Executions_CompleteLogScope and
        /// returns nothing. A caller who passes only the first three sends null for
        /// HighestLogEntry_Level and SetHighest_Indicator, because default(int?) and
        /// default(YNIndicator?) are both null. For example, Executions_CompleteLogScope(12, 3,
        /// now) reaches the context as (12, 3, now, null, null).
        /// </summary>
        public static void Executions_CompleteLogScope(System.Nullable<int> Execution_Id, System.Nullable<int> Scope_Sequence, System.Nullable<System.DateTime> End_Date, System.Nullable<int> HighestLogEntry_Level = default(System.Nullable<int>), System.Nullable<Privobex.Data.YNIndicator> SetHighest_Indicator = default(System.Nullable<Privobex.Data.YNIndicator>))
        {
            DB.Context.Default.Executions_CompleteLogScope(Execution_Id, Scope_Sequence, End_Date, HighestLogEntry_Level, SetHighest_Indicator);
        }

        /// <summary>
        /// Returns the context's Task as it is rather than awaiting it, so no async state machine
        /// is added. An exception stored in that Task appears where the caller awaits it. An
        /// exception thrown synchronously by the context method itself appears at this call.
        /// </summary>
        public static System.Threading.Tasks.Task Executions_CompleteLogScopeAsync(System.Nullable<int> Execution_Id, System.Nullable<int> Scope_Sequence, System.Nullable<System.DateTime> End_Date, System.Nullable<int> HighestLogEntry_Level = default(System.Nullable<int>), System.Nullable<Privobex.Data.YNIndicator> SetHighest_Indicator = default(System.Nullable<Privobex.Data.YNIndicator>))
        {
            return DB.Context.Default.Executions_CompleteLogScopeAsync(Execution_Id, Scope_Sequence, End_Date, HighestLogEntry_Level, SetHighest_Indicator);
        }

        /// <summary>
        /// Hands back the nullable int from the context without inspecting it, so a null result
        /// reaches the caller unchanged. When AssignClusterNode_Indicator and Execution_Id are
        /// omitted, both go through as null, while Build_Id and Start_Date must always be supplied,
        /// although null is allowed by their types.
        /// </summary>
        public static System.Nullable<int> Executions_CreateBuildCompletionExecution(System.Nullable<int> Build_Id, System.Nullable<System.DateTime> Start_Date, System.Nullable<Privobex.Data.YNIndicator> AssignClusterNode_Indicator = default(System.Nullable<Privobex.Data.YNIndicator>), System.Nullable<int> Execution_Id = default(System.Nullable<int>))
        {
            return DB.Context.Default.Executions_CreateBuildCompletionExecution(Build_Id, Start_Date, AssignClusterNode_Indicator, Execution_Id);
        }

        /// <summary>
        /// Async form of the build-completion creation; the Task&lt;int?&gt; from the context is
        /// returned directly, with the same argument order and null defaults as the blocking form.
        /// </summary>
        public static System.Threading.Tasks.Task<System.Nullable<int>> Executions_CreateBuildCompletionExecutionAsync(System.Nullable<int> Build_Id, System.Nullable<System.DateTime> Start_Date, System.Nullable<Privobex.Data.YNIndicator> AssignClusterNode_Indicator = default(System.Nullable<Privobex.Data.YNIndicator>), System.Nullable<int> Execution_Id = default(System.Nullable<int>))
        {
            return DB.Context.Default.Executions_CreateBuildCompletionExecutionAsync(Build_Id, Start_Date, AssignClusterNode_Indicator, Execution_Id);
        }

        /// <summary>
        /// Generic over the row type of Variables_Table. The constraint to
        /// TableTypes.IDeploymentVariableEntry lets callers pass a sequence of any entry type that
        /// implements it, and the same type argument is stated explicitly on the context call.
        /// Unlike most create methods here, every parameter is required, so
        /// AssignClusterNode_Indicator and Execution_Id must be written out, even as null.
        /// Variables_Table is neither enumerated nor copied here before it is handed on.
        /// </summary>
        public static System.Nullable<int> Executions_CreateBuildExecution<TDeploymentVariableEntry>(System.Nullable<int> Build_Id, string? Script_Name, System.Nullable<int> Server_Id, System.Nullable<System.DateTime> Start_Date, System.Collections.Generic.IEnumerable<TDeploymentVariableEntry> Variables_Table, System.Nullable<Privobex.Data.YNIndicator> AssignClusterNode_Indicator, System.Nullable<int> Execution_Id) where TDeploymentVariableEntry : TableTypes.IDeploymentVariableEntry
        {
            return DB.Context.Default.Executions_CreateBuildExecution<TDeploymentVariableEntry>(Build_Id, Script_Name, Server_Id, Start_Date, Variables_Table, AssignClusterNode_Indicator, Execution_Id);
        }

        /// <summary>
        /// Async form of the generic build-execution creation; it carries the same type constraint
        /// and requires all seven arguments, and the context's Task&lt;int?&gt; is returned without
        /// awaiting.
        /// </summary>
        public static System.Threading.Tasks.Task<System.Nullable<int>> Executions_CreateBuildExecutionAsync<TDeploymentVariableEntry>(System.Nullable<int> Build_Id, string? Script_Name, System.Nullable<int> Server_Id, System.Nullable<System.DateTime> Start_Date, System.Collections.Generic.IEnumerable<TDeploymentVariableEntry> Variables_Table, System.Nullable<Privobex.Data.YNIndicator> AssignClusterNode_Indicator, System.Nullable<int> Execution_Id) where TDeploymentVariableEntry : TableTypes.IDeploymentVariableEntry
        {
            return DB.Context.Default.Executions_CreateBuildExecutionAsync<TDeploymentVariableEntry>(Build_Id, Script_Name, Server_Id, Start_Date, Variables_Table, AssignClusterNode_Indicator, Execution_Id);
        }

        /// <summary>
        /// Only Plan_Name and Application_Id must be given; the remaining three default to null.
        /// For example, Executions_CreateBuildTriggerExecution(planName, 5) reaches the context as
        /// (planName, 5, null, null, null).
        /// </summary>
        public static System.Nullable<int> Executions_CreateBuildTriggerExecution(string? Plan_Name, System.Nullable<int> Application_Id, System.Nullable<int> RepositoryMonitor_Id = default(System.Nullable<int>), System.Nullable<Privobex.Data.YNIndicator> AssignClusterNode_Indicator = default(System.Nullable<Privobex.Data.YNIndicator>), System.Nullable<int> Execution_Id = default(System.Nullable<int>))
        {
            return DB.Context.Default.Executions_CreateBuildTriggerExecution(Plan_Name, Application_Id, RepositoryMonitor_Id, AssignClusterNode_Indicator, Execution_Id);
        }

        /// <summary>
        /// Async form of the build-trigger creation, with the same optional trailing parameters;
        /// the returned Task&lt;int?&gt; comes straight from the context.
        /// </summary>
        public static System.Threading.Tasks.Task<System.Nullable<int>> Executions_CreateBuildTriggerExecutionAsync(string? Plan_Name, System.Nullable<int> Application_Id, System.Nullable<int> RepositoryMonitor_Id = default(System.Nullable<int>), System.Nullable<Privobex.Data.YNIndicator> AssignClusterNode_Indicator = default(System.Nullable<Privobex.Data.YNIndicator>), System.Nullable<int> Execution_Id = default(System.Nullable<int>))
        {
            return DB.Context.Default.Executions_CreateBuildTriggerExecutionAsync(Plan_Name, Application_Id, RepositoryMonitor_Id, AssignClusterNode_Indicator, Execution_Id);
        }

        /// <summary>
        /// PlanText_Bytes is a Privobex.Data.VarBinaryInput and is passed through untouched, with
        /// no conversion or length check here. EventOccurrence_Id is required, and the assignment
        /// indicator and id default to null.
        /// </summary>
        public static System.Nullable<int> Executions_CreateEventListenerExecution(Privobex.Data.VarBinaryInput PlanText_Bytes, System.Nullable<int> EventOccurrence_Id, System.Nullable<Privobex.Data.YNIndicator> AssignClusterNode_Indicator = default(System.Nullable<Privobex.Data.YNIndicator>), System.Nullable<int> Execution_Id = default(System.Nullable<int>))
        {
            return DB.Context.Default.Executions_CreateEventListenerExecution(PlanText_Bytes, EventOccurrence_Id, AssignClusterNode_Indicator, Execution_Id);
        }

        /// <summary>
        /// Async form of the event-listener creation; arguments and defaults match the blocking
        /// form, and the Task&lt;int?&gt; is returned directly.
        /// </summary>
        public static System.Threading.Tasks.Task<System.Nullable<int>> Executions_CreateEventListenerExecutionAsync(Privobex.Data.VarBinaryInput PlanText_Bytes, System.Nullable<int> EventOccurrence_Id, System.Nullable<Privobex.Data.YNIndicator> AssignClusterNode_Indicator = default(System.Nullable<Privobex.Data.YNIndicator>), System.Nullable<int> Execution_Id = default(System.Nullable<int>))
        {
            return DB.Context.Default.Executions_CreateEventListenerExecutionAsync(PlanText_Bytes, EventOccurrence_Id, AssignClusterNode_Indicator, Execution_Id);
        }

        /// <summary>
        /// Parent_Scope_Sequence must be supplied, though it may be null, whereas Scope_Sequence is
        /// optional and defaults to null. Scope_Name here comes second, before
        /// Parent_Scope_Sequence, which is the reverse of the order in Executions_ImportLogScope,
        /// so positional calls need checking when moving between the two.
        /// </summary>
        public static System.Nullable<int> Executions_CreateLogScope(System.Nullable<int> Execution_Id, Privobex.Data.VarBinaryInput Scope_Name, System.Nullable<int> Parent_Scope_Sequence, System.Nullable<System.DateTime> Start_Date, System.Nullable<int> Scope_Sequence = default(System.Nullable<int>))
        {
            return DB.Context.Default.Executions_CreateLogScope(Execution_Id, Scope_Name, Parent_Scope_Sequence, Start_Date, Scope_Sequence);
        }

        /// <summary>
        /// Async form of log-scope creation; the Task&lt;int?&gt; from the context is returned
        /// without awaiting, and the parameter order is the same as in the blocking form.
        /// </summary>
        public static System.Threading.Tasks.Task<System.Nullable<int>> Executions_CreateLogScopeAsync(System.Nullable<int> Execution_Id, Privobex.Data.VarBinaryInput Scope_Name, System.Nullable<int> Parent_Scope_Sequence, System.Nullable<System.DateTime> Start_Date, System.Nullable<int> Scope_Sequence = default(System.Nullable<int>))
        {
            return DB.Context.Default.Executions_CreateLogScopeAsync(Execution_Id, Scope_Name, Parent_Scope_Sequence, Start_Date, Scope_Sequence);
        }

        /// <summary>
        /// Both strings are nullable and are forwarded as given. The indicator and Execution_Id
        /// default to null when omitted, so a two-argument call reaches the context as (typeName,
        /// configuration, null, null).
        /// </summary>
        public static System.Nullable<int> Executions_CreateManualExecution(string? ExecutionType_Name, string? Execution_Configuration, System.Nullable<Privobex.Data.YNIndicator> AssignClusterNode_Indicator = default(System.Nullable<Privobex.Data.YNIndicator>), System.Nullable<int> Execution_Id = default(System.Nullable<int>))
        {
            return DB.Context.Default.Executions_CreateManualExecution(ExecutionType_Name, Execution_Configuration, AssignClusterNode_Indicator, Execution_Id);
        }

        /// <summary>
        /// Async form of manual-execution creation, returning the context's Task&lt;int?&gt;
        /// unchanged.
        /// </summary>
        public static System.Threading.Tasks.Task<System.Nullable<int>> Executions_CreateManualExecutionAsync(string? ExecutionType_Name, string? Execution_Configuration, System.Nullable<Privobex.Data.YNIndicator> AssignClusterNode_Indicator = default(System.Nullable<Privobex.Data.YNIndicator>), System.Nullable<int> Execution_Id = default(System.Nullable<int>))
        {
            return DB.Context.Default.Executions_CreateManualExecutionAsync(ExecutionType_Name, Execution_Configuration, AssignClusterNode_Indicator, Execution_Id);
        }

        /// <summary>
        /// Task_Name is the only non-nullable string among these parameters. Under #nullable
        /// enable, the compiler warns when null is passed for it, but nothing here rejects a null
        /// at runtime. Task_Description and ManualAction_Sequence default to null, and the nullable
        /// int from the context is returned as it is.
        /// </summary>
        public static System.Nullable<int> Executions_CreateOrUpdateManualAction(System.Nullable<int> Execution_Id, string? CompletedBy_User_Name, string? AssignedTo_Principal_Name, string Task_Name, string? Task_Description = null, System.Nullable<int> ManualAction_Sequence = default(System.Nullable<int>))
        {
            return DB.Context.Default.Executions_CreateOrUpdateManualAction(Execution_Id, CompletedBy_User_Name, AssignedTo_Principal_Name, Task_Name, Task_Description, ManualAction_Sequence);
        }

        /// <summary>
        /// Async form of the manual-action create-or-update; it has the same non-nullable Task_Name
        /// and the same defaults, and the Task is returned directly.
        /// </summary>
        public static System.Threading.Tasks.Task<System.Nullable<int>> Executions_CreateOrUpdateManualActionAsync(System.Nullable<int> Execution_Id, string? CompletedBy_User_Name, string? AssignedTo_Principal_Name, string Task_Name, string? Task_Description = null, System.Nullable<int> ManualAction_Sequence = default(System.Nullable<int>))
        {
            return DB.Context.Default.Executions_CreateOrUpdateManualActionAsync(Execution_Id, CompletedBy_User_Name, AssignedTo_Principal_Name, Task_Name, Task_Description, ManualAction_Sequence);
        }

        /// <summary>
        /// Generic in the same way as the build-execution creation: Variables_Table may be any
        /// sequence whose element type implements TableTypes.IDeploymentVariableEntry, and the type
        /// argument is passed explicitly. All five parameters are required, with no defaults.
        /// </summary>
        public static System.Nullable<int> Executions_CreatePipelineStageDeploymentExecution<TDeploymentVariableEntry>(System.Nullable<int> Promotion_Id, System.Nullable<System.DateTime> Start_Date, System.Collections.Generic.IEnumerable<TDeploymentVariableEntry> Variables_Table, System.Nullable<Privobex.Data.YNIndicator> AssignClusterNode_Indicator, System.Nullable<int> Execution_Id) where TDeploymentVariableEntry : TableTypes.IDeploymentVariableEntry
        {
            return DB.Context.Default.Executions_CreatePipelineStageDeploymentExecution<TDeploymentVariableEntry>(Promotion_Id, Start_Date, Variables_Table, AssignClusterNode_Indicator, Execution_Id);
        }

        /// <summary>
        /// Async form of the pipeline-stage deployment creation; it has the same constraint and
        /// required parameters, and the Task&lt;int?&gt; is returned without awaiting.
        /// </summary>
        public static System.Threading.Tasks.Task<System.Nullable<int>> Executions_CreatePipelineStageDeploymentExecutionAsync<TDeploymentVariableEntry>(System.Nullable<int> Promotion_Id, System.Nullable<System.DateTime> Start_Date, System.Collections.Generic.IEnumerable<TDeploymentVariableEntry> Variables_Table, System.Nullable<Privobex.Data.YNIndicator> AssignClusterNode_Indicator, System.Nullable<int> Execution_Id) where TDeploymentVariableEntry : TableTypes.IDeploymentVariableEntry
        {
            return DB.Context.Default.Executions_CreatePipelineStageDeploymentExecutionAsync<TDeploymentVariableEntry>(Promotion_Id, Start_Date, Variables_Table, AssignClusterNode_Indicator, Execution_Id);
        }

        /// <summary>
        /// Simulation_Indicator is required, although it may be null, while
        /// AssignClusterNode_Indicator and Execution_Id default to null. Nothing here interprets
        /// the indicator values.
        /// </summary>
        public static System.Nullable<int> Executions_CreateRetentionPolicyExecution(System.Nullable<int> RetentionPolicy_Id, System.Nullable<Privobex.Data.YNIndicator> Simulation_Indicator, System.Nullable<Privobex.Data.YNIndicator> AssignClusterNode_Indicator = default(System.Nullable<Privobex.Data.YNIndicator>), System.Nullable<int> Execution_Id = default(System.Nullable<int>))
        {
            return DB.Context.Default.Executions_CreateRetentionPolicyExecution(RetentionPolicy_Id, Simulation_Indicator, AssignClusterNode_Indicator, Execution_Id);
        }

        /// <summary>
        /// Async form of retention-policy execution creation; the argument order and defaults are
        /// unchanged, and the context's Task is returned.
        /// </summary>
        public static System.Threading.Tasks.Task<System.Nullable<int>> Executions_CreateRetentionPolicyExecutionAsync(System.Nullable<int> RetentionPolicy_Id, System.Nullable<Privobex.Data.YNIndicator> Simulation_Indicator, System.Nullable<Privobex.Data.YNIndicator> AssignClusterNode_Indicator = default(System.Nullable<Privobex.Data.YNIndicator>), System.Nullable<int> Execution_Id = default(System.Nullable<int>))
        {
            return DB.Context.Default.Executions_CreateRetentionPolicyExecutionAsync(RetentionPolicy_Id, Simulation_Indicator, AssignClusterNode_Indicator, Execution_Id);
        }

        /// <summary>
        /// Takes a sequence of any type implementing TableTypes.IFailExecutionEntry and hands it on
        /// without enumerating it. This method returns nothing, so the caller gets no count or
        /// per-row result from this layer.
        /// </summary>
        public static void Executions_FailExecutions<TFailExecutionEntry>(System.Collections.Generic.IEnumerable<TFailExecutionEntry> Executions) where TFailExecutionEntry : TableTypes.IFailExecutionEntry
        {
            DB.Context.Default.Executions_FailExecutions<TFailExecutionEntry>(Executions);
        }

        /// <summary>
        /// Async form of failing executions; the generic type argument is carried through, and the
        /// plain Task is returned directly.
        /// </summary>
        public static System.Threading.Tasks.Task Executions_FailExecutionsAsync<TFailExecutionEntry>(System.Collections.Generic.IEnumerable<TFailExecutionEntry> Executions) where TFailExecutionEntry : TableTypes.IFailExecutionEntry
        {
            return DB.Context.Default.Executions_FailExecutionsAsync<TFailExecutionEntry>(Executions);
        }

        /// <summary>
        /// Returns the BuildExecutions_Extended object from the context without a null check.
        /// Because the return type is not annotated as nullable under #nullable enable, callers get
        /// no compiler warning if a null comes back.
        /// </summary>
        public static Privobex.BuildMaster.Data.Tables.BuildExecutions_Extended Executions_GetBuildExecution(System.Nullable<int> Execution_Id)
        {
            return DB.Context.Default.Executions_GetBuildExecution(Execution_Id);
        }

        /// <summary>
        /// Async form of the build-execution lookup; the Task is returned unchanged.
        /// </summary>
        public static System.Threading.Tasks.Task<Privobex.BuildMaster.Data.Tables.BuildExecutions_Extended> Executions_GetBuildExecutionAsync(System.Nullable<int> Execution_Id)
        {
            return DB.Context.Default.Executions_GetBuildExecutionAsync(Execution_Id);
        }

        /// <summary>
        /// Same single-id lookup shape as the build-execution getter, returning
        /// BuildTriggerExecutions_Extended unchanged.
        /// </summary>
        public static Privobex.BuildMaster.Data.Tables.BuildTriggerExecutions_Extended Executions_GetBuildTriggerExecution(System.Nullable<int> Execution_Id)
        {
            return DB.Context.Default.Executions_GetBuildTriggerExecution(Execution_Id);
        }

        /// <summary>
        /// Async form of the build-trigger execution lookup.
        /// </summary>
        public static System.Threading.Tasks.Task<Privobex.BuildMaster.Data.Tables.BuildTriggerExecutions_Extended> Executions_GetBuildTriggerExecutionAsync(System.Nullable<int> Execution_Id)
        {
            return DB.Context.Default.Executions_GetBuildTriggerExecutionAsync(Execution_Id);
        }

        /// <summary>
        /// Single-id lookup returning EventListenerExecutions_Extended exactly as the context
        /// produces it.
        /// </summary>
        public static Privobex.BuildMaster.Data.Tables.EventListenerExecutions_Extended Executions_GetEventListenerExecution(System.Nullable<int> Execution_Id)
        {
            return DB.Context.Default.Executions_GetEventListenerExecution(Execution_Id);
        }

        /// <summary>
        /// Async form of the event-listener execution lookup.
        /// </summary>
        public static System.Threading.Tasks.Task<Privobex.BuildMaster.Data.Tables.EventListenerExecutions_Extended> Executions_GetEventListenerExecutionAsync(System.Nullable<int> Execution_Id)
        {
            return DB.Context.Default.Executions_GetEventListenerExecutionAsync(Execution_Id);
        }

        /// <summary>
        /// General execution lookup, returning Executions_Extended, which is also the row type
        /// returned by Executions_GetExecutions and Executions_GetExecutionsToExecuteOrCancel.
        /// </summary>
        public static Privobex.BuildMaster.Data.Tables.Executions_Extended Executions_GetExecution(System.Nullable<int> Execution_Id)
        {
            return DB.Context.Default.Executions_GetExecution(Execution_Id);
        }

        /// <summary>
        /// Async form of the general execution lookup.
        /// </summary>
        public static System.Threading.Tasks.Task<Privobex.BuildMaster.Data.Tables.Executions_Extended> Executions_GetExecutionAsync(System.Nullable<int> Execution_Id)
        {
            return DB.Context.Default.Executions_GetExecutionAsync(Execution_Id);
        }

        /// <summary>
        /// Returns an IList even when the context yields some other enumerable.
        /// </summary>
        public static System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.Executions_Related> Executions_GetExecutionAndRelated(System.Nullable<int> Execution_Id)
        {
            // Enumerable.ToList walks the whole sequence once, before returning, into a new List,
            // so later changes by the caller do not reach the source. If the context yields three
            // rows, the caller gets a List with Count 3. If the context returns null, ToList
            // throws ArgumentNullException.
            return System.Linq.Enumerable.ToList<Privobex.BuildMaster.Data.Tables.Executions_Related>(DB.Context.Default.Executions_GetExecutionAndRelated(Execution_Id));
        }

        /// <summary>
        /// Unlike the blocking form, nothing is copied here: the context already produces a Task of
        /// IList, which is returned as it is.
        /// </summary>
        public static System.Threading.Tasks.Task<System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.Executions_Related>> Executions_GetExecutionAndRelatedAsync(System.Nullable<int> Execution_Id)
        {
            return DB.Context.Default.Executions_GetExecutionAndRelatedAsync(Execution_Id);
        }

        /// <summary>
        /// Materializes the scope rows for one execution with ToList, so the returned list is fully
        /// built before the call returns.
        /// </summary>
        public static System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.ScopedExecutionLogs> Executions_GetExecutionLogScopes(System.Nullable<int> Execution_Id)
        {
            return System.Linq.Enumerable.ToList<Privobex.BuildMaster.Data.Tables.ScopedExecutionLogs>(DB.Context.Default.Executions_GetExecutionLogScopes(Execution_Id));
        }

        /// <summary>
        /// Async form of the scope listing; the context's IList is passed on without copying.
        /// </summary>
        public static System.Threading.Tasks.Task<System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.ScopedExecutionLogs>> Executions_GetExecutionLogScopesAsync(System.Nullable<int> Execution_Id)
        {
            return DB.Context.Default.Executions_GetExecutionLogScopesAsync(Execution_Id);
        }

        /// <summary>
        /// All three filters are optional. Executions_GetExecutions() reaches the context as (null,
        /// null, null), and Executions_GetExecutions(50) as (50, null, null). Whatever rows come
        /// back are copied into a new List.
        /// </summary>
        public static System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.Executions_Extended> Executions_GetExecutions(System.Nullable<int> Execution_Count = default(System.Nullable<int>), string? ExecutionRunState_Code = null, string? ExecutionStatus_Code = null)
        {
            return System.Linq.Enumerable.ToList<Privobex.BuildMaster.Data.Tables.Executions_Extended>(DB.Context.Default.Executions_GetExecutions(Execution_Count, ExecutionRunState_Code, ExecutionStatus_Code));
        }

        /// <summary>
        /// Async form of the filtered listing; it has the same null defaults, and the Task of IList
        /// is returned directly.
        /// </summary>
        public static System.Threading.Tasks.Task<System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.Executions_Extended>> Executions_GetExecutionsAsync(System.Nullable<int> Execution_Count = default(System.Nullable<int>), string? ExecutionRunState_Code = null, string? ExecutionStatus_Code = null)
        {
            return DB.Context.Default.Executions_GetExecutionsAsync(Execution_Count, ExecutionRunState_Code, ExecutionStatus_Code);
        }

        /// <summary>
        /// ClusterNode_Id defaults to null. The rows from the context are collected into a List
        /// before returning, so the caller can iterate it more than once without calling the
        /// context again.
        /// </summary>
        public static System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.Executions_Extended> Executions_GetExecutionsToExecuteOrCancel(System.Nullable<int> ClusterNode_Id = default(System.Nullable<int>))
        {
            return System.Linq.Enumerable.ToList<Privobex.BuildMaster.Data.Tables.Executions_Extended>(DB.Context.Default.Executions_GetExecutionsToExecuteOrCancel(ClusterNode_Id));
        }

        /// <summary>
        /// Async form of the to-execute-or-cancel listing, returning the context's Task unchanged.
        /// </summary>
        public static System.Threading.Tasks.Task<System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.Executions_Extended>> Executions_GetExecutionsToExecuteOrCancelAsync(System.Nullable<int> ClusterNode_Id = default(System.Nullable<int>))
        {
            return DB.Context.Default.Executions_GetExecutionsToExecuteOrCancelAsync(ClusterNode_Id);
        }

        /// <summary>
        /// All four parameters are required, although each may be null. The entries are copied into
        /// a List of ScopedExecutionLogEntries, the same row type that
        /// Executions_GetPartialExecutionLog returns.
        /// </summary>
        public static System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.ScopedExecutionLogEntries> Executions_GetLogEntries(System.Nullable<int> Execution_Id, System.Nullable<int> Scope_Sequence, System.Nullable<int> Minimum_Scope_HighestLogEntry_Level, System.Nullable<Privobex.Data.YNIndicator> IncludeDebug_Indicator)
        {
            return System.Linq.Enumerable.ToList<Privobex.BuildMaster.Data.Tables.ScopedExecutionLogEntries>(DB.Context.Default.Executions_GetLogEntries(Execution_Id, Scope_Sequence, Minimum_Scope_HighestLogEntry_Level, IncludeDebug_Indicator));
        }

        /// <summary>
        /// Async form of the log-entry listing; the IList inside the Task comes from the context,
        /// uncopied.
        /// </summary>
        public static System.Threading.Tasks.Task<System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.ScopedExecutionLogEntries>> Executions_GetLogEntriesAsync(System.Nullable<int> Execution_Id, System.Nullable<int> Scope_Sequence, System.Nullable<int> Minimum_Scope_HighestLogEntry_Level, System.Nullable<Privobex.Data.YNIndicator> IncludeDebug_Indicator)
        {
            return DB.Context.Default.Executions_GetLogEntriesAsync(Execution_Id, Scope_Sequence, Minimum_Scope_HighestLogEntry_Level, IncludeDebug_Indicator);
        }

        /// <summary>
        /// Both filters default to null, so a call with no arguments forwards (null, null). The
        /// result is copied into a new List.
        /// </summary>
        public static System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.ManualActionsInProgress_Extended> Executions_GetManualActionsInProgress(System.Nullable<int> Application_Id = default(System.Nullable<int>), string? AssignedTo_Principal_Name = null)
        {
            return System.Linq.Enumerable.ToList<Privobex.BuildMaster.Data.Tables.ManualActionsInProgress_Extended>(DB.Context.Default.Executions_GetManualActionsInProgress(Application_Id, AssignedTo_Principal_Name));
        }

        /// <summary>
        /// Async form of the in-progress manual-action listing.
        /// </summary>
        public static System.Threading.Tasks.Task<System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.ManualActionsInProgress_Extended>> Executions_GetManualActionsInProgressAsync(System.Nullable<int> Application_Id = default(System.Nullable<int>), string? AssignedTo_Principal_Name = null)
        {
            return DB.Context.Default.Executions_GetManualActionsInProgressAsync(Application_Id, AssignedTo_Principal_Name);
        }

        /// <summary>
        /// Single-id lookup returning ManualExecutions_Extended unchanged.
        /// </summary>
        public static Privobex.BuildMaster.Data.Tables.ManualExecutions_Extended Executions_GetManualExecution(System.Nullable<int> Execution_Id)
        {
            return DB.Context.Default.Executions_GetManualExecution(Execution_Id);
        }

        /// <summary>
        /// Async form of the manual-execution lookup.
        /// </summary>
        public static System.Threading.Tasks.Task<Privobex.BuildMaster.Data.Tables.ManualExecutions_Extended> Executions_GetManualExecutionAsync(System.Nullable<int> Execution_Id)
        {
            return DB.Context.Default.Executions_GetManualExecutionAsync(Execution_Id);
        }

        /// <summary>
        /// Max_LogEntry_Count is the only optional parameter. Executions_GetPartialExecutionLog(7,
        /// 100, indicator) reaches the context as (7, 100, indicator, null). The rows are copied
        /// into a List with ToList.
        /// </summary>
        public static System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.ScopedExecutionLogEntries> Executions_GetPartialExecutionLog(System.Nullable<int> Execution_Id, System.Nullable<int> Minimum_LogEntry_Sequence, System.Nullable<Privobex.Data.YNIndicator> IncludeDebug_Indicator, System.Nullable<int> Max_LogEntry_Count = default(System.Nullable<int>))
        {
            return System.Linq.Enumerable.ToList<Privobex.BuildMaster.Data.Tables.ScopedExecutionLogEntries>(DB.Context.Default.Executions_GetPartialExecutionLog(Execution_Id, Minimum_LogEntry_Sequence, IncludeDebug_Indicator, Max_LogEntry_Count));
        }

        /// <summary>
        /// Async form of the partial log read; it has the same default for Max_LogEntry_Count, and
        /// the context's Task of IList is returned directly.
        /// </summary>
        public static System.Threading.Tasks.Task<System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.ScopedExecutionLogEntries>> Executions_GetPartialExecutionLogAsync(System.Nullable<int> Execution_Id, System.Nullable<int> Minimum_LogEntry_Sequence, System.Nullable<Privobex.Data.YNIndicator> IncludeDebug_Indicator, System.Nullable<int> Max_LogEntry_Count = default(System.Nullable<int>))
        {
            return DB.Context.Default.Executions_GetPartialExecutionLogAsync(Execution_Id, Minimum_LogEntry_Sequence, IncludeDebug_Indicator, Max_LogEntry_Count);
        }

        /// <summary>
        /// Single-id lookup returning PipelineStageDeploymentExecutions_Extended unchanged.
        /// </summary>
        public static Privobex.BuildMaster.Data.Tables.PipelineStageDeploymentExecutions_Extended Executions_GetPipelineStageDeploymentExecution(System.Nullable<int> Execution_Id)
        {
            return DB.Context.Default.Executions_GetPipelineStageDeploymentExecution(Execution_Id);
        }

        /// <summary>
        /// Async form of the pipeline-stage deployment lookup.
        /// </summary>
        public static System.Threading.Tasks.Task<Privobex.BuildMaster.Data.Tables.PipelineStageDeploymentExecutions_Extended> Executions_GetPipelineStageDeploymentExecutionAsync(System.Nullable<int> Execution_Id)
        {
            return DB.Context.Default.Executions_GetPipelineStageDeploymentExecutionAsync(Execution_Id);
        }

        /// <summary>
        /// Unlike the other single-execution getters, this returns the RetentionPolicyExecutions
        /// table type rather than an _Extended type, so callers should not expect the same members.
        /// </summary>
        public static Privobex.BuildMaster.Data.Tables.RetentionPolicyExecutions Executions_GetRetentionPolicyExecution(System.Nullable<int> Execution_Id)
        {
            return DB.Context.Default.Executions_GetRetentionPolicyExecution(Execution_Id);
        }

        /// <summary>
        /// Async form of the retention-policy execution lookup.
        /// </summary>
        public static System.Threading.Tasks.Task<Privobex.BuildMaster.Data.Tables.RetentionPolicyExecutions> Executions_GetRetentionPolicyExecutionAsync(System.Nullable<int> Execution_Id)
        {
            return DB.Context.Default.Executions_GetRetentionPolicyExecutionAsync(Execution_Id);
        }

        /// <summary>
        /// Generic over the imported row type, which is constrained to
        /// TableTypes.IImportedScopedExecutionLogEntry. The sequence is handed on unenumerated, and
        /// nothing is returned.
        /// </summary>
        public static void Executions_ImportLogEntries<TImportedScopedExecutionLogEntry>(System.Collections.Generic.IEnumerable<TImportedScopedExecutionLogEntry> LogEntries_Table) where TImportedScopedExecutionLogEntry : TableTypes.IImportedScopedExecutionLogEntry
        {
            DB.Context.Default.Executions_ImportLogEntries<TImportedScopedExecutionLogEntry>(LogEntries_Table);
        }

        /// <summary>
        /// Async form of the log-entry import; it returns a plain Task from the context.
        /// </summary>
        public static System.Threading.Tasks.Task Executions_ImportLogEntriesAsync<TImportedScopedExecutionLogEntry>(System.Collections.Generic.IEnumerable<TImportedScopedExecutionLogEntry> LogEntries_Table) where TImportedScopedExecutionLogEntry : TableTypes.IImportedScopedExecutionLogEntry
        {
            return DB.Context.Default.Executions_ImportLogEntriesAsync<TImportedScopedExecutionLogEntry>(LogEntries_Table);
        }

        /// <summary>
        /// Every parameter is required, including End_Date and HighestLogEntry_Level, and
        /// Scope_Sequence is given explicitly rather than returned. Parameter order here puts
        /// Parent_Scope_Sequence before Scope_Name, the reverse of Executions_CreateLogScope.
        /// </summary>
        public static void Executions_ImportLogScope(System.Nullable<int> Execution_Id, System.Nullable<int> Scope_Sequence, System.Nullable<int> Parent_Scope_Sequence, Privobex.Data.VarBinaryInput Scope_Name, System.Nullable<System.DateTime> Start_Date, System.Nullable<System.DateTime> End_Date, System.Nullable<int> HighestLogEntry_Level)
        {
            DB.Context.Default.Executions_ImportLogScope(Execution_Id, Scope_Sequence, Parent_Scope_Sequence, Scope_Name, Start_Date, End_Date, HighestLogEntry_Level);
        }

        /// <summary>
        /// Async form of the log-scope import, with the same parameter order and a plain Task
        /// returned directly.
        /// </summary>
        public static System.Threading.Tasks.Task Executions_ImportLogScopeAsync(System.Nullable<int> Execution_Id, System.Nullable<int> Scope_Sequence, System.Nullable<int> Parent_Scope_Sequence, Privobex.Data.VarBinaryInput Scope_Name, System.Nullable<System.DateTime> Start_Date, System.Nullable<System.DateTime> End_Date, System.Nullable<int> HighestLogEntry_Level)
        {
            return DB.Context.Default.Executions_ImportLogScopeAsync(Execution_Id, Scope_Sequence, Parent_Scope_Sequence, Scope_Name, Start_Date, End_Date, HighestLogEntry_Level);
        }

        /// <summary>
        /// Returns the nullable string from the context as it is, not a bool, and a null result is
        /// passed through unchanged. CompletedBy_User_Name defaults to null.
        /// </summary>
        public static string? Executions_IsManualActionComplete(System.Nullable<int> Execution_Id, System.Nullable<int> ManualAction_Sequence, string? CompletedBy_User_Name = null)
        {
            return DB.Context.Default.Executions_IsManualActionComplete(Execution_Id, ManualAction_Sequence, CompletedBy_User_Name);
        }

        /// <summary>
        /// Async form of the manual-action completion check, returning the Task&lt;string?&gt; from
        /// the context.
        /// </summary>
        public static System.Threading.Tasks.Task<string?> Executions_IsManualActionCompleteAsync(System.Nullable<int> Execution_Id, System.Nullable<int> ManualAction_Sequence, string? CompletedBy_User_Name = null)
        {
            return DB.Context.Default.Executions_IsManualActionCompleteAsync(Execution_Id, ManualAction_Sequence, CompletedBy_User_Name);
        }

        /// <summary>
        /// KeepLastSystemExecutionCount defaults to null, and no range or sign check is made here,
        /// so a zero or negative count is forwarded as given.
        /// </summary>
        public static void Executions_PurgeSystemExecutions(System.Nullable<int> KeepLastSystemExecutionCount = default(System.Nullable<int>))
        {
            DB.Context.Default.Executions_PurgeSystemExecutions(KeepLastSystemExecutionCount);
        }

        /// <summary>
        /// Async form of the system-execution purge.
        /// </summary>
        public static System.Threading.Tasks.Task Executions_PurgeSystemExecutionsAsync(System.Nullable<int> KeepLastSystemExecutionCount = default(System.Nullable<int>))
        {
            return DB.Context.Default.Executions_PurgeSystemExecutionsAsync(KeepLastSystemExecutionCount);
        }

        /// <summary>
        /// ClusterNode_Id defaults to null, so Executions_ServiceStartCleanup() forwards a single
        /// null.
        /// </summary>
        public static void Executions_ServiceStartCleanup(System.Nullable<int> ClusterNode_Id = default(System.Nullable<int>))
        {
            DB.Context.Default.Executions_ServiceStartCleanup(ClusterNode_Id);
        }

        /// <summary>
        /// Async form of the service-start cleanup, returning the context's Task.
        /// </summary>
        public static System.Threading.Tasks.Task Executions_ServiceStartCleanupAsync(System.Nullable<int> ClusterNode_Id = default(System.Nullable<int>))
        {
            return DB.Context.Default.Executions_ServiceStartCleanupAsync(ClusterNode_Id);
        }

        /// <summary>
        /// Takes no arguments and forwards a parameterless call, so any information it acts on must
        /// come from the context object itself.
        /// </summary>
        public static void HandleError()
        {
            DB.Context.Default.HandleError();
        }

        /// <summary>
        /// Async form of HandleError, returning the context's Task unchanged.
        /// </summary>
        public static System.Threading.Tasks.Task HandleErrorAsync()
        {
            return DB.Context.Default.HandleErrorAsync();
        }

        /// <summary>
        /// The five strings, including Capabilities_Csv, are forwarded as single values without
        /// being split or validated here. ImageBasedService_Id comes last and defaults to null, and
        /// the nullable int result is returned as it is.
        /// </summary>
        public static System.Nullable<int> ImageBasedServices_CreateOrUpdateImageBasedService(string? ImageBasedService_Name, string? Capabilities_Csv, string? Repository_Name, string? TagFilter_Text, string? Credential_Name, System.Nullable<int> ImageBasedService_Id = default(System.Nullable<int>))
        {
            return DB.Context.Default.ImageBasedServices_CreateOrUpdateImageBasedService(ImageBasedService_Name, Capabilities_Csv, Repository_Name, TagFilter_Text, Credential_Name, ImageBasedService_Id);
        }

        /// <summary>
        /// Async form of the image-based service create-or-update, with the same argument order and
        /// default.
        /// </summary>
        public static System.Threading.Tasks.Task<System.Nullable<int>> ImageBasedServices_CreateOrUpdateImageBasedServiceAsync(string? ImageBasedService_Name, string? Capabilities_Csv, string? Repository_Name, string? TagFilter_Text, string? Credential_Name, System.Nullable<int> ImageBasedService_Id = default(System.Nullable<int>))
        {
            return DB.Context.Default.ImageBasedServices_CreateOrUpdateImageBasedServiceAsync(ImageBasedService_Name, Capabilities_Csv, Repository_Name, TagFilter_Text, Credential_Name, ImageBasedService_Id);
        }

        /// <summary>
        /// Requires the id, although it may be null, and returns nothing, so the caller gets no
        /// sign here of whether a row matched.
        /// </summary>
        public static void ImageBasedServices_DeleteImageBasedService(System.Nullable<int> ImageBasedService_Id)
        {
            DB.Context.Default.ImageBasedServices_DeleteImageBasedService(ImageBasedService_Id);
        }

        /// <summary>
        /// Async form of the image-based service deletion.
        /// </summary>
        public static System.Threading.Tasks.Task ImageBasedServices_DeleteImageBasedServiceAsync(System.Nullable<int> ImageBasedService_Id)
        {
            return DB.Context.Default.ImageBasedServices_DeleteImageBasedServiceAsync(ImageBasedService_Id);
        }

        /// <summary>
        /// Both lookup keys are optional. Passing only an id forwards (id, null), passing only a
        /// name needs the named argument ImageBasedService_Name, and passing neither forwards
        /// (null, null).
        /// </summary>
        public static Privobex.BuildMaster.Data.Tables.ImageBasedServices ImageBasedServices_GetImageBasedService(System.Nullable<int> ImageBasedService_Id = default(System.Nullable<int>), string? ImageBasedService_Name = null)
        {
            return DB.Context.Default.ImageBasedServices_GetImageBasedService(ImageBasedService_Id, ImageBasedService_Name);
        }

        /// <summary>
        /// Async form of the single image-based service lookup, with the same two null defaults.
        /// </summary>
        public static System.Threading.Tasks.Task<Privobex.BuildMaster.Data.Tables.ImageBasedServices> ImageBasedServices_GetImageBasedServiceAsync(System.Nullable<int> ImageBasedService_Id = default(System.Nullable<int>), string? ImageBasedService_Name = null)
        {
            return DB.Context.Default.ImageBasedServices_GetImageBasedServiceAsync(ImageBasedService_Id, ImageBasedService_Name);
        }

        /// <summary>
        /// Takes no arguments and copies every row the context yields into a new List of
        /// ImageBasedServices.
        /// </summary>
        public static System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.ImageBasedServices> ImageBasedServices_GetImageBasedServices()
        {
            return System.Linq.Enumerable.ToList<Privobex.BuildMaster.Data.Tables.ImageBasedServices>(DB.Context.Default.ImageBasedServices_GetImageBasedServices());
        }

        /// <summary>
        /// Async form of the image-based service listing; the context's IList is returned uncopied.
        /// </summary>
        public static System.Threading.Tasks.Task<System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.ImageBasedServices>> ImageBasedServices_GetImageBasedServicesAsync()
        {
            return DB.Context.Default.ImageBasedServices_GetImageBasedServicesAsync();
        }

        /// <summary>
        /// Returns the DB.Outputs.Infrastructure_GetInfrastructure object from the context
        /// unchanged, rather than a list or table type.
        /// </summary>
        public static DB.Outputs.Infrastructure_GetInfrastructure Infrastructure_GetInfrastructure()
        {
            return DB.Context.Default.Infrastructure_GetInfrastructure();
        }

        /// <summary>
        /// Async form of the infrastructure read.
        /// </summary>
        public static System.Threading.Tasks.Task<DB.Outputs.Infrastructure_GetInfrastructure> Infrastructure_GetInfrastructureAsync()
        {
            return DB.Context.Default.Infrastructure_GetInfrastructureAsync();
        }

        /// <summary>
        /// Takes both Application_Id and Issue_Id and forwards them in that order; no other values
        /// are passed.
        /// </summary>
        public static void Issues_CloseIssue(System.Nullable<int> Application_Id, System.Nullable<int> Issue_Id)
        {
            DB.Context.Default.Issues_CloseIssue(Application_Id, Issue_Id);
        }

        /// <summary>
        /// Async form of closing an issue.
        /// </summary>
        public static System.Threading.Tasks.Task Issues_CloseIssueAsync(System.Nullable<int> Application_Id, System.Nullable<int> Issue_Id)
        {
            return DB.Context.Default.Issues_CloseIssueAsync(Application_Id, Issue_Id);
        }

        /// <summary>
        /// The first six parameters are required, although each may be null, and the eight after
        /// Description_Text's companion Closed_Indicator default to null. For example, a call
        /// giving only the six required values reaches the context with eight trailing nulls,
        /// Issue_Id last. The nullable int from the context is returned unchanged.
        /// </summary>
        public static System.Nullable<int> Issues_CreateIssue(System.Nullable<int> Application_Id, System.Nullable<int> Release_Id, string? Type_Text, string? Title_Text, string? Description_Text, System.Nullable<Privobex.Data.YNIndicator> Closed_Indicator, string? Build_Number = null, string? CreatedBy_User_Name = null, System.Nullable<System.DateTime> CreatedOn_Date = default(System.Nullable<System.DateTime>), string? IssueTracker_IssueId_Text = null, string? IssueTracker_IssueStatus_Text = null, System.Nullable<System.DateTime> IssueTracker_LastSync_Date = default(System.Nullable<System.DateTime>), string? IssueTracker_IssueUrl_Text = null, System.Nullable<int> Issue_Id = default(System.Nullable<int>))
        {
            return DB.Context.Default.Issues_CreateIssue(Application_Id, Release_Id, Type_Text, Title_Text, Description_Text, Closed_Indicator, Build_Number, CreatedBy_User_Name, CreatedOn_Date, IssueTracker_IssueId_Text, IssueTracker_IssueStatus_Text, IssueTracker_LastSync_Date, IssueTracker_IssueUrl_Text, Issue_Id);
        }

        /// <summary>
        /// Async form of issue creation, with identical parameters and defaults; the
        /// Task&lt;int?&gt; is returned directly.
        /// </summary>
        public static System.Threading.Tasks.Task<System.Nullable<int>> Issues_CreateIssueAsync(System.Nullable<int> Application_Id, System.Nullable<int> Release_Id, string? Type_Text, string? Title_Text, string? Description_Text, System.Nullable<Privobex.Data.YNIndicator> Closed_Indicator, string? Build_Number = null, string? CreatedBy_User_Name = null, System.Nullable<System.DateTime> CreatedOn_Date = default(System.Nullable<System.DateTime>), string? IssueTracker_IssueId_Text = null, string? IssueTracker_IssueStatus_Text = null, System.Nullable<System.DateTime> IssueTracker_LastSync_Date = default(System.Nullable<System.DateTime>), string? IssueTracker_IssueUrl_Text = null, System.Nullable<int> Issue_Id = default(System.Nullable<int>))
        {
            return DB.Context.Default.Issues_CreateIssueAsync(Application_Id, Release_Id, Type_Text, Title_Text, Description_Text, Closed_Indicator, Build_Number, CreatedBy_User_Name, CreatedOn_Date, IssueTracker_IssueId_Text, IssueTracker_IssueStatus_Text, IssueTracker_LastSync_Date, IssueTracker_IssueUrl_Text, Issue_Id);
        }

        /// <summary>
        /// Uses the same two keys, in the same order, as closing an issue, and returns nothing.
        /// </summary>
        public static void Issues_DeleteIssue(System.Nullable<int> Application_Id, System.Nullable<int> Issue_Id)
        {
            DB.Context.Default.Issues_DeleteIssue(Application_Id, Issue_Id);
        }

        /// <summary>
        /// Async form of issue deletion.
        /// </summary>
        public static System.Threading.Tasks.Task Issues_DeleteIssueAsync(System.Nullable<int> Application_Id, System.Nullable<int> Issue_Id)
        {
            return DB.Context.Default.Issues_DeleteIssueAsync(Application_Id, Issue_Id);
        }

        /// <summary>
        /// Looks up by both Application_Id and Issue_Id and returns Issues_Extended unchanged.
        /// Among these members, this is the only method without an Async counterpart.
        /// </summary>
        public static Privobex.BuildMaster.Data.Tables.Issues_Extended Issues_GetIssue(System.Nullable<int> Application_Id, System.Nullable<int> Issue_Id)
        {
            return DB.Context.Default.Issues_GetIssue(Application_Id, Issue_Id);
        }
    }
}
