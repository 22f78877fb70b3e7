// Replacement for the maker's core library: only the members this product calls.
namespace Privobex;

/// <summary>An item of the first set (Original) and the differing item of the second set with the same key.</summary>
public sealed class DiffPair<T>
{
    internal DiffPair(T original, T modified)
    {
        this.Original = original;
        this.Modified = modified;
    }

    public T Original { get; }
    public T Modified { get; }
}
