/*
 * Wraps the outcome of loading one raft item, which is either the loaded item or an error message,
 * held in a single object field whose runtime type decides what the properties return. A
 * successful result is built from a repository and its item, and a failed one from an item id and
 * a message. Detach copies the item's bytes and metadata into memory, so the result no longer
 * reads from its source. Script metadata is computed lazily on demand, and a static helper builds
 * display names from an item id.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Extensibility.ScriptLanguages;

namespace Privobex.BuildMaster.Rafts;

public sealed class RaftItemLoadResults
{
    /// <summary>
    /// Holds either a RaftItem2 or an ErrorInfo; Exists, Item, Name and Error all test its type
    /// instead of using separate fields.
    /// </summary>
    private readonly object data;

    public RaftItemLoadResults(RaftRepository2 raft, ApplicationId applicationId, RaftItem2 raftItem)
    {
        ArgumentNullException.ThrowIfNull(raft);
        ArgumentNullException.ThrowIfNull(raftItem);
        // RaftName is required because it goes into the RaftId used to build RaftItemId.
        if (string.IsNullOrEmpty(raft.RaftName))
            throw new ArgumentException("RaftName property is not set.");

        this.RaftItemId = RaftItemId.FromRaftItem(raftItem, new RaftId(raft.RaftId, raft.RaftName), applicationId);
        this.data = raftItem;
        this.IsReadOnly = raft.IsReadOnly;
        this.SupportsVersioning = raft.SupportsVersioning;
    }
    public RaftItemLoadResults(RaftItemId raftItemId, string loadError)
    {
        ArgumentNullException.ThrowIfNull(raftItemId);
        ArgumentNullException.ThrowIfNull(loadError);

        this.RaftItemId = raftItemId;
        this.data = new ErrorInfo(raftItemId.ItemName, loadError);
        // A failed load reports itself as writable and unversioned, as no repository is available
        // to ask.
        this.IsReadOnly = false;
        this.SupportsVersioning = false;
    }

    /// <summary>
    /// Used by Detach to keep identity and flags while swapping in the detached item.
    /// </summary>
    private RaftItemLoadResults(RaftItemLoadResults original, RaftItem2 raftItem)
    {
        this.RaftItemId = original.RaftItemId;
        this.data = raftItem;
        this.IsReadOnly = original.IsReadOnly;
        this.SupportsVersioning = original.SupportsVersioning;
    }

    public RaftItemId RaftItemId { get; }
    public ApplicationId ApplicationId => this.RaftItemId?.ApplicationId ?? default;
    public bool IsReadOnly { get; }
    public bool SupportsVersioning { get; }
    public RaftItem2 Item => this.data as RaftItem2;
    /// <summary>
    /// Falls back to the id's name, then the error's name, so error results still have a name.
    /// </summary>
    public string Name => this.Item?.ItemName ?? this.RaftItemId?.ItemName ?? (this.data as ErrorInfo)?.Name;
    public string GetScopedName(ApplicationId? context) => this.RaftItemId?.ToAppRelativeId(context) ?? this.Name;
    public string Error => (this.data as ErrorInfo)?.Message;
    /// <summary>
    /// True only when data holds an item; error results have no item but still carry a RaftItemId.
    /// </summary>
    [MemberNotNullWhen(true, nameof(Item), nameof(ModifiedByUser), nameof(ItemVersion), nameof(ItemName), nameof(Name), nameof(RaftItemId))]
    [MemberNotNullWhen(false, nameof(RaftItemId))]
    public bool Exists => this.data is RaftItem2;
    public string ModifiedByUser => this.Item?.ModifiedByUser;
    public DateTimeOffset LastWriteTime => this.Item?.LastWriteTime ?? default;
    public string ItemVersion => this.Item?.ItemVersion;
    public string ItemName => this.Item?.ItemName;
    /// <summary>
    /// Each get returns a new Lazy, so the first line is read again per access rather than cached;
    /// a first line of "##AH:ScriptTemplate=Foo" yields "Foo".
    /// </summary>
    public Lazy<string> ScriptTemplateType
    {
        get
        {
            return new Lazy<string>(() =>
            {
                // Non-script items and global-application items return null without opening the
                // item.
                if (this.Item?.ItemType != RaftItemType.Script || this.ApplicationId.IsGlobal)
                    return null;

                using var reader = this.Item.OpenTextReader();
                var firstLine = reader.ReadLine();
                const string templatePrefix = "##AH:ScriptTemplate=";
                if (firstLine != null && firstLine.StartsWith(templatePrefix))
                    return firstLine[templatePrefix.Length..];
                return null;
            });
        }
    }
    public Lazy<ScriptLanguageInfo> ScriptLanguage => new (() => this.RaftItemId == null ? null : Scripting.GetLanguageInfo(this.RaftItemId));
    public static string GetScriptDisplayName(RaftItemId id)
    {
        var itemType = id?.ItemType ?? RaftItemType.Unknown;
        // The "name::" prefix is added only for a non-default raft; with a null id, IsDefault !=
        // false is true, so no prefix. For raft "Ops" and item "deploy.ps1" the result is
        // "Ops::deploy.ps1 (PowerShell)".
        var path = (id?.RaftId.IsDefault != false ? string.Empty : $"{id.RaftId.Name}::") + id?.ItemName;
        // Pipelines pass this check but, unless named .ps1 or .sh, end as Unknown/Invalid.
        if (string.IsNullOrWhiteSpace(path) || (itemType != RaftItemType.Script && itemType != RaftItemType.OtterScriptModule && itemType != RaftItemType.OtterScript && itemType != RaftItemType.Pipeline))
            return null;

        // Extension checks come before type checks, so an OtterScript item named x.sh shows as
        // Shell.
        if (path.EndsWith(".ps1"))
            return $"{path} (PowerShell)";

        if (path.EndsWith(".sh"))
            return $"{path} (Shell)";

        if (itemType == RaftItemType.OtterScriptModule)
            return $"{path} (OtterScript Module)";

        if (itemType == RaftItemType.OtterScript)
            return $"{path} (OtterScript)";

        return $"{path} (Unknown/Invalid)";
    }
    public RaftItemLoadResults Detach()
    {
        // Already-detached items are returned as they are, so they are not copied twice; error
        // results are also returned unchanged.
        if (this.data is not DetachedRaftItem && this.data is RaftItem2 item)
            return new RaftItemLoadResults(this, new DetachedRaftItem(item));
        else
            return this;
    }

    private sealed class ErrorInfo
    {
        public ErrorInfo(string itemName, string loadError)
        {
            this.Name = itemName;
            this.Message = loadError;
        }
        public string Name { get; }
        public string Message { get; }
    }
    /// <summary>
    /// Bytes and metadata are read once at construction, so later reads never go back to the source
    /// item.
    /// </summary>
    private sealed class DetachedRaftItem(RaftItem2 item) : RaftItem2(item.ItemType, item.ItemName)
    {
        private readonly byte[] data = item.ReadAllBytes();

        public override DateTimeOffset LastWriteTime { get; } = item.LastWriteTime;
        public override string ItemVersion { get; } = item.ItemVersion;
        public override string ModifiedByUser { get; } = item.ModifiedByUser;
        public override long? ItemSize => this.data.Length;

        /// <summary>
        /// Read-only stream over the shared buffer; ReadAllBytes returns that same array, so a
        /// caller changing it changes the snapshot.
        /// </summary>
        public override Stream OpenRead() => new MemoryStream(this.data, writable: false);
        public override TextReader OpenTextReader() => new StreamReader(this.OpenRead(), PrivobexLib.UTF8Encoding);
        public override byte[] ReadAllBytes() => this.data;
        public override string ReadAllText() => PrivobexLib.UTF8Encoding.GetString(this.data);
    }
}
