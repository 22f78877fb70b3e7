/*
 * Maps database stored procedures onto typed methods of DB.Context, a sealed partial class derived
 * from BuildMasterDatabaseContext. Every method pairs a procedure name with an argument object and
 * passes both to a base-class executor chosen by the shape of the result. The name is a string
 * literal identical to the method's own name without the Async suffix. The argument object comes
 * from the ArgFactory method of that same name. The executors are EnumerateTable or
 * ExecuteTableAsync for row sets, ExecuteRow or ExecuteRowAsync for one row, ExecuteScalar or
 * ExecuteScalarAsync for one value, and ExecuteNonQuery or ExecuteNonQueryAsync for no result.
 * Methods come in sync and async pairs that build identical arguments, and nothing here holds
 * state, so calls need no particular order.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Privobex.Data;

#nullable enable

namespace Privobex.BuildMaster.Data
{
    public static partial class DB
    {
        public sealed partial class Context : BuildMasterDatabaseContext
        {
                /// <summary>
                /// Returns BuildTestResults_Extended rows filtered by Execution_Id, Group_Name and
                /// Test_Sequence. None of the three has a default, so a caller must supply each
                /// one, even if the value is null. ArgFactory receives them by name.
                /// </summary>
                public IEnumerable<Tables.BuildTestResults_Extended> BuildTestResults_GetTestLog(
                    Int32? Execution_Id,
                    String? Group_Name,
                    Int32? Test_Sequence
                ) => base.EnumerateTable<Tables.BuildTestResults_Extended>(
                    "BuildTestResults_GetTestLog",
                    ArgFactory.BuildTestResults_GetTestLog(
                        Execution_Id : Execution_Id,
                        Group_Name : Group_Name,
                        Test_Sequence : Test_Sequence
                    )
                );
                    
                /// <summary>
                /// Async twin of BuildTestResults_GetTestLog, using the same procedure name and the
                /// same ArgFactory call. ExecuteTableAsync yields an IList rather than an
                /// IEnumerable, so a change to the arguments has to be made in both methods.
                /// </summary>
                public Task<IList<Tables.BuildTestResults_Extended>> BuildTestResults_GetTestLogAsync(
                    Int32? Execution_Id,
                    String? Group_Name,
                    Int32? Test_Sequence
                ) => base.ExecuteTableAsync<Tables.BuildTestResults_Extended>(
                    "BuildTestResults_GetTestLog",
                    ArgFactory.BuildTestResults_GetTestLog(
                        Execution_Id : Execution_Id,
                        Group_Name : Group_Name,
                        Test_Sequence : Test_Sequence
                    )
                );
                    
                /// <summary>
                /// Group_Name defaults to null, so a call that gives only Execution_Id still
                /// supplies both arguments to ArgFactory, with the group as null.
                /// </summary>
                public IEnumerable<Tables.BuildTestResults_Extended> BuildTestResults_GetTestResults(
                    Int32? Execution_Id,
                    String? Group_Name = default(String)
                ) => base.EnumerateTable<Tables.BuildTestResults_Extended>(
                    "BuildTestResults_GetTestResults",
                    ArgFactory.BuildTestResults_GetTestResults(
                        Execution_Id : Execution_Id,
                        Group_Name : Group_Name
                    )
                );
                    
                /// <summary>
                /// Async form of the results query. It shares the procedure
                /// "BuildTestResults_GetTestResults" with the sync method and returns
                /// BuildTestResults_Extended, the same row class the test-log methods use.
                /// </summary>
                public Task<IList<Tables.BuildTestResults_Extended>> BuildTestResults_GetTestResultsAsync(
                    Int32? Execution_Id,
                    String? Group_Name = default(String)
                ) => base.ExecuteTableAsync<Tables.BuildTestResults_Extended>(
                    "BuildTestResults_GetTestResults",
                    ArgFactory.BuildTestResults_GetTestResults(
                        Execution_Id : Execution_Id,
                        Group_Name : Group_Name
                    )
                );
                    
                /// <summary>
                /// Generic over TUnitTestResultEntry, so any sequence whose element type implements
                /// TableTypes.IUnitTestResultEntry can be passed. This includes value-type
                /// elements, which IEnumerable covariance alone would not let stand in for an
                /// IEnumerable of the interface.
                /// </summary>
                public void BuildTestResults_RecordTestResults<TUnitTestResultEntry>(
                    Int32? Execution_Id,
                    IEnumerable<TUnitTestResultEntry> UnitTestResults_Table
                ) where TUnitTestResultEntry : TableTypes.IUnitTestResultEntry => base.ExecuteNonQuery(
                    "BuildTestResults_RecordTestResults",
                    ArgFactory.BuildTestResults_RecordTestResults(
                        Execution_Id : Execution_Id,
                        UnitTestResults_Table : UnitTestResults_Table
                    )
                );
                    
                /// <summary>
                /// Same generic constraint as the sync recorder. The method does no awaiting itself
                /// and hands back the base task, so the caller has to await it to observe the write
                /// completing.
                /// </summary>
                public Task BuildTestResults_RecordTestResultsAsync<TUnitTestResultEntry>(
                    Int32? Execution_Id,
                    IEnumerable<TUnitTestResultEntry> UnitTestResults_Table
                ) where TUnitTestResultEntry : TableTypes.IUnitTestResultEntry => base.ExecuteNonQueryAsync(
                    "BuildTestResults_RecordTestResults",
                    ArgFactory.BuildTestResults_RecordTestResults(
                        Execution_Id : Execution_Id,
                        UnitTestResults_Table : UnitTestResults_Table
                    )
                );
                    
                /// <summary>
                /// The trailing 3 matches the zero-based position of Calendar_Id among the four
                /// arguments given to ArgFactory (Calendar_Name 0, CalendarType_Code 1,
                /// Principal_Name 2, Calendar_Id 3). Every scalar call here follows this pattern,
                /// and in each the last argument is an optional nullable parameter; Calendar_Id
                /// defaults to null when omitted.
                /// </summary>
                public Int32? Calendars_CreateOrUpdateCalendar(
                    String Calendar_Name,
                    String? CalendarType_Code,
                    String? Principal_Name,
                    Int32? Calendar_Id = default(Int32?)
                ) => base.ExecuteScalar<Int32?>(
                    "Calendars_CreateOrUpdateCalendar",
                    ArgFactory.Calendars_CreateOrUpdateCalendar(
                        Calendar_Name : Calendar_Name,
                        CalendarType_Code : CalendarType_Code,
                        Principal_Name : Principal_Name,
                        Calendar_Id : Calendar_Id
                    ),
                    3
                );
                    
                /// <summary>
                /// Async copy of Calendars_CreateOrUpdateCalendar that repeats the literal 3. If an
                /// argument were inserted before Calendar_Id, this number would no longer line up
                /// with Calendar_Id's position in either method.
                /// </summary>
                public Task<Int32?> Calendars_CreateOrUpdateCalendarAsync(
                    String Calendar_Name,
                    String? CalendarType_Code,
                    String? Principal_Name,
                    Int32? Calendar_Id = default(Int32?)
                ) => base.ExecuteScalarAsync<Int32?>(
                    "Calendars_CreateOrUpdateCalendar",
                    ArgFactory.Calendars_CreateOrUpdateCalendar(
                        Calendar_Name : Calendar_Name,
                        CalendarType_Code : CalendarType_Code,
                        Principal_Name : Principal_Name,
                        Calendar_Id : Calendar_Id
                    ),
                    3
                );
                    
                /// <summary>
                /// Deletes through Calendars_DeleteCalendar, keyed only by Calendar_Id. The
                /// parameter has no default, so callers must state the id, or null, explicitly.
                /// </summary>
                public void Calendars_DeleteCalendar(
                    Int32? Calendar_Id
                ) => base.ExecuteNonQuery(
                    "Calendars_DeleteCalendar",
                    ArgFactory.Calendars_DeleteCalendar(
                        Calendar_Id : Calendar_Id
                    )
                );
                    
                /// <summary>
                /// Returns the base task directly without async/await. Exceptions thrown
                /// synchronously by ArgFactory or ExecuteNonQueryAsync therefore surface at the
                /// call itself rather than inside the returned Task.
                /// </summary>
                public Task Calendars_DeleteCalendarAsync(
                    Int32? Calendar_Id
                ) => base.ExecuteNonQueryAsync(
                    "Calendars_DeleteCalendar",
                    ArgFactory.Calendars_DeleteCalendar(
                        Calendar_Id : Calendar_Id
                    )
                );
                    
                /// <summary>
                /// Targets calendar views rather than calendars. Both ids are plain Int32?, so the
                /// compiler cannot tell a calendar id from a view id passed here.
                /// </summary>
                public void Calendars_DeleteCalendarView(
                    Int32? CalendarView_Id
                ) => base.ExecuteNonQuery(
                    "Calendars_DeleteCalendarView",
                    ArgFactory.Calendars_DeleteCalendarView(
                        CalendarView_Id : CalendarView_Id
                    )
                );
                    
                /// <summary>
                /// Async counterpart of Calendars_DeleteCalendarView, with the identical procedure
                /// name and argument object.
                /// </summary>
                public Task Calendars_DeleteCalendarViewAsync(
                    Int32? CalendarView_Id
                ) => base.ExecuteNonQueryAsync(
                    "Calendars_DeleteCalendarView",
                    ArgFactory.Calendars_DeleteCalendarView(
                        CalendarView_Id : CalendarView_Id
                    )
                );
                    
                /// <summary>
                /// Reads a single row through ExecuteRow. The declared return type Tables.Calendars
                /// carries no nullable mark, unlike Configuration_GetValue and
                /// CIServerBuilds_GetBuild, so null analysis raises no warning for callers of this
                /// method.
                /// </summary>
                public Tables.Calendars Calendars_GetCalendar(
                    Int32? Calendar_Id
                ) => base.ExecuteRow<Tables.Calendars>(
                    "Calendars_GetCalendar",
                    ArgFactory.Calendars_GetCalendar(
                        Calendar_Id : Calendar_Id
                    )
                );
                    
                /// <summary>
                /// Same single-row read as Calendars_GetCalendar, run through ExecuteRowAsync. Its
                /// Task result is also typed to the non-nullable Tables.Calendars.
                /// </summary>
                public Task<Tables.Calendars> Calendars_GetCalendarAsync(
                    Int32? Calendar_Id
                ) => base.ExecuteRowAsync<Tables.Calendars>(
                    "Calendars_GetCalendar",
                    ArgFactory.Calendars_GetCalendar(
                        Calendar_Id : Calendar_Id
                    )
                );
                    
                /// <summary>
                /// Takes no filter. The argument object still comes from the parameterless
                /// ArgFactory.Calendars_GetCalendars(), so the call has the same shape as the
                /// parameterised methods.
                /// </summary>
                public IEnumerable<Tables.Calendars> Calendars_GetCalendars() => base.EnumerateTable<Tables.Calendars>(
                    "Calendars_GetCalendars",
                    ArgFactory.Calendars_GetCalendars()
                );
                    
                /// <summary>
                /// Parameterless async listing. ExecuteTableAsync returns an IList, so callers can
                /// use Count and indexing on the result.
                /// </summary>
                public Task<IList<Tables.Calendars>> Calendars_GetCalendarsAsync() => base.ExecuteTableAsync<Tables.Calendars>(
                    "Calendars_GetCalendars",
                    ArgFactory.Calendars_GetCalendars()
                );
                    
                /// <summary>
                /// Views are fetched per calendar: Calendar_Id is the only filter, and it must be
                /// supplied although it may be null.
                /// </summary>
                public IEnumerable<Tables.CalendarViews> Calendars_GetCalendarViews(
                    Int32? Calendar_Id
                ) => base.EnumerateTable<Tables.CalendarViews>(
                    "Calendars_GetCalendarViews",
                    ArgFactory.Calendars_GetCalendarViews(
                        Calendar_Id : Calendar_Id
                    )
                );
                    
                /// <summary>
                /// Async view listing for one Calendar_Id, returning Tables.CalendarViews rows in
                /// an IList.
                /// </summary>
                public Task<IList<Tables.CalendarViews>> Calendars_GetCalendarViewsAsync(
                    Int32? Calendar_Id
                ) => base.ExecuteTableAsync<Tables.CalendarViews>(
                    "Calendars_GetCalendarViews",
                    ArgFactory.Calendars_GetCalendarViews(
                        Calendar_Id : Calendar_Id
                    )
                );
                    
                /// <summary>
                /// ExecutionRunState_Code, Start_Date and End_Date come first because C# requires
                /// required parameters before optional ones. ArgFactory, however, receives
                /// Application_Id and Environment_Id before the dates. Named arguments bind by
                /// name, so the two orders need not match; the four trailing filters default to
                /// null.
                /// </summary>
                public IEnumerable<Tables.Calendars_Deployments> Calendars_GetDeployments(
                    String? ExecutionRunState_Code,
                    DateTime? Start_Date,
                    DateTime? End_Date,
                    Int32? Application_Id = default(Int32?),
                    Int32? Environment_Id = default(Int32?),
                    String? Pipeline_Name = default(String),
                    String? PipelineStage_Name = default(String)
                ) => base.EnumerateTable<Tables.Calendars_Deployments>(
                    "Calendars_GetDeployments",
                    ArgFactory.Calendars_GetDeployments(
                        ExecutionRunState_Code : ExecutionRunState_Code,
                        Application_Id : Application_Id,
                        Environment_Id : Environment_Id,
                        Start_Date : Start_Date,
                        End_Date : End_Date,
                        Pipeline_Name : Pipeline_Name,
                        PipelineStage_Name : PipelineStage_Name
                    )
                );
                    
                /// <summary>
                /// Positional callers follow this method's order (state, start, end, then the
                /// optional ids and names), never ArgFactory's, because every argument passed to
                /// ArgFactory is named. For example, Calendars_GetDeploymentsAsync(code, start,
                /// end) leaves Application_Id, Environment_Id, Pipeline_Name and PipelineStage_Name
                /// null.
                /// </summary>
                public Task<IList<Tables.Calendars_Deployments>> Calendars_GetDeploymentsAsync(
                    String? ExecutionRunState_Code,
                    DateTime? Start_Date,
                    DateTime? End_Date,
                    Int32? Application_Id = default(Int32?),
                    Int32? Environment_Id = default(Int32?),
                    String? Pipeline_Name = default(String),
                    String? PipelineStage_Name = default(String)
                ) => base.ExecuteTableAsync<Tables.Calendars_Deployments>(
                    "Calendars_GetDeployments",
                    ArgFactory.Calendars_GetDeployments(
                        ExecutionRunState_Code : ExecutionRunState_Code,
                        Application_Id : Application_Id,
                        Environment_Id : Environment_Id,
                        Start_Date : Start_Date,
                        End_Date : End_Date,
                        Pipeline_Name : Pipeline_Name,
                        PipelineStage_Name : PipelineStage_Name
                    )
                );
                    
                /// <summary>
                /// Same shape as Calendars_GetDeployments without the run-state filter. The dates
                /// are required and come first, the four filters are optional, and ArgFactory again
                /// gets the ids ahead of the dates, by name.
                /// </summary>
                public IEnumerable<Tables.Calendars_ReleaseTargetDates> Calendars_GetReleaseTargetDates(
                    DateTime? Start_Date,
                    DateTime? End_Date,
                    Int32? Application_Id = default(Int32?),
                    Int32? Environment_Id = default(Int32?),
                    String? Pipeline_Name = default(String),
                    String? PipelineStage_Name = default(String)
                ) => base.EnumerateTable<Tables.Calendars_ReleaseTargetDates>(
                    "Calendars_GetReleaseTargetDates",
                    ArgFactory.Calendars_GetReleaseTargetDates(
                        Application_Id : Application_Id,
                        Environment_Id : Environment_Id,
                        Start_Date : Start_Date,
                        End_Date : End_Date,
                        Pipeline_Name : Pipeline_Name,
                        PipelineStage_Name : PipelineStage_Name
                    )
                );
                    
                /// <summary>
                /// Async version of the target-date query. Both versions return
                /// Tables.Calendars_ReleaseTargetDates, the row type that
                /// Calendars26_GetReleaseTargetDates also uses.
                /// </summary>
                public Task<IList<Tables.Calendars_ReleaseTargetDates>> Calendars_GetReleaseTargetDatesAsync(
                    DateTime? Start_Date,
                    DateTime? End_Date,
                    Int32? Application_Id = default(Int32?),
                    Int32? Environment_Id = default(Int32?),
                    String? Pipeline_Name = default(String),
                    String? PipelineStage_Name = default(String)
                ) => base.ExecuteTableAsync<Tables.Calendars_ReleaseTargetDates>(
                    "Calendars_GetReleaseTargetDates",
                    ArgFactory.Calendars_GetReleaseTargetDates(
                        Application_Id : Application_Id,
                        Environment_Id : Environment_Id,
                        Start_Date : Start_Date,
                        End_Date : End_Date,
                        Pipeline_Name : Pipeline_Name,
                        PipelineStage_Name : PipelineStage_Name
                    )
                );
                    
                /// <summary>
                /// The trailing 2 is the zero-based position of Calendar_Id among Calendar_Name,
                /// Calendar_Configuration and Calendar_Id. Compared with
                /// Calendars_CreateOrUpdateCalendar, this takes a configuration string in place of
                /// a type code and principal, and it calls the separate Calendars26 procedure.
                /// </summary>
                public Int32? Calendars26_CreateOrUpdateCalendar(
                    String Calendar_Name,
                    String? Calendar_Configuration,
                    Int32? Calendar_Id = default(Int32?)
                ) => base.ExecuteScalar<Int32?>(
                    "Calendars26_CreateOrUpdateCalendar",
                    ArgFactory.Calendars26_CreateOrUpdateCalendar(
                        Calendar_Name : Calendar_Name,
                        Calendar_Configuration : Calendar_Configuration,
                        Calendar_Id : Calendar_Id
                    ),
                    2
                );
                    
                /// <summary>
                /// Async Calendars26 create-or-update, with the same literal 2 and argument order
                /// as the sync method. Calendar_Name is non-nullable, so the compiler warns when
                /// null is passed for it.
                /// </summary>
                public Task<Int32?> Calendars26_CreateOrUpdateCalendarAsync(
                    String Calendar_Name,
                    String? Calendar_Configuration,
                    Int32? Calendar_Id = default(Int32?)
                ) => base.ExecuteScalarAsync<Int32?>(
                    "Calendars26_CreateOrUpdateCalendar",
                    ArgFactory.Calendars26_CreateOrUpdateCalendar(
                        Calendar_Name : Calendar_Name,
                        Calendar_Configuration : Calendar_Configuration,
                        Calendar_Id : Calendar_Id
                    ),
                    2
                );
                    
                /// <summary>
                /// Deletes through Calendars26_DeleteCalendar, a different procedure from
                /// Calendars_DeleteCalendar. Nothing here checks which calendar family an id
                /// belongs to.
                /// </summary>
                public void Calendars26_DeleteCalendar(
                    Int32? Calendar_Id
                ) => base.ExecuteNonQuery(
                    "Calendars26_DeleteCalendar",
                    ArgFactory.Calendars26_DeleteCalendar(
                        Calendar_Id : Calendar_Id
                    )
                );
                    
                /// <summary>
                /// Async Calendars26 delete. It returns the base task without awaiting it.
                /// </summary>
                public Task Calendars26_DeleteCalendarAsync(
                    Int32? Calendar_Id
                ) => base.ExecuteNonQueryAsync(
                    "Calendars26_DeleteCalendar",
                    ArgFactory.Calendars26_DeleteCalendar(
                        Calendar_Id : Calendar_Id
                    )
                );
                    
                /// <summary>
                /// Single-row read mapped to Tables.Calendars26, a different row class from
                /// Tables.Calendars. The two calendar families therefore cannot be mixed at compile
                /// time.
                /// </summary>
                public Tables.Calendars26 Calendars26_GetCalendar(
                    Int32? Calendar_Id
                ) => base.ExecuteRow<Tables.Calendars26>(
                    "Calendars26_GetCalendar",
                    ArgFactory.Calendars26_GetCalendar(
                        Calendar_Id : Calendar_Id
                    )
                );
                    
                /// <summary>
                /// Async single-row read for Calendars26, with a non-nullable Task result type.
                /// </summary>
                public Task<Tables.Calendars26> Calendars26_GetCalendarAsync(
                    Int32? Calendar_Id
                ) => base.ExecuteRowAsync<Tables.Calendars26>(
                    "Calendars26_GetCalendar",
                    ArgFactory.Calendars26_GetCalendar(
                        Calendar_Id : Calendar_Id
                    )
                );
                    
                /// <summary>
                /// Lists Calendars26 rows with no filter; ArgFactory is called without arguments.
                /// </summary>
                public IEnumerable<Tables.Calendars26> Calendars26_GetCalendars() => base.EnumerateTable<Tables.Calendars26>(
                    "Calendars26_GetCalendars",
                    ArgFactory.Calendars26_GetCalendars()
                );
                    
                /// <summary>
                /// Async listing of Calendars26 rows, collected into an IList.
                /// </summary>
                public Task<IList<Tables.Calendars26>> Calendars26_GetCalendarsAsync() => base.ExecuteTableAsync<Tables.Calendars26>(
                    "Calendars26_GetCalendars",
                    ArgFactory.Calendars26_GetCalendars()
                );
                    
                /// <summary>
                /// Filters by Calendar_Id and a date range, all required but nullable. Unlike
                /// Calendars_GetReleaseTargetDates, there are no application, environment or
                /// pipeline filters.
                /// </summary>
                public IEnumerable<Tables.Calendars_ReleaseTargetDates> Calendars26_GetReleaseTargetDates(
                    Int32? Calendar_Id,
                    DateTime? Start_Date,
                    DateTime? End_Date
                ) => base.EnumerateTable<Tables.Calendars_ReleaseTargetDates>(
                    "Calendars26_GetReleaseTargetDates",
                    ArgFactory.Calendars26_GetReleaseTargetDates(
                        Calendar_Id : Calendar_Id,
                        Start_Date : Start_Date,
                        End_Date : End_Date
                    )
                );
                    
                /// <summary>
                /// Async Calendars26 target-date query. Here the parameter order matches
                /// ArgFactory's, so positional and named order coincide.
                /// </summary>
                public Task<IList<Tables.Calendars_ReleaseTargetDates>> Calendars26_GetReleaseTargetDatesAsync(
                    Int32? Calendar_Id,
                    DateTime? Start_Date,
                    DateTime? End_Date
                ) => base.ExecuteTableAsync<Tables.Calendars_ReleaseTargetDates>(
                    "Calendars26_GetReleaseTargetDates",
                    ArgFactory.Calendars26_GetReleaseTargetDates(
                        Calendar_Id : Calendar_Id,
                        Start_Date : Start_Date,
                        End_Date : End_Date
                    )
                );
                    
                /// <summary>
                /// Returns Tables.Calendars_ScheduledPromotions rows filtered by Calendar_Id,
                /// Start_Date and End_Date. It uses the same three-argument shape as
                /// Calendars26_GetReleaseTargetDates.
                /// </summary>
                public IEnumerable<Tables.Calendars_ScheduledPromotions> Calendars26_GetScheduledPromotions(
                    Int32? Calendar_Id,
                    DateTime? Start_Date,
                    DateTime? End_Date
                ) => base.EnumerateTable<Tables.Calendars_ScheduledPromotions>(
                    "Calendars26_GetScheduledPromotions",
                    ArgFactory.Calendars26_GetScheduledPromotions(
                        Calendar_Id : Calendar_Id,
                        Start_Date : Start_Date,
                        End_Date : End_Date
                    )
                );
                    
                /// <summary>
                /// Async scheduled-promotions query, with arguments identical to the sync method.
                /// </summary>
                public Task<IList<Tables.Calendars_ScheduledPromotions>> Calendars26_GetScheduledPromotionsAsync(
                    Int32? Calendar_Id,
                    DateTime? Start_Date,
                    DateTime? End_Date
                ) => base.ExecuteTableAsync<Tables.Calendars_ScheduledPromotions>(
                    "Calendars26_GetScheduledPromotions",
                    ArgFactory.Calendars26_GetScheduledPromotions(
                        Calendar_Id : Calendar_Id,
                        Start_Date : Start_Date,
                        End_Date : End_Date
                    )
                );
                    
                /// <summary>
                /// The trailing 2 matches CalendarView_Id, zero-based third of Calendar_Id,
                /// CalendarView_Configuration and CalendarView_Id. CalendarView_Configuration is
                /// non-nullable, unlike Calendar_Configuration in the Calendars26 create-or-update.
                /// </summary>
                public Int32? CalendarViews_CreateOrUpdateCalendarView(
                    Int32? Calendar_Id,
                    String CalendarView_Configuration,
                    Int32? CalendarView_Id = default(Int32?)
                ) => base.ExecuteScalar<Int32?>(
                    "CalendarViews_CreateOrUpdateCalendarView",
                    ArgFactory.CalendarViews_CreateOrUpdateCalendarView(
                        Calendar_Id : Calendar_Id,
                        CalendarView_Configuration : CalendarView_Configuration,
                        CalendarView_Id : CalendarView_Id
                    ),
                    2
                );
                    
                /// <summary>
                /// Async create-or-update for views. The scalar comes back as Int32?, so callers
                /// must handle a null result.
                /// </summary>
                public Task<Int32?> CalendarViews_CreateOrUpdateCalendarViewAsync(
                    Int32? Calendar_Id,
                    String CalendarView_Configuration,
                    Int32? CalendarView_Id = default(Int32?)
                ) => base.ExecuteScalarAsync<Int32?>(
                    "CalendarViews_CreateOrUpdateCalendarView",
                    ArgFactory.CalendarViews_CreateOrUpdateCalendarView(
                        Calendar_Id : Calendar_Id,
                        CalendarView_Configuration : CalendarView_Configuration,
                        CalendarView_Id : CalendarView_Id
                    ),
                    2
                );
                    
                /// <summary>
                /// Has a single optional parameter, and the trailing 0 is its zero-based position:
                /// the one-argument case of the pattern every scalar call here follows. The result
                /// comes back as YNIndicator?, not as a bool.
                /// </summary>
                public YNIndicator? CheckSqlServerDbo(
                    YNIndicator? IsOwner_Indicator = default(YNIndicator?)
                ) => base.ExecuteScalar<YNIndicator?>(
                    "CheckSqlServerDbo",
                    ArgFactory.CheckSqlServerDbo(
                        IsOwner_Indicator : IsOwner_Indicator
                    ),
                    0
                );
                    
                /// <summary>
                /// Async form, callable with no arguments; in that case IsOwner_Indicator reaches
                /// ArgFactory as null.
                /// </summary>
                public Task<YNIndicator?> CheckSqlServerDboAsync(
                    YNIndicator? IsOwner_Indicator = default(YNIndicator?)
                ) => base.ExecuteScalarAsync<YNIndicator?>(
                    "CheckSqlServerDbo",
                    ArgFactory.CheckSqlServerDbo(
                        IsOwner_Indicator : IsOwner_Indicator
                    ),
                    0
                );
                    
                /// <summary>
                /// Generic over TCIServerBuildEntry, constrained to TableTypes.ICIServerBuildEntry.
                /// A sequence of a concrete entry type can therefore be passed directly, together
                /// with the SecureResource_Id it is scoped by.
                /// </summary>
                public void CIServerBuilds_EnsureBuilds<TCIServerBuildEntry>(
                    Int32? SecureResource_Id,
                    IEnumerable<TCIServerBuildEntry> Build_Entries
                ) where TCIServerBuildEntry : TableTypes.ICIServerBuildEntry => base.ExecuteNonQuery(
                    "CIServerBuilds_EnsureBuilds",
                    ArgFactory.CIServerBuilds_EnsureBuilds(
                        SecureResource_Id : SecureResource_Id,
                        Build_Entries : Build_Entries
                    )
                );
                    
                /// <summary>
                /// Async build-ensure. Build_Entries is handed to ArgFactory during the call
                /// itself, before the returned task is produced.
                /// </summary>
                public Task CIServerBuilds_EnsureBuildsAsync<TCIServerBuildEntry>(
                    Int32? SecureResource_Id,
                    IEnumerable<TCIServerBuildEntry> Build_Entries
                ) where TCIServerBuildEntry : TableTypes.ICIServerBuildEntry => base.ExecuteNonQueryAsync(
                    "CIServerBuilds_EnsureBuilds",
                    ArgFactory.CIServerBuilds_EnsureBuilds(
                        SecureResource_Id : SecureResource_Id,
                        Build_Entries : Build_Entries
                    )
                );
                    
                /// <summary>
                /// Both the return type and the ExecuteRow type argument are marked nullable. Under
                /// the enabled nullable context, callers are warned to check for a null row before
                /// using it.
                /// </summary>
                public Tables.CIServerBuilds_Extended? CIServerBuilds_GetBuild(
                    Int32? SecureResource_Id,
                    String? CIBuild_Id
                ) => base.ExecuteRow<Tables.CIServerBuilds_Extended?>(
                    "CIServerBuilds_GetBuild",
                    ArgFactory.CIServerBuilds_GetBuild(
                        SecureResource_Id : SecureResource_Id,
                        CIBuild_Id : CIBuild_Id
                    )
                );
                    
                /// <summary>
                /// Async single-build lookup keyed by SecureResource_Id and the string CIBuild_Id.
                /// Its Task result is nullable, as in the sync method.
                /// </summary>
                public Task<Tables.CIServerBuilds_Extended?> CIServerBuilds_GetBuildAsync(
                    Int32? SecureResource_Id,
                    String? CIBuild_Id
                ) => base.ExecuteRowAsync<Tables.CIServerBuilds_Extended?>(
                    "CIServerBuilds_GetBuild",
                    ArgFactory.CIServerBuilds_GetBuild(
                        SecureResource_Id : SecureResource_Id,
                        CIBuild_Id : CIBuild_Id
                    )
                );
                    
                /// <summary>
                /// Row_Count is optional and defaults to null. This method applies no limit of its
                /// own; it only forwards the value to ArgFactory.
                /// </summary>
                public IEnumerable<Tables.CIServerBuilds_Extended> CIServerBuilds_GetBuilds(
                    Int32? SecureResource_Id,
                    Int32? Row_Count = default(Int32?)
                ) => base.EnumerateTable<Tables.CIServerBuilds_Extended>(
                    "CIServerBuilds_GetBuilds",
                    ArgFactory.CIServerBuilds_GetBuilds(
                        SecureResource_Id : SecureResource_Id,
                        Row_Count : Row_Count
                    )
                );
                    
                /// <summary>
                /// Async build listing. It returns Tables.CIServerBuilds_Extended rows in an IList,
                /// the same row class as the single-build lookup.
                /// </summary>
                public Task<IList<Tables.CIServerBuilds_Extended>> CIServerBuilds_GetBuildsAsync(
                    Int32? SecureResource_Id,
                    Int32? Row_Count = default(Int32?)
                ) => base.ExecuteTableAsync<Tables.CIServerBuilds_Extended>(
                    "CIServerBuilds_GetBuilds",
                    ArgFactory.CIServerBuilds_GetBuilds(
                        SecureResource_Id : SecureResource_Id,
                        Row_Count : Row_Count
                    )
                );
                    
                /// <summary>
                /// The trailing 3 matches Primary_Indicator, the fourth of Node_Name,
                /// NodeType_Code, FailOver_Minutes and Primary_Indicator. The result is
                /// YNIndicator?, so null is a possible value alongside the enum's members.
                /// Node_Name is the only non-nullable input.
                /// </summary>
                public YNIndicator? ClusterNodes_CheckPrimary(
                    String Node_Name,
                    String? NodeType_Code,
                    Int32? FailOver_Minutes,
                    YNIndicator? Primary_Indicator = default(YNIndicator?)
                ) => base.ExecuteScalar<YNIndicator?>(
                    "ClusterNodes_CheckPrimary",
                    ArgFactory.ClusterNodes_CheckPrimary(
                        Node_Name : Node_Name,
                        NodeType_Code : NodeType_Code,
                        FailOver_Minutes : FailOver_Minutes,
                        Primary_Indicator : Primary_Indicator
                    ),
                    3
                );
                    
                /// <summary>
                /// Async primary check, with the same four arguments and literal 3.
                /// </summary>
                public Task<YNIndicator?> ClusterNodes_CheckPrimaryAsync(
                    String Node_Name,
                    String? NodeType_Code,
                    Int32? FailOver_Minutes,
                    YNIndicator? Primary_Indicator = default(YNIndicator?)
                ) => base.ExecuteScalarAsync<YNIndicator?>(
                    "ClusterNodes_CheckPrimary",
                    ArgFactory.ClusterNodes_CheckPrimary(
                        Node_Name : Node_Name,
                        NodeType_Code : NodeType_Code,
                        FailOver_Minutes : FailOver_Minutes,
                        Primary_Indicator : Primary_Indicator
                    ),
                    3
                );
                    
                /// <summary>
                /// The trailing 3 lines up with ClusterNode_Id, the optional last argument;
                /// omitting it passes null. The result comes back as Int32?.
                /// </summary>
                public Int32? ClusterNodes_CreateOrUpdate(
                    String Node_Name,
                    String? NodeType_Code,
                    String? Node_Configuration,
                    Int32? ClusterNode_Id = default(Int32?)
                ) => base.ExecuteScalar<Int32?>(
                    "ClusterNodes_CreateOrUpdate",
                    ArgFactory.ClusterNodes_CreateOrUpdate(
                        Node_Name : Node_Name,
                        NodeType_Code : NodeType_Code,
                        Node_Configuration : Node_Configuration,
                        ClusterNode_Id : ClusterNode_Id
                    ),
                    3
                );
                    
                /// <summary>
                /// Async create-or-update for cluster nodes, with the same argument order and
                /// literal.
                /// </summary>
                public Task<Int32?> ClusterNodes_CreateOrUpdateAsync(
                    String Node_Name,
                    String? NodeType_Code,
                    String? Node_Configuration,
                    Int32? ClusterNode_Id = default(Int32?)
                ) => base.ExecuteScalarAsync<Int32?>(
                    "ClusterNodes_CreateOrUpdate",
                    ArgFactory.ClusterNodes_CreateOrUpdate(
                        Node_Name : Node_Name,
                        NodeType_Code : NodeType_Code,
                        Node_Configuration : Node_Configuration,
                        ClusterNode_Id : ClusterNode_Id
                    ),
                    3
                );
                    
                /// <summary>
                /// Deletion is keyed by Node_Name and NodeType_Code, not by ClusterNode_Id. The id
                /// returned from ClusterNodes_CreateOrUpdate is not what this method takes.
                /// </summary>
                public void ClusterNodes_DeleteNode(
                    String Node_Name,
                    String? NodeType_Code
                ) => base.ExecuteNonQuery(
                    "ClusterNodes_DeleteNode",
                    ArgFactory.ClusterNodes_DeleteNode(
                        Node_Name : Node_Name,
                        NodeType_Code : NodeType_Code
                    )
                );
                    
                /// <summary>
                /// Async node delete by name and type code.
                /// </summary>
                public Task ClusterNodes_DeleteNodeAsync(
                    String Node_Name,
                    String? NodeType_Code
                ) => base.ExecuteNonQueryAsync(
                    "ClusterNodes_DeleteNode",
                    ArgFactory.ClusterNodes_DeleteNode(
                        Node_Name : Node_Name,
                        NodeType_Code : NodeType_Code
                    )
                );
                    
                /// <summary>
                /// NodeType_Code is optional, so calling with no argument passes null as the type
                /// filter.
                /// </summary>
                public IEnumerable<Tables.ClusterNodes> ClusterNodes_GetNodes(
                    String? NodeType_Code = default(String)
                ) => base.EnumerateTable<Tables.ClusterNodes>(
                    "ClusterNodes_GetNodes",
                    ArgFactory.ClusterNodes_GetNodes(
                        NodeType_Code : NodeType_Code
                    )
                );
                    
                /// <summary>
                /// Async node listing into an IList of Tables.ClusterNodes.
                /// </summary>
                public Task<IList<Tables.ClusterNodes>> ClusterNodes_GetNodesAsync(
                    String? NodeType_Code = default(String)
                ) => base.ExecuteTableAsync<Tables.ClusterNodes>(
                    "ClusterNodes_GetNodes",
                    ArgFactory.ClusterNodes_GetNodes(
                        NodeType_Code : NodeType_Code
                    )
                );
                    
                /// <summary>
                /// Takes no input and returns nothing. It only runs ClusterNodes_ReassignStaleJobs
                /// with the argument object from its parameterless ArgFactory method.
                /// </summary>
                public void ClusterNodes_ReassignStaleJobs() => base.ExecuteNonQuery(
                    "ClusterNodes_ReassignStaleJobs",
                    ArgFactory.ClusterNodes_ReassignStaleJobs()
                );
                    
                /// <summary>
                /// Async reassign. The method is not marked async, so the Task from
                /// ExecuteNonQueryAsync is returned as is.
                /// </summary>
                public Task ClusterNodes_ReassignStaleJobsAsync() => base.ExecuteNonQueryAsync(
                    "ClusterNodes_ReassignStaleJobs",
                    ArgFactory.ClusterNodes_ReassignStaleJobs()
                );
                    
                /// <summary>
                /// Reads configuration rows with no filter into Tables.Configuration, the same row
                /// type that Configuration_GetValue returns one at a time.
                /// </summary>
                public IEnumerable<Tables.Configuration> Configuration_GetConfiguration() => base.EnumerateTable<Tables.Configuration>(
                    "Configuration_GetConfiguration",
                    ArgFactory.Configuration_GetConfiguration()
                );
                    
                /// <summary>
                /// Async configuration listing, returned as an IList.
                /// </summary>
                public Task<IList<Tables.Configuration>> Configuration_GetConfigurationAsync() => base.ExecuteTableAsync<Tables.Configuration>(
                    "Configuration_GetConfiguration",
                    ArgFactory.Configuration_GetConfiguration()
                );
                    
                /// <summary>
                /// Looks up one key. The return carries the nullable mark, so callers are prompted
                /// to check for null. Key_Name is non-nullable.
                /// </summary>
                public Tables.Configuration? Configuration_GetValue(
                    String Key_Name
                ) => base.ExecuteRow<Tables.Configuration>(
                    "Configuration_GetValue",
                    ArgFactory.Configuration_GetValue(
                        Key_Name : Key_Name
                    )
                );
                    
                /// <summary>
                /// Async key lookup. Key_Name must be non-null under the nullable annotations,
                /// while the Task's result is marked as possibly null.
                /// </summary>
                public Task<Tables.Configuration?> Configuration_GetValueAsync(
                    String Key_Name
                ) => base.ExecuteRowAsync<Tables.Configuration>(
                    "Configuration_GetValue",
                    ArgFactory.Configuration_GetValue(
                        Key_Name : Key_Name
                    )
                );
                    
                /// <summary>
                /// Writes Value_Text under Key_Name. Value_Text is nullable, so a null value can be
                /// sent for a key.
                /// </summary>
                public void Configuration_SetValue(
                    String Key_Name,
                    String? Value_Text
                ) => base.ExecuteNonQuery(
                    "Configuration_SetValue",
                    ArgFactory.Configuration_SetValue(
                        Key_Name : Key_Name,
                        Value_Text : Value_Text
                    )
                );
                    
                /// <summary>
                /// Async write of one configuration value, with arguments that match the sync
                /// setter.
                /// </summary>
                public Task Configuration_SetValueAsync(
                    String Key_Name,
                    String? Value_Text
                ) => base.ExecuteNonQueryAsync(
                    "Configuration_SetValue",
                    ArgFactory.Configuration_SetValue(
                        Key_Name : Key_Name,
                        Value_Text : Value_Text
                    )
                );
                    
                /// <summary>
                /// The trailing 6 is the zero-based position of ConfigurationFile_Id, the seventh
                /// argument. FilePath_Text and ConfigurationFile_Name are the only non-nullable
                /// inputs. ConfigType_Code, VariableReplacement_Code and ConfigurationFile_Id
                /// default to null.
                /// </summary>
                public Int32? ConfigurationFiles_CreateConfigurationFile(
                    Int32? Application_Id,
                    String FilePath_Text,
                    String ConfigurationFile_Name,
                    String? Description_Text,
                    String? ConfigType_Code = default(String),
                    String? VariableReplacement_Code = default(String),
                    Int32? ConfigurationFile_Id = default(Int32?)
                ) => base.ExecuteScalar<Int32?>(
                    "ConfigurationFiles_CreateConfigurationFile",
                    ArgFactory.ConfigurationFiles_CreateConfigurationFile(
                        Application_Id : Application_Id,
                        FilePath_Text : FilePath_Text,
                        ConfigurationFile_Name : ConfigurationFile_Name,
                        Description_Text : Description_Text,
                        ConfigType_Code : ConfigType_Code,
                        VariableReplacement_Code : VariableReplacement_Code,
                        ConfigurationFile_Id : ConfigurationFile_Id
                    ),
                    6
                );
                    
                /// <summary>
                /// Async create with the same seven arguments and literal 6. The method's parameter
                /// order matches ArgFactory's, so positional and named order agree.
                /// </summary>
                public Task<Int32?> ConfigurationFiles_CreateConfigurationFileAsync(
                    Int32? Application_Id,
                    String FilePath_Text,
                    String ConfigurationFile_Name,
                    String? Description_Text,
                    String? ConfigType_Code = default(String),
                    String? VariableReplacement_Code = default(String),
                    Int32? ConfigurationFile_Id = default(Int32?)
                ) => base.ExecuteScalarAsync<Int32?>(
                    "ConfigurationFiles_CreateConfigurationFile",
                    ArgFactory.ConfigurationFiles_CreateConfigurationFile(
                        Application_Id : Application_Id,
                        FilePath_Text : FilePath_Text,
                        ConfigurationFile_Name : ConfigurationFile_Name,
                        Description_Text : Description_Text,
                        ConfigType_Code : ConfigType_Code,
                        VariableReplacement_Code : VariableReplacement_Code,
                        ConfigurationFile_Id : ConfigurationFile_Id
                    ),
                    6
                );
                    
                /// <summary>
                /// All seven parameters are required and have no defaults, so every call spells out
                /// each value. Instance_Name, TransformType_Code and EditorType_Code are
                /// non-nullable strings, and nothing is returned.
                /// </summary>
                public void ConfigurationFiles_CreateConfigurationFileInstance(
                    Int32? ConfigurationFile_Id,
                    String Instance_Name,
                    Int32? Environment_Id,
                    YNIndicator? Template_Indicator,
                    String? Template_Instance_Name,
                    String TransformType_Code,
                    String EditorType_Code
                ) => base.ExecuteNonQuery(
                    "ConfigurationFiles_CreateConfigurationFileInstance",
                    ArgFactory.ConfigurationFiles_CreateConfigurationFileInstance(
                        ConfigurationFile_Id : ConfigurationFile_Id,
                        Instance_Name : Instance_Name,
                        Environment_Id : Environment_Id,
                        Template_Indicator : Template_Indicator,
                        Template_Instance_Name : Template_Instance_Name,
                        TransformType_Code : TransformType_Code,
                        EditorType_Code : EditorType_Code
                    )
                );
                    
                /// <summary>
                /// Async instance creation. It returns the base task without an async state
                /// machine.
                /// </summary>
                public Task ConfigurationFiles_CreateConfigurationFileInstanceAsync(
                    Int32? ConfigurationFile_Id,
                    String Instance_Name,
                    Int32? Environment_Id,
                    YNIndicator? Template_Indicator,
                    String? Template_Instance_Name,
                    String TransformType_Code,
                    String EditorType_Code
                ) => base.ExecuteNonQueryAsync(
                    "ConfigurationFiles_CreateConfigurationFileInstance",
                    ArgFactory.ConfigurationFiles_CreateConfigurationFileInstance(
                        ConfigurationFile_Id : ConfigurationFile_Id,
                        Instance_Name : Instance_Name,
                        Environment_Id : Environment_Id,
                        Template_Indicator : Template_Indicator,
                        Template_Instance_Name : Template_Instance_Name,
                        TransformType_Code : TransformType_Code,
                        EditorType_Code : EditorType_Code
                    )
                );
                    
                /// <summary>
                /// Takes ConfigurationFiles_Xml and ReleaseNumbers_Csv as non-nullable strings and
                /// passes them to ArgFactory as given. No XML or CSV handling happens in this
                /// method.
                /// </summary>
                public void ConfigurationFiles_CreateConfigurationFileVersions(
                    Int32? ConfigurationFile_Id,
                    String ConfigurationFiles_Xml,
                    String ReleaseNumbers_Csv
                ) => base.ExecuteNonQuery(
                    "ConfigurationFiles_CreateConfigurationFileVersions",
                    ArgFactory.ConfigurationFiles_CreateConfigurationFileVersions(
                        ConfigurationFile_Id : ConfigurationFile_Id,
                        ConfigurationFiles_Xml : ConfigurationFiles_Xml,
                        ReleaseNumbers_Csv : ReleaseNumbers_Csv
                    )
                );
                    
                /// <summary>
                /// Async version of the version-creation call, with the same three arguments.
                /// </summary>
                public Task ConfigurationFiles_CreateConfigurationFileVersionsAsync(
                    Int32? ConfigurationFile_Id,
                    String ConfigurationFiles_Xml,
                    String ReleaseNumbers_Csv
                ) => base.ExecuteNonQueryAsync(
                    "ConfigurationFiles_CreateConfigurationFileVersions",
                    ArgFactory.ConfigurationFiles_CreateConfigurationFileVersions(
                        ConfigurationFile_Id : ConfigurationFile_Id,
                        ConfigurationFiles_Xml : ConfigurationFiles_Xml,
                        ReleaseNumbers_Csv : ReleaseNumbers_Csv
                    )
                );
                    
                /// <summary>
                /// The trailing 7 lines up with ConfigurationFileDeployment_Id, the eighth and only
                /// optional argument, and the result comes back as Int32?. Instance_Name,
                /// DeployedTo_Path and DeployedBy_User_Name are non-nullable.
                /// </summary>
                public Int32? ConfigurationFiles_DeployConfigurationFile(
                    Int32? Execution_Id,
                    Int32? ConfigurationFile_Id,
                    String Instance_Name,
                    Int32? Version_Number,
                    Int32? Server_Id,
                    String DeployedTo_Path,
                    String DeployedBy_User_Name,
                    Int32? ConfigurationFileDeployment_Id = default(Int32?)
                ) => base.ExecuteScalar<Int32?>(
                    "ConfigurationFiles_DeployConfigurationFile",
                    ArgFactory.ConfigurationFiles_DeployConfigurationFile(
                        Execution_Id : Execution_Id,
                        ConfigurationFile_Id : ConfigurationFile_Id,
                        Instance_Name : Instance_Name,
                        Version_Number : Version_Number,
                        Server_Id : Server_Id,
                        DeployedTo_Path : DeployedTo_Path,
                        DeployedBy_User_Name : DeployedBy_User_Name,
                        ConfigurationFileDeployment_Id : ConfigurationFileDeployment_Id
                    ),
                    7
                );
                    
                /// <summary>
                /// Async deploy record, with the same eight arguments and literal 7.
                /// </summary>
                public Task<Int32?> ConfigurationFiles_DeployConfigurationFileAsync(
                    Int32? Execution_Id,
                    Int32? ConfigurationFile_Id,
                    String Instance_Name,
                    Int32? Version_Number,
                    Int32? Server_Id,
                    String DeployedTo_Path,
                    String DeployedBy_User_Name,
                    Int32? ConfigurationFileDeployment_Id = default(Int32?)
                ) => base.ExecuteScalarAsync<Int32?>(
                    "ConfigurationFiles_DeployConfigurationFile",
                    ArgFactory.ConfigurationFiles_DeployConfigurationFile(
                        Execution_Id : Execution_Id,
                        ConfigurationFile_Id : ConfigurationFile_Id,
                        Instance_Name : Instance_Name,
                        Version_Number : Version_Number,
                        Server_Id : Server_Id,
                        DeployedTo_Path : DeployedTo_Path,
                        DeployedBy_User_Name : DeployedBy_User_Name,
                        ConfigurationFileDeployment_Id : ConfigurationFileDeployment_Id
                    ),
                    7
                );
                    
                /// <summary>
                /// Runs ConfigurationFiles_FillVersionGaps for one ConfigurationFile_Id and returns
                /// nothing.
                /// </summary>
                public void ConfigurationFiles_FillVersionGaps(
                    Int32? ConfigurationFile_Id
                ) => base.ExecuteNonQuery(
                    "ConfigurationFiles_FillVersionGaps",
                    ArgFactory.ConfigurationFiles_FillVersionGaps(
                        ConfigurationFile_Id : ConfigurationFile_Id
                    )
                );
                    
                /// <summary>
                /// Async gap fill for one ConfigurationFile_Id. It returns the base task directly.
                /// </summary>
                public Task ConfigurationFiles_FillVersionGapsAsync(
                    Int32? ConfigurationFile_Id
                ) => base.ExecuteNonQueryAsync(
                    "ConfigurationFiles_FillVersionGaps",
                    ArgFactory.ConfigurationFiles_FillVersionGaps(
                        ConfigurationFile_Id : ConfigurationFile_Id
                    )
                );
        }
    }
}
#nullable disable
