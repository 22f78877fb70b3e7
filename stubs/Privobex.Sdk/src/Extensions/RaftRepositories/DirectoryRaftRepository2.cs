// Replacement for the maker's SDK library: only the members this product calls.
using System.ComponentModel;
using System.IO;
using Privobex.Documentation;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Serialization;

namespace Privobex.Extensions.RaftRepositories;

/// <summary>A raft kept in a directory: one subdirectory per item type, one file per item.</summary>
[DisplayName("Directory")]
[Description("A raft stored in a directory on the server.")]
public sealed class DirectoryRaftRepository2 : RaftRepository2
{
    [Persistent]
    [DisplayName("Directory")]
    public string RepositoryPath { get; set; }

    public override RichDescription GetDescription() => new RichDescription("Directory: ", new Hilite(this.RepositoryPath));

    public override IEnumerable<RaftItem2> GetRaftItems(RaftItemType type)
    {
        var dir = this.GetTypeDirectory(type);
        if (!Directory.Exists(dir))
            return [];
        return Directory.GetFiles(dir).OrderBy(f => f, StringComparer.OrdinalIgnoreCase).Select(f => new FileItem(type, f)).ToList();
    }

    public override RaftItem2 GetRaftItem(RaftItemType type, string name, string version)
    {
        var path = this.GetItemPath(type, name);
        return File.Exists(path) ? new FileItem(type, path) : null;
    }

    public override void WriteRaftItem(RaftItemType type, string name, byte[] content, DateTimeOffset? timestamp = null, string userName = null)
    {
        if (this.IsReadOnly)
            throw new InvalidOperationException("The raft is read-only.");
        var path = this.GetItemPath(type, name);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, content ?? []);
        if (timestamp.HasValue)
            File.SetLastWriteTimeUtc(path, timestamp.Value.UtcDateTime);
    }

    public override void DeleteRaftItem(RaftItemType type, string name)
    {
        var path = this.GetItemPath(type, name);
        if (File.Exists(path))
            File.Delete(path);
    }

    private string GetTypeDirectory(RaftItemType type)
    {
        if (string.IsNullOrEmpty(this.RepositoryPath))
            throw new InvalidOperationException("The raft has no directory.");
        return Path.Combine(this.RepositoryPath, type + "s");
    }

    private string GetItemPath(RaftItemType type, string name)
    {
        if (string.IsNullOrEmpty(name) || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || name == "." || name == "..")
            throw new ArgumentException("Invalid item name: \"" + name + "\".", nameof(name));
        return Path.Combine(this.GetTypeDirectory(type), name);
    }

    private sealed class FileItem(RaftItemType type, string path) : RaftItem2(type, Path.GetFileName(path))
    {
        public override DateTimeOffset LastWriteTime { get; } = new DateTimeOffset(File.GetLastWriteTimeUtc(path), TimeSpan.Zero);
        public override long? ItemSize => new FileInfo(path).Length;
        /// <summary>A directory keeps one version of each file, named by its last write time (UTC).</summary>
        public override string ItemVersion => this.LastWriteTime.UtcDateTime.ToString("yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture);
        public override Stream OpenRead() => new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
    }
}
