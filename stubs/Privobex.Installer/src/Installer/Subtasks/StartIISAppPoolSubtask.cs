// Replacement for the maker's Privobex.Installer library: only the members this product calls.
using Privobex.Installer.Configuration;

namespace Privobex.Installer.Subtasks
{
    /// <summary>Starts an IIS application pool.</summary>
    public sealed class StartIISAppPoolSubtask : InstallationSubtask
    {
        public string AppPool { get; set; }

        protected override void Execute() => IIS.Current.StartAppPool(this.AppPool);
    }
}
