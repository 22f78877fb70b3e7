using System;

namespace Privobex.BuildMaster.Extensibility.RepositoryMonitors
{
    /// <summary>
    /// Resolves the editor for a repository monitor type through the shared extension editor lookup.
    /// </summary>
    public class RepositoryMonitorEditor : Privobex.Web.Editors.ExtensionEditor
    {
        public static Privobex.Web.Editors.ExtensionEditor GetEditor(Type type)
        {
            return GetEditorInternal<RepositoryMonitorEditor>(type);
        }
    }
}
