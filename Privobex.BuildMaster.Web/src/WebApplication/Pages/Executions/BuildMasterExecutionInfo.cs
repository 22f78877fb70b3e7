/*
 * Builds the read-only detail record for a single run. Create takes the extended run row and a
 * data context and queries the run's build-target, trigger and stage-deployment rows. It merges
 * them into one record, falling back from one source to another when a value is missing, and marks
 * dates as UTC. It then checks the current web user's permissions and adjusts the page title and
 * action flags by run mode. Properties are set only inside Create, and several always return null.
 */
using System;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.DB;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Security;
using Privobex.Security;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Executions
{
    /// <summary>
    /// Flattened details for one run, merged from the run row and its build, trigger and
    /// stage-deployment rows.
    /// </summary>
    internal sealed class BuildMasterExecutionInfo
    {
        public static BuildMasterExecutionInfo Create(Executions_Extended exec, Context db)
        {
            // A missing run yields null instead of an exception.
            if (exec == null)
                return null;

            // May be null for runs that are not build targets. Every later read of it is
            // null-conditional except the build-mode title.
            var buildExecution = db.Builds_GetPipelineStageTargetExecution(exec.Execution_Id);
            // The trigger row supplies the repository monitor and webhook fields, and a fallback
            // plan name when there is no build row.
            var releaseActorExecution = db.Executions_GetBuildTriggerExecution(exec.Execution_Id);
            // Stage-deployment details are looked up through the build's deployment run when there
            // is one, and through this run's own id otherwise.
            var stageDeployment = db.Executions_GetPipelineStageDeploymentExecution(buildExecution?.PipelineStageDeploymentExecution_Id ?? exec.Execution_Id);

            // The fallback order differs by field. Creator and cancel details prefer the
            // stage-deployment row over the run row, while plan, build id and pipeline names
            // prefer the build row. Example: with no build row and a stage deployment whose
            // Build_Id is 42, BuildId becomes 42.
            var info = new BuildMasterExecutionInfo
            {
                Id = exec.Execution_Id,
                RunStateCode = exec.ExecutionRunState_Code,
                ModeCode = exec.ExecutionMode_Code,
                StatusCode = exec.ExecutionStatus_Code,
                StartDate = exec.Start_Date.SetKind(DateTimeKind.Utc),
                EndDate = exec.End_Date?.SetKind(DateTimeKind.Utc),
                CreatedOnDate = exec.CreatedOn_Date?.SetKind(DateTimeKind.Utc),
                CreatedByUserName = stageDeployment?.CreatedBy_User_Name ?? exec.CreatedBy_User_Name,
                CanceledOnDate = (stageDeployment?.CanceledOn_Date ?? exec.CanceledOn_Date)?.SetKind(DateTimeKind.Utc),
                CanceledByUserName = stageDeployment?.CanceledBy_User_Name ?? exec.CanceledBy_User_Name,
                EnvironmentId = exec.Environment_Id,
                EnvironmentName = exec.Environment_Name,
                ApplicationId = exec.Application_Id,
                ApplicationName = exec.Application_Name,
                RepositoryMonitorId = releaseActorExecution?.RepositoryMonitor_Id,
                RepositoryMonitorName = releaseActorExecution?.RepositoryMonitor_Name,
                WebhookId = releaseActorExecution?.Webhook_Id,
                WebhookName = releaseActorExecution?.Webhook_Name,
                ReleaseName = buildExecution?.Release_Name,
                ReleaseNumber = buildExecution?.Release_Number,
                BuildNumber = buildExecution?.Build_Number,
                PlanName = buildExecution?.Plan_Name ?? releaseActorExecution?.Plan_Name,
                BuildId = buildExecution?.Build_Id ?? stageDeployment?.Build_Id,
                PipelineName = buildExecution?.Pipeline_Name ?? stageDeployment?.Pipeline_Name,
                PipelineStageName = buildExecution?.PipelineStage_Name ?? stageDeployment?.PipelineStage_Name,
                CanCancel = WebUserContext.CanPerformTask(BuildMasterSecuredTask.Builds_CancelExecution, null, exec.Application_Id, exec.Environment_Id, null),
                CanReExecute = WebUserContext.CanPerformTask(BuildMasterSecuredTask.Builds_CancelExecution, null, exec.Application_Id, exec.Environment_Id, null),
                CanViewDebugLogs = WebUserContext.CanPerformTask(BuildMasterSecuredTask.Executions_ViewDebugLogs, null, exec.Application_Id, exec.Environment_Id, null)
            };

            // Build mode dereferences the build row without a null check, so it relies on a build
            // row existing for build runs.
            if (exec.ExecutionMode_Code == ExecutionMode.PipelineStageTarget)
            {
                // Example: application "App", release "1.2", build "5" gives "App 1.2 (Build 5),
                // <formatted start> Execution". " to <environment>" is added only when the build
                // row has an environment.
                info.PageTitle = $"{buildExecution.Application_Name} {buildExecution.Release_Name} (Build {buildExecution.Build_Number}), {WUtil.FormatUtcDateTime(exec.Start_Date)} Execution";
                if (buildExecution.Environment_Id != null)
                    info.PageTitle += $" to {buildExecution.Environment_Name}";
            }
            else if (exec.ExecutionMode_Code == ExecutionMode.DatabaseChangeScript)
            {
                info.PageTitle = $"Change Script Execution Status for {exec.Application_Name}";
                // Change-script runs never offer re-execute. Cancel switches to the
                // database-command permission for the run's application and environment.
                info.CanReExecute = false;
                info.CanCancel = WebUserContext.CanPerformTask(BuildMasterSecuredTask.Database_CancelDBCommands, null, exec.Application_Id, exec.Environment_Id, null);
            }
            else if (exec.ExecutionMode_Code == ExecutionMode.Manual)
            {
                info.CanReExecute = false;
                // Manual runs are always cancelable here, whatever the permission check above
                // returned.
                info.CanCancel = true;
                // The title comes from the manual run's type name; this throws if no manual-run
                // row is returned.
                info.PageTitle = DB.Executions_GetManualExecution(exec.Execution_Id).ExecutionType_Name;
            }

            // Modes other than the three handled above keep the shared permission flags and a null
            // PageTitle.
            return info;
        }

        /// <summary>
        /// All settable properties are assigned only in Create, so a returned record does not
        /// change afterwards.
        /// </summary>
        public int Id { get; private set; }
        public string RunStateCode { get; private set; }
        public string ModeCode { get; private set; }
        public string StatusCode { get; private set; }
        public DateTime StartDate { get; private set; }
        public DateTime? EndDate { get; private set; }
        public DateTime? CreatedOnDate { get; private set; }
        public string CreatedByUserName { get; private set; }
        public DateTime? CanceledOnDate { get; private set; }
        public string CanceledByUserName { get; private set; }
        /// <summary>
        /// Taken straight from the run row; null when the run has no environment.
        /// </summary>
        public int? EnvironmentId { get; private set; }
        public string EnvironmentName { get; private set; }

        //Application
        public int? ApplicationId { get; private set; }
        public string ApplicationName { get; private set; }

        //Release monitor
        public int? RepositoryMonitorId { get; private set; }
        /// <summary>
        /// Null unless a trigger row exists for this run.
        /// </summary>
        public string RepositoryMonitorName { get; private set; }
        public int? WebhookId { get; private  set; }
        public string WebhookName { get; private set; }

        //Package
        public string ReleaseName { get; private set; }
        /// <summary>
        /// These three come only from the build row, so they are null for non-build runs.
        /// </summary>
        public string ReleaseNumber { get; private set; }
        public string BuildNumber { get; private set; }

        //Build
        public string PlanName { get; private set; }
        public int? BuildId { get; private set; }

        //Deploy Package
        public string PackageSetNumber => null;

        //Manual/Database
        public int? ProjectId => null;
        public string ProjectName => null;
        public int? RaftId => null;
        public int? JobId => null;

        //other
        public bool? DriftDetected => null;
        /// <summary>
        /// Always null, as are PackageSetNumber, ProjectId, ProjectName, RaftId, JobId,
        /// DriftDetected and ServerUrl; no run data feeds them.
        /// </summary>
        public string ServerName => null;
        public string ServerUrl => null;
        /// <summary>
        /// Checked against the run's application and environment, not globally.
        /// </summary>
        public bool CanViewDebugLogs { get; private set; }
        public bool CanCancel { get; private set; }
        public bool CanReExecute { get; private set; }
        /// <summary>
        /// Null unless the run is a build target, change script or manual run.
        /// </summary>
        public string PageTitle { get; private set; }
        /// <summary>
        /// Falls back to the stage-deployment row when there is no build row, as PipelineName does.
        /// </summary>
        public string PipelineStageName { get; private set; }
        public string PipelineName { get; private set; }
    }
}
