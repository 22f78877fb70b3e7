/*
 * Provides the settings form for the command-line listener and copies values between the form and
 * a listener instance. CreateEditorControl must run first, since it builds the inputs that
 * BindToInstance fills from a saved listener and WriteToInstance reads back on submit. Events are
 * shown and posted as descriptions but stored as codes, with BuildMasterEvent.GetBuildMasterEvents
 * as the lookup in both directions. An unchecked "check exit code" box is stored as Ignore.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Events;
using Privobex.BuildMaster.Web.Controls;
using Privobex.Extensibility;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.BuildMaster.Extensibility.PromotionRequirements;

namespace Privobex.BuildMaster.Extensibility.EventListeners.General
{
    [Obsolete]
    internal sealed class CommandLineEventListenerEditor : EventListenerEditor
    {
        private AhTextInput txtExePath;
        private AhTextInput txtArguments;
        private SelectList ddlExitCode;
        private AhCheckboxInput chkUseExitCode;
        private AhCheckboxInput chkFailOnStandardError;
        private AhTextInput txtTimeout;
        private TagTextBox lstEvents;

        public override void BindToInstance(object instance)
        {
            var listener = (CommandLineEventListener)instance;
            this.txtExePath.Value = listener.ExePath;
            this.txtArguments.Value = listener.Arguments;
            this.chkFailOnStandardError.Checked = listener.FailOnStandardError;
            // Ignore is represented by an unchecked box rather than a list choice, so the dropdown
            // is only set for the other values; with Ignore it keeps its default selection.
            this.chkUseExitCode.Checked = listener.SuccessExitCode != CommandLineSuccessExitCode.Ignore;
            this.txtTimeout.Value = listener.Timeout.ToString();
            if (listener.SuccessExitCode != CommandLineSuccessExitCode.Ignore)
                this.ddlExitCode.SelectedValue = listener.SuccessExitCode.ToString();

            // Stored codes are turned into descriptions because the tag box works in descriptions;
            // codes with no matching event are not shown.
            this.lstEvents.SelectedTags.AddRange(
                listener.EventCodes.Join(BuildMasterEvent.GetBuildMasterEvents(), c => c, e => e.EventCode, (c, e) => e.EventDescription)
            );
        }

        public override void WriteToInstance(object instance)
        {
            CommandLineSuccessExitCode exitCode;
            if (this.chkUseExitCode.Checked)
                exitCode = (CommandLineSuccessExitCode)Enum.Parse(typeof(CommandLineSuccessExitCode), this.ddlExitCode.SelectedValue);
            else
                exitCode = CommandLineSuccessExitCode.Ignore;

            // The tag box is read from the raw posted form field named by its ID, a
            // comma-separated list of descriptions, and a missing field becomes an empty string
            // and so an empty array. Example: "A,B" splits into two descriptions, each joined back
            // to its event code, and any description with no match is dropped.
            var eventCodes = (AhHttpContext.Current.Request.Form[this.lstEvents.ID] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries)
                .Join(BuildMasterEvent.GetBuildMasterEvents(), d => d, e => e.EventDescription, (d, b) => b.EventCode)
                .ToArray();

            var action = (CommandLineEventListener)instance;
            action.ExePath = this.txtExePath.Value;
            action.Arguments = this.txtArguments.Value;
            action.SuccessExitCode = exitCode;
            action.FailOnStandardError = this.chkFailOnStandardError.Checked;
            // The timeout input is marked Required with the non-negative-integer validation type,
            // which int.Parse here relies on.
            action.Timeout = int.Parse(this.txtTimeout.Value);
            action.EventCodes = eventCodes;
        }

        protected override ISimpleControl CreateEditorControl()
        {
            // Defaults to 30 seconds for a new listener; BindToInstance overwrites it for an
            // existing one.
            this.txtTimeout = new AhTextInput
            {
                Value = "30",
                Required = true,
                Type = Privobex.Web.ValidationType.NonNegativeInteger
            };

            this.txtExePath = new AhTextInput
            {
                Required = true
            };

            this.txtArguments = new AhTextInput
            {
                Placeholder = "none"
            };

            this.chkUseExitCode = new AhCheckboxInput
            {
                LabelText = "Check exit code"
            };

            // Each item pairs a display label with the enum member name as its value, which
            // WriteToInstance parses back with Enum.Parse; Ignore has no item because the checkbox
            // stands for it.
            this.ddlExitCode = new SelectList(
                new SelectListItem("0", CommandLineSuccessExitCode.Zero.ToString()),
                new SelectListItem("Positive", CommandLineSuccessExitCode.Positive.ToString()),
                new SelectListItem("Nonnegative", CommandLineSuccessExitCode.NonNegative.ToString()),
                new SelectListItem("Nonzero", CommandLineSuccessExitCode.NonZero.ToString()),
                new SelectListItem("Negative", CommandLineSuccessExitCode.Negative.ToString())
            );

            this.chkFailOnStandardError = new AhCheckboxInput
            {
                LabelText = "Fail if anything is written to stderr"
            };

            var events = BuildMasterEvent.GetBuildMasterEvents();

            // The ID is fixed to the field name so that the form key read in WriteToInstance
            // matches what this control posts.
            this.lstEvents = new TagTextBox(events.Select(e => e.EventDescription))
            {
                ID = nameof(this.lstEvents)
            };

            var exitCodeField = new SlimFormField(
                "Successful exit code:",
                this.ddlExitCode
            )
            {
                ID = "ctlRequiredExitCode"
            };

            return new SimplePageControl(
                new SlimFormField("Executable file:", this.txtExePath),
                new SlimFormField("Arguments:", this.txtArguments),
                new SlimFormField("Timeout (seconds):", this.txtTimeout),
                new SlimFormField("Event triggers:", this.lstEvents),
                new SlimFormField(
                    "Failure options:",
                    new Div(
                        new Div(this.chkUseExitCode),
                        new Div(this.chkFailOnStandardError)
                    )
                ),
                exitCodeField
            );
        }
    }
}
