// Replacement for the maker's SDK library: only the members this product calls.
using System.Threading;
using Privobex.Extensibility;

namespace Privobex.Web;

/// <summary>The property's editor offers the values of a suggestion provider.</summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class SuggestableValueAttribute : Attribute
{
    public SuggestableValueAttribute(Type suggestionProviderType)
    {
        if (suggestionProviderType == null)
            throw new ArgumentNullException(nameof(suggestionProviderType));
        if (!typeof(ISuggestionProvider).IsAssignableFrom(suggestionProviderType))
            throw new ArgumentException(suggestionProviderType.Name + " is not a suggestion provider.", nameof(suggestionProviderType));
        this.SuggestionProviderType = suggestionProviderType;
    }

    /// <summary>The editor offers these fixed values.</summary>
    public SuggestableValueAttribute(params string[] values)
    {
        this.Values = values ?? [];
    }

    public Type SuggestionProviderType { get; }
    public IReadOnlyList<string> Values { get; }

    /// <summary>The provider's suggestions for the given configuration.</summary>
    public IAsyncEnumerable<string> GetSuggestionsAsync(IComponentConfiguration config, CancellationToken cancellationToken = default)
    {
        if (this.SuggestionProviderType == null)
            return this.Values.ToAsyncEnumerable();
        var provider = (ISuggestionProvider)Activator.CreateInstance(this.SuggestionProviderType, true);
        return provider.GetSuggestionsAsync(config, cancellationToken);
    }
}
