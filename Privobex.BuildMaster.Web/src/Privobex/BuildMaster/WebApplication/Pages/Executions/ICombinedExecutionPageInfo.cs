/*
 * Read-only view of one execution as a page shows it: its id, run state, mode and status codes,
 * timing, who created or canceled it, the objects it relates to, release and build numbers, and
 * flags for what the viewer may do.
 */
using System;

namespace Privobex.BuildMaster.WebApplication.Pages.Executions
{
    internal interface ICombinedExecutionPageInfo
    {
        int Id { get; }
        string RunStateCode { get; }
        string ModeCode { get; }
        string StatusCode { get; }
        DateTime StartDate { get; }
        DateTime? EndDate { get; }
        DateTime? CreatedOnDate { get; }
        string CreatedByUserName { get; }
        DateTime? CanceledOnDate { get; }
        string CanceledByUserName { get; }
        /// <summary>
        /// Each related object is exposed as a nullable id with a separate name property, so an
        /// execution can have no such relation.
        /// </summary>
        int? EnvironmentId { get; }
        string EnvironmentName { get; }
        int? ApplicationId { get; }
        string ApplicationName { get; }
        int? RepositoryMonitorId { get; }
        string RepositoryMonitorName { get; }
        int? WebhookId { get; }
        string WebhookName { get; }
        int? ProjectId { get; }
        string ProjectName { get; }
        string ReleaseName { get; }
        string ReleaseNumber { get; }
        string BuildNumber { get; }
        string PackageSetNumber { get; }
        int? RaftId { get; }
        int? JobId { get; }
        string PlanName { get; }
        bool Legacy { get; }
        bool CanViewDebugLogs { get; }
        bool CanCancel { get; }
        bool CanReExecute { get; }
        bool? DriftDetected { get; }
        string ServerName { get; }
        string ServerUrl { get; }
        string PageTitle { get; }
    }
}
