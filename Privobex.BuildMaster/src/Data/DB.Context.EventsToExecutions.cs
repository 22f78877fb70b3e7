using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Privobex.Data;
using Microsoft.Data.SqlClient;
using Npgsql;

#nullable enable

namespace Privobex.BuildMaster.Data
{
	/// <summary>
	/// Contains methods and types related to using stored procedures in the BuildMaster database.
	/// </summary>
	public static partial class DB
	{
		/// <summary>
		/// Provides access to stored procedures defined in the BuildMaster database.
		/// </summary>
		public sealed partial class Context : BuildMasterDatabaseContext
		{
			/// <summary>
			/// Asynchronously executes the stored procedure named Events_GetEventOccurrence.
			/// </summary>
			/// <remarks>
			/// Access the result of the operation using the following properties:
			/// <c>EventOccurences_Extended</c>,
			/// <c>EventOccurenceDetails</c>.
			/// </remarks>
			/// <param name="EventOccurence_Id">Parameter for @EventOccurence_Id.</param>
			/// <returns>
			/// An instance of the <see cref="BuildMaster.Data.DB.Outputs.Events_GetEventOccurrence"/> class representing the result of the operation.
			/// </returns>
			public async Task<DB.Outputs.Events_GetEventOccurrence> Events_GetEventOccurrenceAsync(int? EventOccurence_Id)
			{
				// The argument object is built before execution because the same instance is later
				// passed to CopyOutputValues. Output values are written back into it, not into a
				// new copy.
				var result = DB.Context.ArgFactory.Events_GetEventOccurrence(EventOccurence_Id);
				// AllRowsForMultipleResultSets keeps every result set available on
				// executionResult. Each set can then be read in turn before the result is disposed
				// at the end of the method.
				using var executionResult = await this.ExecuteAsync(
					"Events_GetEventOccurrence",
					result,
					DatabaseCommandReturnType.AllRowsForMultipleResultSets
				).ConfigureAwait(false);
				// Result sets are read strictly in the order the procedure returns them. The first
				// set is mapped to EventOccurences_Extended. Swapping this read with the next one
				// would map each set's rows onto the wrong table type.
				IList<BuildMaster.Data.Tables.EventOccurences_Extended> tableEventOccurences_Extended = await ReadAndAdvanceAsync<BuildMaster.Data.Tables.EventOccurences_Extended>(executionResult).ConfigureAwait(false);
				// This is the second result set, mapped to EventOccurenceDetails. It can only be
				// reached after the read above has advanced past the first set.
				IList<BuildMaster.Data.Tables.EventOccurenceDetails> tableEventOccurenceDetails = await ReadAndAdvanceAsync<BuildMaster.Data.Tables.EventOccurenceDetails>(executionResult).ConfigureAwait(false);
				// Output values are copied only after both result sets have been read. With this
				// ADO.NET provider, output parameters are not populated until the result sets have
				// been consumed.
				executionResult.CopyOutputValues(result);

				// Only the two tables go into the returned object. Values copied into the argument
				// object above are not part of it.
				return new DB.Outputs.Events_GetEventOccurrence
				{
					EventOccurences_Extended = tableEventOccurences_Extended,
					EventOccurenceDetails = tableEventOccurenceDetails,
				};
			}
			/// <summary>
			/// Executes the stored procedure named Events_GetEventOccurrences and enumerates the instances of <see cref="BuildMaster.Data.Tables.EventOccurences_Extended"/> in the first result table returned by the operation.
			/// </summary>
			/// <param name="Application_Id">Parameter for @Application_Id.</param>
			/// <param name="Event_Count">Parameter for @Event_Count.</param>
			/// <param name="After_EventOccurence_Id">Parameter for @After_EventOccurence_Id.</param>
			/// <returns>
			/// An enumerable list of <see cref="BuildMaster.Data.Tables.EventOccurences_Extended"/> objects containing the retrieved data.
			/// </returns>
			/// <remarks>
			/// Instead of loading the entire result into memory before returning, this method uses an iterator (yield) to return each
			/// row as it is retrieved from the database, which allows processing before the entire dataset has been loaded.
			/// </remarks>
			public IEnumerable<BuildMaster.Data.Tables.EventOccurences_Extended> Events_GetEventOccurrences(int? Application_Id = null, int? Event_Count = null, int? After_EventOccurence_Id = null)
			{
				// Omitted optional arguments reach ArgFactory as null, so a call with no arguments
				// sends null for all three parameters. This method and its async counterpart must
				// keep the same procedure name and argument order.
				return this.EnumerateTable<BuildMaster.Data.Tables.EventOccurences_Extended>(
					"Events_GetEventOccurrences",
					DB.Context.ArgFactory.Events_GetEventOccurrences(Application_Id, Event_Count, After_EventOccurence_Id)
				);
			}
			/// <summary>
			/// Asynchronously executes the stored procedure named Events_GetEventOccurrences.
			/// </summary>
			/// <param name="Application_Id">Parameter for @Application_Id.</param>
			/// <param name="Event_Count">Parameter for @Event_Count.</param>
			/// <param name="After_EventOccurence_Id">Parameter for @After_EventOccurence_Id.</param>
			/// <returns>
			/// An enumerable list of <see cref="BuildMaster.Data.Tables.EventOccurences_Extended"/> objects containing the retrieved data.
			/// </returns>
			public Task<IList<BuildMaster.Data.Tables.EventOccurences_Extended>> Events_GetEventOccurrencesAsync(int? Application_Id = null, int? Event_Count = null, int? After_EventOccurence_Id = null)
			{
				// The async form reads the whole first result table into an IList before
				// completing, unlike the enumerable form above. It builds its arguments through
				// the same ArgFactory call.
				return this.ExecuteTableAsync<BuildMaster.Data.Tables.EventOccurences_Extended>(
					"Events_GetEventOccurrences",
					DB.Context.ArgFactory.Events_GetEventOccurrences(Application_Id, Event_Count, After_EventOccurence_Id)
				);
			}
			/// <summary>
			/// Executes the stored procedure named Events_RaiseEvent.
			/// </summary>
			/// <param name="Event_Code">Parameter for @Event_Code.</param>
			/// <param name="Application_Id">Parameter for @Application_Id.</param>
			/// <param name="detail1">Parameter for @detail1.</param>
			/// <param name="detail2">Parameter for @detail2.</param>
			/// <param name="detail3">Parameter for @detail3.</param>
			/// <param name="detail4">Parameter for @detail4.</param>
			/// <param name="detail5">Parameter for @detail5.</param>
			public void Events_RaiseEvent(string Event_Code, int? Application_Id = null, object? detail1 = null, object? detail2 = null, object? detail3 = null, object? detail4 = null, object? detail5 = null)
			{
				// The five detail values are typed as object, so whatever is passed goes to
				// ArgFactory unchanged. Any that are omitted are sent as null.
				this.ExecuteNonQuery(
					"Events_RaiseEvent",
					DB.Context.ArgFactory.Events_RaiseEvent(Event_Code, Application_Id, detail1, detail2, detail3, detail4, detail5)
				);
			}
			/// <summary>
			/// Asynchronously executes the stored procedure named Events_RaiseEvent.
			/// </summary>
			/// <param name="Event_Code">Parameter for @Event_Code.</param>
			/// <param name="Application_Id">Parameter for @Application_Id.</param>
			/// <param name="detail1">Parameter for @detail1.</param>
			/// <param name="detail2">Parameter for @detail2.</param>
			/// <param name="detail3">Parameter for @detail3.</param>
			/// <param name="detail4">Parameter for @detail4.</param>
			/// <param name="detail5">Parameter for @detail5.</param>
			public Task Events_RaiseEventAsync(string Event_Code, int? Application_Id = null, object? detail1 = null, object? detail2 = null, object? detail3 = null, object? detail4 = null, object? detail5 = null)
			{
				// This mirrors the synchronous Events_RaiseEvent. The procedure name and argument
				// list must stay identical in both.
				return this.ExecuteNonQueryAsync(
					"Events_RaiseEvent",
					DB.Context.ArgFactory.Events_RaiseEvent(Event_Code, Application_Id, detail1, detail2, detail3, detail4, detail5)
				);
			}
			/// <summary>
			/// Executes the stored procedure named ExclusiveLocks_EnterLock, returning the value of the first column of the first row of the resulting data set.
			/// </summary>
			/// <param name="Token_Name">Parameter for @Token_Name.</param>
			/// <param name="Execution_Id">Parameter for @Execution_Id.</param>
			/// <param name="Lock_Sequence">Parameter for @Lock_Sequence.</param>
			public int? ExclusiveLocks_EnterLock(string Token_Name, int? Execution_Id, int? Lock_Sequence = default)
			{
				// Only the first column of the first row is returned, as a nullable int, so an
				// empty result comes back as null. The trailing 2 is also passed by the async
				// form, and the two must stay equal.
				return this.ExecuteScalar<int?>(
					"ExclusiveLocks_EnterLock",
					DB.Context.ArgFactory.ExclusiveLocks_EnterLock(Token_Name, Execution_Id, Lock_Sequence),
					2
				);
			}
			/// <summary>
			/// Asynchronously executes the stored procedure named ExclusiveLocks_EnterLock, returning the value of the first column of the first row of the resulting data set.
			/// </summary>
			/// <param name="Token_Name">Parameter for @Token_Name.</param>
			/// <param name="Execution_Id">Parameter for @Execution_Id.</param>
			/// <param name="Lock_Sequence">Parameter for @Lock_Sequence.</param>
			public Task<int?> ExclusiveLocks_EnterLockAsync(string Token_Name, int? Execution_Id, int? Lock_Sequence = default)
			{
				// This passes the same trailing 2 as the synchronous ExclusiveLocks_EnterLock.
				// Changing one without the other would make the two forms behave differently.
				return this.ExecuteScalarAsync<int?>(
					"ExclusiveLocks_EnterLock",
					DB.Context.ArgFactory.ExclusiveLocks_EnterLock(Token_Name, Execution_Id, Lock_Sequence),
					2
				);
			}
			/// <summary>
			/// Executes the stored procedure named ExclusiveLocks_ReleaseLock.
			/// </summary>
			/// <param name="Token_Name">Parameter for @Token_Name.</param>
			/// <param name="Lock_Sequence">Parameter for @Lock_Sequence.</param>
			public void ExclusiveLocks_ReleaseLock(string Token_Name, int? Lock_Sequence)
			{
				// Nothing is returned, so the caller cannot tell from this call whether a lock
				// matching Token_Name and Lock_Sequence existed.
				this.ExecuteNonQuery(
					"ExclusiveLocks_ReleaseLock",
					DB.Context.ArgFactory.ExclusiveLocks_ReleaseLock(Token_Name, Lock_Sequence)
				);
			}
			/// <summary>
			/// Asynchronously executes the stored procedure named ExclusiveLocks_ReleaseLock.
			/// </summary>
			/// <param name="Token_Name">Parameter for @Token_Name.</param>
			/// <param name="Lock_Sequence">Parameter for @Lock_Sequence.</param>
			public Task ExclusiveLocks_ReleaseLockAsync(string Token_Name, int? Lock_Sequence)
			{
				// This mirrors the synchronous ExclusiveLocks_ReleaseLock with the same procedure
				// name and arguments.
				return this.ExecuteNonQueryAsync(
					"ExclusiveLocks_ReleaseLock",
					DB.Context.ArgFactory.ExclusiveLocks_ReleaseLock(Token_Name, Lock_Sequence)
				);
			}
			/// <summary>
			/// Executes the stored procedure named ExclusiveLocks_TryAcquireLock, returning the value of the first column of the first row of the resulting data set.
			/// </summary>
			/// <param name="Token_Name">Parameter for @Token_Name.</param>
			/// <param name="Lock_Sequence">Parameter for @Lock_Sequence.</param>
			/// <param name="Acquired_Indicator">Parameter for @Acquired_Indicator.</param>
			public Privobex.Data.YNIndicator? ExclusiveLocks_TryAcquireLock(string Token_Name, int? Lock_Sequence, Privobex.Data.YNIndicator? Acquired_Indicator = null)
			{
				// The scalar is read as a nullable YNIndicator, so an empty result yields null
				// rather than a value. Callers need to handle null separately from either
				// indicator value. The trailing 2 matches the async form.
				return this.ExecuteScalar<Privobex.Data.YNIndicator?>(
					"ExclusiveLocks_TryAcquireLock",
					DB.Context.ArgFactory.ExclusiveLocks_TryAcquireLock(Token_Name, Lock_Sequence, Acquired_Indicator),
					2
				);
			}
			/// <summary>
			/// Asynchronously executes the stored procedure named ExclusiveLocks_TryAcquireLock, returning the value of the first column of the first row of the resulting data set.
			/// </summary>
			/// <param name="Token_Name">Parameter for @Token_Name.</param>
			/// <param name="Lock_Sequence">Parameter for @Lock_Sequence.</param>
			/// <param name="Acquired_Indicator">Parameter for @Acquired_Indicator.</param>
			public Task<Privobex.Data.YNIndicator?> ExclusiveLocks_TryAcquireLockAsync(string Token_Name, int? Lock_Sequence, Privobex.Data.YNIndicator? Acquired_Indicator = null)
			{
				// This keeps the same trailing 2 and argument order as the synchronous
				// ExclusiveLocks_TryAcquireLock.
				return this.ExecuteScalarAsync<Privobex.Data.YNIndicator?>(
					"ExclusiveLocks_TryAcquireLock",
					DB.Context.ArgFactory.ExclusiveLocks_TryAcquireLock(Token_Name, Lock_Sequence, Acquired_Indicator),
					2
				);
			}
			/// <summary>
			/// Executes the stored procedure named Executions_AddLogEntries.
			/// </summary>
			/// <param name="Execution_Id">Parameter for @Execution_Id.</param>
			/// <param name="Scope_Sequence">Parameter for @Scope_Sequence.</param>
			/// <param name="LogEntries_Table">Parameter for @LogEntries_Table.</param>
			/// <param name="Start_Sequence">Parameter for @Start_Sequence.</param>
			public void Executions_AddLogEntries<TScopedExecutionLogEntry>(int? Execution_Id, int? Scope_Sequence, IEnumerable<TScopedExecutionLogEntry> LogEntries_Table, int? Start_Sequence)
				where TScopedExecutionLogEntry : BuildMaster.Data.TableTypes.IScopedExecutionLogEntry
			{
				// The entries are passed as an IEnumerable constrained to
				// IScopedExecutionLogEntry, so any element type implementing that interface is
				// accepted. The whole sequence goes to ArgFactory in one call.
				this.ExecuteNonQuery(
					"Executions_AddLogEntries",
					DB.Context.ArgFactory.Executions_AddLogEntries(Execution_Id, Scope_Sequence, LogEntries_Table, Start_Sequence)
				);
			}
			/// <summary>
			/// Asynchronously executes the stored procedure named Executions_AddLogEntries.
			/// </summary>
			/// <param name="Execution_Id">Parameter for @Execution_Id.</param>
			/// <param name="Scope_Sequence">Parameter for @Scope_Sequence.</param>
			/// <param name="LogEntries_Table">Parameter for @LogEntries_Table.</param>
			/// <param name="Start_Sequence">Parameter for @Start_Sequence.</param>
			public Task Executions_AddLogEntriesAsync<TScopedExecutionLogEntry>(int? Execution_Id, int? Scope_Sequence, IEnumerable<TScopedExecutionLogEntry> LogEntries_Table, int? Start_Sequence)
				where TScopedExecutionLogEntry : BuildMaster.Data.TableTypes.IScopedExecutionLogEntry
			{
				// This is the async form of Executions_AddLogEntries, with the same generic
				// constraint and argument order.
				return this.ExecuteNonQueryAsync(
					"Executions_AddLogEntries",
					DB.Context.ArgFactory.Executions_AddLogEntries(Execution_Id, Scope_Sequence, LogEntries_Table, Start_Sequence)
				);
			}
			/// <summary>
			/// Executes the stored procedure named Executions_AddLogEntry.
			/// </summary>
			/// <param name="Execution_Id">Parameter for @Execution_Id.</param>
			/// <param name="Scope_Sequence">Parameter for @Scope_Sequence.</param>
			/// <param name="LogEntry_Level">Parameter for @LogEntry_Level.</param>
			/// <param name="LogEntry_Text">Parameter for @LogEntry_Text.</param>
			/// <param name="LogEntry_Date">Parameter for @LogEntry_Date.</param>
			/// <param name="LogEntry_Sequence">Parameter for @LogEntry_Sequence.</param>
			public void Executions_AddLogEntry(int? Execution_Id, int? Scope_Sequence, int? LogEntry_Level, VarBinaryInput LogEntry_Text, DateTime? LogEntry_Date, int? LogEntry_Sequence = default)
			{
				// LogEntry_Text is a VarBinaryInput rather than a string, so text must already be
				// in that form before this call. LogEntry_Sequence defaults to null when omitted.
				this.ExecuteNonQuery(
					"Executions_AddLogEntry",
					DB.Context.ArgFactory.Executions_AddLogEntry(Execution_Id, Scope_Sequence, LogEntry_Level, LogEntry_Text, LogEntry_Date, LogEntry_Sequence)
				);
			}
			/// <summary>
			/// Asynchronously executes the stored procedure named Executions_AddLogEntry.
			/// </summary>
			/// <param name="Execution_Id">Parameter for @Execution_Id.</param>
			/// <param name="Scope_Sequence">Parameter for @Scope_Sequence.</param>
			/// <param name="LogEntry_Level">Parameter for @LogEntry_Level.</param>
			/// <param name="LogEntry_Text">Parameter for @LogEntry_Text.</param>
			/// <param name="LogEntry_Date">Parameter for @LogEntry_Date.</param>
			/// <param name="LogEntry_Sequence">Parameter for @LogEntry_Sequence.</param>
			public Task Executions_AddLogEntryAsync(int? Execution_Id, int? Scope_Sequence, int? LogEntry_Level, VarBinaryInput LogEntry_Text, DateTime? LogEntry_Date, int? LogEntry_Sequence = default)
			{
				// This mirrors the synchronous Executions_AddLogEntry, including the
				// VarBinaryInput text argument.
				return this.ExecuteNonQueryAsync(
					"Executions_AddLogEntry",
					DB.Context.ArgFactory.Executions_AddLogEntry(Execution_Id, Scope_Sequence, LogEntry_Level, LogEntry_Text, LogEntry_Date, LogEntry_Sequence)
				);
			}
			/// <summary>
			/// Executes the stored procedure named Executions_BeginExecution.
			/// </summary>
			/// <param name="Execution_Id">Parameter for @Execution_Id.</param>
			public void Executions_BeginExecution(int? Execution_Id)
			{
				// Only the execution id is sent. Nothing is returned to show whether the execution
				// existed.
				this.ExecuteNonQuery(
					"Executions_BeginExecution",
					DB.Context.ArgFactory.Executions_BeginExecution(Execution_Id)
				);
			}
			/// <summary>
			/// Asynchronously executes the stored procedure named Executions_BeginExecution.
			/// </summary>
			/// <param name="Execution_Id">Parameter for @Execution_Id.</param>
			public Task Executions_BeginExecutionAsync(int? Execution_Id)
			{
				// This is the async form of Executions_BeginExecution with the same single
				// argument.
				return this.ExecuteNonQueryAsync(
					"Executions_BeginExecution",
					DB.Context.ArgFactory.Executions_BeginExecution(Execution_Id)
				);
			}
			/// <summary>
			/// Executes the stored procedure named Executions_CancelExecution.
			/// </summary>
			/// <param name="Execution_Id">Parameter for @Execution_Id.</param>
			public void Executions_CancelExecution(int? Execution_Id)
			{
				// Only the execution id is sent. Nothing is returned to show whether a cancel took
				// effect.
				this.ExecuteNonQuery(
					"Executions_CancelExecution",
					DB.Context.ArgFactory.Executions_CancelExecution(Execution_Id)
				);
			}
			/// <summary>
			/// Asynchronously executes the stored procedure named Executions_CancelExecution.
			/// </summary>
			/// <param name="Execution_Id">Parameter for @Execution_Id.</param>
			public Task Executions_CancelExecutionAsync(int? Execution_Id)
			{
				// This is the async form of Executions_CancelExecution.
				return this.ExecuteNonQueryAsync(
					"Executions_CancelExecution",
					DB.Context.ArgFactory.Executions_CancelExecution(Execution_Id)
				);
			}
			/// <summary>
			/// Executes the stored procedure named Executions_CompleteExecution.
			/// </summary>
			/// <param name="Execution_Id">Parameter for @Execution_Id.</param>
			/// <param name="ExecutionStatus_Code">Parameter for @ExecutionStatus_Code.</param>
			public void Executions_CompleteExecution(int? Execution_Id, string ExecutionStatus_Code)
			{
				// ExecutionStatus_Code is passed through as given. This method does not check it
				// against any list of codes.
				this.ExecuteNonQuery(
					"Executions_CompleteExecution",
					DB.Context.ArgFactory.Executions_CompleteExecution(Execution_Id, ExecutionStatus_Code)
				);
			}
			/// <summary>
			/// Asynchronously executes the stored procedure named Executions_CompleteExecution.
			/// </summary>
			/// <param name="Execution_Id">Parameter for @Execution_Id.</param>
			/// <param name="ExecutionStatus_Code">Parameter for @ExecutionStatus_Code.</param>
			public Task Executions_CompleteExecutionAsync(int? Execution_Id, string ExecutionStatus_Code)
			{
				// This is the async form of Executions_CompleteExecution with the same two
				// arguments.
				return this.ExecuteNonQueryAsync(
					"Executions_CompleteExecution",
					DB.Context.ArgFactory.Executions_CompleteExecution(Execution_Id, ExecutionStatus_Code)
				);
			}
			/// <summary>
			/// Executes the stored procedure named Executions_CompleteLogScope.
			/// </summary>
			/// <param name="Execution_Id">Parameter for @Execution_Id.</param>
			/// <param name="Scope_Sequence">Parameter for @Scope_Sequence.</param>
			/// <param name="End_Date">Parameter for @End_Date.</param>
			/// <param name="HighestLogEntry_Level">Parameter for @HighestLogEntry_Level.</param>
			/// <param name="SetHighest_Indicator">Parameter for @SetHighest_Indicator.</param>
			public void Executions_CompleteLogScope(int? Execution_Id, int? Scope_Sequence, DateTime? End_Date, int? HighestLogEntry_Level = null, Privobex.Data.YNIndicator? SetHighest_Indicator = null)
			{
				// HighestLogEntry_Level and SetHighest_Indicator default to null when omitted, so
				// a call giving only the first three arguments sends nulls for both.
				this.ExecuteNonQuery(
					"Executions_CompleteLogScope",
					DB.Context.ArgFactory.Executions_CompleteLogScope(Execution_Id, Scope_Sequence, End_Date, HighestLogEntry_Level, SetHighest_Indicator)
				);
			}
			/// <summary>
			/// Asynchronously executes the stored procedure named Executions_CompleteLogScope.
			/// </summary>
			/// <param name="Execution_Id">Parameter for @Execution_Id.</param>
			/// <param name="Scope_Sequence">Parameter for @Scope_Sequence.</param>
			/// <param name="End_Date">Parameter for @End_Date.</param>
			/// <param name="HighestLogEntry_Level">Parameter for @HighestLogEntry_Level.</param>
			/// <param name="SetHighest_Indicator">Parameter for @SetHighest_Indicator.</param>
			public Task Executions_CompleteLogScopeAsync(int? Execution_Id, int? Scope_Sequence, DateTime? End_Date, int? HighestLogEntry_Level = null, Privobex.Data.YNIndicator? SetHighest_Indicator = null)
			{
				// This is the async form of Executions_CompleteLogScope with identical defaults.
				return this.ExecuteNonQueryAsync(
					"Executions_CompleteLogScope",
					DB.Context.ArgFactory.Executions_CompleteLogScope(Execution_Id, Scope_Sequence, End_Date, HighestLogEntry_Level, SetHighest_Indicator)
				);
			}
			/// <summary>
			/// Executes the stored procedure named Executions_CreateBuildCompletionExecution, returning the value of the first column of the first row of the resulting data set.
			/// </summary>
			/// <param name="Build_Id">Parameter for @Build_Id.</param>
			/// <param name="Start_Date">Parameter for @Start_Date.</param>
			/// <param name="AssignClusterNode_Indicator">Parameter for @AssignClusterNode_Indicator.</param>
			/// <param name="Execution_Id">Parameter for @Execution_Id.</param>
			public int? Executions_CreateBuildCompletionExecution(int? Build_Id, DateTime? Start_Date, Privobex.Data.YNIndicator? AssignClusterNode_Indicator = null, int? Execution_Id = default)
			{
				// The new execution id is taken from the first column of the first row, and is
				// null if no row comes back. The trailing 3 matches the async form.
				return this.ExecuteScalar<int?>(
					"Executions_CreateBuildCompletionExecution",
					DB.Context.ArgFactory.Executions_CreateBuildCompletionExecution(Build_Id, Start_Date, AssignClusterNode_Indicator, Execution_Id),
					3
				);
			}
			/// <summary>
			/// Asynchronously executes the stored procedure named Executions_CreateBuildCompletionExecution, returning the value of the first column of the first row of the resulting data set.
			/// </summary>
			/// <param name="Build_Id">Parameter for @Build_Id.</param>
			/// <param name="Start_Date">Parameter for @Start_Date.</param>
			/// <param name="AssignClusterNode_Indicator">Parameter for @AssignClusterNode_Indicator.</param>
			/// <param name="Execution_Id">Parameter for @Execution_Id.</param>
			public Task<int?> Executions_CreateBuildCompletionExecutionAsync(int? Build_Id, DateTime? Start_Date, Privobex.Data.YNIndicator? AssignClusterNode_Indicator = null, int? Execution_Id = default)
			{
				// This keeps the same trailing 3 as the synchronous
				// Executions_CreateBuildCompletionExecution.
				return this.ExecuteScalarAsync<int?>(
					"Executions_CreateBuildCompletionExecution",
					DB.Context.ArgFactory.Executions_CreateBuildCompletionExecution(Build_Id, Start_Date, AssignClusterNode_Indicator, Execution_Id),
					3
				);
			}
			/// <summary>
			/// Executes the stored procedure named Executions_CreateBuildExecution, returning the value of the first column of the first row of the resulting data set.
			/// </summary>
			/// <param name="Build_Id">Parameter for @Build_Id.</param>
			/// <param name="Script_Name">Parameter for @Script_Name.</param>
			/// <param name="Server_Id">Parameter for @Server_Id.</param>
			/// <param name="Start_Date">Parameter for @Start_Date.</param>
			/// <param name="Variables_Table">Parameter for @Variables_Table.</param>
			/// <param name="AssignClusterNode_Indicator">Parameter for @AssignClusterNode_Indicator.</param>
			/// <param name="Execution_Id">Parameter for @Execution_Id.</param>
			public int? Executions_CreateBuildExecution<TDeploymentVariableEntry>(int? Build_Id, string Script_Name, int? Server_Id, DateTime? Start_Date, IEnumerable<TDeploymentVariableEntry> Variables_Table, Privobex.Data.YNIndicator? AssignClusterNode_Indicator, int? Execution_Id)
				where TDeploymentVariableEntry : BuildMaster.Data.TableTypes.IDeploymentVariableEntry
			{
				// Variables_Table is generic over IDeploymentVariableEntry, so any implementing
				// type can be passed. The trailing 6 must stay equal to the one in the async form.
				return this.ExecuteScalar<int?>(
					"Executions_CreateBuildExecution",
					DB.Context.ArgFactory.Executions_CreateBuildExecution(Build_Id, Script_Name, Server_Id, Start_Date, Variables_Table, AssignClusterNode_Indicator, Execution_Id),
					6
				);
			}
			/// <summary>
			/// Asynchronously executes the stored procedure named Executions_CreateBuildExecution, returning the value of the first column of the first row of the resulting data set.
			/// </summary>
			/// <param name="Build_Id">Parameter for @Build_Id.</param>
			/// <param name="Script_Name">Parameter for @Script_Name.</param>
			/// <param name="Server_Id">Parameter for @Server_Id.</param>
			/// <param name="Start_Date">Parameter for @Start_Date.</param>
			/// <param name="Variables_Table">Parameter for @Variables_Table.</param>
			/// <param name="AssignClusterNode_Indicator">Parameter for @AssignClusterNode_Indicator.</param>
			/// <param name="Execution_Id">Parameter for @Execution_Id.</param>
			public Task<int?> Executions_CreateBuildExecutionAsync<TDeploymentVariableEntry>(int? Build_Id, string Script_Name, int? Server_Id, DateTime? Start_Date, IEnumerable<TDeploymentVariableEntry> Variables_Table, Privobex.Data.YNIndicator? AssignClusterNode_Indicator, int? Execution_Id)
				where TDeploymentVariableEntry : BuildMaster.Data.TableTypes.IDeploymentVariableEntry
			{
				// This keeps the trailing 6 and the argument order of the synchronous
				// Executions_CreateBuildExecution.
				return this.ExecuteScalarAsync<int?>(
					"Executions_CreateBuildExecution",
					DB.Context.ArgFactory.Executions_CreateBuildExecution(Build_Id, Script_Name, Server_Id, Start_Date, Variables_Table, AssignClusterNode_Indicator, Execution_Id),
					6
				);
			}
			/// <summary>
			/// Executes the stored procedure named Executions_CreateBuildTriggerExecution, returning the value of the first column of the first row of the resulting data set.
			/// </summary>
			/// <param name="Plan_Name">Parameter for @Plan_Name.</param>
			/// <param name="Application_Id">Parameter for @Application_Id.</param>
			/// <param name="RepositoryMonitor_Id">Parameter for @RepositoryMonitor_Id.</param>
			/// <param name="AssignClusterNode_Indicator">Parameter for @AssignClusterNode_Indicator.</param>
			/// <param name="Execution_Id">Parameter for @Execution_Id.</param>
			public int? Executions_CreateBuildTriggerExecution(string Plan_Name, int? Application_Id, int? RepositoryMonitor_Id = null, Privobex.Data.YNIndicator? AssignClusterNode_Indicator = null, int? Execution_Id = default)
			{
				// RepositoryMonitor_Id, AssignClusterNode_Indicator and Execution_Id are optional
				// and sent as null when omitted. The trailing 4 matches the async form.
				return this.ExecuteScalar<int?>(
					"Executions_CreateBuildTriggerExecution",
					DB.Context.ArgFactory.Executions_CreateBuildTriggerExecution(Plan_Name, Application_Id, RepositoryMonitor_Id, AssignClusterNode_Indicator, Execution_Id),
					4
				);
			}
			/// <summary>
			/// Asynchronously executes the stored procedure named Executions_CreateBuildTriggerExecution, returning the value of the first column of the first row of the resulting data set.
			/// </summary>
			/// <param name="Plan_Name">Parameter for @Plan_Name.</param>
			/// <param name="Application_Id">Parameter for @Application_Id.</param>
			/// <param name="RepositoryMonitor_Id">Parameter for @RepositoryMonitor_Id.</param>
			/// <param name="AssignClusterNode_Indicator">Parameter for @AssignClusterNode_Indicator.</param>
			/// <param name="Execution_Id">Parameter for @Execution_Id.</param>
			public Task<int?> Executions_CreateBuildTriggerExecutionAsync(string Plan_Name, int? Application_Id, int? RepositoryMonitor_Id = null, Privobex.Data.YNIndicator? AssignClusterNode_Indicator = null, int? Execution_Id = default)
			{
				// This keeps the trailing 4 of the synchronous
				// Executions_CreateBuildTriggerExecution.
				return this.ExecuteScalarAsync<int?>(
					"Executions_CreateBuildTriggerExecution",
					DB.Context.ArgFactory.Executions_CreateBuildTriggerExecution(Plan_Name, Application_Id, RepositoryMonitor_Id, AssignClusterNode_Indicator, Execution_Id),
					4
				);
			}
			/// <summary>
			/// Executes the stored procedure named Executions_CreateEventListenerExecution, returning the value of the first column of the first row of the resulting data set.
			/// </summary>
			/// <param name="PlanText_Bytes">Parameter for @PlanText_Bytes.</param>
			/// <param name="EventOccurrence_Id">Parameter for @EventOccurrence_Id.</param>
			/// <param name="AssignClusterNode_Indicator">Parameter for @AssignClusterNode_Indicator.</param>
			/// <param name="Execution_Id">Parameter for @Execution_Id.</param>
			public int? Executions_CreateEventListenerExecution(VarBinaryInput PlanText_Bytes, int? EventOccurrence_Id, Privobex.Data.YNIndicator? AssignClusterNode_Indicator = null, int? Execution_Id = default)
			{
				// The plan text goes in as VarBinaryInput. The trailing 3 matches the async form.
				return this.ExecuteScalar<int?>(
					"Executions_CreateEventListenerExecution",
					DB.Context.ArgFactory.Executions_CreateEventListenerExecution(PlanText_Bytes, EventOccurrence_Id, AssignClusterNode_Indicator, Execution_Id),
					3
				);
			}
			/// <summary>
			/// Asynchronously executes the stored procedure named Executions_CreateEventListenerExecution, returning the value of the first column of the first row of the resulting data set.
			/// </summary>
			/// <param name="PlanText_Bytes">Parameter for @PlanText_Bytes.</param>
			/// <param name="EventOccurrence_Id">Parameter for @EventOccurrence_Id.</param>
			/// <param name="AssignClusterNode_Indicator">Parameter for @AssignClusterNode_Indicator.</param>
			/// <param name="Execution_Id">Parameter for @Execution_Id.</param>
			public Task<int?> Executions_CreateEventListenerExecutionAsync(VarBinaryInput PlanText_Bytes, int? EventOccurrence_Id, Privobex.Data.YNIndicator? AssignClusterNode_Indicator = null, int? Execution_Id = default)
			{
				// This keeps the trailing 3 of the synchronous
				// Executions_CreateEventListenerExecution.
				return this.ExecuteScalarAsync<int?>(
					"Executions_CreateEventListenerExecution",
					DB.Context.ArgFactory.Executions_CreateEventListenerExecution(PlanText_Bytes, EventOccurrence_Id, AssignClusterNode_Indicator, Execution_Id),
					3
				);
			}
			/// <summary>
			/// Executes the stored procedure named Executions_CreateLogScope, returning the value of the first column of the first row of the resulting data set.
			/// </summary>
			/// <param name="Execution_Id">Parameter for @Execution_Id.</param>
			/// <param name="Scope_Name">Parameter for @Scope_Name.</param>
			/// <param name="Parent_Scope_Sequence">Parameter for @Parent_Scope_Sequence.</param>
			/// <param name="Start_Date">Parameter for @Start_Date.</param>
			/// <param name="Scope_Sequence">Parameter for @Scope_Sequence.</param>
			public int? Executions_CreateLogScope(int? Execution_Id, VarBinaryInput Scope_Name, int? Parent_Scope_Sequence, DateTime? Start_Date, int? Scope_Sequence = default)
			{
				// The returned scalar is read as a nullable int, so an empty result gives null.
				// The trailing 4 matches the async form.
				return this.ExecuteScalar<int?>(
					"Executions_CreateLogScope",
					DB.Context.ArgFactory.Executions_CreateLogScope(Execution_Id, Scope_Name, Parent_Scope_Sequence, Start_Date, Scope_Sequence),
					4
				);
			}
			/// <summary>
			/// Asynchronously executes the stored procedure named Executions_CreateLogScope, returning the value of the first column of the first row of the resulting data set.
			/// </summary>
			/// <param name="Execution_Id">Parameter for @Execution_Id.</param>
			/// <param name="Scope_Name">Parameter for @Scope_Name.</param>
			/// <param name="Parent_Scope_Sequence">Parameter for @Parent_Scope_Sequence.</param>
			/// <param name="Start_Date">Parameter for @Start_Date.</param>
			/// <param name="Scope_Sequence">Parameter for @Scope_Sequence.</param>
			public Task<int?> Executions_CreateLogScopeAsync(int? Execution_Id, VarBinaryInput Scope_Name, int? Parent_Scope_Sequence, DateTime? Start_Date, int? Scope_Sequence = default)
			{
				// This keeps the trailing 4 of the synchronous Executions_CreateLogScope.
				return this.ExecuteScalarAsync<int?>(
					"Executions_CreateLogScope",
					DB.Context.ArgFactory.Executions_CreateLogScope(Execution_Id, Scope_Name, Parent_Scope_Sequence, Start_Date, Scope_Sequence),
					4
				);
			}
			/// <summary>
			/// Executes the stored procedure named Executions_CreateManualExecution, returning the value of the first column of the first row of the resulting data set.
			/// </summary>
			/// <param name="ExecutionType_Name">Parameter for @ExecutionType_Name.</param>
			/// <param name="Execution_Configuration">Parameter for @Execution_Configuration.</param>
			/// <param name="AssignClusterNode_Indicator">Parameter for @AssignClusterNode_Indicator.</param>
			/// <param name="Execution_Id">Parameter for @Execution_Id.</param>
			public int? Executions_CreateManualExecution(string ExecutionType_Name, string Execution_Configuration, Privobex.Data.YNIndicator? AssignClusterNode_Indicator = null, int? Execution_Id = default)
			{
				// ExecutionType_Name and Execution_Configuration are passed as plain strings
				// without any checks here. The trailing 3 matches the async form.
				return this.ExecuteScalar<int?>(
					"Executions_CreateManualExecution",
					DB.Context.ArgFactory.Executions_CreateManualExecution(ExecutionType_Name, Execution_Configuration, AssignClusterNode_Indicator, Execution_Id),
					3
				);
			}
			/// <summary>
			/// Asynchronously executes the stored procedure named Executions_CreateManualExecution, returning the value of the first column of the first row of the resulting data set.
			/// </summary>
			/// <param name="ExecutionType_Name">Parameter for @ExecutionType_Name.</param>
			/// <param name="Execution_Configuration">Parameter for @Execution_Configuration.</param>
			/// <param name="AssignClusterNode_Indicator">Parameter for @AssignClusterNode_Indicator.</param>
			/// <param name="Execution_Id">Parameter for @Execution_Id.</param>
			public Task<int?> Executions_CreateManualExecutionAsync(string ExecutionType_Name, string Execution_Configuration, Privobex.Data.YNIndicator? AssignClusterNode_Indicator = null, int? Execution_Id = default)
			{
				// This keeps the trailing 3 of the synchronous Executions_CreateManualExecution.
				return this.ExecuteScalarAsync<int?>(
					"Executions_CreateManualExecution",
					DB.Context.ArgFactory.Executions_CreateManualExecution(ExecutionType_Name, Execution_Configuration, AssignClusterNode_Indicator, Execution_Id),
					3
				);
			}
			/// <summary>
			/// Executes the stored procedure named Executions_CreateOrUpdateManualAction, returning the value of the first column of the first row of the resulting data set.
			/// </summary>
			/// <param name="Execution_Id">Parameter for @Execution_Id.</param>
			/// <param name="CompletedBy_User_Name">Parameter for @CompletedBy_User_Name.</param>
			/// <param name="AssignedTo_Principal_Name">Parameter for @AssignedTo_Principal_Name.</param>
			/// <param name="Task_Name">Parameter for @Task_Name.</param>
			/// <param name="Task_Description">Parameter for @Task_Description.</param>
			/// <param name="ManualAction_Sequence">Parameter for @ManualAction_Sequence.</param>
			public int? Executions_CreateOrUpdateManualAction(int? Execution_Id, string CompletedBy_User_Name, string AssignedTo_Principal_Name, string Task_Name, string? Task_Description = null, int? ManualAction_Sequence = default)
			{
				// Task_Description and ManualAction_Sequence default to null when omitted. The
				// trailing 5 must stay equal to the one in the async form.
				return this.ExecuteScalar<int?>(
					"Executions_CreateOrUpdateManualAction",
					DB.Context.ArgFactory.Executions_CreateOrUpdateManualAction(Execution_Id, CompletedBy_User_Name, AssignedTo_Principal_Name, Task_Name, Task_Description, ManualAction_Sequence),
					5
				);
			}
			/// <summary>
			/// Asynchronously executes the stored procedure named Executions_CreateOrUpdateManualAction, returning the value of the first column of the first row of the resulting data set.
			/// </summary>
			/// <param name="Execution_Id">Parameter for @Execution_Id.</param>
			/// <param name="CompletedBy_User_Name">Parameter for @CompletedBy_User_Name.</param>
			/// <param name="AssignedTo_Principal_Name">Parameter for @AssignedTo_Principal_Name.</param>
			/// <param name="Task_Name">Parameter for @Task_Name.</param>
			/// <param name="Task_Description">Parameter for @Task_Description.</param>
			/// <param name="ManualAction_Sequence">Parameter for @ManualAction_Sequence.</param>
			public Task<int?> Executions_CreateOrUpdateManualActionAsync(int? Execution_Id, string CompletedBy_User_Name, string AssignedTo_Principal_Name, string Task_Name, string? Task_Description = null, int? ManualAction_Sequence = default)
			{
				// This keeps the trailing 5 of the synchronous
				// Executions_CreateOrUpdateManualAction.
				return this.ExecuteScalarAsync<int?>(
					"Executions_CreateOrUpdateManualAction",
					DB.Context.ArgFactory.Executions_CreateOrUpdateManualAction(Execution_Id, CompletedBy_User_Name, AssignedTo_Principal_Name, Task_Name, Task_Description, ManualAction_Sequence),
					5
				);
			}
			/// <summary>
			/// Executes the stored procedure named Executions_CreatePipelineStageDeploymentExecution, returning the value of the first column of the first row of the resulting data set.
			/// </summary>
			/// <param name="Promotion_Id">Parameter for @Promotion_Id.</param>
			/// <param name="Start_Date">Parameter for @Start_Date.</param>
			/// <param name="Variables_Table">Parameter for @Variables_Table.</param>
			/// <param name="AssignClusterNode_Indicator">Parameter for @AssignClusterNode_Indicator.</param>
			/// <param name="Execution_Id">Parameter for @Execution_Id.</param>
			public int? Executions_CreatePipelineStageDeploymentExecution<TDeploymentVariableEntry>(int? Promotion_Id, DateTime? Start_Date, IEnumerable<TDeploymentVariableEntry> Variables_Table, Privobex.Data.YNIndicator? AssignClusterNode_Indicator, int? Execution_Id)
				where TDeploymentVariableEntry : BuildMaster.Data.TableTypes.IDeploymentVariableEntry
			{
				// Variables_Table is generic over IDeploymentVariableEntry. The trailing 4 matches
				// the async form.
				return this.ExecuteScalar<int?>(
					"Executions_CreatePipelineStageDeploymentExecution",
					DB.Context.ArgFactory.Executions_CreatePipelineStageDeploymentExecution(Promotion_Id, Start_Date, Variables_Table, AssignClusterNode_Indicator, Execution_Id),
					4
				);
			}
			/// <summary>
			/// Asynchronously executes the stored procedure named Executions_CreatePipelineStageDeploymentExecution, returning the value of the first column of the first row of the resulting data set.
			/// </summary>
			/// <param name="Promotion_Id">Parameter for @Promotion_Id.</param>
			/// <param name="Start_Date">Parameter for @Start_Date.</param>
			/// <param name="Variables_Table">Parameter for @Variables_Table.</param>
			/// <param name="AssignClusterNode_Indicator">Parameter for @AssignClusterNode_Indicator.</param>
			/// <param name="Execution_Id">Parameter for @Execution_Id.</param>
			public Task<int?> Executions_CreatePipelineStageDeploymentExecutionAsync<TDeploymentVariableEntry>(int? Promotion_Id, DateTime? Start_Date, IEnumerable<TDeploymentVariableEntry> Variables_Table, Privobex.Data.YNIndicator? AssignClusterNode_Indicator, int? Execution_Id)
				where TDeploymentVariableEntry : BuildMaster.Data.TableTypes.IDeploymentVariableEntry
			{
				// This keeps the trailing 4 of the synchronous
				// Executions_CreatePipelineStageDeploymentExecution.
				return this.ExecuteScalarAsync<int?>(
					"Executions_CreatePipelineStageDeploymentExecution",
					DB.Context.ArgFactory.Executions_CreatePipelineStageDeploymentExecution(Promotion_Id, Start_Date, Variables_Table, AssignClusterNode_Indicator, Execution_Id),
					4
				);
			}
			/// <summary>
			/// Executes the stored procedure named Executions_CreateRetentionPolicyExecution, returning the value of the first column of the first row of the resulting data set.
			/// </summary>
			/// <param name="RetentionPolicy_Id">Parameter for @RetentionPolicy_Id.</param>
			/// <param name="Simulation_Indicator">Parameter for @Simulation_Indicator.</param>
			/// <param name="AssignClusterNode_Indicator">Parameter for @AssignClusterNode_Indicator.</param>
			/// <param name="Execution_Id">Parameter for @Execution_Id.</param>
			public int? Executions_CreateRetentionPolicyExecution(int? RetentionPolicy_Id, Privobex.Data.YNIndicator? Simulation_Indicator, Privobex.Data.YNIndicator? AssignClusterNode_Indicator = null, int? Execution_Id = default)
			{
				// Simulation_Indicator is required, unlike AssignClusterNode_Indicator. The
				// trailing 3 matches the async form.
				return this.ExecuteScalar<int?>(
					"Executions_CreateRetentionPolicyExecution",
					DB.Context.ArgFactory.Executions_CreateRetentionPolicyExecution(RetentionPolicy_Id, Simulation_Indicator, AssignClusterNode_Indicator, Execution_Id),
					3
				);
			}
			/// <summary>
			/// Asynchronously executes the stored procedure named Executions_CreateRetentionPolicyExecution, returning the value of the first column of the first row of the resulting data set.
			/// </summary>
			/// <param name="RetentionPolicy_Id">Parameter for @RetentionPolicy_Id.</param>
			/// <param name="Simulation_Indicator">Parameter for @Simulation_Indicator.</param>
			/// <param name="AssignClusterNode_Indicator">Parameter for @AssignClusterNode_Indicator.</param>
			/// <param name="Execution_Id">Parameter for @Execution_Id.</param>
			public Task<int?> Executions_CreateRetentionPolicyExecutionAsync(int? RetentionPolicy_Id, Privobex.Data.YNIndicator? Simulation_Indicator, Privobex.Data.YNIndicator? AssignClusterNode_Indicator = null, int? Execution_Id = default)
			{
				// This keeps the trailing 3 of the synchronous
				// Executions_CreateRetentionPolicyExecution.
				return this.ExecuteScalarAsync<int?>(
					"Executions_CreateRetentionPolicyExecution",
					DB.Context.ArgFactory.Executions_CreateRetentionPolicyExecution(RetentionPolicy_Id, Simulation_Indicator, AssignClusterNode_Indicator, Execution_Id),
					3
				);
			}
			/// <summary>
			/// Executes the stored procedure named Executions_FailExecutions.
			/// </summary>
			/// <param name="Executions">Parameter for @Executions.</param>
			public void Executions_FailExecutions<TFailExecutionEntry>(IEnumerable<TFailExecutionEntry> Executions)
				where TFailExecutionEntry : BuildMaster.Data.TableTypes.IFailExecutionEntry
			{
				// Every entry in Executions goes to the procedure in a single call. Nothing is
				// returned per entry.
				this.ExecuteNonQuery(
					"Executions_FailExecutions",
					DB.Context.ArgFactory.Executions_FailExecutions(Executions)
				);
			}
			/// <summary>
			/// Asynchronously executes the stored procedure named Executions_FailExecutions.
			/// </summary>
			/// <param name="Executions">Parameter for @Executions.</param>
			public Task Executions_FailExecutionsAsync<TFailExecutionEntry>(IEnumerable<TFailExecutionEntry> Executions)
				where TFailExecutionEntry : BuildMaster.Data.TableTypes.IFailExecutionEntry
			{
				// This is the async form of Executions_FailExecutions with the same generic
				// constraint.
				return this.ExecuteNonQueryAsync(
					"Executions_FailExecutions",
					DB.Context.ArgFactory.Executions_FailExecutions(Executions)
				);
			}
			/// <summary>
			/// Executes the stored procedure named Executions_GetBuildExecution, returning an instance of the <see cref="BuildMaster.Data.Tables.BuildExecutions_Extended"/> class if the operation returns any rows, otherwise null.
			/// </summary>
			/// <param name="Execution_Id">Parameter for @Execution_Id.</param>
			public BuildMaster.Data.Tables.BuildExecutions_Extended? Executions_GetBuildExecution(int? Execution_Id)
			{
				// Only one row is mapped, and the method returns null when the procedure returns
				// no rows.
				return this.ExecuteRow<BuildMaster.Data.Tables.BuildExecutions_Extended>(
					"Executions_GetBuildExecution",
					DB.Context.ArgFactory.Executions_GetBuildExecution(Execution_Id)
				);
			}
			/// <summary>
			/// Asynchronously executes the stored procedure named Executions_GetBuildExecution, returning an instance of the <see cref="BuildMaster.Data.Tables.BuildExecutions_Extended"/> class if the operation returns any rows, otherwise null.
			/// </summary>
			/// <param name="Execution_Id">Parameter for @Execution_Id.</param>
			public Task<BuildMaster.Data.Tables.BuildExecutions_Extended> Executions_GetBuildExecutionAsync(int? Execution_Id)
			{
				// This uses the same procedure and arguments as the synchronous
				// Executions_GetBuildExecution.
				return this.ExecuteRowAsync<BuildMaster.Data.Tables.BuildExecutions_Extended>(
					"Executions_GetBuildExecution",
					DB.Context.ArgFactory.Executions_GetBuildExecution(Execution_Id)
				);
			}
			/// <summary>
			/// Executes the stored procedure named Executions_GetBuildTriggerExecution, returning an instance of the <see cref="BuildMaster.Data.Tables.BuildTriggerExecutions_Extended"/> class if the operation returns any rows, otherwise null.
			/// </summary>
			/// <param name="Execution_Id">Parameter for @Execution_Id.</param>
			public BuildMaster.Data.Tables.BuildTriggerExecutions_Extended? Executions_GetBuildTriggerExecution(int? Execution_Id)
			{
				// Only one row is mapped, and the method returns null when no rows are returned.
				return this.ExecuteRow<BuildMaster.Data.Tables.BuildTriggerExecutions_Extended>(
					"Executions_GetBuildTriggerExecution",
					DB.Context.ArgFactory.Executions_GetBuildTriggerExecution(Execution_Id)
				);
			}
			/// <summary>
			/// Asynchronously executes the stored procedure named Executions_GetBuildTriggerExecution, returning an instance of the <see cref="BuildMaster.Data.Tables.BuildTriggerExecutions_Extended"/> class if the operation returns any rows, otherwise null.
			/// </summary>
			/// <param name="Execution_Id">Parameter for @Execution_Id.</param>
			public Task<BuildMaster.Data.Tables.BuildTriggerExecutions_Extended> Executions_GetBuildTriggerExecutionAsync(int? Execution_Id)
			{
				// This uses the same procedure and arguments as the synchronous
				// Executions_GetBuildTriggerExecution.
				return this.ExecuteRowAsync<BuildMaster.Data.Tables.BuildTriggerExecutions_Extended>(
					"Executions_GetBuildTriggerExecution",
					DB.Context.ArgFactory.Executions_GetBuildTriggerExecution(Execution_Id)
				);
			}
			/// <summary>
			/// Executes the stored procedure named Executions_GetEventListenerExecution, returning an instance of the <see cref="BuildMaster.Data.Tables.EventListenerExecutions_Extended"/> class if the operation returns any rows, otherwise null.
			/// </summary>
			/// <param name="Execution_Id">Parameter for @Execution_Id.</param>
			public BuildMaster.Data.Tables.EventListenerExecutions_Extended? Executions_GetEventListenerExecution(int? Execution_Id)
			{
				// Only one row is mapped, and the method returns null when no rows are returned.
				return this.ExecuteRow<BuildMaster.Data.Tables.EventListenerExecutions_Extended>(
					"Executions_GetEventListenerExecution",
					DB.Context.ArgFactory.Executions_GetEventListenerExecution(Execution_Id)
				);
			}
			/// <summary>
			/// Asynchronously executes the stored procedure named Executions_GetEventListenerExecution, returning an instance of the <see cref="BuildMaster.Data.Tables.EventListenerExecutions_Extended"/> class if the operation returns any rows, otherwise null.
			/// </summary>
			/// <param name="Execution_Id">Parameter for @Execution_Id.</param>
			public Task<BuildMaster.Data.Tables.EventListenerExecutions_Extended> Executions_GetEventListenerExecutionAsync(int? Execution_Id)
			{
				// This uses the same procedure and arguments as the synchronous
				// Executions_GetEventListenerExecution.
				return this.ExecuteRowAsync<BuildMaster.Data.Tables.EventListenerExecutions_Extended>(
					"Executions_GetEventListenerExecution",
					DB.Context.ArgFactory.Executions_GetEventListenerExecution(Execution_Id)
				);
			}
			/// <summary>
			/// Executes the stored procedure named Executions_GetExecution, returning an instance of the <see cref="BuildMaster.Data.Tables.Executions_Extended"/> class if the operation returns any rows, otherwise null.
			/// </summary>
			/// <param name="Execution_Id">Parameter for @Execution_Id.</param>
			public BuildMaster.Data.Tables.Executions_Extended? Executions_GetExecution(int? Execution_Id)
			{
				// Only one row is mapped, and the method returns null when no rows are returned.
				return this.ExecuteRow<BuildMaster.Data.Tables.Executions_Extended>(
					"Executions_GetExecution",
					DB.Context.ArgFactory.Executions_GetExecution(Execution_Id)
				);
			}
			/// <summary>
			/// Asynchronously executes the stored procedure named Executions_GetExecution, returning an instance of the <see cref="BuildMaster.Data.Tables.Executions_Extended"/> class if the operation returns any rows, otherwise null.
			/// </summary>
			/// <param name="Execution_Id">Parameter for @Execution_Id.</param>
			public Task<BuildMaster.Data.Tables.Executions_Extended> Executions_GetExecutionAsync(int? Execution_Id)
			{
				// This uses the same procedure and arguments as the synchronous
				// Executions_GetExecution.
				return this.ExecuteRowAsync<BuildMaster.Data.Tables.Executions_Extended>(
					"Executions_GetExecution",
					DB.Context.ArgFactory.Executions_GetExecution(Execution_Id)
				);
			}
			/// <summary>
			/// Executes the stored procedure named Executions_GetExecutionAndRelated and enumerates the instances of <see cref="BuildMaster.Data.Tables.Executions_Related"/> in the first result table returned by the operation.
			/// </summary>
			/// <param name="Execution_Id">Parameter for @Execution_Id.</param>
			/// <returns>
			/// An enumerable list of <see cref="BuildMaster.Data.Tables.Executions_Related"/> objects containing the retrieved data.
			/// </returns>
			/// <remarks>
			/// Instead of loading the entire result into memory before returning, this method uses an iterator (yield) to return each
			/// row as it is retrieved from the database, which allows processing before the entire dataset has been loaded.
			/// </remarks>
			public IEnumerable<BuildMaster.Data.Tables.Executions_Related> Executions_GetExecutionAndRelated(int? Execution_Id)
			{
				// Only the first result table is enumerated, and its rows are mapped to
				// Executions_Related.
				return this.EnumerateTable<BuildMaster.Data.Tables.Executions_Related>(
					"Executions_GetExecutionAndRelated",
					DB.Context.ArgFactory.Executions_GetExecutionAndRelated(Execution_Id)
				);
			}
			/// <summary>
			/// Asynchronously executes the stored procedure named Executions_GetExecutionAndRelated.
			/// </summary>
			/// <param name="Execution_Id">Parameter for @Execution_Id.</param>
			public Task<IList<BuildMaster.Data.Tables.Executions_Related>> Executions_GetExecutionAndRelatedAsync(int? Execution_Id)
			{
				// The async form reads the first result table fully into an IList before
				// completing.
				return this.ExecuteTableAsync<BuildMaster.Data.Tables.Executions_Related>(
					"Executions_GetExecutionAndRelated",
					DB.Context.ArgFactory.Executions_GetExecutionAndRelated(Execution_Id)
				);
			}
			/// <summary>
			/// Executes the stored procedure named Executions_GetExecutionLogScopes and enumerates the instances of <see cref="BuildMaster.Data.Tables.ScopedExecutionLogs"/> in the first result table returned by the operation.
			/// </summary>
			/// <param name="Execution_Id">Parameter for @Execution_Id.</param>
			/// <returns>
			/// An enumerable list of <see cref="BuildMaster.Data.Tables.ScopedExecutionLogs"/> objects containing the retrieved data.
			/// </returns>
			/// <remarks>
			/// Instead of loading the entire result into memory before returning, this method uses an iterator (yield) to return each
			/// row as it is retrieved from the database, which allows processing before the entire dataset has been loaded.
			/// </remarks>
			public IEnumerable<BuildMaster.Data.Tables.ScopedExecutionLogs> Executions_GetExecutionLogScopes(int? Execution_Id)
			{
				// Only the first result table is enumerated, and its rows are mapped to
				// ScopedExecutionLogs.
				return this.EnumerateTable<BuildMaster.Data.Tables.ScopedExecutionLogs>(
					"Executions_GetExecutionLogScopes",
					DB.Context.ArgFactory.Executions_GetExecutionLogScopes(Execution_Id)
				);
			}
			/// <summary>
			/// Asynchronously executes the stored procedure named Executions_GetExecutionLogScopes.
			/// </summary>
			/// <param name="Execution_Id">Parameter for @Execution_Id.</param>
			public Task<IList<BuildMaster.Data.Tables.ScopedExecutionLogs>> Executions_GetExecutionLogScopesAsync(int? Execution_Id)
			{
				// The async form reads the first result table fully into an IList before
				// completing.
				return this.ExecuteTableAsync<BuildMaster.Data.Tables.ScopedExecutionLogs>(
					"Executions_GetExecutionLogScopes",
					DB.Context.ArgFactory.Executions_GetExecutionLogScopes(Execution_Id)
				);
			}
			/// <summary>
			/// Executes the stored procedure named Executions_GetExecutions and enumerates the instances of <see cref="BuildMaster.Data.Tables.Executions_Extended"/> in the first result table returned by the operation.
			/// </summary>
			/// <param name="Execution_Count">Parameter for @Execution_Count.</param>
			/// <param name="ExecutionRunState_Code">Parameter for @ExecutionRunState_Code.</param>
			/// <param name="ExecutionStatus_Code">Parameter for @ExecutionStatus_Code.</param>
			/// <returns>
			/// An enumerable list of <see cref="BuildMaster.Data.Tables.Executions_Extended"/> objects containing the retrieved data.
			/// </returns>
			/// <remarks>
			/// Instead of loading the entire result into memory before returning, this method uses an iterator (yield) to return each
			/// row as it is retrieved from the database, which allows processing before the entire dataset has been loaded.
			/// </remarks>
			public IEnumerable<BuildMaster.Data.Tables.Executions_Extended> Executions_GetExecutions(int? Execution_Count = null, string? ExecutionRunState_Code = null, string? ExecutionStatus_Code = null)
			{
				// All three filters are optional and are sent as null when omitted. The async form
				// must keep the same procedure name and argument order.
				return this.EnumerateTable<BuildMaster.Data.Tables.Executions_Extended>(
					"Executions_GetExecutions",
					DB.Context.ArgFactory.Executions_GetExecutions(Execution_Count, ExecutionRunState_Code, ExecutionStatus_Code)
				);
			}
			/// <summary>
			/// Asynchronously executes the stored procedure named Executions_GetExecutions.
			/// </summary>
			/// <param name="Execution_Count">Parameter for @Execution_Count.</param>
			/// <param name="ExecutionRunState_Code">Parameter for @ExecutionRunState_Code.</param>
			/// <param name="ExecutionStatus_Code">Parameter for @ExecutionStatus_Code.</param>
			public Task<IList<BuildMaster.Data.Tables.Executions_Extended>> Executions_GetExecutionsAsync(int? Execution_Count = null, string? ExecutionRunState_Code = null, string? ExecutionStatus_Code = null)
			{
				// The async form reads the first result table fully into an IList before
				// completing.
				return this.ExecuteTableAsync<BuildMaster.Data.Tables.Executions_Extended>(
					"Executions_GetExecutions",
					DB.Context.ArgFactory.Executions_GetExecutions(Execution_Count, ExecutionRunState_Code, ExecutionStatus_Code)
				);
			}
			/// <summary>
			/// Executes the stored procedure named Executions_GetExecutionsToExecuteOrCancel and enumerates the instances of <see cref="BuildMaster.Data.Tables.Executions_Extended"/> in the first result table returned by the operation.
			/// </summary>
			/// <param name="ClusterNode_Id">Parameter for @ClusterNode_Id.</param>
			/// <returns>
			/// An enumerable list of <see cref="BuildMaster.Data.Tables.Executions_Extended"/> objects containing the retrieved data.
			/// </returns>
			/// <remarks>
			/// Instead of loading the entire result into memory before returning, this method uses an iterator (yield) to return each
			/// row as it is retrieved from the database, which allows processing before the entire dataset has been loaded.
			/// </remarks>
			public IEnumerable<BuildMaster.Data.Tables.Executions_Extended> Executions_GetExecutionsToExecuteOrCancel(int? ClusterNode_Id = null)
			{
				// ClusterNode_Id is optional and is sent as null when omitted.
				return this.EnumerateTable<BuildMaster.Data.Tables.Executions_Extended>(
					"Executions_GetExecutionsToExecuteOrCancel",
					DB.Context.ArgFactory.Executions_GetExecutionsToExecuteOrCancel(ClusterNode_Id)
				);
			}
			/// <summary>
			/// Asynchronously executes the stored procedure named Executions_GetExecutionsToExecuteOrCancel.
			/// </summary>
			/// <param name="ClusterNode_Id">Parameter for @ClusterNode_Id.</param>
			public Task<IList<BuildMaster.Data.Tables.Executions_Extended>> Executions_GetExecutionsToExecuteOrCancelAsync(int? ClusterNode_Id = null)
			{
				// The async form reads the first result table fully into an IList before
				// completing.
				return this.ExecuteTableAsync<BuildMaster.Data.Tables.Executions_Extended>(
					"Executions_GetExecutionsToExecuteOrCancel",
					DB.Context.ArgFactory.Executions_GetExecutionsToExecuteOrCancel(ClusterNode_Id)
				);
			}
			/// <summary>
			/// Executes the stored procedure named Executions_GetLogEntries and enumerates the instances of <see cref="BuildMaster.Data.Tables.ScopedExecutionLogEntries"/> in the first result table returned by the operation.
			/// </summary>
			/// <param name="Execution_Id">Parameter for @Execution_Id.</param>
			/// <param name="Scope_Sequence">Parameter for @Scope_Sequence.</param>
			/// <param name="Minimum_Scope_HighestLogEntry_Level">Parameter for @Minimum_Scope_HighestLogEntry_Level.</param>
			/// <param name="IncludeDebug_Indicator">Parameter for @IncludeDebug_Indicator.</param>
			/// <returns>
			/// An enumerable list of <see cref="BuildMaster.Data.Tables.ScopedExecutionLogEntries"/> objects containing the retrieved data.
			/// </returns>
			/// <remarks>
			/// Instead of loading the entire result into memory before returning, this method uses an iterator (yield) to return each
			/// row as it is retrieved from the database, which allows processing before the entire dataset has been loaded.
			/// </remarks>
			public IEnumerable<BuildMaster.Data.Tables.ScopedExecutionLogEntries> Executions_GetLogEntries(int? Execution_Id, int? Scope_Sequence, int? Minimum_Scope_HighestLogEntry_Level, Privobex.Data.YNIndicator? IncludeDebug_Indicator)
			{
				// All four arguments are required, although each may be null.
				// IncludeDebug_Indicator is a nullable YNIndicator.
				return this.EnumerateTable<BuildMaster.Data.Tables.ScopedExecutionLogEntries>(
					"Executions_GetLogEntries",
					DB.Context.ArgFactory.Executions_GetLogEntries(Execution_Id, Scope_Sequence, Minimum_Scope_HighestLogEntry_Level, IncludeDebug_Indicator)
				);
			}
			/// <summary>
			/// Asynchronously executes the stored procedure named Executions_GetLogEntries.
			/// </summary>
			/// <param name="Execution_Id">Parameter for @Execution_Id.</param>
			/// <param name="Scope_Sequence">Parameter for @Scope_Sequence.</param>
			/// <param name="Minimum_Scope_HighestLogEntry_Level">Parameter for @Minimum_Scope_HighestLogEntry_Level.</param>
			/// <param name="IncludeDebug_Indicator">Parameter for @IncludeDebug_Indicator.</param>
			public Task<IList<BuildMaster.Data.Tables.ScopedExecutionLogEntries>> Executions_GetLogEntriesAsync(int? Execution_Id, int? Scope_Sequence, int? Minimum_Scope_HighestLogEntry_Level, Privobex.Data.YNIndicator? IncludeDebug_Indicator)
			{
				// The async form reads the first result table fully into an IList before
				// completing.
				return this.ExecuteTableAsync<BuildMaster.Data.Tables.ScopedExecutionLogEntries>(
					"Executions_GetLogEntries",
					DB.Context.ArgFactory.Executions_GetLogEntries(Execution_Id, Scope_Sequence, Minimum_Scope_HighestLogEntry_Level, IncludeDebug_Indicator)
				);
			}
			/// <summary>
			/// Executes the stored procedure named Executions_GetManualActionsInProgress and enumerates the instances of <see cref="BuildMaster.Data.Tables.ManualActionsInProgress_Extended"/> in the first result table returned by the operation.
			/// </summary>
			/// <param name="Application_Id">Parameter for @Application_Id.</param>
			/// <param name="AssignedTo_Principal_Name">Parameter for @AssignedTo_Principal_Name.</param>
			/// <returns>
			/// An enumerable list of <see cref="BuildMaster.Data.Tables.ManualActionsInProgress_Extended"/> objects containing the retrieved data.
			/// </returns>
			/// <remarks>
			/// Instead of loading the entire result into memory before returning, this method uses an iterator (yield) to return each
			/// row as it is retrieved from the database, which allows processing before the entire dataset has been loaded.
			/// </remarks>
			public IEnumerable<BuildMaster.Data.Tables.ManualActionsInProgress_Extended> Executions_GetManualActionsInProgress(int? Application_Id = null, string? AssignedTo_Principal_Name = null)
			{
				// Both filters are optional and are sent as null when omitted. Only the first
				// result table is enumerated.
				return this.EnumerateTable<BuildMaster.Data.Tables.ManualActionsInProgress_Extended>(
					"Executions_GetManualActionsInProgress",
					DB.Context.ArgFactory.Executions_GetManualActionsInProgress(Application_Id, AssignedTo_Principal_Name)
				);
			}
		}
	}
}
