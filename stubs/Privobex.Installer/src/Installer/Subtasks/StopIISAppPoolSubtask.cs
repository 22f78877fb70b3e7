// Replacement for the maker's Privobex.Installer library: only the members this product calls.
using Privobex.Installer.Configuration;

namespace Privobex.Installer.Subtasks
{
    /// <summary>Stops an IIS application pool.</summary>
    public sealed class StopIISAppPoolSubtask : InstallationSubtask
    {
        public string AppPool { get; set; }

        protected override void Execute() => IIS.Current.StopAppPool(this.AppPool);
    }
}
