// Replacement for the maker's SDK library: only the members this product calls.
using Privobex.Extensibility.SecureResources;

namespace Privobex.Extensibility.ResourceMonitors;

/// <summary>A monitor of a resource type whose item states are of one type.</summary>
public abstract class ResourceMonitor<TState, TResource> : ResourceMonitor
    where TState : ResourceMonitorState
    where TResource : SecureResource
{
    public sealed override Type StateType => typeof(TState);
    public sealed override Type ResourceType => typeof(TResource);
}
