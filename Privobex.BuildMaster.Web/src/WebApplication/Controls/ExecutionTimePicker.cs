/*
 * Offers a choice between deploying now, deploying at a chosen date and time, and (optionally) not
 * deploying, and turns that choice into a start time. The constructor builds the mode dropdown, a
 * hidden date/time container, and a document-ready script. The script shows the container only
 * while "later" is selected. The properties all read the dropdown's selected value, so they
 * reflect the posted choice.
 */
using System;
using System.IO;
using Privobex.Web.Controls;
using Privobex.BuildMaster.Web.Controls;
using TimePicker = Privobex.Web.Controls.TimePicker;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    internal sealed class ExecutionTimePicker  : SimpleVirtualCompositeControl
    {
        private SelectList ddlMode;
        /// <summary>
        /// Date and time parts are combined only in SelectedExecutionStartTime.
        /// </summary>
        private DatePicker txtDatePicker = new DatePicker() { CssClass = "date" };
        private TimePicker txtTimePicker = new TimePicker() { CssClass = "time" };

        public ExecutionTimePicker(bool showDoNotExecute)
        {
            // The "now" item is given true as its third argument. IsIdRequired ensures the change
            // script below can find the dropdown by ID.
            this.ddlMode = new SelectList(
                new SelectListItem("Deploy immediately", "now", true),
                new SelectListItem("Deploy at a specific time...", "later")
            )
            {
                IsIdRequired = true
            };

            // The "never" value appears only when the caller asks for it. Without it, DoNotExecute
            // can never be true.
            if (showDoNotExecute)
            {
                ddlMode.Items.Add(new SelectListItem("Do not deploy (advance to next stage only)", "never"));
            }

            // The container starts hidden and needs an ID so the script can show or hide it.
            var ctlTimeContainer = new Div(this.txtDatePicker, " at ", this.txtTimePicker) { IsIdRequired = true, Style = "display: none;", Class = "date-time-picker" };

            // The script only reacts to change events, so the container stays hidden on load until
            // the user changes the dropdown.
            base.Controls.Add(
                this.ddlMode,
                ctlTimeContainer,
                new RenderJQueryDocReadyDelegator((TextWriter w) => { w.Write("$('#" + ddlMode.ID + "').change(function() { var c = $('#" + ctlTimeContainer.ID + "'); if($(this).val() == 'later') c.show(); else c.hide(); });"); })
            );
        }
        public bool ExecuteImmediately
        {
            // True only for "now", so "later" and "never" both read false.
            get { return ddlMode.SelectedValue == "now"; }
        }
        /// <summary>
        /// True for "never": the build advances to the stage without a deployment.
        /// </summary>
        public bool DoNotExecute => ddlMode.SelectedValue == "never";
        /// <summary>
        /// "now" gives the current UTC time; "later" without a date or time, and "never", give null.
        /// </summary>
        public DateTime? SelectedExecutionStartTime
        {
            get
            {
                switch (ddlMode.SelectedValue)
                {
                    case "now":
                        return DateTime.UtcNow;
                    case "later":
                        // Both the date and the time of day must be set, or no start time is
                        // produced.
                        var date = txtDatePicker.Value;
                        if (date == null || txtTimePicker.TimeFromMidnight == null)
                            return null;

                        // The time of day is added to the date and the sum is converted with
                        // ToUniversalTime. A value whose Kind is Local or Unspecified is therefore
                        // taken as server local time: 14:30 local on a UTC+2 server becomes 12:30
                        // UTC.
                        return (date.Value + txtTimePicker.TimeFromMidnight).Value.ToUniversalTime();

                }

                // Reached for "never" and any other value.
                return null;
            }
        }
    }
}
