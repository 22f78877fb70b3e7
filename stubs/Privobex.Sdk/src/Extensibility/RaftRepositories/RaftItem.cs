// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.Extensibility.RaftRepositories;

/// <summary>An item of a raft as the older raft API describes it (its content is opened through the raft).</summary>
public sealed class RaftItem
{
    public RaftItem(RaftItemType itemType, string itemName, DateTimeOffset lastWriteTime, string modifiedByUser, long? itemSize, string itemVersion)
    {
        this.ItemType = itemType;
        this.ItemName = itemName ?? throw new ArgumentNullException(nameof(itemName));
        this.LastWriteTime = lastWriteTime;
        this.ModifiedByUser = modifiedByUser;
        this.ItemSize = itemSize;
        this.ItemVersion = itemVersion;
    }

    public RaftItemType ItemType { get; }
    public string ItemName { get; }
    public DateTimeOffset LastWriteTime { get; }
    public string ModifiedByUser { get; }
    public long? ItemSize { get; }
    public string ItemVersion { get; }
}
