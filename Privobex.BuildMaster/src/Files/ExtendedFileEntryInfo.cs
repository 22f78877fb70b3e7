using System.Runtime.Serialization;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Files;

/// <summary>
/// Extends objects described by the <see cref="FileEntryInfo"/> object with file size and last-modification date.
/// </summary>
[Serializable]
public class ExtendedFileEntryInfo : FileEntryInfo, IExtendedFileEntry
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ExtendedFileEntryInfo"/> with the specified properties.
    /// </summary>
    /// <param name="name">Name of the file.</param>
    /// <param name="path">Path to the file.</param>
    /// <param name="size">File size in bytes.</param>
    /// <param name="lastModified">Date that the file was last modified.</param>
    /// <param name="fileAttributes">File attributes.</param>
    public ExtendedFileEntryInfo(string name, string path, long size, DateTime lastModified, FileAttributes fileAttributes)
        : base(name, path)
    {
        // Size and date are kept as given; no checks are made on them.
        this.Size = size;
        this.LastModifiedDate = lastModified;
        this.Attributes = fileAttributes;
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="ExtendedFileEntryInfo"/> class using deserialized data.
    /// </summary>
    /// <param name="info">Object containing serialized values.</param>
    /// <param name="context">Object defining how the object was serialized.</param>
    protected ExtendedFileEntryInfo(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
        // Keys must match those written in GetObjectData; a missing key throws during
        // deserialization.
        this.Size = info.GetInt64("_Size");
        this.LastModifiedDate = info.GetDateTime("_LastModifiedDate");
        this.Attributes = (FileAttributes)(
#pragma warning disable CS8605 // This binary serialization stuff already being removed, no need to clutter with null-forgivings
            info.GetValue("_FileAttributes", typeof(FileAttributes))
#pragma warning restore CS8605
        );
    }

    /// <summary>
    /// Gets the file size in bytes.
    /// </summary>
    public long Size { get; private set; }
    /// <summary>
    /// Gets the date the file was last modified.
    /// </summary>
    public DateTime LastModifiedDate { get; private set; }
    /// <summary>
    /// Gets the file attributes.
    /// </summary>
    public FileAttributes Attributes { get; private set; }

    /// <summary>
    /// Populates a <see cref="SerializationInfo"/> object with the data needed to serialize the object.
    /// </summary>
    /// <param name="info">Object containing serialized values.</param>
    /// <param name="context">Object defining how the object was serialized.</param>
    protected override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        base.GetObjectData(info, context);
        info.AddValue("_Size", this.Size);
        info.AddValue("_LastModifiedDate", this.LastModifiedDate);
        info.AddValue("_FileAttributes", this.Attributes);
    }
}
