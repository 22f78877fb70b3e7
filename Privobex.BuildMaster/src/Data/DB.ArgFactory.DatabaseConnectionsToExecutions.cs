/*
 * Builds the parameter arrays that the enclosing database context sends with its calls for
 * database connections, environments, event listeners, events, exclusive locks and executions.
 * Each method maps its arguments one-to-one, in declaration order, to GenericDbParameter entries.
 * Each entry has an @-prefixed name, a DbType, a declared length (-1 where no length is given) and
 * a direction. The methods share no state and only allocate and return a new array, so they can be
 * called in any order. Id and sequence arguments marked InputOutput let a value come back from the
 * call. Table arguments use a two-argument constructor with no DbType or direction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Privobex.Data;
#nullable enable

namespace Privobex.BuildMaster.Data;

#pragma warning disable IDE1006
#pragma warning disable CS0162

public static partial class DB
{
    public sealed partial class Context : BuildMasterDatabaseContext
    {
        private static partial class ArgFactory
        {
            /// <summary>
            /// The name is declared as Unicode String with length 50, and the configuration is
            /// typed as Xml rather than text. DatabaseConnection_Id is the only InputOutput entry.
            /// It defaults to null, so a caller that omits it still sends the parameter and can
            /// read a value back from the last array element.
            /// </summary>
            public static GenericDbParameter[] DatabaseConnections_CreateOrUpdateConnection(
                string? DatabaseConnection_Name,
                string? DatabaseConnection_Description,
                string? DatabaseConnection_Configuration,
                int? ExecuteOn_Server_Id,
                int? Application_Id,
                int? Environment_Id,
                YNIndicator? RestrictEnvironment_Indicator,
                int? DatabaseConnection_Id = null)
            {
                // The array order follows the argument order, with the InputOutput id last. Code
                // that reads the returned id by position depends on that order, so keep it when
                // adding parameters.
                return
                [
                    new("@DatabaseConnection_Name", DbType.String, 50, ParameterDirection.Input, DatabaseConnection_Name),
                    new("@DatabaseConnection_Description", DbType.String, -1, ParameterDirection.Input, DatabaseConnection_Description),
                    new("@DatabaseConnection_Configuration", DbType.Xml, -1, ParameterDirection.Input, DatabaseConnection_Configuration),
                    new("@ExecuteOn_Server_Id", DbType.Int32, -1, ParameterDirection.Input, ExecuteOn_Server_Id),
                    new("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                    new("@Environment_Id", DbType.Int32, -1, ParameterDirection.Input, Environment_Id),
                    new("@RestrictEnvironment_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, RestrictEnvironment_Indicator),
                    new("@DatabaseConnection_Id", DbType.Int32, -1, ParameterDirection.InputOutput, DatabaseConnection_Id)
                ];
            }

            /// <summary>
            /// Sends one input-only id. Unlike the create-or-update method, nothing here is marked
            /// to come back from the call.
            /// </summary>
            public static GenericDbParameter[] DatabaseConnections_DeleteConnection(int? DatabaseConnection_Id)
            {
                return
                [
                    new("@DatabaseConnection_Id", DbType.Int32, -1, ParameterDirection.Input, DatabaseConnection_Id)
                ];
            }

            /// <summary>
            /// Same single input id parameter as DatabaseConnections_DeleteConnection. The two
            /// builders differ only in which call they feed.
            /// </summary>
            public static GenericDbParameter[] DatabaseConnections_GetConnection(int? DatabaseConnection_Id)
            {
                return
                [
                    new("@DatabaseConnection_Id", DbType.Int32, -1, ParameterDirection.Input, DatabaseConnection_Id)
                ];
            }

            /// <summary>
            /// Both filters are optional and default to null, but both entries are always present
            /// in the array, even when their values are null.
            /// </summary>
            public static GenericDbParameter[] DatabaseConnections_GetConnections(int? Application_Id = null, int? Environment_Id = null)
            {
                return
                [
                    new("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                    new("@Environment_Id", DbType.Int32, -1, ParameterDirection.Input, Environment_Id)
                ];
            }

            /// <summary>
            /// All five arguments default to null, so a call with no arguments still yields five
            /// entries. Environment_Name is non-Unicode AnsiString with length 50. ServerIds_Csv
            /// carries a list of server ids as one comma-separated AnsiString value with no
            /// declared length. Environment_Id is InputOutput, so its value can also come back from
            /// the call.
            /// </summary>
            public static GenericDbParameter[] Environments_CreateOrUpdateEnvironment(
                string? Environment_Name = null,
                string? ServerIds_Csv = null,
                int? Parent_Environment_Id = null,
                int? Display_Sequence = null,
                int? Environment_Id = null)
            {
                // The order here is name, server list, parent, sequence, then the InputOutput id.
                // That matches the signature, so positional readers of the array see the id at
                // index 4.
                return
                [
                    new("@Environment_Name", DbType.AnsiString, 50, ParameterDirection.Input, Environment_Name),
                    new("@ServerIds_Csv", DbType.AnsiString, -1, ParameterDirection.Input, ServerIds_Csv),
                    new("@Parent_Environment_Id", DbType.Int32, -1, ParameterDirection.Input, Parent_Environment_Id),
                    new("@Display_Sequence", DbType.Int32, -1, ParameterDirection.Input, Display_Sequence),
                    new("@Environment_Id", DbType.Int32, -1, ParameterDirection.InputOutput, Environment_Id)
                ];
            }

            /// <summary>
            /// Input-only id. Compare Environments_CreateOrUpdateEnvironment, where the same name
            /// is InputOutput.
            /// </summary>
            public static GenericDbParameter[] Environments_DeleteEnvironment(int? Environment_Id)
            {
                return
                [
                    new("@Environment_Id", DbType.Int32, -1, ParameterDirection.Input, Environment_Id)
                ];
            }

            /// <summary>
            /// One input id, built the same way as Environments_DeleteEnvironment.
            /// </summary>
            public static GenericDbParameter[] Environments_GetEnvironment(int? Environment_Id)
            {
                return
                [
                    new("@Environment_Id", DbType.Int32, -1, ParameterDirection.Input, Environment_Id)
                ];
            }

            /// <summary>
            /// Takes no arguments and returns an empty collection expression. The matching call
            /// therefore sends no parameters, rather than null.
            /// </summary>
            public static GenericDbParameter[] Environments_GetEnvironments()
            {
                return [];
            }

            /// <summary>
            /// The YNIndicator value is passed as-is as the entry value, typed
            /// AnsiStringFixedLength with no declared length. The same pattern is used for every
            /// YNIndicator argument in this class.
            /// </summary>
            public static GenericDbParameter[] Environments_GetEnvironmentsAndServers(YNIndicator? IncludeInactive_Servers_Indicator)
            {
                return
                [
                    new("@IncludeInactive_Servers_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, IncludeInactive_Servers_Indicator)
                ];
            }

            /// <summary>
            /// The first eight arguments are required, though each may be null. Only the delimiter
            /// and id have defaults. The four list arguments are comma-separated AnsiString values.
            /// PipelineStageName_Delimeter is declared with length 10, and Owner_User_Name uses
            /// 255, the user-name length used throughout this class.
            /// </summary>
            public static GenericDbParameter[] EventListeners_CreateOrUpdateEventListener(
                string? EventListener_Description,
                string? EventListener_Configuration,
                string? Owner_User_Name,
                YNIndicator? Active_Indicator,
                string? EventCodeList_Csv,
                string? ApplicationIdList_Csv,
                string? ApplicationGroupIdList_Csv,
                string? PipelineStageNameList_Csv,
                string? PipelineStageName_Delimeter = null,
                int? EventListener_Id = null)
            {
                // The description is Unicode String while the owner and lists are AnsiString, and
                // the configuration is Xml. EventListener_Id is last and is the only InputOutput
                // entry.
                return
                [
                    new("@EventListener_Description", DbType.String, -1, ParameterDirection.Input, EventListener_Description),
                    new("@EventListener_Configuration", DbType.Xml, -1, ParameterDirection.Input, EventListener_Configuration),
                    new("@Owner_User_Name", DbType.AnsiString, 255, ParameterDirection.Input, Owner_User_Name),
                    new("@Active_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, Active_Indicator),
                    new("@EventCodeList_Csv", DbType.AnsiString, -1, ParameterDirection.Input, EventCodeList_Csv),
                    new("@ApplicationIdList_Csv", DbType.AnsiString, -1, ParameterDirection.Input, ApplicationIdList_Csv),
                    new("@ApplicationGroupIdList_Csv", DbType.AnsiString, -1, ParameterDirection.Input, ApplicationGroupIdList_Csv),
                    new("@PipelineStageNameList_Csv", DbType.AnsiString, -1, ParameterDirection.Input, PipelineStageNameList_Csv),
                    new("@PipelineStageName_Delimeter", DbType.AnsiString, 10, ParameterDirection.Input, PipelineStageName_Delimeter),
                    new("@EventListener_Id", DbType.Int32, -1, ParameterDirection.InputOutput, EventListener_Id)
                ];
            }

            /// <summary>
            /// Single input-only listener id for deletion.
            /// </summary>
            public static GenericDbParameter[] EventListeners_DeleteEventListener(int? EventListener_Id)
            {
                return
                [
                    new("@EventListener_Id", DbType.Int32, -1, ParameterDirection.Input, EventListener_Id)
                ];
            }

            /// <summary>
            /// Single input-only listener id. Same shape as EventListeners_DeleteEventListener.
            /// </summary>
            public static GenericDbParameter[] EventListeners_GetEventListener(int? EventListener_Id)
            {
                return
                [
                    new("@EventListener_Id", DbType.Int32, -1, ParameterDirection.Input, EventListener_Id)
                ];
            }

            /// <summary>
            /// Owner_User_Name defaults to null. The entry is still always sent, with the same 255
            /// length used by EventListeners_CreateOrUpdateEventListener.
            /// </summary>
            public static GenericDbParameter[] EventListeners_GetEventListeners(string? Owner_User_Name = null)
            {
                return
                [
                    new("@Owner_User_Name", DbType.AnsiString, 255, ParameterDirection.Input, Owner_User_Name)
                ];
            }

            /// <summary>
            /// The parameter name keeps the EventOccurence spelling, which differs from the
            /// EventOccurrence spelling in the method name and in
            /// Executions_CreateEventListenerExecution. The database-side name must match this
            /// string exactly.
            /// </summary>
            public static GenericDbParameter[] Events_GetEventOccurrence(int? EventOccurence_Id)
            {
                return
                [
                    new("@EventOccurence_Id", DbType.Int32, -1, ParameterDirection.Input, EventOccurence_Id)
                ];
            }

            /// <summary>
            /// All three arguments are optional. After_EventOccurence_Id and Event_Count are plain
            /// Int32 inputs and are sent even when null.
            /// </summary>
            public static GenericDbParameter[] Events_GetEventOccurrences(int? Application_Id = null, int? Event_Count = null, int? After_EventOccurence_Id = null)
            {
                return
                [
                    new("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                    new("@Event_Count", DbType.Int32, -1, ParameterDirection.Input, Event_Count),
                    new("@After_EventOccurence_Id", DbType.Int32, -1, ParameterDirection.Input, After_EventOccurence_Id)
                ];
            }

            /// <summary>
            /// Event_Code is AnsiString with length 8. The five detail arguments are untyped
            /// objects sent as DbType.Object, so their runtime types reach the provider unchanged.
            /// Unused details default to null but still occupy their slots, so the array always has
            /// seven entries.
            /// </summary>
            public static GenericDbParameter[] Events_RaiseEvent(string? Event_Code, int? Application_Id = null, object? detail1 = null, object? detail2 = null, object? detail3 = null, object? detail4 = null, object? detail5 = null)
            {
                // detail1 through detail5 keep fixed names and positions. Passing a value in
                // detail3 while leaving detail1 null still yields entries @detail1 to @detail5 in
                // that order.
                return
                [
                    new("@Event_Code", DbType.AnsiString, 8, ParameterDirection.Input, Event_Code),
                    new("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                    new("@detail1", DbType.Object, -1, ParameterDirection.Input, detail1),
                    new("@detail2", DbType.Object, -1, ParameterDirection.Input, detail2),
                    new("@detail3", DbType.Object, -1, ParameterDirection.Input, detail3),
                    new("@detail4", DbType.Object, -1, ParameterDirection.Input, detail4),
                    new("@detail5", DbType.Object, -1, ParameterDirection.Input, detail5)
                ];
            }

            /// <summary>
            /// Token_Name is AnsiString with length 50. Lock_Sequence is InputOutput here, so a
            /// sequence number can come back from this call. ExclusiveLocks_ReleaseLock and
            /// ExclusiveLocks_TryAcquireLock take a parameter of the same name as plain input.
            /// </summary>
            public static GenericDbParameter[] ExclusiveLocks_EnterLock(string? Token_Name, int? Execution_Id, int? Lock_Sequence = null)
            {
                return
                [
                    new("@Token_Name", DbType.AnsiString, 50, ParameterDirection.Input, Token_Name),
                    new("@Execution_Id", DbType.Int32, -1, ParameterDirection.Input, Execution_Id),
                    new("@Lock_Sequence", DbType.Int32, -1, ParameterDirection.InputOutput, Lock_Sequence)
                ];
            }

            /// <summary>
            /// Both arguments are required, with no defaults. Token_Name uses the same length of 50
            /// as in the other lock builders.
            /// </summary>
            public static GenericDbParameter[] ExclusiveLocks_ReleaseLock(string? Token_Name, int? Lock_Sequence)
            {
                return
                [
                    new("@Token_Name", DbType.AnsiString, 50, ParameterDirection.Input, Token_Name),
                    new("@Lock_Sequence", DbType.Int32, -1, ParameterDirection.Input, Lock_Sequence)
                ];
            }

            /// <summary>
            /// Lock_Sequence is input only here. Acquired_Indicator is the InputOutput entry, and
            /// it defaults to null so callers normally omit it and read it back from the last
            /// element.
            /// </summary>
            public static GenericDbParameter[] ExclusiveLocks_TryAcquireLock(string? Token_Name, int? Lock_Sequence, YNIndicator? Acquired_Indicator = null)
            {
                return
                [
                    new("@Token_Name", DbType.AnsiString, 50, ParameterDirection.Input, Token_Name),
                    new("@Lock_Sequence", DbType.Int32, -1, ParameterDirection.Input, Lock_Sequence),
                    new("@Acquired_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.InputOutput, Acquired_Indicator)
                ];
            }

            /// <summary>
            /// LogEntries_Table is an untyped IEnumerable passed through the two-argument
            /// constructor, so its DbType and direction are not set in this method. Start_Sequence
            /// comes after the table, matching the signature order.
            /// </summary>
            public static GenericDbParameter[] Executions_AddLogEntries(int? Execution_Id, int? Scope_Sequence, System.Collections.IEnumerable? LogEntries_Table, int? Start_Sequence)
            {
                return
                [
                    new("@Execution_Id", DbType.Int32, -1, ParameterDirection.Input, Execution_Id),
                    new("@Scope_Sequence", DbType.Int32, -1, ParameterDirection.Input, Scope_Sequence),
                    new("@LogEntries_Table", LogEntries_Table),
                    new("@Start_Sequence", DbType.Int32, -1, ParameterDirection.Input, Start_Sequence)
                ];
            }

            /// <summary>
            /// LogEntry_Text is converted with ToSqlValue before it is stored as Binary, so the
            /// entry holds that converted value rather than the VarBinaryInput itself.
            /// LogEntry_Sequence defaults to null but is input only, unlike the InputOutput
            /// sequences in Executions_CreateLogScope and Executions_CreateOrUpdateManualAction.
            /// </summary>
            public static GenericDbParameter[] Executions_AddLogEntry(int? Execution_Id, int? Scope_Sequence, int? LogEntry_Level, VarBinaryInput LogEntry_Text, DateTime? LogEntry_Date, int? LogEntry_Sequence = null)
            {
                return
                [
                    new("@Execution_Id", DbType.Int32, -1, ParameterDirection.Input, Execution_Id),
                    new("@Scope_Sequence", DbType.Int32, -1, ParameterDirection.Input, Scope_Sequence),
                    new("@LogEntry_Level", DbType.Int32, -1, ParameterDirection.Input, LogEntry_Level),
                    new("@LogEntry_Text", DbType.Binary, -1, ParameterDirection.Input, LogEntry_Text.ToSqlValue()),
                    new("@LogEntry_Date", DbType.DateTime, -1, ParameterDirection.Input, LogEntry_Date),
                    new("@LogEntry_Sequence", DbType.Int32, -1, ParameterDirection.Input, LogEntry_Sequence)
                ];
            }

            /// <summary>
            /// One input execution id.
            /// </summary>
            public static GenericDbParameter[] Executions_BeginExecution(int? Execution_Id)
            {
                return
                [
                    new("@Execution_Id", DbType.Int32, -1, ParameterDirection.Input, Execution_Id)
                ];
            }

            /// <summary>
            /// One input execution id, the same shape as Executions_BeginExecution.
            /// </summary>
            public static GenericDbParameter[] Executions_CancelExecution(int? Execution_Id)
            {
                return
                [
                    new("@Execution_Id", DbType.Int32, -1, ParameterDirection.Input, Execution_Id)
                ];
            }

            /// <summary>
            /// ExecutionStatus_Code is AnsiStringFixedLength with length 1, so the status is a
            /// single character. It is the only fixed-length parameter in this class with an
            /// explicit size.
            /// </summary>
            public static GenericDbParameter[] Executions_CompleteExecution(int? Execution_Id, string? ExecutionStatus_Code)
            {
                return
                [
                    new("@Execution_Id", DbType.Int32, -1, ParameterDirection.Input, Execution_Id),
                    new("@ExecutionStatus_Code", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, ExecutionStatus_Code)
                ];
            }

            /// <summary>
            /// End_Date is required, though it may be null. HighestLogEntry_Level and
            /// SetHighest_Indicator default to null and are still sent, so the array always has
            /// five entries.
            /// </summary>
            public static GenericDbParameter[] Executions_CompleteLogScope(int? Execution_Id, int? Scope_Sequence, DateTime? End_Date, int? HighestLogEntry_Level = null, YNIndicator? SetHighest_Indicator = null)
            {
                return
                [
                    new("@Execution_Id", DbType.Int32, -1, ParameterDirection.Input, Execution_Id),
                    new("@Scope_Sequence", DbType.Int32, -1, ParameterDirection.Input, Scope_Sequence),
                    new("@End_Date", DbType.DateTime, -1, ParameterDirection.Input, End_Date),
                    new("@HighestLogEntry_Level", DbType.Int32, -1, ParameterDirection.Input, HighestLogEntry_Level),
                    new("@SetHighest_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, SetHighest_Indicator)
                ];
            }

            /// <summary>
            /// Start_Date is typed DbType.DateTime. AssignClusterNode_Indicator and the InputOutput
            /// Execution_Id both default to null, a pattern shared by most of the Executions_Create
            /// builders below.
            /// </summary>
            public static GenericDbParameter[] Executions_CreateBuildCompletionExecution(int? Build_Id, DateTime? Start_Date, YNIndicator? AssignClusterNode_Indicator = null, int? Execution_Id = null)
            {
                return
                [
                    new("@Build_Id", DbType.Int32, -1, ParameterDirection.Input, Build_Id),
                    new("@Start_Date", DbType.DateTime, -1, ParameterDirection.Input, Start_Date),
                    new("@AssignClusterNode_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, AssignClusterNode_Indicator),
                    new("@Execution_Id", DbType.Int32, -1, ParameterDirection.InputOutput, Execution_Id)
                ];
            }

            /// <summary>
            /// Unlike Executions_CreateBuildCompletionExecution, every argument here is required,
            /// including AssignClusterNode_Indicator and the InputOutput Execution_Id, so callers
            /// must pass them, even as null. Variables_Table goes through the two-argument table
            /// constructor.
            /// </summary>
            public static GenericDbParameter[] Executions_CreateBuildExecution(int? Build_Id, string? Script_Name, int? Server_Id, DateTime? Start_Date, System.Collections.IEnumerable? Variables_Table, YNIndicator? AssignClusterNode_Indicator, int? Execution_Id)
            {
                return
                [
                    new("@Build_Id", DbType.Int32, -1, ParameterDirection.Input, Build_Id),
                    new("@Script_Name", DbType.AnsiString, 255, ParameterDirection.Input, Script_Name),
                    new("@Server_Id", DbType.Int32, -1, ParameterDirection.Input, Server_Id),
                    new("@Start_Date", DbType.DateTime, -1, ParameterDirection.Input, Start_Date),
                    new("@Variables_Table", Variables_Table),
                    new("@AssignClusterNode_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, AssignClusterNode_Indicator),
                    new("@Execution_Id", DbType.Int32, -1, ParameterDirection.InputOutput, Execution_Id)
                ];
            }

            /// <summary>
            /// Plan_Name is AnsiString with length 255. RepositoryMonitor_Id, the indicator and the
            /// InputOutput Execution_Id are optional and default to null.
            /// </summary>
            public static GenericDbParameter[] Executions_CreateBuildTriggerExecution(string? Plan_Name, int? Application_Id, int? RepositoryMonitor_Id = null, YNIndicator? AssignClusterNode_Indicator = null, int? Execution_Id = null)
            {
                return
                [
                    new("@Plan_Name", DbType.AnsiString, 255, ParameterDirection.Input, Plan_Name),
                    new("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                    new("@RepositoryMonitor_Id", DbType.Int32, -1, ParameterDirection.Input, RepositoryMonitor_Id),
                    new("@AssignClusterNode_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, AssignClusterNode_Indicator),
                    new("@Execution_Id", DbType.Int32, -1, ParameterDirection.InputOutput, Execution_Id)
                ];
            }

            /// <summary>
            /// PlanText_Bytes is converted with ToSqlValue and sent as Binary, in the same way as
            /// LogEntry_Text in Executions_AddLogEntry. EventOccurrence_Id uses the double-r
            /// spelling here, unlike Events_GetEventOccurrence.
            /// </summary>
            public static GenericDbParameter[] Executions_CreateEventListenerExecution(VarBinaryInput PlanText_Bytes, int? EventOccurrence_Id, YNIndicator? AssignClusterNode_Indicator = null, int? Execution_Id = null)
            {
                return
                [
                    new("@PlanText_Bytes", DbType.Binary, -1, ParameterDirection.Input, PlanText_Bytes.ToSqlValue()),
                    new("@EventOccurrence_Id", DbType.Int32, -1, ParameterDirection.Input, EventOccurrence_Id),
                    new("@AssignClusterNode_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, AssignClusterNode_Indicator),
                    new("@Execution_Id", DbType.Int32, -1, ParameterDirection.InputOutput, Execution_Id)
                ];
            }

            /// <summary>
            /// Scope_Name is binary-encoded through ToSqlValue rather than sent as a string.
            /// Scope_Sequence is InputOutput and defaults to null. The Scope_Sequence used by
            /// Executions_AddLogEntry, Executions_AddLogEntries and Executions_CompleteLogScope is
            /// input only and has the same name and type.
            /// </summary>
            public static GenericDbParameter[] Executions_CreateLogScope(int? Execution_Id, VarBinaryInput Scope_Name, int? Parent_Scope_Sequence, DateTime? Start_Date, int? Scope_Sequence = null)
            {
                return
                [
                    new("@Execution_Id", DbType.Int32, -1, ParameterDirection.Input, Execution_Id),
                    new("@Scope_Name", DbType.Binary, -1, ParameterDirection.Input, Scope_Name.ToSqlValue()),
                    new("@Parent_Scope_Sequence", DbType.Int32, -1, ParameterDirection.Input, Parent_Scope_Sequence),
                    new("@Start_Date", DbType.DateTime, -1, ParameterDirection.Input, Start_Date),
                    new("@Scope_Sequence", DbType.Int32, -1, ParameterDirection.InputOutput, Scope_Sequence)
                ];
            }

            /// <summary>
            /// ExecutionType_Name is AnsiString with length 50, and Execution_Configuration is
            /// typed Xml, as in the other configuration parameters in this class.
            /// </summary>
            public static GenericDbParameter[] Executions_CreateManualExecution(string? ExecutionType_Name, string? Execution_Configuration, YNIndicator? AssignClusterNode_Indicator = null, int? Execution_Id = null)
            {
                return
                [
                    new("@ExecutionType_Name", DbType.AnsiString, 50, ParameterDirection.Input, ExecutionType_Name),
                    new("@Execution_Configuration", DbType.Xml, -1, ParameterDirection.Input, Execution_Configuration),
                    new("@AssignClusterNode_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, AssignClusterNode_Indicator),
                    new("@Execution_Id", DbType.Int32, -1, ParameterDirection.InputOutput, Execution_Id)
                ];
            }

            /// <summary>
            /// The user and principal names use length 255, and Task_Name uses 50. Task_Description
            /// is Unicode String with no declared length. ManualAction_Sequence is the InputOutput
            /// entry and defaults to null.
            /// </summary>
            public static GenericDbParameter[] Executions_CreateOrUpdateManualAction(int? Execution_Id, string? CompletedBy_User_Name, string? AssignedTo_Principal_Name, string? Task_Name, string? Task_Description = null, int? ManualAction_Sequence = null)
            {
                return
                [
                    new("@Execution_Id", DbType.Int32, -1, ParameterDirection.Input, Execution_Id),
                    new("@CompletedBy_User_Name", DbType.AnsiString, 255, ParameterDirection.Input, CompletedBy_User_Name),
                    new("@AssignedTo_Principal_Name", DbType.AnsiString, 255, ParameterDirection.Input, AssignedTo_Principal_Name),
                    new("@Task_Name", DbType.AnsiString, 50, ParameterDirection.Input, Task_Name),
                    new("@Task_Description", DbType.String, -1, ParameterDirection.Input, Task_Description),
                    new("@ManualAction_Sequence", DbType.Int32, -1, ParameterDirection.InputOutput, ManualAction_Sequence)
                ];
            }

            /// <summary>
            /// As in Executions_CreateBuildExecution, the indicator and the InputOutput
            /// Execution_Id have no defaults. Variables_Table is passed through the two-argument
            /// table constructor.
            /// </summary>
            public static GenericDbParameter[] Executions_CreatePipelineStageDeploymentExecution(int? Promotion_Id, DateTime? Start_Date, System.Collections.IEnumerable? Variables_Table, YNIndicator? AssignClusterNode_Indicator, int? Execution_Id)
            {
                return
                [
                    new("@Promotion_Id", DbType.Int32, -1, ParameterDirection.Input, Promotion_Id),
                    new("@Start_Date", DbType.DateTime, -1, ParameterDirection.Input, Start_Date),
                    new("@Variables_Table", Variables_Table),
                    new("@AssignClusterNode_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, AssignClusterNode_Indicator),
                    new("@Execution_Id", DbType.Int32, -1, ParameterDirection.InputOutput, Execution_Id)
                ];
            }

            /// <summary>
            /// Two YNIndicator inputs, Simulation_Indicator and AssignClusterNode_Indicator, are
            /// both sent as AnsiStringFixedLength. Only the second one is optional.
            /// </summary>
            public static GenericDbParameter[] Executions_CreateRetentionPolicyExecution(int? RetentionPolicy_Id, YNIndicator? Simulation_Indicator, YNIndicator? AssignClusterNode_Indicator = null, int? Execution_Id = null)
            {
                return
                [
                    new("@RetentionPolicy_Id", DbType.Int32, -1, ParameterDirection.Input, RetentionPolicy_Id),
                    new("@Simulation_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, Simulation_Indicator),
                    new("@AssignClusterNode_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, AssignClusterNode_Indicator),
                    new("@Execution_Id", DbType.Int32, -1, ParameterDirection.InputOutput, Execution_Id)
                ];
            }

            /// <summary>
            /// The whole argument list is one table value: the Executions IEnumerable goes through
            /// the two-argument constructor, with no DbType or direction set here.
            /// </summary>
            public static GenericDbParameter[] Executions_FailExecutions(System.Collections.IEnumerable? Executions)
            {
                return
                [
                    new("@Executions", Executions)
                ];
            }

            /// <summary>
            /// One input execution id.
            /// </summary>
            public static GenericDbParameter[] Executions_GetBuildExecution(int? Execution_Id)
            {
                return
                [
                    new("@Execution_Id", DbType.Int32, -1, ParameterDirection.Input, Execution_Id)
                ];
            }

            /// <summary>
            /// One input execution id, with the same shape as Executions_GetBuildExecution.
            /// </summary>
            public static GenericDbParameter[] Executions_GetBuildTriggerExecution(int? Execution_Id)
            {
                return
                [
                    new("@Execution_Id", DbType.Int32, -1, ParameterDirection.Input, Execution_Id)
                ];
            }
        }
    }
}
#pragma warning restore CS0162
#pragma warning restore IDE1006
