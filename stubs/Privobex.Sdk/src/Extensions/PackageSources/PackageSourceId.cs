// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.Extensions.PackageSources;

/// <summary>"format:value": which package source, and how it is reached.</summary>
public sealed class PackageSourceId
{
    public PackageSourceId(PackageSourceIdFormat format, string value)
    {
        this.Format = format;
        this.Value = value ?? throw new ArgumentNullException(nameof(value));
    }

    public PackageSourceIdFormat Format { get; }
    public string Value { get; }

    public override string ToString() => this.Format + ":" + this.Value;
}
