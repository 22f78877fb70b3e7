// Replacement for the maker's Privobex.Installer library: only the members this product calls.
using System.ServiceProcess;
using Privobex.Diagnostics;

namespace Privobex.Installer.Subtasks
{
    /// <summary>Stops a Windows service and waits until it has stopped; a service that is not installed is skipped.</summary>
    public sealed class StopServiceSubtask : InstallationSubtask
    {
        public string ServiceName { get; set; }

        protected override void Execute()
        {
            this.Log(MessageLevel.Debug, $"Stopping service {this.ServiceName}...");
            using (var service = new ServiceController(this.ServiceName))
            {
                ServiceControllerStatus status;
                try
                {
                    status = service.Status;
                }
                catch (InvalidOperationException)
                {
                    this.Log(MessageLevel.Debug, $"Service {this.ServiceName} is not installed.");
                    return;
                }
                if (status != ServiceControllerStatus.Stopped)
                {
                    service.Stop();
                    service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMinutes(1));
                }
            }
        }
    }
}
