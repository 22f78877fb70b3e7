/*
 * Builds the argument arrays for a set of stored procedures, one static method per procedure. The
 * procedures cover executions and their logs, manual actions, image-based services, issues, log
 * messages, node messages and notifications. Each method takes the procedure's arguments as
 * nullable values and returns a newly allocated GenericDbParameter array in signature order. Each
 * element pairs an @-prefixed name with a DbType, a size and a direction. Nothing here touches the
 * database or keeps state, and the private nested ArgFactory can be reached only from code inside
 * Context. InputOutput elements are where returned values appear after a call, and every binary
 * argument is converted with ToSqlValue while its array is built.
 */
using System.Data;
using Privobex.Data;

namespace Privobex.BuildMaster.Data
{
    public static partial class DB
    {
        #region Context Class
        /// <summary>
        /// Provides a consumable API for calling BuildMaster stored procedures.
        /// </summary>
        public sealed partial class Context : BuildMasterDatabaseContext
        {
            /// <summary>
            /// Returns argument arrays for stored procedures.
            /// </summary>
            private static partial class ArgFactory
            {
                /// <summary>
                /// Returns argument array for the Executions_GetEventListenerExecution stored procedure.
                /// </summary>
                public static GenericDbParameter[] Executions_GetEventListenerExecution(
                    int? Execution_Id
                )
                {
                    // Execution_Id is wrapped as an Int32 input with size -1, the shape used by
                    // every Execution_Id-only lookup in this class. A null id is passed on as the
                    // value rather than rejected, so a missing id reaches the procedure unchanged.
                    // Each call allocates a new array, so a caller may keep or alter it without
                    // affecting other calls.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Execution_Id", DbType.Int32, -1, ParameterDirection.Input, Execution_Id),
                    };
                }

                /// <summary>
                /// Returns argument array for the Executions_GetExecution stored procedure.
                /// </summary>
                public static GenericDbParameter[] Executions_GetExecution(
                    int? Execution_Id
                )
                {
                    // Builds the same one-element array as the event-listener lookup above; only
                    // the procedure it is paired with differs. A change to how Execution_Id is
                    // declared should be repeated across all of these id-only methods so they stay
                    // in step.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Execution_Id", DbType.Int32, -1, ParameterDirection.Input, Execution_Id),
                    };
                }

                /// <summary>
                /// Returns argument array for the Executions_GetExecutionAndRelated stored procedure.
                /// </summary>
                public static GenericDbParameter[] Executions_GetExecutionAndRelated(
                    int? Execution_Id
                )
                {
                    // Same single Int32 input as the other Execution_Id methods. The name string
                    // "@Execution_Id" is written out separately in each method, so a new sibling
                    // must copy the exact spelling to keep addressing the same parameter.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Execution_Id", DbType.Int32, -1, ParameterDirection.Input, Execution_Id),
                    };
                }

                /// <summary>
                /// Returns argument array for the Executions_GetExecutionLogScopes stored procedure.
                /// </summary>
                public static GenericDbParameter[] Executions_GetExecutionLogScopes(
                    int? Execution_Id
                )
                {
                    // For the log-scopes lookup the execution id is again the only argument.
                    // Filtering by scope sequence or level is not offered here; those arguments
                    // appear in Executions_GetLogEntries below.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Execution_Id", DbType.Int32, -1, ParameterDirection.Input, Execution_Id),
                    };
                }

                /// <summary>
                /// Returns argument array for the Executions_GetExecutions stored procedure.
                /// </summary>
                public static GenericDbParameter[] Executions_GetExecutions(
                    int? Execution_Count = null,
                    string ExecutionRunState_Code = null,
                    string ExecutionStatus_Code = null
                )
                {
                    // All three arguments default to null, so a call with no arguments still
                    // yields a three-element array whose values are all null, not a shorter array.
                    // The two code arguments are fixed-length ANSI strings of size 1, each taking
                    // a one-character code string, while Execution_Count stays an unsized Int32.
                    // Example: Executions_GetExecutions(10) sends 10, null, null in that order.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Execution_Count", DbType.Int32, -1, ParameterDirection.Input, Execution_Count),
                        new GenericDbParameter("@ExecutionRunState_Code", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, ExecutionRunState_Code),
                        new GenericDbParameter("@ExecutionStatus_Code", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, ExecutionStatus_Code),
                    };
                }

                /// <summary>
                /// Returns argument array for the Executions_GetExecutionsToExecuteOrCancel stored procedure.
                /// </summary>
                public static GenericDbParameter[] Executions_GetExecutionsToExecuteOrCancel(
                    int? ClusterNode_Id = null
                )
                {
                    // ClusterNode_Id may be left out by callers, but the parameter is still
                    // included, so the procedure always receives @ClusterNode_Id, either with a
                    // number or with null.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@ClusterNode_Id", DbType.Int32, -1, ParameterDirection.Input, ClusterNode_Id),
                    };
                }

                /// <summary>
                /// Returns argument array for the Executions_GetLogEntries stored procedure.
                /// </summary>
                public static GenericDbParameter[] Executions_GetLogEntries(
                    int? Execution_Id,
                    int? Scope_Sequence,
                    int? Minimum_Scope_HighestLogEntry_Level,
                    YNIndicator? IncludeDebug_Indicator
                )
                {
                    // Four inputs appear in the same order as the method signature, and none has a
                    // default, so callers must pass each one explicitly, even if the value is
                    // null. IncludeDebug_Indicator is a nullable YNIndicator handed over as-is
                    // with DbType.AnsiStringFixedLength and size -1, unlike the size-1 code fields
                    // elsewhere. This method does no conversion of the enum to text.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Execution_Id", DbType.Int32, -1, ParameterDirection.Input, Execution_Id),
                        new GenericDbParameter("@Scope_Sequence", DbType.Int32, -1, ParameterDirection.Input, Scope_Sequence),
                        new GenericDbParameter("@Minimum_Scope_HighestLogEntry_Level", DbType.Int32, -1, ParameterDirection.Input, Minimum_Scope_HighestLogEntry_Level),
                        new GenericDbParameter("@IncludeDebug_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, IncludeDebug_Indicator),
                    };
                }

                /// <summary>
                /// Returns argument array for the Executions_GetManualActionsInProgress stored procedure.
                /// </summary>
                public static GenericDbParameter[] Executions_GetManualActionsInProgress(
                    int? Application_Id = null,
                    string AssignedTo_Principal_Name = null
                )
                {
                    // Both filters default to null and are always sent. AssignedTo_Principal_Name
                    // is a non-Unicode string of size 255, the same length given to user-name
                    // arguments such as CreatedBy_User_Name elsewhere in this class.
                    // Application_Id is an unsized Int32.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                        new GenericDbParameter("@AssignedTo_Principal_Name", DbType.AnsiString, 255, ParameterDirection.Input, AssignedTo_Principal_Name),
                    };
                }

                /// <summary>
                /// Returns argument array for the Executions_GetManualExecution stored procedure.
                /// </summary>
                public static GenericDbParameter[] Executions_GetManualExecution(
                    int? Execution_Id
                )
                {
                    // Single Int32 input for the manual-execution lookup, built exactly like the
                    // other Execution_Id-only methods.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Execution_Id", DbType.Int32, -1, ParameterDirection.Input, Execution_Id),
                    };
                }

                /// <summary>
                /// Returns argument array for the Executions_GetPartialExecutionLog stored procedure.
                /// </summary>
                public static GenericDbParameter[] Executions_GetPartialExecutionLog(
                    int? Execution_Id,
                    int? Minimum_LogEntry_Sequence,
                    YNIndicator? IncludeDebug_Indicator,
                    int? Max_LogEntry_Count = null
                )
                {
                    // Max_LogEntry_Count is the only optional argument, so it sits last in the
                    // signature, and it is also last in the array, keeping both orders aligned.
                    // Example: Executions_GetPartialExecutionLog(7, 0, null, 100) sends 7, 0, null
                    // and 100 in that order. Leaving out the last argument sends null in fourth
                    // place instead of shortening the array.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Execution_Id", DbType.Int32, -1, ParameterDirection.Input, Execution_Id),
                        new GenericDbParameter("@Minimum_LogEntry_Sequence", DbType.Int32, -1, ParameterDirection.Input, Minimum_LogEntry_Sequence),
                        new GenericDbParameter("@IncludeDebug_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, IncludeDebug_Indicator),
                        new GenericDbParameter("@Max_LogEntry_Count", DbType.Int32, -1, ParameterDirection.Input, Max_LogEntry_Count),
                    };
                }

                /// <summary>
                /// Returns argument array for the Executions_GetPipelineStageDeploymentExecution stored procedure.
                /// </summary>
                public static GenericDbParameter[] Executions_GetPipelineStageDeploymentExecution(
                    int? Execution_Id
                )
                {
                    // Same id-only shape as the other execution lookups, here for pipeline-stage
                    // deployment executions.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Execution_Id", DbType.Int32, -1, ParameterDirection.Input, Execution_Id),
                    };
                }

                /// <summary>
                /// Returns argument array for the Executions_GetRetentionPolicyExecution stored procedure.
                /// </summary>
                public static GenericDbParameter[] Executions_GetRetentionPolicyExecution(
                    int? Execution_Id
                )
                {
                    // Same id-only shape as the other execution lookups, here for retention-policy
                    // executions.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Execution_Id", DbType.Int32, -1, ParameterDirection.Input, Execution_Id),
                    };
                }

                /// <summary>
                /// Returns argument array for the Executions_ImportLogEntries stored procedure.
                /// </summary>
                public static GenericDbParameter[] Executions_ImportLogEntries(
                    System.Collections.IEnumerable LogEntries_Table
                )
                {
                    // Uses the two-argument GenericDbParameter constructor, which receives only a
                    // name and the value. No DbType, size or direction is set here, so that
                    // overload decides how the sequence becomes the procedure's argument. This
                    // method does not enumerate LogEntries_Table; it passes the reference through,
                    // including a null one.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@LogEntries_Table", LogEntries_Table),
                    };
                }

                /// <summary>
                /// Returns argument array for the Executions_ImportLogScope stored procedure.
                /// </summary>
                public static GenericDbParameter[] Executions_ImportLogScope(
                    int? Execution_Id,
                    int? Scope_Sequence,
                    int? Parent_Scope_Sequence,
                    VarBinaryInput Scope_Name,
                    System.DateTime? Start_Date,
                    System.DateTime? End_Date,
                    int? HighestLogEntry_Level
                )
                {
                    // Seven inputs are built in signature order. Scope_Name is a VarBinaryInput
                    // converted with ToSqlValue while the array is built, so the conversion runs
                    // once per call and its result, not the VarBinaryInput itself, becomes the
                    // parameter value. Start_Date and End_Date go as DateTime with size -1, and
                    // Parent_Scope_Sequence is an ordinary nullable Int32.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Execution_Id", DbType.Int32, -1, ParameterDirection.Input, Execution_Id),
                        new GenericDbParameter("@Scope_Sequence", DbType.Int32, -1, ParameterDirection.Input, Scope_Sequence),
                        new GenericDbParameter("@Parent_Scope_Sequence", DbType.Int32, -1, ParameterDirection.Input, Parent_Scope_Sequence),
                        new GenericDbParameter("@Scope_Name", DbType.Binary, -1, ParameterDirection.Input, Scope_Name.ToSqlValue()),
                        new GenericDbParameter("@Start_Date", DbType.DateTime, -1, ParameterDirection.Input, Start_Date),
                        new GenericDbParameter("@End_Date", DbType.DateTime, -1, ParameterDirection.Input, End_Date),
                        new GenericDbParameter("@HighestLogEntry_Level", DbType.Int32, -1, ParameterDirection.Input, HighestLogEntry_Level),
                    };
                }

                /// <summary>
                /// Returns argument array for the Executions_IsManualActionComplete stored procedure.
                /// </summary>
                public static GenericDbParameter[] Executions_IsManualActionComplete(
                    int? Execution_Id,
                    int? ManualAction_Sequence,
                    string CompletedBy_User_Name = default
                )
                {
                    // CompletedBy_User_Name is the only InputOutput parameter here and defaults to
                    // null. Any value the procedure writes back is found on this third element of
                    // the array, so the caller has to keep the array it executed with rather than
                    // build a new one. The 255 size is the single length declared for both
                    // directions.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Execution_Id", DbType.Int32, -1, ParameterDirection.Input, Execution_Id),
                        new GenericDbParameter("@ManualAction_Sequence", DbType.Int32, -1, ParameterDirection.Input, ManualAction_Sequence),
                        new GenericDbParameter("@CompletedBy_User_Name", DbType.AnsiString, 255, ParameterDirection.InputOutput, CompletedBy_User_Name),
                    };
                }

                /// <summary>
                /// Returns argument array for the Executions_PurgeSystemExecutions stored procedure.
                /// </summary>
                public static GenericDbParameter[] Executions_PurgeSystemExecutions(
                    int? KeepLastSystemExecutionCount = null
                )
                {
                    // KeepLastSystemExecutionCount defaults to null, and the parameter is sent
                    // either way. The method does not check that a supplied count is positive, so
                    // 0 or a negative number reaches the procedure as given.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@KeepLastSystemExecutionCount", DbType.Int32, -1, ParameterDirection.Input, KeepLastSystemExecutionCount),
                    };
                }

                /// <summary>
                /// Returns argument array for the Executions_ServiceStartCleanup stored procedure.
                /// </summary>
                public static GenericDbParameter[] Executions_ServiceStartCleanup(
                    int? ClusterNode_Id = null
                )
                {
                    // Same optional ClusterNode_Id input as
                    // Executions_GetExecutionsToExecuteOrCancel, declared identically, so both
                    // procedures receive the node id in the same form.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@ClusterNode_Id", DbType.Int32, -1, ParameterDirection.Input, ClusterNode_Id),
                    };
                }

                /// <summary>
                /// Returns argument array for the HandleError stored procedure.
                /// </summary>
                public static GenericDbParameter[] HandleError()
                {
                    // Returns a new zero-length array rather than null, so code that loops over or
                    // counts the arguments works without a null check. HandleError takes no
                    // arguments at all.
                    return new GenericDbParameter[]
                    {
                    }
                    ;
                }

                /// <summary>
                /// Returns argument array for the ImageBasedServices_CreateOrUpdateImageBasedService stored procedure.
                /// </summary>
                public static GenericDbParameter[] ImageBasedServices_CreateOrUpdateImageBasedService(
                    string ImageBasedService_Name,
                    string Capabilities_Csv,
                    string Repository_Name,
                    string TagFilter_Text,
                    string Credential_Name,
                    int? ImageBasedService_Id = null
                )
                {
                    // Six parameters are built; the first five are inputs. ImageBasedService_Id is
                    // last, defaults to null and is InputOutput, so callers may omit it or pass an
                    // existing id, and any id the procedure writes back is read from this sixth
                    // element after execution. The service name and Credential_Name are Unicode
                    // (DbType.String, sizes 100 and 50), while the CSV, repository and tag filter
                    // are ANSI strings of size 200.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@ImageBasedService_Name", DbType.String, 100, ParameterDirection.Input, ImageBasedService_Name),
                        new GenericDbParameter("@Capabilities_Csv", DbType.AnsiString, 200, ParameterDirection.Input, Capabilities_Csv),
                        new GenericDbParameter("@Repository_Name", DbType.AnsiString, 200, ParameterDirection.Input, Repository_Name),
                        new GenericDbParameter("@TagFilter_Text", DbType.AnsiString, 200, ParameterDirection.Input, TagFilter_Text),
                        new GenericDbParameter("@Credential_Name", DbType.String, 50, ParameterDirection.Input, Credential_Name),
                        new GenericDbParameter("@ImageBasedService_Id", DbType.Int32, -1, ParameterDirection.InputOutput, ImageBasedService_Id),
                    };
                }

                /// <summary>
                /// Returns argument array for the ImageBasedServices_DeleteImageBasedService stored procedure.
                /// </summary>
                public static GenericDbParameter[] ImageBasedServices_DeleteImageBasedService(
                    int? ImageBasedService_Id
                )
                {
                    // Single Int32 input. Unlike in the create-or-update method, the id here has
                    // no default, so it must be passed, even as null.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@ImageBasedService_Id", DbType.Int32, -1, ParameterDirection.Input, ImageBasedService_Id),
                    };
                }

                /// <summary>
                /// Returns argument array for the ImageBasedServices_GetImageBasedService stored procedure.
                /// </summary>
                public static GenericDbParameter[] ImageBasedServices_GetImageBasedService(
                    int? ImageBasedService_Id = null,
                    string ImageBasedService_Name = null
                )
                {
                    // Both lookup keys are optional: either, both or neither may be given, and
                    // both parameters are always sent. ImageBasedService_Name uses the same
                    // Unicode size 100 as in ImageBasedServices_CreateOrUpdateImageBasedService,
                    // keeping the two declarations in step.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@ImageBasedService_Id", DbType.Int32, -1, ParameterDirection.Input, ImageBasedService_Id),
                        new GenericDbParameter("@ImageBasedService_Name", DbType.String, 100, ParameterDirection.Input, ImageBasedService_Name),
                    };
                }

                /// <summary>
                /// Returns argument array for the ImageBasedServices_GetImageBasedServices stored procedure.
                /// </summary>
                public static GenericDbParameter[] ImageBasedServices_GetImageBasedServices()
                {
                    // Zero-length array, because the list query for image-based services takes no
                    // filter; a new array is allocated on each call.
                    return new GenericDbParameter[]
                    {
                    }
                    ;
                }

                /// <summary>
                /// Returns argument array for the Infrastructure_GetInfrastructure stored procedure.
                /// </summary>
                public static GenericDbParameter[] Infrastructure_GetInfrastructure()
                {
                    // No arguments, so a newly allocated empty array, never null.
                    return new GenericDbParameter[]
                    {
                    }
                    ;
                }

                /// <summary>
                /// Returns argument array for the Issues_CloseIssue stored procedure.
                /// </summary>
                public static GenericDbParameter[] Issues_CloseIssue(
                    int? Application_Id,
                    int? Issue_Id
                )
                {
                    // Application_Id and Issue_Id are both Int32 inputs in that order. The delete,
                    // get and reopen methods below use the same pair.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                        new GenericDbParameter("@Issue_Id", DbType.Int32, -1, ParameterDirection.Input, Issue_Id),
                    };
                }

                /// <summary>
                /// Returns argument array for the Issues_CreateIssue stored procedure.
                /// </summary>
                public static GenericDbParameter[] Issues_CreateIssue(
                    int? Application_Id,
                    int? Release_Id,
                    string Type_Text,
                    string Title_Text,
                    string Description_Text,
                    YNIndicator? Closed_Indicator,
                    string Build_Number = null,
                    string CreatedBy_User_Name = null,
                    System.DateTime? CreatedOn_Date = null,
                    string IssueTracker_IssueId_Text = null,
                    string IssueTracker_IssueStatus_Text = null,
                    System.DateTime? IssueTracker_LastSync_Date = null,
                    string IssueTracker_IssueUrl_Text = null,
                    int? Issue_Id = null
                )
                {
                    // Fourteen parameters are built in signature order: the six without defaults
                    // come first and the eight optional ones follow. Only Issue_Id, the last, is
                    // InputOutput, so a value the procedure places there is read from element 13
                    // (zero-based) after the call. Description_Text is Unicode with size -1, while
                    // Title_Text is capped at 200 and Type_Text at 50; Build_Number and
                    // CreatedBy_User_Name are ANSI.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                        new GenericDbParameter("@Release_Id", DbType.Int32, -1, ParameterDirection.Input, Release_Id),
                        new GenericDbParameter("@Type_Text", DbType.String, 50, ParameterDirection.Input, Type_Text),
                        new GenericDbParameter("@Title_Text", DbType.String, 200, ParameterDirection.Input, Title_Text),
                        new GenericDbParameter("@Description_Text", DbType.String, -1, ParameterDirection.Input, Description_Text),
                        new GenericDbParameter("@Closed_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, Closed_Indicator),
                        new GenericDbParameter("@Build_Number", DbType.AnsiString, 50, ParameterDirection.Input, Build_Number),
                        new GenericDbParameter("@CreatedBy_User_Name", DbType.AnsiString, 255, ParameterDirection.Input, CreatedBy_User_Name),
                        new GenericDbParameter("@CreatedOn_Date", DbType.DateTime, -1, ParameterDirection.Input, CreatedOn_Date),
                        new GenericDbParameter("@IssueTracker_IssueId_Text", DbType.String, 100, ParameterDirection.Input, IssueTracker_IssueId_Text),
                        new GenericDbParameter("@IssueTracker_IssueStatus_Text", DbType.String, 100, ParameterDirection.Input, IssueTracker_IssueStatus_Text),
                        new GenericDbParameter("@IssueTracker_LastSync_Date", DbType.DateTime, -1, ParameterDirection.Input, IssueTracker_LastSync_Date),
                        new GenericDbParameter("@IssueTracker_IssueUrl_Text", DbType.String, 255, ParameterDirection.Input, IssueTracker_IssueUrl_Text),
                        new GenericDbParameter("@Issue_Id", DbType.Int32, -1, ParameterDirection.InputOutput, Issue_Id),
                    };
                }

                /// <summary>
                /// Returns argument array for the Issues_DeleteIssue stored procedure.
                /// </summary>
                public static GenericDbParameter[] Issues_DeleteIssue(
                    int? Application_Id,
                    int? Issue_Id
                )
                {
                    // Same Application_Id and Issue_Id pair as Issues_CloseIssue; both are
                    // required positional arguments, though either may be null.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                        new GenericDbParameter("@Issue_Id", DbType.Int32, -1, ParameterDirection.Input, Issue_Id),
                    };
                }

                /// <summary>
                /// Returns argument array for the Issues_GetIssue stored procedure.
                /// </summary>
                public static GenericDbParameter[] Issues_GetIssue(
                    int? Application_Id,
                    int? Issue_Id
                )
                {
                    // Same pair again; the parameter names and their order match across the close,
                    // delete, get and reopen methods.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                        new GenericDbParameter("@Issue_Id", DbType.Int32, -1, ParameterDirection.Input, Issue_Id),
                    };
                }

                /// <summary>
                /// Returns argument array for the Issues_GetIssues stored procedure.
                /// </summary>
                public static GenericDbParameter[] Issues_GetIssues(
                    int? Application_Id = null,
                    int? Release_Id = null
                )
                {
                    // Both filters are optional and are sent as null when omitted. Release_Id is
                    // an unsized Int32 like Application_Id.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                        new GenericDbParameter("@Release_Id", DbType.Int32, -1, ParameterDirection.Input, Release_Id),
                    };
                }

                /// <summary>
                /// Returns argument array for the Issues_GetIssueTypes stored procedure.
                /// </summary>
                public static GenericDbParameter[] Issues_GetIssueTypes()
                {
                    // No arguments, so an empty, newly allocated array.
                    return new GenericDbParameter[]
                    {
                    }
                    ;
                }

                /// <summary>
                /// Returns argument array for the Issues_ReopenIssue stored procedure.
                /// </summary>
                public static GenericDbParameter[] Issues_ReopenIssue(
                    int? Application_Id,
                    int? Issue_Id
                )
                {
                    // Same two-input shape as Issues_CloseIssue, with Application_Id first and
                    // Issue_Id second.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                        new GenericDbParameter("@Issue_Id", DbType.Int32, -1, ParameterDirection.Input, Issue_Id),
                    };
                }

                /// <summary>
                /// Returns argument array for the Issues_UpdateIssue stored procedure.
                /// </summary>
                public static GenericDbParameter[] Issues_UpdateIssue(
                    int? Application_Id,
                    int? Issue_Id,
                    int? Release_Id,
                    string Type_Text = null,
                    string Title_Text = null,
                    string Description_Text = null,
                    YNIndicator? Closed_Indicator = null,
                    string IssueTracker_IssueStatus_Text = null,
                    string IssueTracker_IssueUrl_Text = null,
                    System.DateTime? IssueTracker_LastSync_Date = null
                )
                {
                    // Ten inputs are built in signature order, with no InputOutput parameter. Only
                    // the first three are required; the rest default to null and are sent as null
                    // when omitted. Sizes match Issues_CreateIssue: Type_Text 50, Title_Text 200,
                    // Description_Text -1, status 100, URL 255. Unlike the create method, there is
                    // no IssueTracker_IssueId_Text, CreatedBy_User_Name or Build_Number here.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                        new GenericDbParameter("@Issue_Id", DbType.Int32, -1, ParameterDirection.Input, Issue_Id),
                        new GenericDbParameter("@Release_Id", DbType.Int32, -1, ParameterDirection.Input, Release_Id),
                        new GenericDbParameter("@Type_Text", DbType.String, 50, ParameterDirection.Input, Type_Text),
                        new GenericDbParameter("@Title_Text", DbType.String, 200, ParameterDirection.Input, Title_Text),
                        new GenericDbParameter("@Description_Text", DbType.String, -1, ParameterDirection.Input, Description_Text),
                        new GenericDbParameter("@Closed_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, Closed_Indicator),
                        new GenericDbParameter("@IssueTracker_IssueStatus_Text", DbType.String, 100, ParameterDirection.Input, IssueTracker_IssueStatus_Text),
                        new GenericDbParameter("@IssueTracker_IssueUrl_Text", DbType.String, 255, ParameterDirection.Input, IssueTracker_IssueUrl_Text),
                        new GenericDbParameter("@IssueTracker_LastSync_Date", DbType.DateTime, -1, ParameterDirection.Input, IssueTracker_LastSync_Date),
                    };
                }

                /// <summary>
                /// Returns argument array for the LogMessages_AddMessage stored procedure.
                /// </summary>
                public static GenericDbParameter[] LogMessages_AddMessage(
                    string Message_Text,
                    int? Message_Level = null,
                    string Category_Name = null,
                    VarBinaryInput Details_Bytes = default,
                    int? Application_Id = null,
                    int? EventListener_Id = null,
                    int? Server_Id = null,
                    YNIndicator? ShowNotification_Indicator = null
                )
                {
                    // Eight inputs are built. Details_Bytes defaults to default(VarBinaryInput)
                    // and, like every VarBinaryInput argument in this class, is passed through
                    // ToSqlValue while the array is built, whether or not the caller supplied it.
                    // Message_Text is ANSI with size -1. Category_Name is ANSI size 30, the same
                    // declaration used in LogMessages_DeleteMessages and LogMessages_GetMessages.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Message_Text", DbType.AnsiString, -1, ParameterDirection.Input, Message_Text),
                        new GenericDbParameter("@Message_Level", DbType.Int32, -1, ParameterDirection.Input, Message_Level),
                        new GenericDbParameter("@Category_Name", DbType.AnsiString, 30, ParameterDirection.Input, Category_Name),
                        new GenericDbParameter("@Details_Bytes", DbType.Binary, -1, ParameterDirection.Input, Details_Bytes.ToSqlValue()),
                        new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                        new GenericDbParameter("@EventListener_Id", DbType.Int32, -1, ParameterDirection.Input, EventListener_Id),
                        new GenericDbParameter("@Server_Id", DbType.Int32, -1, ParameterDirection.Input, Server_Id),
                        new GenericDbParameter("@ShowNotification_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, ShowNotification_Indicator),
                    };
                }

                /// <summary>
                /// Returns argument array for the LogMessages_DeleteMessages stored procedure.
                /// </summary>
                public static GenericDbParameter[] LogMessages_DeleteMessages(
                    int? LogMessage_Id = null,
                    string Category_Name = null
                )
                {
                    // Both arguments are optional and both parameters are always sent.
                    // Category_Name keeps the ANSI size-30 declaration shared with the add and get
                    // methods.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@LogMessage_Id", DbType.Int32, -1, ParameterDirection.Input, LogMessage_Id),
                        new GenericDbParameter("@Category_Name", DbType.AnsiString, 30, ParameterDirection.Input, Category_Name),
                    };
                }

                /// <summary>
                /// Returns argument array for the LogMessages_GetCategories stored procedure.
                /// </summary>
                public static GenericDbParameter[] LogMessages_GetCategories()
                {
                    // Empty argument list for the categories query; a new empty array is allocated
                    // per call.
                    return new GenericDbParameter[]
                    {
                    }
                    ;
                }

                /// <summary>
                /// Returns argument array for the LogMessages_GetMessage stored procedure.
                /// </summary>
                public static GenericDbParameter[] LogMessages_GetMessage(
                    int? LogMessage_Id
                )
                {
                    // Single Int32 input that selects one message by id.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@LogMessage_Id", DbType.Int32, -1, ParameterDirection.Input, LogMessage_Id),
                    };
                }

                /// <summary>
                /// Returns argument array for the LogMessages_GetMessages stored procedure.
                /// </summary>
                public static GenericDbParameter[] LogMessages_GetMessages(
                    int? Row_Count,
                    int? Message_Level = null,
                    string Category_Name = null,
                    int? Application_Id = null,
                    int? EventListener_Id = null,
                    int? Server_Id = null
                )
                {
                    // Row_Count is the only required argument, and the five filters default to
                    // null. All six parameters are always present, so the array length is fixed at
                    // six. Example: LogMessages_GetMessages(50, Application_Id: 3) sends 50, null,
                    // null, 3, null, null in that order.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Row_Count", DbType.Int32, -1, ParameterDirection.Input, Row_Count),
                        new GenericDbParameter("@Message_Level", DbType.Int32, -1, ParameterDirection.Input, Message_Level),
                        new GenericDbParameter("@Category_Name", DbType.AnsiString, 30, ParameterDirection.Input, Category_Name),
                        new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                        new GenericDbParameter("@EventListener_Id", DbType.Int32, -1, ParameterDirection.Input, EventListener_Id),
                        new GenericDbParameter("@Server_Id", DbType.Int32, -1, ParameterDirection.Input, Server_Id),
                    };
                }

                /// <summary>
                /// Returns argument array for the LogMessages_PurgeOldMessages stored procedure.
                /// </summary>
                public static GenericDbParameter[] LogMessages_PurgeOldMessages(
                    int? Max_Count
                )
                {
                    // Max_Count is required, though nullable, and is sent as an unsized Int32. No
                    // range check is made here, so zero or negative values pass through.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Max_Count", DbType.Int32, -1, ParameterDirection.Input, Max_Count),
                    };
                }

                /// <summary>
                /// Returns argument array for the NodeMessages_BroadcastMessage stored procedure.
                /// </summary>
                public static GenericDbParameter[] NodeMessages_BroadcastMessage(
                    int? Source_ClusterNode_Id,
                    VarBinaryInput Message_Bytes,
                    YNIndicator? ResponseExpected_Indicator = null,
                    string NodeType_Code = null
                )
                {
                    // Message_Bytes is converted with ToSqlValue during construction.
                    // NodeType_Code is a fixed-length ANSI string of size 1, while
                    // ResponseExpected_Indicator, a nullable YNIndicator, is declared fixed-length
                    // ANSI with size -1; both default to null and are still sent.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Source_ClusterNode_Id", DbType.Int32, -1, ParameterDirection.Input, Source_ClusterNode_Id),
                        new GenericDbParameter("@Message_Bytes", DbType.Binary, -1, ParameterDirection.Input, Message_Bytes.ToSqlValue()),
                        new GenericDbParameter("@ResponseExpected_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, ResponseExpected_Indicator),
                        new GenericDbParameter("@NodeType_Code", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, NodeType_Code),
                    };
                }

                /// <summary>
                /// Returns argument array for the NodeMessages_CreateMessage stored procedure.
                /// </summary>
                public static GenericDbParameter[] NodeMessages_CreateMessage(
                    int? Source_ClusterNode_Id,
                    int? Target_ClusterNode_Id,
                    VarBinaryInput Message_Bytes,
                    int? ResponseTo_NodeMessage_Id = null,
                    YNIndicator? ResponseExpected_Indicator = null,
                    int? NodeMessage_Id = null
                )
                {
                    // Six parameters are built. NodeMessage_Id is last, defaults to null and is
                    // the only InputOutput one, so any id the procedure writes back is read from
                    // element 5 after execution. ResponseTo_NodeMessage_Id stays a plain input
                    // that callers may leave null.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Source_ClusterNode_Id", DbType.Int32, -1, ParameterDirection.Input, Source_ClusterNode_Id),
                        new GenericDbParameter("@Target_ClusterNode_Id", DbType.Int32, -1, ParameterDirection.Input, Target_ClusterNode_Id),
                        new GenericDbParameter("@Message_Bytes", DbType.Binary, -1, ParameterDirection.Input, Message_Bytes.ToSqlValue()),
                        new GenericDbParameter("@ResponseTo_NodeMessage_Id", DbType.Int32, -1, ParameterDirection.Input, ResponseTo_NodeMessage_Id),
                        new GenericDbParameter("@ResponseExpected_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, ResponseExpected_Indicator),
                        new GenericDbParameter("@NodeMessage_Id", DbType.Int32, -1, ParameterDirection.InputOutput, NodeMessage_Id),
                    };
                }

                /// <summary>
                /// Returns argument array for the NodeMessages_GetMessagesForNode stored procedure.
                /// </summary>
                public static GenericDbParameter[] NodeMessages_GetMessagesForNode(
                    int? Target_ClusterNode_Id
                )
                {
                    // Single Int32 input naming the target node whose messages are requested.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Target_ClusterNode_Id", DbType.Int32, -1, ParameterDirection.Input, Target_ClusterNode_Id),
                    };
                }

                /// <summary>
                /// Returns argument array for the NodeMessages_PurgeMessages stored procedure.
                /// </summary>
                public static GenericDbParameter[] NodeMessages_PurgeMessages(
                    System.DateTime? Expiration_Date,
                    int? Deleted_Count = null
                )
                {
                    // Expiration_Date is a required DateTime input. Deleted_Count is InputOutput
                    // and defaults to null, so a caller can send null and read any count the
                    // procedure returns from the second element.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Expiration_Date", DbType.DateTime, -1, ParameterDirection.Input, Expiration_Date),
                        new GenericDbParameter("@Deleted_Count", DbType.Int32, -1, ParameterDirection.InputOutput, Deleted_Count),
                    };
                }

                /// <summary>
                /// Returns argument array for the Notifications_AddNotification stored procedure.
                /// </summary>
                public static GenericDbParameter[] Notifications_AddNotification(
                    string Subject_Text,
                    string Body_Text
                )
                {
                    // Subject_Text and Body_Text are both Unicode strings with size -1, so neither
                    // is given a fixed length here, unlike most text arguments in this class.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Subject_Text", DbType.String, -1, ParameterDirection.Input, Subject_Text),
                        new GenericDbParameter("@Body_Text", DbType.String, -1, ParameterDirection.Input, Body_Text),
                    };
                }

                /// <summary>
                /// Returns argument array for the Notifications_DeleteNotification stored procedure.
                /// </summary>
                public static GenericDbParameter[] Notifications_DeleteNotification(
                    int? Notification_Id
                )
                {
                    // Single Int32 input that identifies the notification to remove.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Notification_Id", DbType.Int32, -1, ParameterDirection.Input, Notification_Id),
                    };
                }

                /// <summary>
                /// Returns argument array for the Notifications_GetNotification stored procedure.
                /// </summary>
                public static GenericDbParameter[] Notifications_GetNotification(
                    int? Notification_Id
                )
                {
                    // Single Int32 input, declared the same way as in
                    // Notifications_DeleteNotification, so the same id value serves both
                    // procedures.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Notification_Id", DbType.Int32, -1, ParameterDirection.Input, Notification_Id),
                    };
                }
            }
        }
        #endregion

    }
}
