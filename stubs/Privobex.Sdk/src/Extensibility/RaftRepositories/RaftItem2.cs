// Replacement for the maker's SDK library: only the members this product calls.
using System.IO;
using System.Text;

namespace Privobex.Extensibility.RaftRepositories;

/// <summary>One item (plan, script, pipeline, ...) of a raft, in one version.</summary>
public abstract class RaftItem2
{
    protected RaftItem2(RaftItemType type, string name)
    {
        if (string.IsNullOrEmpty(name))
            throw new ArgumentNullException(nameof(name));
        this.ItemType = type;
        this.ItemName = name;
    }

    public RaftItemType ItemType { get; }
    public string ItemName { get; }
    public abstract DateTimeOffset LastWriteTime { get; }
    public virtual string ItemVersion => null;
    public virtual string ModifiedByUser => null;
    public virtual long? ItemSize => null;

    public abstract Stream OpenRead();
    public virtual TextReader OpenTextReader() => new StreamReader(this.OpenRead(), new UTF8Encoding(false));
    public virtual byte[] ReadAllBytes()
    {
        using var stream = this.OpenRead();
        using var buffer = new MemoryStream();
        stream.CopyTo(buffer);
        return buffer.ToArray();
    }
    public virtual string ReadAllText()
    {
        using var reader = this.OpenTextReader();
        return reader.ReadToEnd();
    }

    public override string ToString() => this.ItemType + "::" + this.ItemName;
}
