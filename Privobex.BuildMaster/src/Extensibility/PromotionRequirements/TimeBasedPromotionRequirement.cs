/*
 * Defines a persisted promotion requirement that passes only when the current local time meets
 * every configured calendar and time-of-day condition: day of month, week of month, allowed days
 * of week, and a window in minutes since midnight. GetStatus checks each condition in turn and
 * returns the first failure. GetDescription builds matching text from the same fields, and
 * ToDeploymentWindow converts the days and times into a DeploymentWindow. A zero in any field
 * means that condition is not applied.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Web;
using Privobex.Documentation;
using Privobex.Extensibility.PromotionRequirements;
using Privobex.Serialization;

#pragma warning disable CS0618 // Type or member is obsolete
namespace Privobex.BuildMaster.Extensibility.PromotionRequirements
{
    /// <summary>
    /// Specifies a promotion time window.
    /// </summary>
    [DisplayName("Day/Time-based")]
    [Description("Ensures that a promotion will occur on a specific day and time.")]
    [PersistFrom("Privobex.BuildMaster.Extensibility.PromotionRequirements.TimeBasedPromotionRequirement,BuildMasterExtensions")]
    [Obsolete("Day/Time-based promotion requirement deprecated in favor of Deployment Windows.")]
    public sealed class TimeBasedPromotionRequirement : PromotionRequirement
    {
        /// <summary>
        /// All seven low bits are set, one per DayOfWeek value from Sunday (0) to Saturday (6).
        /// </summary>
        internal const int EveryDay = 0b01111111;

        [Persistent]
        public int DayOfMonth { get; set; }

        [Persistent]
        public int WeekOfMonth { get; set; }

        /// <summary>
        /// Bit n allows the day whose DayOfWeek value is n. For example, 0b0100010 (34) allows
        /// Monday and Friday.
        /// </summary>
        [Persistent]
        public int DayOfWeekBitMask { get; set; }

        /// <summary>
        /// Both time fields are minutes after local midnight, so 540 is 09:00 and 1020 is 17:00.
        /// </summary>
        [Persistent]
        public int OccurAfterMinutes { get; set; }

        [Persistent]
        public int OccurBeforeMinutes { get; set; }

        public override Task<PromotionRequirementStatus> GetStatusAsync(PromotionContext context) => Task.FromResult(GetStatus(context));

        /// <summary>
        /// Only fields that are set are copied, and DayOfMonth and WeekOfMonth are not carried
        /// over. Times are rendered with ToShortTimeString in the current culture, so 540 becomes
        /// the local short form of 09:00.
        /// </summary>
        internal DeploymentWindow ToDeploymentWindow()
        {
            var window = new DeploymentWindow();

            if (this.DayOfWeekBitMask != 0)
                window.Days = this.ExpandDaysOfWeek().Select(d => d.ToString()).ToArray();

            if (this.OccurAfterMinutes > 0)
                window.StartTime = (DateTime.Now.Date + TimeSpan.FromMinutes(this.OccurAfterMinutes)).ToShortTimeString();

            if (this.OccurBeforeMinutes > 0)
                window.EndTime = (DateTime.Now.Date + TimeSpan.FromMinutes(this.OccurBeforeMinutes)).ToShortTimeString();

            return window;
        }

        private PromotionRequirementStatus GetStatus(PromotionContext context)
        {
            var now = DateTime.Now;

            if (this.DayOfMonth > 0 && now.Day != this.DayOfMonth)
                return new PromotionRequirementStatus(PromotionRequirementState.Noncompliant, new RichDescription("It is not day ", new Hilite(this.DayOfMonth.ToString()), " of the month."));

            if (this.WeekOfMonth > 0)
            {
                // Days 1-7 are week 1, days 8-14 are week 2, and so on. For example, day 15 gives
                // (14 / 7) + 1 = 3, and days 29-31 give week 5.
                int currentWeek = ((now.Day - 1) / 7) + 1;

                if (currentWeek != this.WeekOfMonth)
                    return new PromotionRequirementStatus(PromotionRequirementState.Noncompliant, new RichDescription("It is not week ", new Hilite(this.WeekOfMonth.ToString()), " of the month."));
            }

            // Tests the bit for today. On a Wednesday (3) with mask 34, the result of 8 & 34 is 0,
            // so the check fails.
            if (this.DayOfWeekBitMask != 0 && (((1 << (int)now.DayOfWeek) & this.DayOfWeekBitMask) == 0))
                return new PromotionRequirementStatus(PromotionRequirementState.Noncompliant, new RichDescription("It is not ", FormatFriendlyList(this.ExpandDaysOfWeek().Select(d => d.ToString())), "."));

            // Equal values, including both being zero, mean there is no time restriction.
            if (this.OccurAfterMinutes != this.OccurBeforeMinutes)
            {
                int nowMinutes = (int) now.TimeOfDay.TotalMinutes;

                // This branch applies both bounds. When OccurAfterMinutes is zero the lower bound
                // never rejects, so the branch also covers a before-only limit. With after 540 and
                // before 1020, 10:00 (600) passes, but 17:00 (1020) fails because the upper bound
                // is exclusive.
                if ((this.OccurAfterMinutes != 0 && this.OccurBeforeMinutes != 0) || this.OccurAfterMinutes < this.OccurBeforeMinutes)
                {
                    if (nowMinutes >= this.OccurBeforeMinutes || nowMinutes < this.OccurAfterMinutes)
                    {
                        return new PromotionRequirementStatus(
                            PromotionRequirementState.Noncompliant,
                            new RichDescription(
                                "The time is not between ", new Hilite(WUtil.FormatUtcDateTime(now.Date + TimeSpan.FromMinutes(this.OccurAfterMinutes), DateTimeFormat.Relative)), " and ", new Hilite(WUtil.FormatUtcDateTime(now.Date + TimeSpan.FromMinutes(this.OccurBeforeMinutes), DateTimeFormat.Relative)), "."
                            )
                        );
                    }
                }
                else if (this.OccurAfterMinutes != 0)
                {
                    // This branch is reached only when OccurBeforeMinutes is zero, so only the
                    // lower bound applies, and it is inclusive.
                    if (nowMinutes < this.OccurAfterMinutes)
                    {
                        return new PromotionRequirementStatus(PromotionRequirementState.Noncompliant, new RichDescription("The time is not after ", new Hilite(WUtil.FormatUtcDateTime(now.Date + TimeSpan.FromMinutes(this.OccurAfterMinutes), DateTimeFormat.Relative)), "."));
                    }
                }
                else
                {
                    if (nowMinutes >= this.OccurBeforeMinutes)
                    {
                        return new PromotionRequirementStatus(PromotionRequirementState.Noncompliant, new RichDescription("The time is not before ", new Hilite(WUtil.FormatUtcDateTime(now.Date + TimeSpan.FromMinutes(this.OccurBeforeMinutes), DateTimeFormat.Relative)), "."));
                    }
                }
            }

            return new PromotionRequirementStatus(PromotionRequirementState.Compliant, "Promotion can occur at this time.");
        }
        public override RichDescription GetDescription()
        {
            var desc = new RichDescription("Promotion must occur ");

            // Records whether any clause was appended. If none was, the built text is discarded
            // and a plain any-time message is returned instead.
            bool mustOccurWhen = false;

            if (this.DayOfMonth != 0)
            {
                mustOccurWhen = true;
                desc.AppendContent(" when day of month is ", new Hilite(this.DayOfMonth.ToString()));
            }

            if (this.WeekOfMonth != 0)
            {
                mustOccurWhen = true;
                desc.AppendContent(" when week of month is ", new Hilite(this.WeekOfMonth.ToString()));
            }

            // A mask with all seven bits set reads as "any day" rather than a list of every day
            // name.
            if (this.DayOfWeekBitMask == EveryDay)
            {
                mustOccurWhen = true;
                desc.AppendContent(" on any day ");
            }
            else if (this.DayOfWeekBitMask != 0)
            {
                mustOccurWhen = true;
                desc.AppendContent(" on ", FormatFriendlyList(this.ExpandDaysOfWeek().Select(d => d.ToString())));
            }

            if (this.OccurAfterMinutes != this.OccurBeforeMinutes)
            {
                // Times are shown by adding the minutes to today's date.
                var baseTime = DateTime.Now.Date;

                if ((this.OccurAfterMinutes != 0 && this.OccurBeforeMinutes != 0) || this.OccurAfterMinutes < this.OccurBeforeMinutes)
                {
                    mustOccurWhen = true;
                    desc.AppendContent(
                        " between ",
                        new Hilite(WUtil.FormatUtcDateTime(baseTime + TimeSpan.FromMinutes(this.OccurAfterMinutes), DateTimeFormat.Relative)),
                        " and ",
                        new Hilite(WUtil.FormatUtcDateTime(baseTime + TimeSpan.FromMinutes(this.OccurBeforeMinutes), DateTimeFormat.Relative))
                    );
                }
                else if (this.OccurAfterMinutes != 0)
                {
                    mustOccurWhen = true;
                    desc.AppendContent(" after ", new Hilite(WUtil.FormatUtcDateTime(baseTime + TimeSpan.FromMinutes(this.OccurAfterMinutes), DateTimeFormat.Relative)));
                }
                else
                {
                    mustOccurWhen = true;
                    desc.AppendContent(" before ", new Hilite(WUtil.FormatUtcDateTime(baseTime + TimeSpan.FromMinutes(this.OccurBeforeMinutes), DateTimeFormat.Relative)));
                }
            }

            return mustOccurWhen ? desc : new RichDescription("Promotion may occur at any time.");
        }

        /// <summary>
        /// Yields days in ascending DayOfWeek order, Sunday first, so the day lists in messages and
        /// in ToDeploymentWindow follow that order.
        /// </summary>
        private IEnumerable<DayOfWeek> ExpandDaysOfWeek()
        {
            for (int i = 0; i < 7; i++)
            {
                if ((this.DayOfWeekBitMask & (1 << i)) != 0)
                    yield return (DayOfWeek)i;
            }
        }
    }
}
#pragma warning restore CS0618 // Type or member is obsolete
