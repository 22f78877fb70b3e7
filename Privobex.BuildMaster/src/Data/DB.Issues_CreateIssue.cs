using System;
using System.Threading.Tasks;

namespace Privobex.BuildMaster.Data
{
	public static partial class DB
	{
		/// <summary>
		/// Issues_CreateIssue under the argument names the issue synchronization passes. The schema
		/// keeps no close reason, so that argument is not stored.
		/// </summary>
		public static Task<int?> Issues_CreateIssueAsync(int? ApplicationId, int? ReleaseId, string IssueType, string IssueTitle, string IssueDescription, bool IsClosed, string CloseReason, string Submitter, DateTime? SubmittedDate, string IssueTrackerIssueId, string Status, DateTime? LastUpdateTimestamp, string Url) =>
			DB.Context.Default.Issues_CreateIssueAsync(ApplicationId, ReleaseId, IssueType, IssueTitle, IssueDescription, IsClosed, null, Submitter, SubmittedDate, IssueTrackerIssueId, Status, LastUpdateTimestamp, Url);
	}
}
