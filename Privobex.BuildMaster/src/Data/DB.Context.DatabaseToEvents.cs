/*
 * Exposes a group of stored procedures on the Context as typed methods, most of them in pairs: a
 * synchronous method and an Async method that share the same procedure name and the same
 * ArgFactory call. Single values go through ExecuteScalar, single rows through ExecuteRow, lists
 * through EnumerateTable or ExecuteTableAsync, and calls with no result through the base
 * ExecuteNonQuery. Methods returning several tables run with SprocAndOutputParams, read each
 * result set in a fixed order with ReadAndAdvance, copy output parameters back into the argument
 * set, and wrap the tables in a DB.Outputs object. No state is kept between calls, because every
 * method builds a fresh argument set from ArgFactory.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using Privobex.Data;
using Privobex.ExecutionEngine.Executer;
using Privobex.Extensibility.Providers;
using Privobex.Web;
using Privobex.Diagnostics;
using Privobex.Serialization;
namespace Privobex.BuildMaster.Data
{
    public static partial class DB
    {
        public sealed partial class Context : BuildMasterDatabaseContext
        {
            /// <summary>
            /// Reads one row from Database_GetInfo and maps it to DatabaseInfo_Extended. Unlike
            /// most members here, it is offered only in asynchronous form.
            /// </summary>
            public System.Threading.Tasks.Task<Tables.DatabaseInfo_Extended> Database_GetInfoAsync() { return ExecuteRowAsync<Tables.DatabaseInfo_Extended>("Database_GetInfo", ArgFactory.Database_GetInfo()); }

            /// <summary>
            /// Runs Database_UpdateStats for its effect alone. ArgFactory still builds its argument
            /// set even though the method takes no inputs, so every call follows the same path.
            /// </summary>
            public void Database_UpdateStats() { base.ExecuteNonQuery("Database_UpdateStats", ArgFactory.Database_UpdateStats()); }

            /// <summary>
            /// Returns the base class task directly instead of awaiting it, so any error surfaces
            /// to whoever awaits the returned task.
            /// </summary>
            public System.Threading.Tasks.Task Database_UpdateStatsAsync() { return base.ExecuteNonQueryAsync("Database_UpdateStats", ArgFactory.Database_UpdateStats()); }

            /// <summary>
            /// Returns the single value produced by DatabaseChangeScripts_CreateExecution as an
            /// int?. The ids are passed in ScriptIds_Csv as one string, and nothing is split or
            /// checked here. The trailing 2 is passed through unchanged to ExecuteScalar, and the
            /// Async twin passes the same value.
            /// </summary>
            public int? DatabaseChangeScripts_CreateExecution(int? DatabaseConnection_Id,string ScriptIds_Csv,int? Execution_Id = null) { return ExecuteScalar<int?>("DatabaseChangeScripts_CreateExecution", ArgFactory.DatabaseChangeScripts_CreateExecution(DatabaseConnection_Id,ScriptIds_Csv,Execution_Id), 2); }

            /// <summary>
            /// Must stay in step with the synchronous version: same procedure name, same argument
            /// order and the same trailing value. A change to one should be copied to the other.
            /// </summary>
            public System.Threading.Tasks.Task<int?> DatabaseChangeScripts_CreateExecutionAsync(int? DatabaseConnection_Id,string ScriptIds_Csv,int? Execution_Id = null) { return ExecuteScalarAsync<int?>("DatabaseChangeScripts_CreateExecution", ArgFactory.DatabaseChangeScripts_CreateExecution(DatabaseConnection_Id,ScriptIds_Csv,Execution_Id), 2); }

            /// <summary>
            /// Group_Name and Script_Id are optional and become null when omitted. Every argument,
            /// nulls included, is handed to ArgFactory in declaration order. The result comes back
            /// as int?, so it can be null if the procedure yields no value.
            /// </summary>
            public int? DatabaseChangeScripts_CreateOrUpdateChangeScript(int? Application_Id,string Release_Number,string Script_Name,string Script_Text,YNIndicator? Active_Indicator,string Group_Name = null,int? Script_Id = null) { return ExecuteScalar<int?>("DatabaseChangeScripts_CreateOrUpdateChangeScript", ArgFactory.DatabaseChangeScripts_CreateOrUpdateChangeScript(Application_Id,Release_Number,Script_Name,Script_Text,Active_Indicator,Group_Name,Script_Id), 6); }

            /// <summary>
            /// Mirrors the synchronous method, including the trailing 6, which is passed through
            /// unchanged to ExecuteScalarAsync.
            /// </summary>
            public System.Threading.Tasks.Task<int?> DatabaseChangeScripts_CreateOrUpdateChangeScriptAsync(int? Application_Id,string Release_Number,string Script_Name,string Script_Text,YNIndicator? Active_Indicator,string Group_Name = null,int? Script_Id = null) { return ExecuteScalarAsync<int?>("DatabaseChangeScripts_CreateOrUpdateChangeScript", ArgFactory.DatabaseChangeScripts_CreateOrUpdateChangeScript(Application_Id,Release_Number,Script_Name,Script_Text,Active_Indicator,Group_Name,Script_Id), 6); }

            /// <summary>
            /// Nothing comes back from the delete. Whether a missing Script_Id is an error is
            /// decided by the procedure, not here.
            /// </summary>
            public void DatabaseChangeScripts_DeleteChangeScript(int? Script_Id) { base.ExecuteNonQuery("DatabaseChangeScripts_DeleteChangeScript", ArgFactory.DatabaseChangeScripts_DeleteChangeScript(Script_Id)); }

            /// <summary>
            /// Hands back the base task without awaiting it, so the delete has only started when
            /// this method returns.
            /// </summary>
            public System.Threading.Tasks.Task DatabaseChangeScripts_DeleteChangeScriptAsync(int? Script_Id) { return base.ExecuteNonQueryAsync("DatabaseChangeScripts_DeleteChangeScript", ArgFactory.DatabaseChangeScripts_DeleteChangeScript(Script_Id)); }

            /// <summary>
            /// Maps one row to DatabaseChangeScripts_Extended. Behaviour when no row matches
            /// depends on ExecuteRow.
            /// </summary>
            public Tables.DatabaseChangeScripts_Extended DatabaseChangeScripts_GetChangeScript(int? Script_Id) { return ExecuteRow<Tables.DatabaseChangeScripts_Extended>("DatabaseChangeScripts_GetChangeScript", ArgFactory.DatabaseChangeScripts_GetChangeScript(Script_Id)); }

            /// <summary>
            /// Async twin of the single-row lookup above. It uses ExecuteRowAsync with the same
            /// procedure and arguments.
            /// </summary>
            public System.Threading.Tasks.Task<Tables.DatabaseChangeScripts_Extended> DatabaseChangeScripts_GetChangeScriptAsync(int? Script_Id) { return ExecuteRowAsync<Tables.DatabaseChangeScripts_Extended>("DatabaseChangeScripts_GetChangeScript", ArgFactory.DatabaseChangeScripts_GetChangeScript(Script_Id)); }

            /// <summary>
            /// Only Application_Id must be supplied. Release_Number, IncludeInactive_Indicator and
            /// DatabaseChangeScript_Count default to null and are passed along as such. The
            /// synchronous form returns an IEnumerable from EnumerateTable.
            /// </summary>
            public System.Collections.Generic.IEnumerable<Tables.DatabaseChangeScripts_Extended> DatabaseChangeScripts_GetChangeScripts(int? Application_Id,string Release_Number = null,YNIndicator? IncludeInactive_Indicator = null,int? DatabaseChangeScript_Count = null) { return EnumerateTable<Tables.DatabaseChangeScripts_Extended>("DatabaseChangeScripts_GetChangeScripts", ArgFactory.DatabaseChangeScripts_GetChangeScripts(Application_Id,Release_Number,IncludeInactive_Indicator,DatabaseChangeScript_Count)); }

            /// <summary>
            /// The async form returns an IList from ExecuteTableAsync rather than an IEnumerable.
            /// Callers switching between the two variants get different collection types.
            /// </summary>
            public System.Threading.Tasks.Task<IList<Tables.DatabaseChangeScripts_Extended>> DatabaseChangeScripts_GetChangeScriptsAsync(int? Application_Id,string Release_Number = null,YNIndicator? IncludeInactive_Indicator = null,int? DatabaseChangeScript_Count = null) { return ExecuteTableAsync<Tables.DatabaseChangeScripts_Extended>("DatabaseChangeScripts_GetChangeScripts", ArgFactory.DatabaseChangeScripts_GetChangeScripts(Application_Id,Release_Number,IncludeInactive_Indicator,DatabaseChangeScript_Count)); }

            /// <summary>
            /// Reads a single execution row by Execution_Id into
            /// DatabaseChangeScriptExecutions_Extended.
            /// </summary>
            public Tables.DatabaseChangeScriptExecutions_Extended DatabaseChangeScripts_GetExecution(int? Execution_Id) { return ExecuteRow<Tables.DatabaseChangeScriptExecutions_Extended>("DatabaseChangeScripts_GetExecution", ArgFactory.DatabaseChangeScripts_GetExecution(Execution_Id)); }

            /// <summary>
            /// Awaitable twin of the execution lookup, with the same procedure and arguments.
            /// </summary>
            public System.Threading.Tasks.Task<Tables.DatabaseChangeScriptExecutions_Extended> DatabaseChangeScripts_GetExecutionAsync(int? Execution_Id) { return ExecuteRowAsync<Tables.DatabaseChangeScriptExecutions_Extended>("DatabaseChangeScripts_GetExecution", ArgFactory.DatabaseChangeScripts_GetExecution(Execution_Id)); }

            /// <summary>
            /// Carries the full audit set (creator, modifier, both dates and Script_Guid) through
            /// to the procedure unchanged, so an imported script keeps whatever values the caller
            /// supplies. Only Script_Id is optional. The trailing 9 is passed through to
            /// ExecuteScalar as given.
            /// </summary>
            public int? DatabaseChangeScripts_ImportChangeScript(string Script_Name,string Script_Text,YNIndicator? Active_Indicator,string CreatedBy_User_Name,DateTime? CreatedOn_Date,string ModifiedBy_User_Name,DateTime? ModifiedOn_Date,Guid? Script_Guid,int? Release_Id,int? Script_Id = null) { return ExecuteScalar<int?>("DatabaseChangeScripts_ImportChangeScript", ArgFactory.DatabaseChangeScripts_ImportChangeScript(Script_Name,Script_Text,Active_Indicator,CreatedBy_User_Name,CreatedOn_Date,ModifiedBy_User_Name,ModifiedOn_Date,Script_Guid,Release_Id,Script_Id), 9); }

            /// <summary>
            /// Same ten arguments in the same order as the synchronous import. ArgFactory maps them
            /// by position, so reordering the parameters here would mismatch them.
            /// </summary>
            public System.Threading.Tasks.Task<int?> DatabaseChangeScripts_ImportChangeScriptAsync(string Script_Name,string Script_Text,YNIndicator? Active_Indicator,string CreatedBy_User_Name,DateTime? CreatedOn_Date,string ModifiedBy_User_Name,DateTime? ModifiedOn_Date,Guid? Script_Guid,int? Release_Id,int? Script_Id = null) { return ExecuteScalarAsync<int?>("DatabaseChangeScripts_ImportChangeScript", ArgFactory.DatabaseChangeScripts_ImportChangeScript(Script_Name,Script_Text,Active_Indicator,CreatedBy_User_Name,CreatedOn_Date,ModifiedBy_User_Name,ModifiedOn_Date,Script_Guid,Release_Id,Script_Id), 9); }

            /// <summary>
            /// DatabaseConnection_Configuration is passed as an opaque string. The int? result is
            /// whatever single value the procedure returns, and the trailing 7 goes through to
            /// ExecuteScalar unchanged.
            /// </summary>
            public int? DatabaseConnections_CreateOrUpdateConnection(string DatabaseConnection_Name,string DatabaseConnection_Description,string DatabaseConnection_Configuration,int? ExecuteOn_Server_Id,int? Application_Id,int? Environment_Id,YNIndicator? RestrictEnvironment_Indicator,int? DatabaseConnection_Id = null) { return ExecuteScalar<int?>("DatabaseConnections_CreateOrUpdateConnection", ArgFactory.DatabaseConnections_CreateOrUpdateConnection(DatabaseConnection_Name,DatabaseConnection_Description,DatabaseConnection_Configuration,ExecuteOn_Server_Id,Application_Id,Environment_Id,RestrictEnvironment_Indicator,DatabaseConnection_Id), 7); }

            /// <summary>
            /// Keeps the synchronous signature exactly, including the default of null for
            /// DatabaseConnection_Id.
            /// </summary>
            public System.Threading.Tasks.Task<int?> DatabaseConnections_CreateOrUpdateConnectionAsync(string DatabaseConnection_Name,string DatabaseConnection_Description,string DatabaseConnection_Configuration,int? ExecuteOn_Server_Id,int? Application_Id,int? Environment_Id,YNIndicator? RestrictEnvironment_Indicator,int? DatabaseConnection_Id = null) { return ExecuteScalarAsync<int?>("DatabaseConnections_CreateOrUpdateConnection", ArgFactory.DatabaseConnections_CreateOrUpdateConnection(DatabaseConnection_Name,DatabaseConnection_Description,DatabaseConnection_Configuration,ExecuteOn_Server_Id,Application_Id,Environment_Id,RestrictEnvironment_Indicator,DatabaseConnection_Id), 7); }

            /// <summary>
            /// Deletes through the base ExecuteNonQuery and returns nothing.
            /// </summary>
            public void DatabaseConnections_DeleteConnection(int? DatabaseConnection_Id) { base.ExecuteNonQuery("DatabaseConnections_DeleteConnection", ArgFactory.DatabaseConnections_DeleteConnection(DatabaseConnection_Id)); }

            /// <summary>
            /// Returns the base task unawaited.
            /// </summary>
            public System.Threading.Tasks.Task DatabaseConnections_DeleteConnectionAsync(int? DatabaseConnection_Id) { return base.ExecuteNonQueryAsync("DatabaseConnections_DeleteConnection", ArgFactory.DatabaseConnections_DeleteConnection(DatabaseConnection_Id)); }

            /// <summary>
            /// Single-row lookup of a connection into DatabaseConnections_Extended.
            /// </summary>
            public Tables.DatabaseConnections_Extended DatabaseConnections_GetConnection(int? DatabaseConnection_Id) { return ExecuteRow<Tables.DatabaseConnections_Extended>("DatabaseConnections_GetConnection", ArgFactory.DatabaseConnections_GetConnection(DatabaseConnection_Id)); }

            /// <summary>
            /// Async form of the connection lookup.
            /// </summary>
            public System.Threading.Tasks.Task<Tables.DatabaseConnections_Extended> DatabaseConnections_GetConnectionAsync(int? DatabaseConnection_Id) { return ExecuteRowAsync<Tables.DatabaseConnections_Extended>("DatabaseConnections_GetConnection", ArgFactory.DatabaseConnections_GetConnection(DatabaseConnection_Id)); }

            /// <summary>
            /// Both filters are optional. Calling with no arguments passes two nulls to the
            /// procedure.
            /// </summary>
            public System.Collections.Generic.IEnumerable<Tables.DatabaseConnections_Extended> DatabaseConnections_GetConnections(int? Application_Id = null,int? Environment_Id = null) { return EnumerateTable<Tables.DatabaseConnections_Extended>("DatabaseConnections_GetConnections", ArgFactory.DatabaseConnections_GetConnections(Application_Id,Environment_Id)); }

            /// <summary>
            /// Materialises the connections into an IList through ExecuteTableAsync, unlike the
            /// enumerable synchronous form.
            /// </summary>
            public System.Threading.Tasks.Task<IList<Tables.DatabaseConnections_Extended>> DatabaseConnections_GetConnectionsAsync(int? Application_Id = null,int? Environment_Id = null) { return ExecuteTableAsync<Tables.DatabaseConnections_Extended>("DatabaseConnections_GetConnections", ArgFactory.DatabaseConnections_GetConnections(Application_Id,Environment_Id)); }

            /// <summary>
            /// Every parameter is optional, so a call with no arguments sends five nulls.
            /// ServerIds_Csv is passed as a single string. The trailing 4 is forwarded to
            /// ExecuteScalar as is.
            /// </summary>
            public int? Environments_CreateOrUpdateEnvironment(string Environment_Name = null,string ServerIds_Csv = null,int? Parent_Environment_Id = null,int? Display_Sequence = null,int? Environment_Id = null) { return ExecuteScalar<int?>("Environments_CreateOrUpdateEnvironment", ArgFactory.Environments_CreateOrUpdateEnvironment(Environment_Name,ServerIds_Csv,Parent_Environment_Id,Display_Sequence,Environment_Id), 4); }

            /// <summary>
            /// Same defaults and the same trailing value as the synchronous form.
            /// </summary>
            public System.Threading.Tasks.Task<int?> Environments_CreateOrUpdateEnvironmentAsync(string Environment_Name = null,string ServerIds_Csv = null,int? Parent_Environment_Id = null,int? Display_Sequence = null,int? Environment_Id = null) { return ExecuteScalarAsync<int?>("Environments_CreateOrUpdateEnvironment", ArgFactory.Environments_CreateOrUpdateEnvironment(Environment_Name,ServerIds_Csv,Parent_Environment_Id,Display_Sequence,Environment_Id), 4); }

            /// <summary>
            /// Deletes by Environment_Id without reading any result.
            /// </summary>
            public void Environments_DeleteEnvironment(int? Environment_Id) { base.ExecuteNonQuery("Environments_DeleteEnvironment", ArgFactory.Environments_DeleteEnvironment(Environment_Id)); }

            /// <summary>
            /// Hands back the base task unawaited.
            /// </summary>
            public System.Threading.Tasks.Task Environments_DeleteEnvironmentAsync(int? Environment_Id) { return base.ExecuteNonQueryAsync("Environments_DeleteEnvironment", ArgFactory.Environments_DeleteEnvironment(Environment_Id)); }

            /// <summary>
            /// Returns two tables from one procedure call: the environment rows first, then the
            /// server rows.
            /// </summary>
            public DB.Outputs.Environments_GetEnvironment Environments_GetEnvironment(int? Environment_Id)
            {
                // The same args object is later passed to CopyOutputValues, so it has to be kept
                // in a variable rather than built inline.
                var args = ArgFactory.Environments_GetEnvironment(Environment_Id);
                // SprocAndOutputParams asks Execute for a result that exposes several result sets
                // along with output parameters. The using block disposes it on both return and
                // exception.
                using (var result = Execute("Environments_GetEnvironment", args, DatabaseCommandReturnType.SprocAndOutputParams))
                {
                    // Each ReadAndAdvance consumes the current result set and moves to the next
                    // one. These calls must follow the order in which the procedure emits its
                    // sets, otherwise rows would map to the wrong type.
                    var tableEnvironments_Extended = ReadAndAdvance<Tables.Environments_Extended>(result);
                    var tableServers = ReadAndAdvance<Tables.Servers>(result);
                    // Runs only after every result set has been read. In ADO.NET, output parameter
                    // values become available only once the result sets have been consumed. The
                    // returned object carries only the tables.
                    result.CopyOutputValues(args);
                    // Built inside the using block, so the tables are read before the result is
                    // disposed.
                    return new DB.Outputs.Environments_GetEnvironment() { Environments_Extended = tableEnvironments_Extended,Servers = tableServers };
                }
            }
            /// <summary>
            /// Async form of the two-table read, with the same order of result sets.
            /// </summary>
            public async System.Threading.Tasks.Task<DB.Outputs.Environments_GetEnvironment> Environments_GetEnvironmentAsync(int? Environment_Id)
            {
                var args = ArgFactory.Environments_GetEnvironment(Environment_Id);
                // ConfigureAwait(false) lets every continuation in this method run without
                // returning to the caller's synchronization context.
                using (var result = await ExecuteAsync("Environments_GetEnvironment", args, DatabaseCommandReturnType.SprocAndOutputParams).ConfigureAwait(false))
                {
                    // Each read is awaited before the next one starts, which keeps the result-set
                    // order the same as in the synchronous form.
                    var tableEnvironments_Extended = await ReadAndAdvanceAsync<Tables.Environments_Extended>(result).ConfigureAwait(false);
                    var tableServers = await ReadAndAdvanceAsync<Tables.Servers>(result).ConfigureAwait(false);
                    // Output values are copied after both awaited reads, for the same reason as in
                    // the synchronous method.
                    result.CopyOutputValues(args);
                    return new DB.Outputs.Environments_GetEnvironment() { Environments_Extended = tableEnvironments_Extended,Servers = tableServers };
                }
            }

            /// <summary>
            /// Takes no filter. ArgFactory still supplies the argument set.
            /// </summary>
            public System.Collections.Generic.IEnumerable<Tables.Environments_Extended> Environments_GetEnvironments() { return EnumerateTable<Tables.Environments_Extended>("Environments_GetEnvironments", ArgFactory.Environments_GetEnvironments()); }

            /// <summary>
            /// Returns an IList where the synchronous form returns an IEnumerable.
            /// </summary>
            public System.Threading.Tasks.Task<IList<Tables.Environments_Extended>> Environments_GetEnvironmentsAsync() { return ExecuteTableAsync<Tables.Environments_Extended>("Environments_GetEnvironments", ArgFactory.Environments_GetEnvironments()); }

            /// <summary>
            /// Reads three result sets in a fixed order: environments, environment-server links,
            /// then servers. IncludeInactive_Servers_Indicator is passed as given and may be null.
            /// </summary>
            public DB.Outputs.Environments_GetEnvironmentsAndServers Environments_GetEnvironmentsAndServers(YNIndicator? IncludeInactive_Servers_Indicator)
            {
                var args = ArgFactory.Environments_GetEnvironmentsAndServers(IncludeInactive_Servers_Indicator);
                using (var result = Execute("Environments_GetEnvironmentsAndServers", args, DatabaseCommandReturnType.SprocAndOutputParams))
                {
                    // The first set must be the environment rows. Adding or reordering sets in the
                    // procedure requires the same change here and in the async form.
                    var tableEnvironments_Extended = ReadAndAdvance<Tables.Environments_Extended>(result);
                    var tableEnvironmentServers_Extended = ReadAndAdvance<Tables.EnvironmentServers_Extended>(result);
                    var tableServers = ReadAndAdvance<Tables.Servers>(result);
                    // Output values are copied only after all three sets have been read.
                    result.CopyOutputValues(args);
                    return new DB.Outputs.Environments_GetEnvironmentsAndServers() { Environments_Extended = tableEnvironments_Extended,EnvironmentServers_Extended = tableEnvironmentServers_Extended,Servers = tableServers };
                }
            }
            /// <summary>
            /// Async twin. It awaits the three reads in the same order as the synchronous method.
            /// </summary>
            public async System.Threading.Tasks.Task<DB.Outputs.Environments_GetEnvironmentsAndServers> Environments_GetEnvironmentsAndServersAsync(YNIndicator? IncludeInactive_Servers_Indicator)
            {
                var args = ArgFactory.Environments_GetEnvironmentsAndServers(IncludeInactive_Servers_Indicator);
                using (var result = await ExecuteAsync("Environments_GetEnvironmentsAndServers", args, DatabaseCommandReturnType.SprocAndOutputParams).ConfigureAwait(false))
                {
                    // Reads are awaited one after another, never in parallel, because each depends
                    // on the result having moved on from the previous set.
                    var tableEnvironments_Extended = await ReadAndAdvanceAsync<Tables.Environments_Extended>(result).ConfigureAwait(false);
                    var tableEnvironmentServers_Extended = await ReadAndAdvanceAsync<Tables.EnvironmentServers_Extended>(result).ConfigureAwait(false);
                    var tableServers = await ReadAndAdvanceAsync<Tables.Servers>(result).ConfigureAwait(false);
                    result.CopyOutputValues(args);
                    return new DB.Outputs.Environments_GetEnvironmentsAndServers() { Environments_Extended = tableEnvironments_Extended,EnvironmentServers_Extended = tableEnvironmentServers_Extended,Servers = tableServers };
                }
            }

            /// <summary>
            /// Takes four list-valued arguments as CSV strings plus an optional delimiter for the
            /// stage names. None of them are parsed here. The trailing 9 is forwarded unchanged to
            /// ExecuteScalar.
            /// </summary>
            public int? EventListeners_CreateOrUpdateEventListener(string EventListener_Description,string EventListener_Configuration,string Owner_User_Name,YNIndicator? Active_Indicator,string EventCodeList_Csv,string ApplicationIdList_Csv,string ApplicationGroupIdList_Csv,string PipelineStageNameList_Csv,string PipelineStageName_Delimeter = null,int? EventListener_Id = null) { return ExecuteScalar<int?>("EventListeners_CreateOrUpdateEventListener", ArgFactory.EventListeners_CreateOrUpdateEventListener(EventListener_Description,EventListener_Configuration,Owner_User_Name,Active_Indicator,EventCodeList_Csv,ApplicationIdList_Csv,ApplicationGroupIdList_Csv,PipelineStageNameList_Csv,PipelineStageName_Delimeter,EventListener_Id), 9); }

            /// <summary>
            /// Must keep the same ten arguments in the same order and the same trailing value as
            /// the synchronous form.
            /// </summary>
            public System.Threading.Tasks.Task<int?> EventListeners_CreateOrUpdateEventListenerAsync(string EventListener_Description,string EventListener_Configuration,string Owner_User_Name,YNIndicator? Active_Indicator,string EventCodeList_Csv,string ApplicationIdList_Csv,string ApplicationGroupIdList_Csv,string PipelineStageNameList_Csv,string PipelineStageName_Delimeter = null,int? EventListener_Id = null) { return ExecuteScalarAsync<int?>("EventListeners_CreateOrUpdateEventListener", ArgFactory.EventListeners_CreateOrUpdateEventListener(EventListener_Description,EventListener_Configuration,Owner_User_Name,Active_Indicator,EventCodeList_Csv,ApplicationIdList_Csv,ApplicationGroupIdList_Csv,PipelineStageNameList_Csv,PipelineStageName_Delimeter,EventListener_Id), 9); }

            /// <summary>
            /// Deletes a listener by id and returns nothing.
            /// </summary>
            public void EventListeners_DeleteEventListener(int? EventListener_Id) { base.ExecuteNonQuery("EventListeners_DeleteEventListener", ArgFactory.EventListeners_DeleteEventListener(EventListener_Id)); }

            /// <summary>
            /// Hands back the base task unawaited.
            /// </summary>
            public System.Threading.Tasks.Task EventListeners_DeleteEventListenerAsync(int? EventListener_Id) { return base.ExecuteNonQueryAsync("EventListeners_DeleteEventListener", ArgFactory.EventListeners_DeleteEventListener(EventListener_Id)); }

            /// <summary>
            /// Reads five result sets for one listener and returns each as its own table in
            /// EventListeners_GetEventListener.
            /// </summary>
            public DB.Outputs.EventListeners_GetEventListener EventListeners_GetEventListener(int? EventListener_Id)
            {
                var args = ArgFactory.EventListeners_GetEventListener(EventListener_Id);
                using (var result = Execute("EventListeners_GetEventListener", args, DatabaseCommandReturnType.SprocAndOutputParams))
                {
                    // Order is fixed: listeners, applications, application groups, stages, then
                    // events. Each call advances one set.
                    var tableEventListeners = ReadAndAdvance<Tables.EventListeners>(result);
                    var tableEventListenerApplications = ReadAndAdvance<Tables.EventListenerApplications>(result);
                    var tableEventListenerApplicationGroups = ReadAndAdvance<Tables.EventListenerApplicationGroups>(result);
                    var tableEventListenerStages = ReadAndAdvance<Tables.EventListenerStages>(result);
                    var tableEventListenerEvents = ReadAndAdvance<Tables.EventListenerEvents>(result);
                    // Copies output parameters once all five sets are consumed.
                    result.CopyOutputValues(args);
                    return new DB.Outputs.EventListeners_GetEventListener() { EventListeners = tableEventListeners,EventListenerApplications = tableEventListenerApplications,EventListenerApplicationGroups = tableEventListenerApplicationGroups,EventListenerStages = tableEventListenerStages,EventListenerEvents = tableEventListenerEvents };
                }
            }
            /// <summary>
            /// Async form of the five-set read, with the same order of result sets.
            /// </summary>
            public async System.Threading.Tasks.Task<DB.Outputs.EventListeners_GetEventListener> EventListeners_GetEventListenerAsync(int? EventListener_Id)
            {
                var args = ArgFactory.EventListeners_GetEventListener(EventListener_Id);
                using (var result = await ExecuteAsync("EventListeners_GetEventListener", args, DatabaseCommandReturnType.SprocAndOutputParams).ConfigureAwait(false))
                {
                    // Sequential awaits preserve the set order, since each read moves the shared
                    // result forward.
                    var tableEventListeners = await ReadAndAdvanceAsync<Tables.EventListeners>(result).ConfigureAwait(false);
                    var tableEventListenerApplications = await ReadAndAdvanceAsync<Tables.EventListenerApplications>(result).ConfigureAwait(false);
                    var tableEventListenerApplicationGroups = await ReadAndAdvanceAsync<Tables.EventListenerApplicationGroups>(result).ConfigureAwait(false);
                    var tableEventListenerStages = await ReadAndAdvanceAsync<Tables.EventListenerStages>(result).ConfigureAwait(false);
                    var tableEventListenerEvents = await ReadAndAdvanceAsync<Tables.EventListenerEvents>(result).ConfigureAwait(false);
                    // Output values are copied after the last awaited read.
                    result.CopyOutputValues(args);
                    return new DB.Outputs.EventListeners_GetEventListener() { EventListeners = tableEventListeners,EventListenerApplications = tableEventListenerApplications,EventListenerApplicationGroups = tableEventListenerApplicationGroups,EventListenerStages = tableEventListenerStages,EventListenerEvents = tableEventListenerEvents };
                }
            }

            /// <summary>
            /// Same five-set layout as the single-listener read, filtered only by Owner_User_Name,
            /// which defaults to null.
            /// </summary>
            public DB.Outputs.EventListeners_GetEventListeners EventListeners_GetEventListeners(string Owner_User_Name = null)
            {
                var args = ArgFactory.EventListeners_GetEventListeners(Owner_User_Name);
                using (var result = Execute("EventListeners_GetEventListeners", args, DatabaseCommandReturnType.SprocAndOutputParams))
                {
                    // The sets must be read in the same order as for a single listener: listeners,
                    // applications, application groups, stages, events.
                    var tableEventListeners = ReadAndAdvance<Tables.EventListeners>(result);
                    var tableEventListenerApplications = ReadAndAdvance<Tables.EventListenerApplications>(result);
                    var tableEventListenerApplicationGroups = ReadAndAdvance<Tables.EventListenerApplicationGroups>(result);
                    var tableEventListenerStages = ReadAndAdvance<Tables.EventListenerStages>(result);
                    var tableEventListenerEvents = ReadAndAdvance<Tables.EventListenerEvents>(result);
                    // Copies output parameters after all five sets are read.
                    result.CopyOutputValues(args);
                    return new DB.Outputs.EventListeners_GetEventListeners() { EventListeners = tableEventListeners,EventListenerApplications = tableEventListenerApplications,EventListenerApplicationGroups = tableEventListenerApplicationGroups,EventListenerStages = tableEventListenerStages,EventListenerEvents = tableEventListenerEvents };
                }
            }
            /// <summary>
            /// Async twin of the listener list, with the same default for Owner_User_Name.
            /// </summary>
            public async System.Threading.Tasks.Task<DB.Outputs.EventListeners_GetEventListeners> EventListeners_GetEventListenersAsync(string Owner_User_Name = null)
            {
                var args = ArgFactory.EventListeners_GetEventListeners(Owner_User_Name);
                using (var result = await ExecuteAsync("EventListeners_GetEventListeners", args, DatabaseCommandReturnType.SprocAndOutputParams).ConfigureAwait(false))
                {
                    // Each awaited read consumes one set in the same order as the synchronous
                    // method.
                    var tableEventListeners = await ReadAndAdvanceAsync<Tables.EventListeners>(result).ConfigureAwait(false);
                    var tableEventListenerApplications = await ReadAndAdvanceAsync<Tables.EventListenerApplications>(result).ConfigureAwait(false);
                    var tableEventListenerApplicationGroups = await ReadAndAdvanceAsync<Tables.EventListenerApplicationGroups>(result).ConfigureAwait(false);
                    var tableEventListenerStages = await ReadAndAdvanceAsync<Tables.EventListenerStages>(result).ConfigureAwait(false);
                    var tableEventListenerEvents = await ReadAndAdvanceAsync<Tables.EventListenerEvents>(result).ConfigureAwait(false);
                    // Output values are copied after the final read.
                    result.CopyOutputValues(args);
                    return new DB.Outputs.EventListeners_GetEventListeners() { EventListeners = tableEventListeners,EventListenerApplications = tableEventListenerApplications,EventListenerApplicationGroups = tableEventListenerApplicationGroups,EventListenerStages = tableEventListenerStages,EventListenerEvents = tableEventListenerEvents };
                }
            }

            /// <summary>
            /// Reads an occurrence and its detail rows from two result sets. EventOccurence_Id is
            /// passed as given and may be null.
            /// </summary>
            public DB.Outputs.Events_GetEventOccurrence Events_GetEventOccurrence(int? EventOccurence_Id)
            {
                var args = ArgFactory.Events_GetEventOccurrence(EventOccurence_Id);
                using (var result = Execute("Events_GetEventOccurrence", args, DatabaseCommandReturnType.SprocAndOutputParams))
                {
                    // The occurrence rows come first and the detail rows second. Swapping these
                    // two reads would map each set to the wrong table type.
                    var tableEventOccurences_Extended = ReadAndAdvance<Tables.EventOccurences_Extended>(result);
                    var tableEventOccurenceDetails = ReadAndAdvance<Tables.EventOccurenceDetails>(result);
                    // Copies output parameters only after both sets are read. The returned object
                    // holds just the two tables.
                    result.CopyOutputValues(args);
                    return new DB.Outputs.Events_GetEventOccurrence() { EventOccurences_Extended = tableEventOccurences_Extended,EventOccurenceDetails = tableEventOccurenceDetails };
                }
            }
        }
    }
}
