// Replacement for the maker's Privobex.Installer library: only the members this product calls.
using Privobex.Diagnostics;

namespace Privobex.Installer.Subtasks
{
    /// <summary>Writes URL shortcuts (.url files) in a folder of the common start menu.</summary>
    public sealed class CreateStartMenuItemsSubtask : InstallationSubtask
    {
        public string RootPath { get; set; }
        public StartMenuItems Items { get; } = new StartMenuItems();

        protected override void Execute()
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu), this.RootPath);
            Directory.CreateDirectory(folder);
            foreach (var item in this.Items)
            {
                this.Log(MessageLevel.Debug, $"Creating start menu item {item.Name}...");
                var lines = new List<string> { "[InternetShortcut]", "URL=" + item.Url };
                if (item.IconPath != null)
                    lines.AddRange(new[] { "IconFile=" + item.IconPath, "IconIndex=0" });
                File.WriteAllLines(Path.Combine(folder, item.Name + ".url"), lines);
            }
        }
    }
}
