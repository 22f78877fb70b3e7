/*
 * Exposes build, execution, promotion, test-result and calendar data operations as static methods
 * that each forward their arguments unchanged to the matching member of Context.Default and return
 * its result. Every operation comes as a pair. The synchronous form copies any returned sequence
 * into a new List with ToList before returning it. The Async form hands back the context's task
 * without awaiting it or converting it. No method validates, defaults or reorders arguments
 * itself, so null ids, empty strings and omitted optional values reach the context exactly as the
 * caller supplied them. Context.Default is read again on every call, so each call uses whatever
 * context it holds at that moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privobex.Data;
using Tables = Privobex.BuildMaster.Data.Tables;
using TableTypes = Privobex.BuildMaster.Data.TableTypes;

namespace Privobex.BuildMaster.Data
{
    public static partial class DB
    {
        /// <summary>
        /// Returns completion executions filtered by application, release, build number and build
        /// id. The last two filters default to null and are forwarded as null. ToList runs the
        /// context's sequence to the end before returning, so any lazy query runs here and the
        /// caller gets a List it can index and enumerate repeatedly. A zero-match result becomes an
        /// empty list, not null, provided the context returns a sequence.
        /// </summary>
        public static IList<Tables.BuildCompletionExecutions_Extended> Builds_GetBuildCompletionExecutions(int? Application_Id, string Release_Number, string Build_Number, int? Build_Id, int? Execution_Count = null, string ExecutionStatus_Code = null)
        {
            // ToList is the only work done on the result here, and it is what makes the return
            // type IList rather than the context's own sequence type.
            return Context.Default.Builds_GetBuildCompletionExecutions(Application_Id, Release_Number, Build_Number, Build_Id, Execution_Count, ExecutionStatus_Code).ToList();
        }
        /// <summary>
        /// Unlike the synchronous twin, this neither awaits nor materializes anything. The task and
        /// the list inside it come straight from the context. This method is not async, so an
        /// exception thrown while Context.Default starts the call surfaces directly from this call
        /// rather than inside the returned task.
        /// </summary>
        public static Task<IList<Tables.BuildCompletionExecutions_Extended>> Builds_GetBuildCompletionExecutionsAsync(int? Application_Id, string Release_Number, string Build_Number, int? Build_Id, int? Execution_Count = null, string ExecutionStatus_Code = null)
        {
            return Context.Default.Builds_GetBuildCompletionExecutionsAsync(Application_Id, Release_Number, Build_Number, Build_Id, Execution_Count, ExecutionStatus_Code);
        }

        /// <summary>
        /// Looks up one execution by id. The result is whatever the context returns for that id,
        /// including for a null or unmatched id, since nothing here checks it.
        /// </summary>
        public static Tables.BuildExecutions_Extended Builds_GetBuildExecution(int? Execution_Id)
        {
            return Context.Default.Builds_GetBuildExecution(Execution_Id);
        }
        public static Task<Tables.BuildExecutions_Extended> Builds_GetBuildExecutionAsync(int? Execution_Id)
        {
            return Context.Default.Builds_GetBuildExecutionAsync(Execution_Id);
        }

        /// <summary>
        /// Same filter set as the completion-execution query, returning general build executions.
        /// For example, a caller passing only Application_Id 5 with nulls elsewhere forwards
        /// exactly (5, null, null, null, null, null).
        /// </summary>
        public static IList<Tables.BuildExecutions_Extended> Builds_GetBuildExecutions(int? Application_Id, string Release_Number, string Build_Number, int? Build_Id, int? Execution_Count = null, string ExecutionStatus_Code = null)
        {
            return Context.Default.Builds_GetBuildExecutions(Application_Id, Release_Number, Build_Number, Build_Id, Execution_Count, ExecutionStatus_Code).ToList();
        }
        public static Task<IList<Tables.BuildExecutions_Extended>> Builds_GetBuildExecutionsAsync(int? Application_Id, string Release_Number, string Build_Number, int? Build_Id, int? Execution_Count = null, string ExecutionStatus_Code = null)
        {
            return Context.Default.Builds_GetBuildExecutionsAsync(Application_Id, Release_Number, Build_Number, Build_Id, Execution_Count, ExecutionStatus_Code);
        }

        /// <summary>
        /// A note is addressed by the pair of build id and sequence. Both parts are forwarded even
        /// when one is null.
        /// </summary>
        public static Tables.BuildNotes_Extended Builds_GetBuildNote(int? Build_Id, int? BuildNote_Sequence)
        {
            return Context.Default.Builds_GetBuildNote(Build_Id, BuildNote_Sequence);
        }
        public static Task<Tables.BuildNotes_Extended> Builds_GetBuildNoteAsync(int? Build_Id, int? BuildNote_Sequence)
        {
            return Context.Default.Builds_GetBuildNoteAsync(Build_Id, BuildNote_Sequence);
        }

        /// <summary>
        /// Both filters are optional. Calling with no arguments forwards (null, null) and leaves it
        /// to the context to decide what that selects.
        /// </summary>
        public static IList<Tables.BuildNotes_Extended> Builds_GetBuildNotes(int? Release_Id = null, int? Build_Id = null)
        {
            return Context.Default.Builds_GetBuildNotes(Release_Id, Build_Id).ToList();
        }
        public static Task<IList<Tables.BuildNotes_Extended>> Builds_GetBuildNotesAsync(int? Release_Id = null, int? Build_Id = null)
        {
            return Context.Default.Builds_GetBuildNotesAsync(Release_Id, Build_Id);
        }

        /// <summary>
        /// Returns the context's overview output type for one build as-is. This wrapper adds no
        /// list conversion because the result is a single object.
        /// </summary>
        public static DB.Outputs.Builds_GetBuildOverview Builds_GetBuildOverview(int? Build_Id)
        {
            return Context.Default.Builds_GetBuildOverview(Build_Id);
        }
        public static Task<DB.Outputs.Builds_GetBuildOverview> Builds_GetBuildOverviewAsync(int? Build_Id)
        {
            return Context.Default.Builds_GetBuildOverviewAsync(Build_Id);
        }

        /// <summary>
        /// Optional release, status and count filters follow the required application id in the
        /// same order the context expects. Build_Count is passed through without any range check,
        /// so zero or negative values reach the context unchanged.
        /// </summary>
        public static IList<Tables.Builds_Extended> Builds_GetBuilds(int? Application_Id, string Release_Number = null, string BuildStatus_Name = null, int? Build_Count = null)
        {
            return Context.Default.Builds_GetBuilds(Application_Id, Release_Number, BuildStatus_Name, Build_Count).ToList();
        }
        public static Task<IList<Tables.Builds_Extended>> Builds_GetBuildsAsync(int? Application_Id, string Release_Number = null, string BuildStatus_Name = null, int? Build_Count = null)
        {
            return Context.Default.Builds_GetBuildsAsync(Application_Id, Release_Number, BuildStatus_Name, Build_Count);
        }

        /// <summary>
        /// A variant of the builds query keyed by release id instead of application and release
        /// number. The remaining filters have the same order and defaults.
        /// </summary>
        public static IList<Tables.Builds_Extended> Builds_GetBuildsForRelease(int? Release_Id, string BuildStatus_Name = null, int? Build_Count = null)
        {
            return Context.Default.Builds_GetBuildsForRelease(Release_Id, BuildStatus_Name, Build_Count).ToList();
        }
        public static Task<IList<Tables.Builds_Extended>> Builds_GetBuildsForReleaseAsync(int? Release_Id, string BuildStatus_Name = null, int? Build_Count = null)
        {
            return Context.Default.Builds_GetBuildsForReleaseAsync(Release_Id, BuildStatus_Name, Build_Count);
        }

        /// <summary>
        /// The commit hash is a byte array, forwarded as the same reference the caller passed, and
        /// it defaults to null like the branch filter. Max_Count plays the role Build_Count plays
        /// in the other build queries.
        /// </summary>
        public static IList<Tables.Builds_Extended> Builds_GetBuildsWithGitInfo(int? Application_Id, string GitRepository_Name, string GitBranch_Name = null, byte[] GitCommit_Hash = null, int? Max_Count = null)
        {
            return Context.Default.Builds_GetBuildsWithGitInfo(Application_Id, GitRepository_Name, GitBranch_Name, GitCommit_Hash, Max_Count).ToList();
        }
        public static Task<IList<Tables.Builds_Extended>> Builds_GetBuildsWithGitInfoAsync(int? Application_Id, string GitRepository_Name, string GitBranch_Name = null, byte[] GitCommit_Hash = null, int? Max_Count = null)
        {
            return Context.Default.Builds_GetBuildsWithGitInfoAsync(Application_Id, GitRepository_Name, GitBranch_Name, GitCommit_Hash, Max_Count);
        }

        /// <summary>
        /// With the default null application id the context receives null, so the scope of the
        /// in-progress list is decided there, not here.
        /// </summary>
        public static IList<Tables.PipelineStageTargetExecutions_Extended> Builds_GetExecutionsInProgress(int? Application_Id = null)
        {
            return Context.Default.Builds_GetExecutionsInProgress(Application_Id).ToList();
        }
        public static Task<IList<Tables.PipelineStageTargetExecutions_Extended>> Builds_GetExecutionsInProgressAsync(int? Application_Id = null)
        {
            return Context.Default.Builds_GetExecutionsInProgressAsync(Application_Id);
        }

        /// <summary>
        /// Single pipeline-stage target execution by id. It shares its result type with the
        /// in-progress and recent-deployment queries.
        /// </summary>
        public static Tables.PipelineStageTargetExecutions_Extended Builds_GetPipelineStageTargetExecution(int? Execution_Id)
        {
            return Context.Default.Builds_GetPipelineStageTargetExecution(Execution_Id);
        }
        public static Task<Tables.PipelineStageTargetExecutions_Extended> Builds_GetPipelineStageTargetExecutionAsync(int? Execution_Id)
        {
            return Context.Default.Builds_GetPipelineStageTargetExecutionAsync(Execution_Id);
        }

        /// <summary>
        /// The lookup is relative to the given build. Whatever the context returns when no earlier
        /// deployed build exists is passed through unchanged.
        /// </summary>
        public static Tables.Builds_Extended Builds_GetPreviousDeployedBuild(int? Build_Id)
        {
            return Context.Default.Builds_GetPreviousDeployedBuild(Build_Id);
        }
        public static Task<Tables.Builds_Extended> Builds_GetPreviousDeployedBuildAsync(int? Build_Id)
        {
            return Context.Default.Builds_GetPreviousDeployedBuildAsync(Build_Id);
        }

        /// <summary>
        /// Single promotion by id. Its list counterpart below is keyed by build id instead.
        /// </summary>
        public static Tables.BuildPromotions_Extended Builds_GetPromotion(int? Promotion_Id)
        {
            return Context.Default.Builds_GetPromotion(Promotion_Id);
        }
        public static Task<Tables.BuildPromotions_Extended> Builds_GetPromotionAsync(int? Promotion_Id)
        {
            return Context.Default.Builds_GetPromotionAsync(Promotion_Id);
        }

        /// <summary>
        /// All promotions for one build, materialized by ToList so the returned list is independent
        /// of the context's enumeration.
        /// </summary>
        public static IList<Tables.BuildPromotions_Extended> Builds_GetPromotions(int? Build_Id)
        {
            return Context.Default.Builds_GetPromotions(Build_Id).ToList();
        }
        public static Task<IList<Tables.BuildPromotions_Extended>> Builds_GetPromotionsAsync(int? Build_Id)
        {
            return Context.Default.Builds_GetPromotionsAsync(Build_Id);
        }

        /// <summary>
        /// Execution_Count is required in the signature but may still be null. It is forwarded
        /// without a default or bound applied here.
        /// </summary>
        public static IList<Tables.PipelineStageTargetExecutions_Extended> Builds_GetRecentDeployments(int? Execution_Count)
        {
            return Context.Default.Builds_GetRecentDeployments(Execution_Count).ToList();
        }
        public static Task<IList<Tables.PipelineStageTargetExecutions_Extended>> Builds_GetRecentDeploymentsAsync(int? Execution_Count)
        {
            return Context.Default.Builds_GetRecentDeploymentsAsync(Execution_Count);
        }

        /// <summary>
        /// Returns deployment-level stage executions for a build. This is a different result type
        /// from the target-level executions returned by the neighbouring queries.
        /// </summary>
        public static IList<Tables.PipelineStageDeploymentExecutions_Extended> Builds_GetStageExecutions(int? Build_Id)
        {
            return Context.Default.Builds_GetStageExecutions(Build_Id).ToList();
        }
        public static Task<IList<Tables.PipelineStageDeploymentExecutions_Extended>> Builds_GetStageExecutionsAsync(int? Build_Id)
        {
            return Context.Default.Builds_GetStageExecutionsAsync(Build_Id);
        }

        /// <summary>
        /// Extends the execution filter set with an optional pipeline stage name, placed before the
        /// count and status filters. Argument order must match the context's signature exactly,
        /// since the string and int? parameters sit side by side and a swap of two strings would
        /// still compile.
        /// </summary>
        public static IList<Tables.PipelineStageTargetExecutions_Extended> Builds_GetStageTargetExecutions(int? Application_Id, string Release_Number, string Build_Number, int? Build_Id, string PipelineStage_Name = null, int? Execution_Count = null, string ExecutionStatus_Code = null)
        {
            return Context.Default.Builds_GetStageTargetExecutions(Application_Id, Release_Number, Build_Number, Build_Id, PipelineStage_Name, Execution_Count, ExecutionStatus_Code).ToList();
        }
        public static Task<IList<Tables.PipelineStageTargetExecutions_Extended>> Builds_GetStageTargetExecutionsAsync(int? Application_Id, string Release_Number, string Build_Number, int? Build_Id, string PipelineStage_Name = null, int? Execution_Count = null, string ExecutionStatus_Code = null)
        {
            return Context.Default.Builds_GetStageTargetExecutionsAsync(Application_Id, Release_Number, Build_Number, Build_Id, PipelineStage_Name, Execution_Count, ExecutionStatus_Code);
        }

        /// <summary>
        /// Forwards fourteen build fields in the context's order and returns its int? result.
        /// Several adjacent parameters share a type (user names, dates), so the compiler will not
        /// catch a transposition when editing either signature. The trailing Build_Id defaults to
        /// null.
        /// </summary>
        public static int? Builds_ImportBuild(int? Release_Id, int? Application_Id, string Build_Number, string BuildStatus_Name, string Rejection_Notes, string CreatedBy_User_Name, DateTime? CreatedOn_Date, string ModifiedBy_User_Name, DateTime? ModifiedOn_Date, string RejectedBy_User_Name, DateTime? Rejected_Date, int? Build_Sequence, string Furthest_PipelineStage_Name, int? Build_Id = null)
        {
            return Context.Default.Builds_ImportBuild(Release_Id, Application_Id, Build_Number, BuildStatus_Name, Rejection_Notes, CreatedBy_User_Name, CreatedOn_Date, ModifiedBy_User_Name, ModifiedOn_Date, RejectedBy_User_Name, Rejected_Date, Build_Sequence, Furthest_PipelineStage_Name, Build_Id);
        }
        public static Task<int?> Builds_ImportBuildAsync(int? Release_Id, int? Application_Id, string Build_Number, string BuildStatus_Name, string Rejection_Notes, string CreatedBy_User_Name, DateTime? CreatedOn_Date, string ModifiedBy_User_Name, DateTime? ModifiedOn_Date, string RejectedBy_User_Name, DateTime? Rejected_Date, int? Build_Sequence, string Furthest_PipelineStage_Name, int? Build_Id = null)
        {
            return Context.Default.Builds_ImportBuildAsync(Release_Id, Application_Id, Build_Number, BuildStatus_Name, Rejection_Notes, CreatedBy_User_Name, CreatedOn_Date, ModifiedBy_User_Name, ModifiedOn_Date, RejectedBy_User_Name, Rejected_Date, Build_Sequence, Furthest_PipelineStage_Name, Build_Id);
        }

        /// <summary>
        /// Takes an execution's dates, status codes, user names and placement fields, then an
        /// optional Execution_Id, all forwarded in order. Start and end dates and the two status
        /// codes are neighbours of the same type, so their order needs the same care as in the
        /// build import.
        /// </summary>
        public static int? Builds_ImportBuildExecution(DateTime? Start_Date, DateTime? End_Date, string ExecutionStatus_Code, string ExecutionRunState_Code, string CreatedBy_User_Name, DateTime? CreatedOn_Date, string CanceledBy_User_Name, DateTime? CanceledOn_Date, int? Environment_Id, int? Promotion_Id, string Plan_Name, int? PipelineStageTarget_Index, int? Execution_Id = null)
        {
            return Context.Default.Builds_ImportBuildExecution(Start_Date, End_Date, ExecutionStatus_Code, ExecutionRunState_Code, CreatedBy_User_Name, CreatedOn_Date, CanceledBy_User_Name, CanceledOn_Date, Environment_Id, Promotion_Id, Plan_Name, PipelineStageTarget_Index, Execution_Id);
        }
        public static Task<int?> Builds_ImportBuildExecutionAsync(DateTime? Start_Date, DateTime? End_Date, string ExecutionStatus_Code, string ExecutionRunState_Code, string CreatedBy_User_Name, DateTime? CreatedOn_Date, string CanceledBy_User_Name, DateTime? CanceledOn_Date, int? Environment_Id, int? Promotion_Id, string Plan_Name, int? PipelineStageTarget_Index, int? Execution_Id = null)
        {
            return Context.Default.Builds_ImportBuildExecutionAsync(Start_Date, End_Date, ExecutionStatus_Code, ExecutionRunState_Code, CreatedBy_User_Name, CreatedOn_Date, CanceledBy_User_Name, CanceledOn_Date, Environment_Id, Promotion_Id, Plan_Name, PipelineStageTarget_Index, Execution_Id);
        }

        /// <summary>
        /// Starts an execution for a promotion and plan at a given stage target index. The
        /// environment is given by name here, while the import call above takes an environment id.
        /// </summary>
        public static int? Builds_InitiateBuildExecution(int? Promotion_Id, string Plan_Name, DateTime? Start_Date, string Environment_Name, int? PipelineStageTarget_Index, int? PipelineStageDeploymentExecution_Id, int? Execution_Id = null)
        {
            return Context.Default.Builds_InitiateBuildExecution(Promotion_Id, Plan_Name, Start_Date, Environment_Name, PipelineStageTarget_Index, PipelineStageDeploymentExecution_Id, Execution_Id);
        }
        public static Task<int?> Builds_InitiateBuildExecutionAsync(int? Promotion_Id, string Plan_Name, DateTime? Start_Date, string Environment_Name, int? PipelineStageTarget_Index, int? PipelineStageDeploymentExecution_Id, int? Execution_Id = null)
        {
            return Context.Default.Builds_InitiateBuildExecutionAsync(Promotion_Id, Plan_Name, Start_Date, Environment_Name, PipelineStageTarget_Index, PipelineStageDeploymentExecution_Id, Execution_Id);
        }

        /// <summary>
        /// ForcePromotion_Indicator is required in position but nullable.
        /// SetFurthestStage_Indicator and Promotion_Id are optional and forwarded as null when
        /// omitted. The int? returned by the context is passed back unchanged.
        /// </summary>
        public static int? Builds_PromoteBuild(int? Build_Id, string Comments_Text, YNIndicator? ForcePromotion_Indicator, string PromoteTo_PipelineStage_Name, YNIndicator? SetFurthestStage_Indicator = null, int? Promotion_Id = null)
        {
            return Context.Default.Builds_PromoteBuild(Build_Id, Comments_Text, ForcePromotion_Indicator, PromoteTo_PipelineStage_Name, SetFurthestStage_Indicator, Promotion_Id);
        }
        public static Task<int?> Builds_PromoteBuildAsync(int? Build_Id, string Comments_Text, YNIndicator? ForcePromotion_Indicator, string PromoteTo_PipelineStage_Name, YNIndicator? SetFurthestStage_Indicator = null, int? Promotion_Id = null)
        {
            return Context.Default.Builds_PromoteBuildAsync(Build_Id, Comments_Text, ForcePromotion_Indicator, PromoteTo_PipelineStage_Name, SetFurthestStage_Indicator, Promotion_Id);
        }

        /// <summary>
        /// No return value. Any failure in the context propagates to the caller as an exception,
        /// because nothing here catches it.
        /// </summary>
        public static void Builds_PurgeBuildData(int? Build_Id)
        {
            Context.Default.Builds_PurgeBuildData(Build_Id);
        }
        public static Task Builds_PurgeBuildDataAsync(int? Build_Id)
        {
            return Context.Default.Builds_PurgeBuildDataAsync(Build_Id);
        }

        /// <summary>
        /// Filters by build, environment, stage name and a cutoff date, each nullable. The long?
        /// result is returned as-is from the context. LogMessagesDeleted_Count is an input argument
        /// here, defaulting to null.
        /// </summary>
        public static long? Builds_PurgeExecutionLogs(int? Build_Id, int? Environment_Id, string PipelineStage_Name, DateTime? Before_Date, long? LogMessagesDeleted_Count = null)
        {
            return Context.Default.Builds_PurgeExecutionLogs(Build_Id, Environment_Id, PipelineStage_Name, Before_Date, LogMessagesDeleted_Count);
        }
        public static Task<long?> Builds_PurgeExecutionLogsAsync(int? Build_Id, int? Environment_Id, string PipelineStage_Name, DateTime? Before_Date, long? LogMessagesDeleted_Count = null)
        {
            return Context.Default.Builds_PurgeExecutionLogsAsync(Build_Id, Environment_Id, PipelineStage_Name, Before_Date, LogMessagesDeleted_Count);
        }

        /// <summary>
        /// Rejection notes are optional and forwarded as null when omitted.
        /// </summary>
        public static void Builds_RejectBuild(int? Build_Id, string Rejection_Notes = null)
        {
            Context.Default.Builds_RejectBuild(Build_Id, Rejection_Notes);
        }
        public static Task Builds_RejectBuildAsync(int? Build_Id, string Rejection_Notes = null)
        {
            return Context.Default.Builds_RejectBuildAsync(Build_Id, Rejection_Notes);
        }

        /// <summary>
        /// Passes the configuration string through as given, with no parsing or size check in this
        /// layer.
        /// </summary>
        public static void Builds_SetBuildConfig(int? Build_Id, string Build_Configuration)
        {
            Context.Default.Builds_SetBuildConfig(Build_Id, Build_Configuration);
        }
        public static Task Builds_SetBuildConfigAsync(int? Build_Id, string Build_Configuration)
        {
            return Context.Default.Builds_SetBuildConfigAsync(Build_Id, Build_Configuration);
        }

        /// <summary>
        /// Sets a build number by build id. The string is forwarded unchanged, including null or
        /// empty values.
        /// </summary>
        public static void Builds_SetBuildNumber(int? Build_Id, string Build_Number)
        {
            Context.Default.Builds_SetBuildNumber(Build_Id, Build_Number);
        }
        public static Task Builds_SetBuildNumberAsync(int? Build_Id, string Build_Number)
        {
            return Context.Default.Builds_SetBuildNumberAsync(Build_Id, Build_Number);
        }

        /// <summary>
        /// Both CI values are strings. CIBuild_Id is a string, unlike the int? Build_Id before it,
        /// so they cannot be confused by type.
        /// </summary>
        public static void Builds_SetCIInfo(int? Build_Id, string CIProject_Name, string CIBuild_Id)
        {
            Context.Default.Builds_SetCIInfo(Build_Id, CIProject_Name, CIBuild_Id);
        }
        public static Task Builds_SetCIInfoAsync(int? Build_Id, string CIProject_Name, string CIBuild_Id)
        {
            return Context.Default.Builds_SetCIInfoAsync(Build_Id, CIProject_Name, CIBuild_Id);
        }

        /// <summary>
        /// Stores a repository name against a build. Like the other setters here, it returns
        /// nothing and lets exceptions propagate.
        /// </summary>
        public static void Builds_SetDockerInfo(int? Build_Id, string DockerRepository_Name)
        {
            Context.Default.Builds_SetDockerInfo(Build_Id, DockerRepository_Name);
        }
        public static Task Builds_SetDockerInfoAsync(int? Build_Id, string DockerRepository_Name)
        {
            return Context.Default.Builds_SetDockerInfoAsync(Build_Id, DockerRepository_Name);
        }

        /// <summary>
        /// Pairs with the Git query above. It uses the same repository, branch and hash parameters,
        /// in the same order, with the hash as a raw byte array.
        /// </summary>
        public static void Builds_SetGitInfo(int? Build_Id, string GitRepository_Name, string GitBranch_Name, byte[] GitCommit_Hash)
        {
            Context.Default.Builds_SetGitInfo(Build_Id, GitRepository_Name, GitBranch_Name, GitCommit_Hash);
        }
        public static Task Builds_SetGitInfoAsync(int? Build_Id, string GitRepository_Name, string GitBranch_Name, byte[] GitCommit_Hash)
        {
            return Context.Default.Builds_SetGitInfoAsync(Build_Id, GitRepository_Name, GitBranch_Name, GitCommit_Hash);
        }

        /// <summary>
        /// Updates number, release and pipeline name together. All four arguments are forwarded on
        /// every call, so a null here reaches the context as null instead of being skipped.
        /// </summary>
        public static void Builds_UpdateBuild(int? Build_Id, string Build_Number, int? Release_Id, string Pipeline_Name)
        {
            Context.Default.Builds_UpdateBuild(Build_Id, Build_Number, Release_Id, Pipeline_Name);
        }
        public static Task Builds_UpdateBuildAsync(int? Build_Id, string Build_Number, int? Release_Id, string Pipeline_Name)
        {
            return Context.Default.Builds_UpdateBuildAsync(Build_Id, Build_Number, Release_Id, Pipeline_Name);
        }

        /// <summary>
        /// Takes no filters and returns every group the context yields, copied into a List.
        /// </summary>
        public static IList<Tables.BuildTestResults_AllGroups> BuildTestResults_GetAllGroups()
        {
            return Context.Default.BuildTestResults_GetAllGroups().ToList();
        }
        public static Task<IList<Tables.BuildTestResults_AllGroups>> BuildTestResults_GetAllGroupsAsync()
        {
            return Context.Default.BuildTestResults_GetAllGroupsAsync();
        }

        /// <summary>
        /// Test group results scoped by application, optionally narrowed by release, build and
        /// group. Row_Count is forwarded as the limit argument without adjustment.
        /// </summary>
        public static IList<Tables.BuildTestResults_TestGroupResults> BuildTestResults_GetTestGroupResultsForApplication(int? Application_Id, string Release_Number = null, string Build_Number = null, string Group_Name = null, int? Row_Count = null)
        {
            return Context.Default.BuildTestResults_GetTestGroupResultsForApplication(Application_Id, Release_Number, Build_Number, Group_Name, Row_Count).ToList();
        }
        public static Task<IList<Tables.BuildTestResults_TestGroupResults>> BuildTestResults_GetTestGroupResultsForApplicationAsync(int? Application_Id, string Release_Number = null, string Build_Number = null, string Group_Name = null, int? Row_Count = null)
        {
            return Context.Default.BuildTestResults_GetTestGroupResultsForApplicationAsync(Application_Id, Release_Number, Build_Number, Group_Name, Row_Count);
        }

        /// <summary>
        /// Every parameter is required in position, unlike the group query. Callers wanting no
        /// status or row limit must pass null explicitly.
        /// </summary>
        public static IList<Tables.BuildTestResults_Extended> BuildTestResults_GetTestHistory(string Test_Name, string Group_Name, int? Application_Id, string TestStatus_Code, int? Row_Count)
        {
            return Context.Default.BuildTestResults_GetTestHistory(Test_Name, Group_Name, Application_Id, TestStatus_Code, Row_Count).ToList();
        }
        public static Task<IList<Tables.BuildTestResults_Extended>> BuildTestResults_GetTestHistoryAsync(string Test_Name, string Group_Name, int? Application_Id, string TestStatus_Code, int? Row_Count)
        {
            return Context.Default.BuildTestResults_GetTestHistoryAsync(Test_Name, Group_Name, Application_Id, TestStatus_Code, Row_Count);
        }

        /// <summary>
        /// Addresses one test's log by execution id, group name and test sequence.
        /// </summary>
        public static IList<Tables.BuildTestResults_Extended> BuildTestResults_GetTestLog(int? Execution_Id, string Group_Name, int? Test_Sequence)
        {
            return Context.Default.BuildTestResults_GetTestLog(Execution_Id, Group_Name, Test_Sequence).ToList();
        }
        public static Task<IList<Tables.BuildTestResults_Extended>> BuildTestResults_GetTestLogAsync(int? Execution_Id, string Group_Name, int? Test_Sequence)
        {
            return Context.Default.BuildTestResults_GetTestLogAsync(Execution_Id, Group_Name, Test_Sequence);
        }

        /// <summary>
        /// Results for one execution, optionally restricted to one group when Group_Name is
        /// non-null.
        /// </summary>
        public static IList<Tables.BuildTestResults_Extended> BuildTestResults_GetTestResults(int? Execution_Id, string Group_Name = null)
        {
            return Context.Default.BuildTestResults_GetTestResults(Execution_Id, Group_Name).ToList();
        }
        public static Task<IList<Tables.BuildTestResults_Extended>> BuildTestResults_GetTestResultsAsync(int? Execution_Id, string Group_Name = null)
        {
            return Context.Default.BuildTestResults_GetTestResultsAsync(Execution_Id, Group_Name);
        }

        /// <summary>
        /// The type parameter lets callers pass a sequence of any type implementing the entry
        /// interface without converting it first. This method does not enumerate the sequence
        /// itself, so when and whether it is read, and how often, depends entirely on the context.
        /// </summary>
        public static void BuildTestResults_RecordTestResults<TUnitTestResultEntry>(int? Execution_Id, IEnumerable<TUnitTestResultEntry> UnitTestResults_Table) where TUnitTestResultEntry : TableTypes.IUnitTestResultEntry
        {
            // The explicit type argument keeps the context call bound to the same
            // TUnitTestResultEntry the caller used, instead of relying on inference.
            Context.Default.BuildTestResults_RecordTestResults<TUnitTestResultEntry>(Execution_Id, UnitTestResults_Table);
        }
        /// <summary>
        /// As with the other Async forms, a lazily built UnitTestResults_Table may be read after
        /// this method returns, so its source must stay valid until the returned task completes.
        /// </summary>
        public static Task BuildTestResults_RecordTestResultsAsync<TUnitTestResultEntry>(int? Execution_Id, IEnumerable<TUnitTestResultEntry> UnitTestResults_Table) where TUnitTestResultEntry : TableTypes.IUnitTestResultEntry
        {
            return Context.Default.BuildTestResults_RecordTestResultsAsync<TUnitTestResultEntry>(Execution_Id, UnitTestResults_Table);
        }

        /// <summary>
        /// Name, type code and principal are forwarded with an optional Calendar_Id that defaults
        /// to null. The int? result comes straight from the context.
        /// </summary>
        public static int? Calendars_CreateOrUpdateCalendar(string Calendar_Name, string CalendarType_Code, string Principal_Name, int? Calendar_Id = null)
        {
            return Context.Default.Calendars_CreateOrUpdateCalendar(Calendar_Name, CalendarType_Code, Principal_Name, Calendar_Id);
        }
        public static Task<int?> Calendars_CreateOrUpdateCalendarAsync(string Calendar_Name, string CalendarType_Code, string Principal_Name, int? Calendar_Id = null)
        {
            return Context.Default.Calendars_CreateOrUpdateCalendarAsync(Calendar_Name, CalendarType_Code, Principal_Name, Calendar_Id);
        }

        /// <summary>
        /// Deletes by calendar id. Deleting views is a separate call keyed by view id.
        /// </summary>
        public static void Calendars_DeleteCalendar(int? Calendar_Id)
        {
            Context.Default.Calendars_DeleteCalendar(Calendar_Id);
        }
        public static Task Calendars_DeleteCalendarAsync(int? Calendar_Id)
        {
            return Context.Default.Calendars_DeleteCalendarAsync(Calendar_Id);
        }

        public static void Calendars_DeleteCalendarView(int? CalendarView_Id)
        {
            Context.Default.Calendars_DeleteCalendarView(CalendarView_Id);
        }
        public static Task Calendars_DeleteCalendarViewAsync(int? CalendarView_Id)
        {
            return Context.Default.Calendars_DeleteCalendarViewAsync(CalendarView_Id);
        }

        /// <summary>
        /// Returns a single calendar row for the id, or whatever the context yields when none
        /// matches.
        /// </summary>
        public static Tables.Calendars Calendars_GetCalendar(int? Calendar_Id)
        {
            return Context.Default.Calendars_GetCalendar(Calendar_Id);
        }
        public static Task<Tables.Calendars> Calendars_GetCalendarAsync(int? Calendar_Id)
        {
            return Context.Default.Calendars_GetCalendarAsync(Calendar_Id);
        }

        /// <summary>
        /// Unfiltered calendar list, materialized with ToList like the other synchronous list
        /// queries.
        /// </summary>
        public static IList<Tables.Calendars> Calendars_GetCalendars()
        {
            return Context.Default.Calendars_GetCalendars().ToList();
        }
        public static Task<IList<Tables.Calendars>> Calendars_GetCalendarsAsync()
        {
            return Context.Default.Calendars_GetCalendarsAsync();
        }

        /// <summary>
        /// Views belonging to one calendar. The id is forwarded even when null.
        /// </summary>
        public static IList<Tables.CalendarViews> Calendars_GetCalendarViews(int? Calendar_Id)
        {
            return Context.Default.Calendars_GetCalendarViews(Calendar_Id).ToList();
        }
        public static Task<IList<Tables.CalendarViews>> Calendars_GetCalendarViewsAsync(int? Calendar_Id)
        {
            return Context.Default.Calendars_GetCalendarViewsAsync(Calendar_Id);
        }
    }
}
