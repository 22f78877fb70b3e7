// Replacement for the maker's Privobex.Installer library: only the members this product calls.
using System.ServiceProcess;
using Privobex.Diagnostics;

namespace Privobex.Installer.Subtasks
{
    /// <summary>Starts a Windows service and waits until it runs.</summary>
    public sealed class StartServiceSubtask : InstallationSubtask
    {
        public string ServiceName { get; set; }

        protected override void Execute()
        {
            this.Log(MessageLevel.Debug, $"Starting service {this.ServiceName}...");
            using (var service = new ServiceController(this.ServiceName))
            {
                if (service.Status != ServiceControllerStatus.Running)
                    service.Start();
                service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMinutes(1));
            }
        }
    }
}
