// Replacement for the maker's core library: only the members this product calls.
namespace Privobex.Svg;

/// <summary>An SVG file and the PNG file to make from it.</summary>
public sealed class FilePair
{
    public FilePair(string sourceFileName, string targetFileName)
    {
        this.SourceFileName = sourceFileName ?? throw new ArgumentNullException(nameof(sourceFileName));
        this.TargetFileName = targetFileName ?? throw new ArgumentNullException(nameof(targetFileName));
    }

    public string SourceFileName { get; }
    public string TargetFileName { get; }
}
