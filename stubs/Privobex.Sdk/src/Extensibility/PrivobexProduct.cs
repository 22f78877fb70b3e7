// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.Extensibility;

/// <summary>The products a component may apply to.</summary>
[Flags]
public enum PrivobexProduct
{
    None = 0,
    BuildMaster = 1,
    Otter = 2,
    ProGet = 4,
    Hedgehog = 8
}
