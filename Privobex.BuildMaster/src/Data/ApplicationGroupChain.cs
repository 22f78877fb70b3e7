using Privobex.BuildMaster.Data.Tables;

namespace Privobex.BuildMaster.Data;

/// <summary>Application groups by id, with their parent links walked to tell which groups lie within which.</summary>
public sealed class ApplicationGroupChain
{
    private readonly SortedList<int, ApplicationGroups> groups;

    public ApplicationGroupChain(IEnumerable<ApplicationGroups> groups)
    {
        this.groups = new SortedList<int, ApplicationGroups>();
        foreach (var g in groups ?? [])
            this.groups[g.ApplicationGroup_Id] = g;
    }
    public ApplicationGroupChain(IDictionary<int, ApplicationGroups> groups)
        : this(groups?.Values)
    {
    }

    /// <summary>
    /// True when <paramref name="groupId"/> is <paramref name="ancestorGroupId"/> or lies below it
    /// through parent links (a cycle or an unknown group ends the walk).
    /// </summary>
    public bool IsDescendantOfGroup(int ancestorGroupId, int groupId)
    {
        int? current = groupId;
        for (int i = 0; current != null && i <= this.groups.Count; i++)
        {
            if (current == ancestorGroupId)
                return true;
            current = this.groups.TryGetValue(current.Value, out var g) ? g.Parent_ApplicationGroup_Id : null;
        }
        return false;
    }
}
