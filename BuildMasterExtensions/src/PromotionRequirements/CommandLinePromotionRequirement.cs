/*
 * Runs an executable on the server as a promotion gate and turns its outcome into a requirement
 * state. GetStatusAsync starts the process, collects non-blank standard error lines when asked,
 * waits up to Timeout seconds, and then judges the exit code against the chosen SuccessExitCode
 * rule. Any collected error output blocks the promotion before the exit code is looked at. The
 * internal editor supplies the custom form: CreateEditorControl builds the controls,
 * BindToInstance fills them from a saved requirement, and WriteToInstance copies them back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Privobex.Agents;
using Privobex.BuildMaster.Web;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.PromotionRequirements;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Editors;

namespace Privobex.BuildMaster.Extensibility.PromotionRequirements
{
    [DisplayName("Custom Tool")]
    [Description("Executes a custom tool via the command-line on the BuildMaster server and checks the exit code.")]
    [CustomEditor(typeof(CommandLinePromotionRequirementEditor))]
    public sealed class CommandLinePromotionRequirement : PromotionRequirement
    {
        [Persistent]
        public string ExePath { get; set; }
        [Persistent]
        public string Arguments { get; set; }
        /// <summary>
        /// In seconds; it is multiplied by 1000 to give the cancellation delay in milliseconds, so
        /// the default of 30 gives 30000 ms.
        /// </summary>
        [Persistent]
        public int Timeout { get; set; } = 30;
        [Persistent]
        public CommandLineSuccessExitCode SuccessExitCode { get; set; }
        [Persistent]
        public bool FailOnStandardError { get; set; }

        public override async Task<PromotionRequirementStatus> GetStatusAsync(PromotionContext context)
        {
            var startInfo = new RemoteProcessStartInfo
            {
                FileName = this.ExePath,
                Arguments = this.Arguments
            };

            using (var process = new LocalProcess(startInfo))
            {
                var errorData = new List<string>();
                if (this.FailOnStandardError)
                {
                    process.ErrorDataReceived += (s, e) =>
                    {
                        // Blank and whitespace-only lines are dropped, so a tool that writes only
                        // empty lines to standard error still goes on to the exit code check.
                        if (!string.IsNullOrWhiteSpace(e.Data))
                            errorData.Add(e.Data);
                    };
                }

                process.Start();

                // The token source cancels itself after Timeout seconds, and cancellation of the
                // wait is the only case treated as a timeout.
                using (var timeoutTokenSource = new CancellationTokenSource(this.Timeout * 1000))
                {
                    try
                    {
                        await process.WaitAsync(timeoutTokenSource.Token);
                    }
                    catch (OperationCanceledException)
                    {
                        // Errors from terminating the process are swallowed, so the
                        // TimeoutException below is the error reported instead of a failure to
                        // kill the process.
                        try
                        {
                            process.Terminate();
                        }
                        catch
                        {
                        }

                        // A timeout surfaces as an exception from GetStatusAsync, not as a Waiting
                        // status.
                        throw new TimeoutException(this.ExePath + " has timed out.");
                    }
                }

                // This runs before the exit code check. With FailOnStandardError set, a tool that
                // writes errors but exits with 0 still gives Waiting, and the collected lines are
                // shown joined by newlines.
                if (errorData.Count > 0)
                    return new PromotionRequirementStatus(PromotionRequirementState.Waiting, new RichDescription(new Hilite(this.ExePath), ": ", string.Join(Environment.NewLine, errorData)));

                // Starts as true because Ignore has no case in the switch, so with Ignore any exit
                // code passes.
                bool success = true;
                switch (this.SuccessExitCode)
                {
                    case CommandLineSuccessExitCode.Zero:
                        success = process.ExitCode == 0;
                        break;
                    case CommandLineSuccessExitCode.Positive:
                        success = process.ExitCode > 0;
                        break;
                    case CommandLineSuccessExitCode.Negative:
                        success = process.ExitCode < 0;
                        break;
                    case CommandLineSuccessExitCode.NonZero:
                        success = process.ExitCode != 0;
                        break;
                    case CommandLineSuccessExitCode.NonNegative:
                        // NonNegative admits zero, unlike Positive: an exit code of 0 passes here
                        // but fails under Positive.
                        success = process.ExitCode >= 0;
                        break;
                }

                return new PromotionRequirementStatus(success ? PromotionRequirementState.Passing : PromotionRequirementState.Waiting, new RichDescription(new Hilite(this.ExePath), " returned exit code ", new Hilite(process.ExitCode.ToString()), "."));
            }
        }
        public override RichDescription GetDescription()
        {
            var desc = new RichDescription(new Hilite(this.ExePath));
            if (!string.IsNullOrWhiteSpace(this.Arguments))
                desc.AppendContent(" ", new Hilite(this.Arguments));

            // The rule name is lowercased, so a Zero rule reads "must return zero"; Ignore adds
            // nothing to the description.
            if (this.SuccessExitCode != CommandLineSuccessExitCode.Ignore)
                desc.AppendContent(" must return ", new Hilite(this.SuccessExitCode.ToString().ToLowerInvariant()));

            return desc;
        }
    }

    /// <summary>
    /// The controls are created in CreateEditorControl, so that method must run before
    /// BindToInstance or WriteToInstance uses the fields.
    /// </summary>
    internal sealed class CommandLinePromotionRequirementEditor : PromotionRequirementEditor
    {
        private AhTextInput txtExePath;
        private AhTextInput txtArguments;
        private SelectList ddlExitCode;
        private AhCheckboxInput chkFailOnStandardError;
        private AhTextInput txtTimeout;

        public override void BindToInstance(object instance)
        {
            var req = (CommandLinePromotionRequirement)instance;
            txtExePath.Value = req.ExePath ?? string.Empty;
            txtArguments.Value = req.Arguments ?? string.Empty;
            chkFailOnStandardError.Checked = req.FailOnStandardError;
            ddlExitCode.SelectedValue = req.SuccessExitCode.ToString();
            txtTimeout.Value = req.Timeout.ToString();
        }
        public override void WriteToInstance(object instance)
        {
            var req = (CommandLinePromotionRequirement)instance;
            req.ExePath = txtExePath.Value;
            req.Arguments = txtArguments.Value;
            // The list values are the enum member names produced by ToString, which is why
            // Enum.Parse can turn the selection back into the enum.
            req.SuccessExitCode = (CommandLineSuccessExitCode)Enum.Parse(typeof(CommandLineSuccessExitCode), ddlExitCode.SelectedValue);
            req.FailOnStandardError = chkFailOnStandardError.Checked;
            // int.Parse depends on the Integer validation set on the timeout box; text that is not
            // an integer would throw here.
            req.Timeout = int.Parse(txtTimeout.Value);
        }

        protected override ISimpleControl CreateEditorControl()
        {
            // Starts at "30" to match the requirement's default Timeout; BindToInstance overwrites
            // it for a saved requirement.
            this.txtTimeout = new AhTextInput { Value = "30", Required = true, Type = ValidationType.Integer };
            this.txtExePath = new AhTextInput { Required = true };
            this.txtArguments = new AhTextInput { Placeholder = "none" };
            this.ddlExitCode = new SelectList(new SelectListItem("ignored", CommandLineSuccessExitCode.Ignore.ToString()), new SelectListItem("met when zero", CommandLineSuccessExitCode.Zero.ToString()), new SelectListItem("met when positive", CommandLineSuccessExitCode.Positive.ToString()), new SelectListItem("met when nonnegative", CommandLineSuccessExitCode.NonNegative.ToString()), new SelectListItem("met when nonzero", CommandLineSuccessExitCode.NonZero.ToString()), new SelectListItem("met when negative", CommandLineSuccessExitCode.Negative.ToString()));
            this.chkFailOnStandardError = new AhCheckboxInput { LabelText = "Not met if anything is written to standard error" };

            return new SimplePageControl(
                new SlimFormField("Executable file:", this.txtExePath),
                new SlimFormField("Arguments:", this.txtArguments),
                new SlimFormField("Timeout (seconds):", this.txtTimeout),
                new SlimFormField("Exit code:", this.ddlExitCode),
                new SlimFormField("Options:", this.chkFailOnStandardError)
            );
        }
    }
}
