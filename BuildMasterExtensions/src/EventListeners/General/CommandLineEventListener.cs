/*
 * Runs a configured executable on the local server when one of the subscribed events fires,
 * logging its output and judging its exit code. GetEventTypes hands the stored event codes to the
 * host, and GetCustomDescription turns them into readable text. EventOccurredAsync does the work:
 * it checks the path, starts the process with the executable's folder as working directory, and
 * waits with an optional time limit. It then logs the exit code at Debug or Error level according
 * to SuccessExitCode. The persisted properties are filled in by the matching editor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privobex.Agents;
using Privobex.BuildMaster.Events;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.Agents;
using Privobex.IO;
using Privobex.Serialization;
using Privobex.BuildMaster.Extensibility.PromotionRequirements;

namespace Privobex.BuildMaster.Extensibility.EventListeners.General
{
    [Obsolete]
    [DisplayName("Execute Command Line")]
    [Description("Execute an arbitrary command-line action on the BuildMaster server when an event occurs.")]
    [Privobex.Web.CustomEditor(typeof(CommandLineEventListenerEditor))]
    public sealed class CommandLineEventListener : EventListenerBase
    {
        /// <summary>
        /// Event codes this listener subscribes to; may be null, which GetEventTypes and
        /// GetCustomDescription both treat as no events.
        /// </summary>
        [Persistent]
        public string[] EventCodes { get; set; }
        [Persistent]
        public string ExePath { get; set; }
        [Persistent]
        public string Arguments { get; set; }
        [Persistent]
        public CommandLineSuccessExitCode SuccessExitCode { get; set; }
        [Persistent]
        public bool FailOnStandardError { get; set; }
        /// <summary>
        /// Time limit in seconds; zero or a negative value means the process is awaited with no
        /// limit.
        /// </summary>
        [Persistent]
        public int Timeout { get; set; }

        public override RichDescription GetCustomDescription()
        {
            var desc = new RichDescription("Run ", new DirectoryHilite(this.ExePath));
            if (!string.IsNullOrWhiteSpace(this.Arguments))
                desc.AppendContent(" ", new Hilite(this.Arguments));

            if (this.EventCodes != null && this.EventCodes.Length > 0)
            {
                // The join maps each stored code to its event description and drops any code with
                // no matching event, so an unknown code simply vanishes from the text; order
                // follows EventCodes.
                var events = this.GetEventTypes()
                    .Join(BuildMasterEvent.GetBuildMasterEvents(), c => c, e => e.EventCode, (c, e) => e.EventDescription)
                    .ToList();

                // With exactly one matched event the text reads "when the X event occurs";
                // otherwise it lists them, which includes the case where no stored code matched
                // and the list is empty.
                if (events.Count == 1)
                    desc.AppendContent(" when the ", new Hilite(events[0]), " event occurs");
                else
                    desc.AppendContent(" when one of these events occurs: ", new ListHilite(events));
            }
            
            return desc;
        }
        public override IEnumerable<string> GetEventTypes() => this.EventCodes?.AsEnumerable() ?? Enumerable.Empty<string>();
        public override async Task EventOccurredAsync(BuildMasterEvent eventDetails)
        {
            ArgumentNullException.ThrowIfNull(eventDetails, nameof(eventDetails));

            // A missing or nonexistent path is only logged as an error; the method returns without
            // throwing and without starting anything.
            if (string.IsNullOrEmpty(this.ExePath))
            {
                this.LogError("EXE path is not specified; nothing to do.");
            }
            else if (!FileEx.Exists(this.ExePath))
            {
                this.LogError("Could not find " + this.ExePath);
            }
            else
            {
                var si = new RemoteProcessStartInfo
                {
                    FileName = this.ExePath,
                    Arguments = this.Arguments,
                    WorkingDirectory = PathEx.GetDirectoryName(this.ExePath)
                };

                using (var process = new LocalProcess(si))
                {
                    // Standard output goes to Debug, while standard error is logged as Error when
                    // FailOnStandardError is set and as Warning otherwise, one entry per data
                    // event.
                    process.OutputDataReceived += (s, e) => this.LogDebug(e.Data);
                    process.ErrorDataReceived += (s, e) => this.Log(this.FailOnStandardError ? MessageLevel.Error : MessageLevel.Warning, e.Data);
                    process.Start();
                    
                    // Example: Timeout = 30 makes the token cancel after 30 seconds, and the
                    // cancellation surfaces from WaitAsync as OperationCanceledException.
                    if (this.Timeout > 0)
                    {
                        using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(this.Timeout)))
                        {
                            try
                            {
                                await process.WaitAsync(cts.Token);
                            }
                            catch (OperationCanceledException)
                            {
                                this.LogError("Process has timed out.");
                                // On timeout the process is terminated and the method returns
                                // before the exit code check, so a timed-out run is reported only
                                // by this error line.
                                process.Terminate();
                                return;
                            }
                        }
                    }
                    else
                    {
                        await process.WaitAsync(default);
                    }

                    // Starts false, so an enum value matched by no case counts as failure.
                    // Example: ExitCode -1 under NonNegative gives false and is logged as Error,
                    // while under NonZero it gives true and is logged as Debug.
                    bool exitCodeOk = false;
                    switch (this.SuccessExitCode)
                    {
                        case CommandLineSuccessExitCode.Zero:
                            exitCodeOk = process.ExitCode == 0;
                            break;
                        case CommandLineSuccessExitCode.Positive:
                            exitCodeOk = process.ExitCode > 0;
                            break;
                        case CommandLineSuccessExitCode.Negative:
                            exitCodeOk = process.ExitCode < 0;
                            break;
                        case CommandLineSuccessExitCode.NonZero:
                            exitCodeOk = process.ExitCode != 0;
                            break;
                        case CommandLineSuccessExitCode.NonNegative:
                            exitCodeOk = process.ExitCode >= 0;
                            break;
                        case CommandLineSuccessExitCode.Ignore:
                            exitCodeOk = true;
                            break;
                    }

                    // Success and failure differ only in log level; a bad exit code throws
                    // nothing.
                    this.Log(exitCodeOk ? MessageLevel.Debug : MessageLevel.Error, "Process exited with code " + process.ExitCode);
                }
            }
        }
    }
}
