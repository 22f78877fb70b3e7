// Replacement for the maker's core library: only the members this product calls.
namespace Privobex.Documentation;

/// <summary>A highlighted application name.</summary>
public sealed class ApplicationHilite : Hilite
{
    public ApplicationHilite(string applicationName) : base(applicationName)
    {
    }

    protected override string CssClass => "hilite application";
}
