// Replacement for the maker's core library: only the members this product calls.
namespace Privobex.Icons;

/// <summary>An icon of a set, found at "{set}/{size}/{name}.png" under the icon resources.</summary>
public sealed class Icon
{
    internal Icon(string set, string name)
    {
        this.Set = set;
        this.Name = name;
    }

    public string Set { get; }
    public string Name { get; }

    /// <summary>The relative path of the icon in the given size, e.g. "f3silk/16x16/package_go.png".</summary>
    public string GetRelativePath(IconDimensions dimensions) => this.Set + "/" + (dimensions ?? IconDimensions.d16x16) + "/" + this.Name + ".png";

    public override string ToString() => this.Set + "/" + this.Name;
}
