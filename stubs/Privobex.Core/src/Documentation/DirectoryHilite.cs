// Replacement for the maker's core library: only the members this product calls.
namespace Privobex.Documentation;

/// <summary>A highlighted path (directory or file) in a description.</summary>
public sealed class DirectoryHilite : Hilite
{
    public DirectoryHilite(string path)
        : base(path)
    {
    }

    protected override string CssClass => "hilite directory";
}
