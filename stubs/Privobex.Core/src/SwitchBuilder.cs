// Replacement for the maker's core library: only the members this product calls.
namespace Privobex;

/// <summary>The value-switch that <see cref="AH.Switch{TKey, TResult}(TKey)"/> starts: Case(...).Default(...).End().</summary>
public sealed class SwitchBuilder<TKey, TResult> : ISwitch<TResult>
{
    private readonly TKey value;
    private readonly IEqualityComparer<TKey> comparer;
    private bool matched;
    private TResult result;

    internal SwitchBuilder(TKey value, IEqualityComparer<TKey> comparer)
    {
        this.value = value;
        this.comparer = comparer ?? EqualityComparer<TKey>.Default;
    }

    // A null result picks this overload rather than the one taking a factory.
    [System.Runtime.CompilerServices.OverloadResolutionPriority(1)]
    public SwitchBuilder<TKey, TResult> Case(TKey key, TResult result)
    {
        if (!this.matched && this.comparer.Equals(this.value, key))
        {
            this.matched = true;
            this.result = result;
        }
        return this;
    }

    public SwitchBuilder<TKey, TResult> Case(TKey key, Func<TResult> result)
    {
        if (!this.matched && this.comparer.Equals(this.value, key))
        {
            this.matched = true;
            this.result = result();
        }
        return this;
    }

    public SwitchBuilder<TKey, TResult> Default(TResult result)
    {
        if (!this.matched)
        {
            this.matched = true;
            this.result = result;
        }
        return this;
    }

    /// <summary>The matched result; with no match and no Default, the type's default.</summary>
    public TResult End() => this.result;
}
