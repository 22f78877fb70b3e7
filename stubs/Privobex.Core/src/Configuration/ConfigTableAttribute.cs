// Replacement for the maker's Privobex.Core library: only the members this product calls.
namespace Privobex.Configuration
{
    /// <summary>Names the source (<typeparamref name="TSource"/>) of the settings class it marks.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class ConfigTableAttribute<TSource> : Attribute where TSource : IConfigTableSource
    {
    }
}
