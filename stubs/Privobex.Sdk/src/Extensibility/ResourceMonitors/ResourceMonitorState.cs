// Replacement for the maker's SDK library: only the members this product calls.
using Privobex.Documentation;

namespace Privobex.Extensibility.ResourceMonitors;

/// <summary>What a monitor last saw of one item (a branch's head commit, a CI project's latest build).</summary>
public abstract class ResourceMonitorState : IEquatable<ResourceMonitorState>
{
    protected ResourceMonitorState()
    {
    }

    public abstract bool Equals(ResourceMonitorState other);
    public sealed override bool Equals(object obj) => obj is ResourceMonitorState other && this.Equals(other);
    public abstract override int GetHashCode();
    public virtual RichDescription GetDescription() => new RichDescription(this.ToString());
}
