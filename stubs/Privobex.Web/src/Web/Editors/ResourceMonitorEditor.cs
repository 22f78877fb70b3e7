// Replacement for the maker's Privobex.Web library: only the members this product calls.

namespace Privobex.Web.Editors;

/// <summary>
/// The editor of a resource monitor's settings, made for a monitor type and the type of resource it watches
/// (the monitor's own [CustomEditor], else one field per setting).
/// </summary>
public class ResourceMonitorEditor : ExtensionEditor
{
    /// <summary>The type of monitor edited.</summary>
    protected Type MonitorType { get; private set; }

    /// <summary>The type of resource the monitor watches.</summary>
    protected Type ResourceType { get; private set; }

    /// <summary>The editor for a monitor type watching a resource type.</summary>
    public static ResourceMonitorEditor GetEditor(Type monitorType, Type resourceType)
    {
        var editor = (ResourceMonitorEditor)GetEditorInternal<ResourceMonitorEditor>(monitorType);
        editor.Initialize(monitorType, resourceType);
        return editor;
    }

    protected virtual void Initialize(Type monitorType, Type resourceType)
    {
        this.MonitorType = monitorType ?? throw new ArgumentNullException(nameof(monitorType));
        this.ResourceType = resourceType;
    }
}
