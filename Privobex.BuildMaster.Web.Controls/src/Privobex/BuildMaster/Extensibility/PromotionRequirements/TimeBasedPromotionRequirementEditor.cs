/*
 * Edits a deprecated promotion requirement that limits promotion by day of month, week of month,
 * days of the week and a time-of-day window. CreateEditorControl must run first, because it
 * creates the five controls that BindToInstance and WriteToInstance dereference with the
 * null-forgiving operator. BindToInstance copies a TimeBasedPromotionRequirement into the
 * controls, and WriteToInstance copies the edited values back. Days of the week are kept as a
 * seven-bit mask, and the value 127 (every day) is shown as an empty tag box.
 */
using System;
using System.Linq;
using Privobex.ExecutionEngine;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Editors;
using SimpleHtml = Privobex.Web.Controls.SimpleHtml;

#nullable enable

namespace Privobex.BuildMaster.Extensibility.PromotionRequirements
{
    [Obsolete("Day/Time-based promotion requirement deprecated in favor of Deployment Windows.")]
    internal sealed class TimeBasedPromotionRequirementEditor : PromotionRequirementEditor
    {
        private AhTextInput? txtDayOfMonth;
        private AhTextInput? txtWeekOfMonth;
        private TimePicker? ctlOccursAfterTime;
        private TimePicker? ctlOccursBeforeTime;
        private TagTextBox? ctlDayOfWeek;

        public override void BindToInstance(object instance)
        {
            var r = (TimeBasedPromotionRequirement)instance;
            // A stored 0 becomes null, so the field stays empty and its "any" placeholder shows.
            txtDayOfMonth!.Value = AH.NullIf(r.DayOfMonth.ToString(), "0");
            txtWeekOfMonth!.Value = AH.NullIf(r.WeekOfMonth.ToString(), "0");

            // 127 sets bits 0 to 6, one for every DayOfWeek value, so it means any day and leaves
            // the tag box empty. For example, mask 34 (2 + 32) has bits 1 and 5 set and selects
            // Monday and Friday.
            if (r.DayOfWeekBitMask != 127)
            {
                for(int i = 0; i < 7; i++)
                {
                    if ((r.DayOfWeekBitMask & (1 << i)) != 0)
                        ctlDayOfWeek!.SelectedTags.Add(((DayOfWeek)i).ToString());
                }
            }

            ctlOccursAfterTime!.TimeFromMidnight = TimeSpan.FromMinutes(r.OccurAfterMinutes);
            ctlOccursBeforeTime!.TimeFromMidnight = TimeSpan.FromMinutes(r.OccurBeforeMinutes);
        }

        public override void WriteToInstance(object instance)
        {
            string[] weekDays;
            // If the control has no selected tags, the raw posted field is read instead. It is
            // found by the name given to the tag box in CreateEditorControl and is split on
            // commas.
            if(ctlDayOfWeek!.SelectedTags?.Count > 0)
            {
                weekDays = ctlDayOfWeek.SelectedTags.Select(t => t).ToArray();
            }
            else
            {
                var formValue = AhHttpContext.Current.Request.Form["ctlDayOfWeek"];
                weekDays = string.IsNullOrWhiteSpace(formValue) ? [] : formValue.Split(',');
            }

            var r = (TimeBasedPromotionRequirement)instance;
            r.DayOfMonth = AH.ParseInt(txtDayOfMonth!.Value) ?? 0;
            r.WeekOfMonth = AH.ParseInt(txtWeekOfMonth!.Value) ?? 0;
            // Each name is parsed to a DayOfWeek and turned into its bit, so "Monday,Friday"
            // becomes 2 | 32 = 34. An empty list falls back to 127, every day. A name that is not
            // a DayOfWeek makes Enum.Parse throw.
            r.DayOfWeekBitMask = weekDays
                .Select(t => 1 << (int)(DayOfWeek)Enum.Parse(typeof(DayOfWeek), t))
                .DefaultIfEmpty(127)
                .Aggregate((a, b) => a | b);
            // The cast to int drops any fractional minutes.
            r.OccurAfterMinutes = (int)ctlOccursAfterTime!.TimeFromMidnight!.Value.TotalMinutes;
            r.OccurBeforeMinutes = (int)ctlOccursBeforeTime!.TimeFromMidnight!.Value.TotalMinutes;
        }

        protected override ISimpleControl CreateEditorControl()
        {
            // The pattern accepts an empty value, or 0 to 29 with an optional leading digit (so
            // "07" is allowed), or 30 and 31.
            this.txtDayOfMonth = new AhTextInput
            {
                Type = ValidationType.Int,
                Pattern = "^((3[0-1])|([0-2]?[0-9]))?$",
                Placeholder = "any"
            };
            // Only an empty value or a single digit from 1 to 6 is accepted.
            this.txtWeekOfMonth = new AhTextInput
            {
                Type = ValidationType.Int,
                Pattern = "^[1-6]?$",
                Placeholder = "any"
            };
            this.ctlOccursAfterTime = new TimePicker { TimeFromMidnight = TimeSpan.Zero };
            this.ctlOccursBeforeTime = new TimePicker { TimeFromMidnight = TimeSpan.Zero };
            // The fixed ID and name attribute let WriteToInstance read the posted form field
            // "ctlDayOfWeek" directly.
            this.ctlDayOfWeek = new TagTextBox(Enum.GetNames(typeof(DayOfWeek))) { Placeholder = "any", ID = "ctlDayOfWeek", Attributes = { { "name", "ctlDayOfWeek" } } };

            return new SimplePageControl(
                InfoBox.Warning(
                    new SimpleHtml.P("For deployments that must occur within a certain time window, Deployment Windows should be used in favor of the legacy day/time-based promotion requirement. Multiple deployment windows can be specified for a single pipeline stage in addition to an optional time zone for global deployments. Additionally, more context is shown for deployment windows when deployment is forbidden.")
                ),
                new SlimFormField("Day of month:", this.txtDayOfMonth),
                new SlimFormField("Week of month:", this.txtWeekOfMonth),
                new SlimFormField("Days of week:", this.ctlDayOfWeek),
                new SlimFormField("After:", this.ctlOccursAfterTime),
                new SlimFormField("Before:", this.ctlOccursBeforeTime)
            );
        }
    }
}
