// Replacement for the maker's Privobex.Installer library: only the members this product calls.
using Privobex.Diagnostics;

namespace Privobex.Installer.Subtasks
{
    /// <summary>Stops and removes a Windows service (through sc.exe); a service that is not installed is skipped.</summary>
    public sealed class DeleteServiceSubtask : InstallationSubtask
    {
        private const int ServiceDoesNotExist = 1060;

        public string ServiceName { get; set; }

        protected override void Execute()
        {
            new StopServiceSubtask { ServiceName = this.ServiceName, Task = this.Task }.Run();
            this.Log(MessageLevel.Debug, $"Deleting service {this.ServiceName}...");
            using (var sc = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("sc.exe", $"delete \"{this.ServiceName}\"") { UseShellExecute = false }))
            {
                sc.WaitForExit();
                if (sc.ExitCode != 0 && sc.ExitCode != ServiceDoesNotExist)
                    throw new InvalidOperationException($"sc.exe delete {this.ServiceName} exited with code {sc.ExitCode}.");
            }
        }
    }
}
