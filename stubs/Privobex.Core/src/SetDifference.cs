// Replacement for the maker's Privobex.Core library: only the members this product calls.
namespace Privobex;

/// <summary>Result of <see cref="AH.ComputeDiffs"/>.</summary>
public sealed class SetDifference<TSource, TTarget>
{
    internal SetDifference(IReadOnlyList<TSource> sourceOnly, IReadOnlyList<TTarget> targetOnly, IReadOnlyList<ModifiedItem> modified)
    {
        this.SourceOnly = sourceOnly;
        this.TargetOnly = targetOnly;
        this.Modified = modified;
    }

    public IReadOnlyList<TSource> SourceOnly { get; }
    public IReadOnlyList<TTarget> TargetOnly { get; }
    public IReadOnlyList<ModifiedItem> Modified { get; }

    public sealed class ModifiedItem
    {
        internal ModifiedItem(TSource original, TTarget updated)
        {
            this.Original = original;
            this.Updated = updated;
        }

        public TSource Original { get; }
        public TTarget Updated { get; }
    }
}
