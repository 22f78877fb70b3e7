/*
 * Holds fifteen string constants naming task runners; being const, their values are compiled into
 * every caller, so changing a string means rebuilding all code that references it.
 */
namespace Privobex.BuildMaster;

public static class TaskRunnerNames
{
    public const string ExecutionDispatcher = "Execution Dispatcher";
    public const string EventListenerDispatcher = "Event Listener Dispatcher";
    public const string InfrastructureSync = "Infrastructure Sync";
    public const string UpdateChecker = "Update Checker";
    public const string LegacyIssueTrackerSynchronizer = "Legacy Issue Tracker Synchronizer";
    public const string PipelineStageValidator = "Pipeline Stage Validator";
    public const string RetentionPolicyDispatcher = "Retention Policy Dispatcher";
    public const string ScheduledPromotionDispatcher = "Scheduled Promotion Dispatcher";
    public const string ScheduledBuildDispatcher = "Scheduled Build Dispatcher";
    public const string ScmTriggerDispatcher = "SCM Trigger Dispatcher";
    public const string ServerChecker = "Server Checker";
    public const string ResourceMonitor = "Resource Monitor";
    /// <summary>
    /// The field name and its text differ, so searching by the field name will not find this
    /// runner's value.
    /// </summary>
    public const string SystemExecutionPurge = "System Execution Cleanup";
    /// <summary>
    /// Here too the value text differs from the field name.
    /// </summary>
    public const string RaftAnalysisRunner = "Raft Analyzer";
    public const string ContainerScannerRunner = "Container Scanner";
}
