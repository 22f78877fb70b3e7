// Replacement for the maker's core library: only the members this product calls.
namespace Privobex;

/// <summary>The result of <see cref="AH.ComputeDiffs{T, TKey}(IEnumerable{T}, IEnumerable{T}, Func{T, TKey})"/>.</summary>
public sealed class DiffResult<T>
{
    internal DiffResult(IReadOnlyList<T> sourceOnly, IReadOnlyList<T> targetOnly, IReadOnlyList<DiffPair<T>> modified, IReadOnlyList<T> unchanged)
    {
        this.SourceOnly = sourceOnly;
        this.TargetOnly = targetOnly;
        this.Modified = modified;
        this.Unchanged = unchanged;
    }

    /// <summary>Items whose key is only in the first set.</summary>
    public IReadOnlyList<T> SourceOnly { get; }
    /// <summary>Items whose key is only in the second set.</summary>
    public IReadOnlyList<T> TargetOnly { get; }
    /// <summary>Items whose key is in both sets but which differ.</summary>
    public IReadOnlyList<DiffPair<T>> Modified { get; }
    public IReadOnlyList<T> Unchanged { get; }
}
