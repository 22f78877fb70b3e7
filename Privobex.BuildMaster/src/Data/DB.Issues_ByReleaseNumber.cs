using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.Data;

namespace Privobex.BuildMaster.Data
{
	/// <summary>
	/// The issue procedures under the older arguments (the release by number, the issue's fields by their
	/// older names) that the issue tracker synchronizer passes. This schema keeps an issue's build numbers
	/// only as it is opened, so the older fixed-in-build arguments are refused when given.
	/// </summary>
	public static partial class DB
	{
		public static IList<Tables.Issues_Extended> Issues_GetIssues(int? Application_Id, string Release_Number, string Build_Number) =>
			Context.Default.Issues_GetIssues(Application_Id, Release_Number, Build_Number).ToList();

		public static void Issues_UpdateIssue(int? Application_Id, int? Issue_Id, string Release_Number, string Issue_Type, string Issue_Title, string Issue_Description, bool? Closed_Indicator,
			string IssueTracker_Status_Text = null, string IssueTracker_URL = null, DateTime? LastUpdated_Date = null, string Fixed_BuildNumber = null, string Fixed_PackageNumber = null)
		{
			RefuseFixedBuild(Fixed_BuildNumber, Fixed_PackageNumber);
			Issues_UpdateIssue(Application_Id, Issue_Id, ReleaseId(Application_Id, Release_Number), Issue_Type, Issue_Title, Issue_Description, (YNIndicator?)Closed_Indicator, IssueTracker_Status_Text, IssueTracker_URL, LastUpdated_Date);
		}

		public static int? Issues_CreateIssue(int? Application_Id, string Release_Number, string Issue_Type, string Issue_Title, string Issue_Description, bool Closed_Indicator,
			string Fixed_BuildNumber = null, string Issue_Submitter = null, DateTime? Issue_SubmittedDate = null, string IssueTracker_IssueId_Text = null, string IssueTracker_Status_Text = null,
			DateTime? LastUpdated_Date = null, string IssueTracker_URL = null, string Fixed_PackageNumber = null)
		{
			RefuseFixedBuild(Fixed_BuildNumber, Fixed_PackageNumber);
			return Issues_CreateIssue(Application_Id, ReleaseId(Application_Id, Release_Number), Issue_Type, Issue_Title, Issue_Description, (YNIndicator)Closed_Indicator,
				CreatedBy_User_Name: Issue_Submitter, CreatedOn_Date: Issue_SubmittedDate, IssueTracker_IssueId_Text: IssueTracker_IssueId_Text, IssueTracker_IssueStatus_Text: IssueTracker_Status_Text,
				IssueTracker_LastSync_Date: LastUpdated_Date, IssueTracker_IssueUrl_Text: IssueTracker_URL);
		}

		private static int? ReleaseId(int? applicationId, string releaseNumber) =>
			releaseNumber == null ? null : Releases_GetReleaseSlim(applicationId, releaseNumber)?.Release_Id ?? throw new ArgumentException("There is no release " + releaseNumber + ".", nameof(releaseNumber));

		private static void RefuseFixedBuild(string fixedBuildNumber, string fixedPackageNumber)
		{
			if (fixedBuildNumber != null || fixedPackageNumber != null)
				throw new ArgumentException("This schema keeps no fixed-in build of an issue.");
		}

		public sealed partial class Context
		{
			/// <summary>The issues of the application's release (all its releases when no number is given); with a build number, those fixed in that build.</summary>
			public IEnumerable<Tables.Issues_Extended> Issues_GetIssues(int? Application_Id, string Release_Number, string Build_Number)
			{
				var releaseId = ReleaseId(Application_Id, Release_Number);
				return this.Issues_GetIssues(Application_Id, releaseId)
					.Where(i => Build_Number == null || string.Equals(i.ClosedOn_Original_Build_Number, Build_Number, StringComparison.OrdinalIgnoreCase));
			}
		}
	}
}
