using System.Runtime.Serialization;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Files;

/// <summary>
/// Represents an immutable, serializable object graph describing an item in the file system of a machine on which
/// BuildMaster in installed.
/// </summary>
[Serializable]
public class DirectoryEntryInfo : SystemEntryInfo
{
    /// <summary>
    /// Initializes a new instance of the <see cref="DirectoryEntryInfo"/> with the specified name and path.
    /// </summary>
    /// <param name="name">Name to use for this directory.</param>
    /// <param name="path">Path to use for this directory.</param>
    public DirectoryEntryInfo(string name, string path) : base(name, path)
    {
        // Unlike FileEntryInfo, an empty name or path is allowed here, for example for a root.
        if (name == null)
            throw new ArgumentNullException("name");
        if (path == null)
            throw new ArgumentNullException("path");

        this.SubDirectories = new DirectoryEntryInfo[0];
        this.Files = new FileEntryInfo[0];
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="DirectoryEntryInfo"/> with the specified name, path, subdirectories, and files.
    /// </summary>
    /// <param name="name">Name to use for this directory.</param>
    /// <param name="path">Path to use for this directory.</param>
    /// <param name="subdirs">Subdirectories to be contained within this instance.</param>
    /// <param name="files">Files to be contained within this instance.</param>
    public DirectoryEntryInfo(string name, string path, DirectoryEntryInfo[]? subdirs, FileEntryInfo[]? files) : this(name, path)
    {
        // Null arrays become empty ones, so SubDirectories and Files are never null after
        // construction.
        if (subdirs == null)
            subdirs = new DirectoryEntryInfo[0];
        if (files == null)
            files = new FileEntryInfo[0];

        // The arrays passed in are kept, not copied, so later changes to them show through this
        // object.
        this.SubDirectories = subdirs;
        this.Files = files;
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="DirectoryEntryInfo"/> with the specified name, path, subdirectories, and files.
    /// </summary>
    /// <param name="name">Name to use for this directory.</param>
    /// <param name="path">Path to use for this directory.</param>
    /// <param name="subdirectories">Subdirectories to be contained within this instance.</param>
    /// <param name="files">Files to be contained within this instance.</param>
    public DirectoryEntryInfo(string name, string path, IEnumerable<DirectoryEntryInfo>? subdirectories, IEnumerable<FileEntryInfo>? files) : this(name, path)
    {
        this.SubDirectories = (subdirectories ?? Enumerable.Empty<DirectoryEntryInfo>()).ToArray();
        this.Files = (files ?? Enumerable.Empty<FileEntryInfo>()).ToArray();
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="DirectoryEntryInfo"/> with the specified name, path, and files or subdirectories.
    /// </summary>
    /// <param name="name">Name to use for this directory.</param>
    /// <param name="path">Path to use for this directory.</param>
    /// <param name="items">Files and subdirectories to be contained within this instance.</param>
    public DirectoryEntryInfo(string name, string path, IEnumerable<SystemEntryInfo>? items) : this(name, path)
    {
        // Items that are neither directories nor files are dropped.
        var list = items ?? Enumerable.Empty<SystemEntryInfo>();
        this.SubDirectories = list.OfType<DirectoryEntryInfo>().ToArray();
        this.Files = list.OfType<FileEntryInfo>().ToArray();
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="DirectoryEntryInfo"/> with deserialized values.
    /// </summary>
    /// <param name="info">Object containing serialized values.</param>
    /// <param name="context">Object defining how the object was serialized.</param>
    protected DirectoryEntryInfo(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
        // The field names must match those written by GetObjectData.
        this.SubDirectories = (DirectoryEntryInfo[])(
#pragma warning disable CS8597 // This binary serialization stuff is already being removed, no need to clutter with null-forgivings
            info.GetValue("_SubDirectories", typeof(DirectoryEntryInfo[]))
#pragma warning restore CS8597
        );
        this.Files = (FileEntryInfo[])(
#pragma warning disable CS8597 // This binary serialization stuff is already being removed, no need to clutter with null-forgivings
            info.GetValue("_Files", typeof(FileEntryInfo[]))
#pragma warning restore CS8597
        );
    }

    /// <summary>
    /// Gets the immutable list of child directories.
    /// </summary>
    public DirectoryEntryInfo[] SubDirectories { get; private set; }
    /// <summary>
    /// Gets the immutable list of files within this directory.
    /// </summary>
    public FileEntryInfo[] Files { get; private set; }

    /// <summary>
    /// Flattens parent/child relationships and returns a sequence of all directories.
    /// </summary>
    /// <returns>Flattended sequence of all directories.</returns>
    public IEnumerable<DirectoryEntryInfo> Flatten()
    {
        yield return this;
        // Pre-order: each directory is yielded before its descendants, depth first.
        if (this.SubDirectories != null && this.SubDirectories.Length > 0)
        foreach (var child in this.SubDirectories)
        foreach (var desc in child.Flatten())
            yield return desc;
    }
    /// <summary>
    /// Flattens parent/child relationships and returns a sequence of all directories and files.
    /// </summary>
    /// <returns>Flattended sequence of all directories and files.</returns>
    public IEnumerable<SystemEntryInfo> FlattenWithFiles()
    {
        foreach (var directoryEntry in this.Flatten())
        {
            // Yields a copy without children, so the flat sequence does not nest the tree again.
            yield return new DirectoryEntryInfo(directoryEntry.Name, directoryEntry.Path);
            if (directoryEntry.Files != null)
            {
                foreach (var fileEntry in directoryEntry.Files)
                    yield return fileEntry;
            }
        }
    }

    /// <summary>
    /// Populates a <see cref="SerializationInfo"/> object with the data needed to serialize the object.
    /// </summary>
    /// <param name="info">Object containing serialized values.</param>
    /// <param name="context">Object defining how the object was serialized.</param>
    protected override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        base.GetObjectData(info, context);
        info.AddValue("_SubDirectories", this.SubDirectories, typeof(DirectoryEntryInfo[]));
        info.AddValue("_Files", this.Files, typeof(FileEntryInfo[]));
    }
}
