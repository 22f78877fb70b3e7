// Replacement for the maker's Privobex.Installer library: only the members this product calls.
using System.Diagnostics;
using Privobex.Diagnostics;

namespace Privobex.Installer.Subtasks
{
    /// <summary>Runs a program and waits for it; its output is logged, and an exit code other than 0 fails the step.</summary>
    public class RunProcessSubtask : InstallationSubtask
    {
        public string FileName { get; set; }
        public string Arguments { get; set; }
        public string WorkingDirectory { get; set; }
        /// <summary>False keeps the arguments (passwords) out of the log.</summary>
        public bool LogArguments { get; set; } = true;

        protected override void Execute()
        {
            this.Log(MessageLevel.Debug, $"Running {this.FileName} {(this.LogArguments ? this.Arguments : "(arguments hidden)")}");
            var startInfo = new ProcessStartInfo(this.FileName, this.Arguments ?? string.Empty)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = this.WorkingDirectory ?? string.Empty
            };
            using (var process = new Process { StartInfo = startInfo })
            {
                process.OutputDataReceived += (s, e) => { if (e.Data != null) this.Log(MessageLevel.Debug, e.Data); };
                process.ErrorDataReceived += (s, e) => { if (e.Data != null) this.Log(MessageLevel.Warning, e.Data); };
                process.Start();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new InvalidOperationException($"{Path.GetFileName(this.FileName)} exited with code {process.ExitCode}.");
            }
        }
    }
}
