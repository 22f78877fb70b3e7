// Replacement for the maker's SDK library: only the members this product calls.
using System.IO;

namespace Privobex.Extensions.Scripting;

/// <summary>A file shipped with an extension (such as an icon).</summary>
public abstract class FileResource
{
    protected FileResource(string name, string contentType)
    {
        this.Name = name ?? throw new ArgumentNullException(nameof(name));
        this.ContentType = contentType;
    }

    public string Name { get; }
    public string ContentType { get; }

    /// <summary>The file's bytes; null when the extension does not ship it.</summary>
    public abstract Stream TryOpen();
}
