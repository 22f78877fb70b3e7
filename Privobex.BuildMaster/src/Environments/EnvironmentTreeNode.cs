using Privobex.BuildMaster.Data.Tables;

namespace Privobex.BuildMaster.Environments;

/// <summary>
/// An environment in an <see cref="EnvironmentTree"/>, with its depth (the root's is 0) and its child environments.
/// </summary>
public sealed class EnvironmentTreeNode
{
    internal EnvironmentTreeNode(Environments_Extended environment, int depth)
    {
        this.Environment = environment;
        this.Depth = depth;
    }

    /// <summary>The environment; null at the root.</summary>
    public Environments_Extended Environment { get; }
    public int Depth { get; }
    public List<EnvironmentTreeNode> Children { get; } = new();
}
