/*
 * Least-recently-used cache of pack items keyed by pack offset, pairing a dictionary for lookup
 * with a linked list ordered from most to least recently used. Each container keeps its own list
 * node, so a hit moves it to the front without searching the list.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace LilGit.Pack;

internal sealed class ItemOffsetCache
{
    // Cache configuration
    private const int MaxSize = 16384;

    public uint CacheHits { get; private set; }

    public uint TotalCalls { get; private set; }

    // Cache storage
    private readonly Dictionary<long, ValueContainer> cache =
        new(MaxSize);

    private readonly LinkedList<ValueContainer> lruList = new();

    private sealed class ValueContainer(in PackFileItem item)
    {
        public PackFileItem Item { get; } = item;

        [NotNull]
        public LinkedListNode<ValueContainer>? LruNode { get; set; }
    }

    public void Add(scoped in PackFileItem item)
    {
        var container = new ValueContainer(in item);
        var node = lruList.AddFirst(container);
        container.LruNode = node;
        cache[item.Offset] = container;
        // Entries are evicted from the list tail until the dictionary holds fewer than MaxSize
        // entries, so at most 16383 remain after an Add.
        while (cache.Count >= MaxSize)
        {
            Evict();
        }
    }

    public bool TryGetValue(long offset, out PackFileItem item)
    {
        TotalCalls++;
        if (cache.TryGetValue(offset, out var result))
        {
            CacheHits++;
            item = result.Item;
            lruList.Remove(result.LruNode);
            lruList.AddFirst(result.LruNode);
            return true;
        }
        item = default;
        return false;
    }

    private void Evict()
    {
        var node = lruList.Last;
        if (node == null) return;
        cache.Remove(node.Value.Item.Offset);
        lruList.Remove(node);
    }
}
