// Replacement for the maker's Privobex.Installer library: only the members this product calls.
using Privobex.Diagnostics;

namespace Privobex.Installer.Subtasks
{
    /// <summary>
    /// Installs a Windows service (through sc.exe) that runs the program with its arguments, started automatically,
    /// as the account given (LocalSystem when none is).
    /// </summary>
    public sealed class InstallServiceSubtask : InstallationSubtask
    {
        public string ServiceName { get; set; }
        public string DisplayName { get; set; }
        public string FileName { get; set; }
        public string Arguments { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }

        protected override void Execute()
        {
            this.Log(MessageLevel.Debug, $"Installing service {this.ServiceName}...");
            var args = $"create \"{this.ServiceName}\" binPath= \"\\\"{this.FileName}\\\" {this.Arguments}\" start= auto DisplayName= \"{this.DisplayName ?? this.ServiceName}\"";
            if (!string.IsNullOrEmpty(this.UserName))
                args += $" obj= \"{this.UserName}\" password= \"{this.Password}\"";
            using (var sc = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("sc.exe", args) { UseShellExecute = false }))
            {
                sc.WaitForExit();
                if (sc.ExitCode != 0)
                    throw new InvalidOperationException($"sc.exe create {this.ServiceName} exited with code {sc.ExitCode}.");
            }
        }
    }
}
