// Replacement for the maker's Privobex.Installer library: only the members this product calls.
using Privobex.Diagnostics;

namespace Privobex.Installer.Subtasks
{
    /// <summary>Copies a folder of the installer's payload (relative to the current directory) and its subfolders.</summary>
    public sealed class CopyFilesSubtask : InstallationSubtask
    {
        public string SourceDirectory { get; set; }
        public string TargetDirectory { get; set; }
        /// <summary>Only files that already exist in the target are replaced; no new file is added.</summary>
        public bool UpgradeOnly { get; set; }

        protected override void Execute()
        {
            var source = Path.GetFullPath(this.SourceDirectory);
            this.Log(MessageLevel.Debug, $"Copying {source} to {this.TargetDirectory}{(this.UpgradeOnly ? " (existing files only)" : "")}...");
            foreach (var file in Directory.EnumerateFiles(source, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(this.TargetDirectory, file.Substring(source.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
                if (this.UpgradeOnly && !File.Exists(target))
                    continue;
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
        }
    }
}
