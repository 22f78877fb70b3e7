// Replacement for the maker's Privobex.Installer library: only the members this product calls.
using Privobex.Diagnostics;

namespace Privobex.Installer.Subtasks
{
    /// <summary>Deletes a folder and everything in it; a folder that is not there is left alone.</summary>
    public sealed class DeleteDirectorySubtask : InstallationSubtask
    {
        public string Path { get; set; }

        protected override void Execute()
        {
            this.Log(MessageLevel.Debug, $"Deleting {this.Path}...");
            if (Directory.Exists(this.Path))
                Directory.Delete(this.Path, true);
        }
    }
}
