/*
 * Computes, once at construction, whether a test date and an optional scheduled promotion fall
 * inside any of a list of deployment windows, and keeps the inputs alongside the results. An empty
 * window list makes both checks pass. A window matches when the date is after its start, before
 * its optional end, and on one of its day names, compared case-insensitively with the current
 * culture's day names; a null or empty day list matches any day.
 */
using Privobex.BuildMaster.Pipelines;

namespace Privobex.BuildMaster.DataModels;

public sealed class DeploymentWindowInfo
{
	public DeploymentWindowInfo(IList<DeploymentWindow> windows, string targetStage, DateTimeOffset? scheduledPromotion, DateTimeOffset testDate)
	{
		this.Windows = windows ?? throw new ArgumentNullException(nameof(windows));
		this.TargetStage = targetStage ?? throw new ArgumentNullException(nameof(targetStage));
		this.TestDate = testDate;
		this.ScheduledPromotion = scheduledPromotion;

		if (scheduledPromotion is not null)
		{
			// Bounds here are inclusive and compare local time, while IsEligible below uses
			// exclusive bounds; the day-of-week check uses the scheduled date in local time.
			this.ScheduledPromotionInWindow = windows.Count == 0 || windows.Any(w => (w.Start <= scheduledPromotion.Value.ToLocalTime())
				&& (w.End == null || scheduledPromotion.Value.ToLocalTime() <= w.End)
				&& (w.Days == null || w.Days.Length == 0 || w.Days.Contains(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetDayName(scheduledPromotion.Value.ToLocalTime().DayOfWeek), StringComparer.CurrentCultureIgnoreCase)));
		}

		// The day name here comes from testDate's own offset without converting to local time, so
		// an instant near midnight can fall on a different day than in the scheduled check.
		this.IsEligible = windows.Count == 0 || windows.Any(w => (w.Start < testDate)
			&& (w.End == null || testDate < w.End)
			&& (w.Days == null || w.Days.Length == 0 || w.Days.Contains(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetDayName(testDate.DayOfWeek), StringComparer.CurrentCultureIgnoreCase)));
	}

	public bool IsEligible { get; }
	public DateTimeOffset? ScheduledPromotion { get; }
	/// <summary>
	/// Stays null when no scheduled promotion is given.
	/// </summary>
	public bool? ScheduledPromotionInWindow { get; }
	public DateTimeOffset TestDate { get; }
	public string TargetStage { get; }
	public IList<DeploymentWindow> Windows { get; }
}
