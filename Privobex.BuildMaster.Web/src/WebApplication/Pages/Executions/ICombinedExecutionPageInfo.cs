/*
 * Declares a read-only view of one execution: its id, state, mode and status codes, start, end,
 * creation and cancellation dates and users, the linked environment, application, trigger,
 * project, release, build and plan, permission flags and optional server and page text. Only
 * getters appear, so implementers decide how each value is produced.
 */
using System;

#nullable enable

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Executions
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
        /// Related ids are nullable ints paired with name strings.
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

        int? BuildId { get; }
        int? RaftId { get; }
        int? JobId { get; }
        string PlanName { get; }

        /// <summary>
        /// Permission flags are plain booleans, so each needs a definite value.
        /// </summary>
        bool CanViewDebugLogs { get; }
        bool CanCancel { get; }
        bool CanReExecute { get; }
        /// <summary>
        /// Nullable, so it holds three states: true, false or no value.
        /// </summary>
        bool? DriftDetected { get; }
        /// <summary>
        /// Under the enabled nullable context only these three strings are declared nullable.
        /// </summary>
        string? ServerName { get; }
        string? ServerUrl { get; }
        string? PageTitle { get; }
    }
}
