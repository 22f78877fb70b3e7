using System.Runtime.Serialization;

namespace Privobex.BuildMaster.Files;

/// <summary>
/// Represents specifics of a file in the physical file system of a machine on which BuildMaster is installed.
/// </summary>
[Serializable]
public class FileEntryInfo : SystemEntryInfo
{
    /// <summary>
    /// Initializes a new instance of the <see cref="FileEntryInfo"/> class using specified properties.
    /// </summary>
    /// <param name="name">Item name.</param>
    /// <param name="path">Path to file.</param>
    public FileEntryInfo(string name, string path) : base(name, path)
    {
        // Both name and path must be non-empty, so a file entry always has a path.
        if (string.IsNullOrEmpty(name))
            throw new ArgumentNullException("name");
        if (string.IsNullOrEmpty(path))
            throw new ArgumentNullException("path");
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="FileEntryInfo"/> class using deserialized values.
    /// </summary>
    /// <param name="info">Object containing serialized values.</param>
    /// <param name="context">Object defining how the object was serialized.</param>
    protected FileEntryInfo(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }
}
