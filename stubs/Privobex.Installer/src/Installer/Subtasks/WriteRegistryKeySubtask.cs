// Replacement for the maker's Privobex.Installer library: only the members this product calls.
using Microsoft.Win32;
using Privobex.Diagnostics;

namespace Privobex.Installer.Subtasks
{
    /// <summary>Creates a registry key (64-bit view) and writes its values.</summary>
    public sealed class WriteRegistryKeySubtask : InstallationSubtask
    {
        public RegistryHive RegistryHive { get; set; }
        public string Subkey { get; set; }
        public Dictionary<string, object> Values { get; } = new Dictionary<string, object>();

        protected override void Execute()
        {
            this.Log(MessageLevel.Debug, $"Writing registry key {this.RegistryHive}\\{this.Subkey}...");
            using (var hive = RegistryKey.OpenBaseKey(this.RegistryHive, RegistryView.Registry64))
            using (var key = hive.CreateSubKey(this.Subkey))
            {
                foreach (var value in this.Values)
                    key.SetValue(value.Key, value.Value);
            }
        }
    }
}
