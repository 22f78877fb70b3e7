// Replacement for the maker's Privobex.Installer library: only the members this product calls.
namespace Privobex.Installer.Subtasks
{
    /// <summary>The shortcuts of a <see cref="CreateStartMenuItemsSubtask"/>: name, URL and icon file.</summary>
    public sealed class StartMenuItems : List<(string Name, string Url, string IconPath)>
    {
        public void Add(string name, string url, string iconPath = null) => this.Add((name, url, iconPath));
    }
}
