using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Data;

namespace Privobex.BuildMaster.Environments;

/// <summary>
/// The environments arranged by their parents, under a root that stands for no environment.
/// </summary>
public sealed class EnvironmentTree
{
    private readonly Dictionary<int, EnvironmentTreeNode> nodes = new();

    private EnvironmentTree(IEnumerable<Environments_Extended> environments)
    {
        this.Root = new EnvironmentTreeNode(null, 0);
        var list = environments.ToList();
        var ids = new HashSet<int>(list.Select(e => e.Environment_Id));
        // Parents first: an environment whose parent is missing (or left out) hangs under the root.
        void add(EnvironmentTreeNode parent)
        {
            foreach (var env in list.Where(e => (e.Parent_Environment_Id is int p && ids.Contains(p) ? p : (int?)null) == parent.Environment?.Environment_Id))
            {
                var node = new EnvironmentTreeNode(env, parent.Depth + 1);
                this.nodes[env.Environment_Id] = node;
                parent.Children.Add(node);
                add(node);
            }
        }
        add(this.Root);
    }

    public EnvironmentTreeNode Root { get; }

    /// <summary>The tree of all environments; inactive ones only when <paramref name="includeInactive"/> is set.</summary>
    public static EnvironmentTree Create(bool includeInactive = false)
        => new(DB.Environments_GetEnvironments().Where(e => includeInactive || e.Active_Indicator != YNIndicator.No));

    /// <summary>The environment's node; null for a null environment or one not in the tree.</summary>
    public EnvironmentTreeNode TryGetNode(Environments_Extended environment)
        => environment != null && this.nodes.TryGetValue(environment.Environment_Id, out var node) ? node : null;
}
