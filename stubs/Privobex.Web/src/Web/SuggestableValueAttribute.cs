// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web
{
    /// <summary>On an extension's property: the type that suggests values for it while it is edited.</summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class SuggestableValueAttribute : Attribute
    {
        public SuggestableValueAttribute(Type suggestionProviderType)
        {
            this.SuggestionProviderType = suggestionProviderType ?? throw new ArgumentNullException(nameof(suggestionProviderType));
        }

        public Type SuggestionProviderType { get; }
    }
}
