// Replacement for the maker's data library: only the members this product calls.
namespace Privobex.Data;

public static class YNIndicatorExtensions
{
    public static YNIndicator ToYNIndicator(this bool value) => new(value);
}
