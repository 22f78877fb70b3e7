// Replacement for the maker's SDK library: only the members this product calls.
using System.IO;
using System.Reflection;

namespace Privobex.Extensions.Scripting;

/// <summary>A file embedded in the extension's assembly, found by the end of its resource name.</summary>
public sealed class AhEmbeddedFileResourceShim : FileResource
{
    private readonly Assembly assembly;

    public AhEmbeddedFileResourceShim(string name, string contentType)
        : base(name, contentType)
    {
        this.assembly = Assembly.GetCallingAssembly();
    }

    public override Stream TryOpen()
    {
        var resourceName = this.assembly.GetManifestResourceNames()
            .FirstOrDefault(n => n.Equals(this.Name, StringComparison.OrdinalIgnoreCase) || n.EndsWith("." + this.Name, StringComparison.OrdinalIgnoreCase));
        return resourceName == null ? null : this.assembly.GetManifestResourceStream(resourceName);
    }
}
