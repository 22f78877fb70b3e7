// Replacement for the maker's core library: only the members this product calls.
namespace Privobex.Icons;

/// <summary>A square icon size.</summary>
public sealed class IconDimensions
{
    private IconDimensions(int size) => this.Size = size;

    public static IconDimensions d16x16 { get; } = new(16);
    public static IconDimensions d32x32 { get; } = new(32);
    public static IconDimensions d128x128 { get; } = new(128);

    public int Size { get; }
    public int Width => this.Size;
    public int Height => this.Size;

    /// <summary>The folder name of this size, e.g. "16x16".</summary>
    public override string ToString() => this.Size + "x" + this.Size;
}
