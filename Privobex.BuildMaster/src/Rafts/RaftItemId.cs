/*
 * Identifies a raft item by raft, application, item type and item name. It converts that identity
 * to and from two text forms: the full "raft::app::type::name" form used by ToString and the
 * one-argument TryParse, and the app-relative "app::name" or "name" form read against a scope
 * context. Raft and application are held in Lazy values, so resolving a parsed scope through the
 * application cache waits until one of them is first read. Equality, hashing and ordering use only
 * item type, application and item name, compared case-insensitively, never the raft.
 */
using Privobex.Extensibility.RaftRepositories;

namespace Privobex.BuildMaster.Rafts;

public sealed class RaftItemId : IEquatable<RaftItemId>, IComparable<RaftItemId>
{
    private readonly Lazy<RaftId> raftId;
    private readonly Lazy<ApplicationId> applicationId;
    /// <summary>
    /// The application the id was created or parsed against; ToAppRelativeId uses it when no
    /// context is passed.
    /// </summary>
    private readonly ApplicationId? applicationContext;

    public RaftItemId(RaftId raftId, ApplicationId applicationId, RaftItemType itemType, string itemName)
    {
        this.raftId = new(() => raftId);
        this.applicationId = new(() => applicationId);
        this.ItemType = itemType;
        this.ItemName = itemName;
        this.applicationContext = applicationId;
    }
    private RaftItemId(ApplicationId applicationContext, RaftItemType itemType, string? itemScope, string itemName)
    {
        // Both values come from one Lazy, so the scope is resolved once, on the first read of
        // either RaftId or ApplicationId.
        var ids = new Lazy<(RaftId, ApplicationId)>(() =>
        {
            // With no scope, the item belongs to the context application in the default raft.
            if (string.IsNullOrEmpty(itemScope))
                return (RaftId.DefaultRaftId, applicationContext);

            // "global" in any case gives the global application in the default raft.
            if (string.Equals(itemScope, "global", StringComparison.OrdinalIgnoreCase))
                return (RaftId.DefaultRaftId, ApplicationId.Global);

            // A scope naming a known application gives that application and its raft, or the
            // default raft when the application has none.
            if (ApplicationCache.GetApplication(itemScope) is { } app)
            {
                var raftId = RaftId.DefaultRaftId;
                if (!string.IsNullOrEmpty(app.Raft_Name))
                    raftId = new(app.Raft_Name);
                return (raftId, new(app.Application_Id, app.Application_Name));
            }

            // Any other scope is taken as a raft name for a global item; for example
            // "MyRaft::Item" gives raft MyRaft and the global application.
            return (new RaftId(itemScope), ApplicationId.Global);
        });

        this.raftId = new(() => ids.Value.Item1);
        this.applicationId = new(() => ids.Value.Item2);
        this.ItemType = itemType;
        this.ItemName = itemName;
        this.applicationContext = applicationContext;
    }

    public RaftId RaftId => this.raftId.Value;
    public ApplicationId ApplicationId => this.applicationId.Value;
    public RaftItemType ItemType { get; }
    public string ItemName { get; }

    /// <summary>
    /// Both operators go through the static Equals, so null operands compare without throwing.
    /// </summary>
    public static bool operator ==(RaftItemId a, RaftItemId b) => Equals(a, b);
    public static bool operator !=(RaftItemId a, RaftItemId b) => !Equals(a, b);

    /// <summary>Creates a <see cref="RaftItemId"/> that identifies the supplied <paramref name="item"/>.</summary>
    /// <param name="item">Raft item to identify.</param>
    /// <param name="raftId">Raft.</param>
    /// <param name="applicationId">Application.</param>
    /// <returns>Raft item ID for the supplied item.</returns>
    public static RaftItemId FromRaftItem(RaftItem2 item, RaftId raftId, ApplicationId applicationId) => new(raftId, applicationId, item.ItemType, item.ItemName);
    public static RaftItemId? TryParse(string? fullItemId)
    {
        if (string.IsNullOrEmpty(fullItemId))
            return null;

        // "raft::app::type::name" splits into four parts; empty segments are dropped, so "a::::b"
        // counts as two parts and is rejected.
        var parts = fullItemId.Split(["::"], StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length != 4)
            return null;

        // Enum.TryParse is case-sensitive here and also accepts numeric text.
        if (!Enum.TryParse<RaftItemType>(parts[2], out var itemType))
            return null;

        // Any other application text becomes a name-only ApplicationId.
        var application = string.Equals(parts[1], "global", StringComparison.OrdinalIgnoreCase)
            ? ApplicationId.Global
            : new ApplicationId(parts[1]);

        return new RaftItemId(new(parts[0]), application, itemType, parts[3]);
    }
    public static RaftItemId Parse(string? fullItemId) => TryParse(fullItemId) ?? throw new FormatException($"\"{fullItemId}\" is not a valid raft item identifier.");
    public static RaftItemId Parse(RaftItemType itemType, ApplicationId applicationId, string? appRelativeId)
    {
        var id = TryParse(itemType, applicationId, appRelativeId);
        if (id == null)
        {
            var appName = applicationId.Name ?? "global";
            throw new FormatException($"\"{appRelativeId}\" is not a valid {itemType} identifier for the \"{appName}\" scope.");
        }

        return id;
    }
    public static RaftItemId? TryParse(RaftItemType itemType, ApplicationId applicationId, string? appRelativeId)
    {
        appRelativeId = appRelativeId?.Trim();
        if (string.IsNullOrWhiteSpace(appRelativeId))
            return null;

        string? appName, itemName;
        // Empty entries are kept, unlike in the full-id parser, so "::Item" gives two parts with
        // an empty application name, which is then treated as unqualified.
        var parts = appRelativeId.Split(["::"], StringSplitOptions.None);
        // A bare name such as "Item" is accepted only against a non-global context.
        if (parts.Length == 1)
        {
            if (applicationId.IsGlobal)
                return null;

            appName = null;
            itemName = AH.NullIf(parts[0]?.Trim(), string.Empty);
        }
        else if (parts.Length == 2)
        {
            // For "MyApp::Build", appName is "MyApp"; the private constructor resolves it lazily
            // as an application or raft.
            appName = AH.NullIf(parts[0]?.Trim(), string.Empty);
            itemName = AH.NullIf(parts[1]?.Trim(), string.Empty);
        }
        else
        {
            return null;
        }

        if (itemName == null)
            return null;

        if (appName == null && applicationId.IsGlobal)
            return null; // unqualified item name in raft repository must have app context

        return new RaftItemId(applicationId, itemType, appName, itemName);
    }

    /// <summary>Gets the app-relative id of this item, for example "MyApp::SomeItem" or "SomeItem".</summary>
    /// <param name="applicationContext">Application context against which to make the id app-relative.</param>
    /// <returns>App-relative id.</returns>
    public string ToAppRelativeId(ApplicationId? applicationContext = null)
    {
        // The context comes from the argument first, then the context stored at creation, then
        // global.
        var context = applicationContext ?? this.applicationContext ?? ApplicationId.Global;

        // application-scoped item
        if (!this.ApplicationId.IsGlobal)
        {
            if (this.ApplicationId == context)
                return this.ItemName; // use unqualified item name

            return this.ApplicationId.Name + "::" + this.ItemName; // use app-qualified item name
        }

        // global item, global context
        if (this.RaftId.IsDefault)
            return "global::" + this.ItemName;

        // global item, raft context
        return this.RaftId.Name + "::" + this.ItemName;
    }
    public override string ToString()
    {
        // Missing names fall back to the default raft name and "global", which keeps the
        // four-segment shape that TryParse expects.
        var raftName = this.RaftId.Name ?? RaftRepository2.DefaultName;
        var appName = this.ApplicationId.Name ?? "global";
        return $"{raftName}::{appName}::{this.ItemType}::{this.ItemName}";
    }
    /// <summary>
    /// The raft is not compared, so the same item in two rafts counts as equal; reading
    /// ApplicationId here forces its lazy resolution.
    /// </summary>
    public static bool Equals(RaftItemId a, RaftItemId b)
    {
        if (ReferenceEquals(a, b))
            return true;

        if (a is null || b is null)
            return false;

        return a.ItemType == b.ItemType && a.ApplicationId == b.ApplicationId && string.Equals(a.ItemName, b.ItemName, StringComparison.OrdinalIgnoreCase);
    }

    public bool Equals(RaftItemId? other) => Equals(this, other);
    public override bool Equals(object? obj) => this.Equals(obj as RaftItemId);
    /// <summary>
    /// Hashing only the case-insensitive item name keeps equal ids hashing alike, since equality
    /// also ignores the raft.
    /// </summary>
    public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(this.ItemName);

    /// <summary>
    /// Nulls sort first, then the order is item type, then application, then item name, ignoring
    /// case.
    /// </summary>
    public static int Compare(RaftItemId? a, RaftItemId? b)
    {
        if (ReferenceEquals(a, b))
            return 0;

        if (a is null)
            return -1;

        if (b is null)
            return 1;

        var result = a.ItemType.CompareTo(b.ItemType);
        if (result != 0)
            return result;

        result = a.ApplicationId.CompareTo(b.ApplicationId);
        if (result != 0)
            return result;

        return StringComparer.OrdinalIgnoreCase.Compare(a.ItemName, b.ItemName);
    }
    public int CompareTo(RaftItemId? other) => Compare(this, other);
}
