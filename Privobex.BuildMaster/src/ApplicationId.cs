/*
 * Identifies an application by id, by name or by both, and resolves whichever part is missing
 * through ApplicationCache when asked. A value with no positive id and no non-blank name is the
 * global identity. Equality and ordering treat all global values as equal and place them first.
 * Other values are compared by the raw data both sides hold before falling back to cache lookups.
 */
namespace Privobex.BuildMaster;

public readonly struct ApplicationId : IEquatable<ApplicationId>, IComparable<ApplicationId>
{
    public static readonly ApplicationId Global = new(0);

    private readonly int rawId;
    private readonly string? rawName;

    public ApplicationId(int id)
    {
        this.rawId = id;
        this.rawName = null;
    }

    public ApplicationId(string? name)
    {
        this.rawName = name;
        this.rawId = 0;
    }

    public ApplicationId(int id, string? name)
    {
        this.rawId = id;
        this.rawName = name;
    }

    public static implicit operator ApplicationId(int? id) => new(id ?? 0);
    public static implicit operator int?(ApplicationId id) => id.Id.NullIf(0);

    public static bool operator ==(ApplicationId a, ApplicationId b) => Equals(a, b);
    public static bool operator !=(ApplicationId a, ApplicationId b) => !Equals(a, b);

    /// <summary>
    /// A positive raw id wins; otherwise the name is resolved, and an unknown name gives 0, the
    /// same as global.
    /// </summary>
    public int Id => this.rawId > 0
        ? this.rawId
        : !string.IsNullOrWhiteSpace(this.rawName)
            ? ApplicationCache.GetApplication(this.rawName)?.Application_Id ?? 0
            : 0;

    public string? Name => !string.IsNullOrWhiteSpace(this.rawName)
        ? this.rawName
        : this.rawId > 0
            ? ApplicationCache.GetApplication(this.rawId)?.Application_Name
            : null;

    public bool IsGlobal => this.rawId <= 0 && string.IsNullOrWhiteSpace(this.rawName);
    public bool IsNotGlobal => !this.IsGlobal;

    public override string ToString() => this.Name ?? string.Empty;

    public override bool Equals(object? obj)
    {
        return obj is ApplicationId id && this.Equals(id);
    }

    /// <summary>
    /// Hashing uses the resolved Id, so it may go through the cache, and an unresolved name hashes
    /// like global.
    /// </summary>
    public override int GetHashCode() => this.Id.GetHashCode();

    public static bool Equals(ApplicationId a, ApplicationId b)
    {
        if (!a.IsNotGlobal && !b.IsNotGlobal)
            return true;

        if (!a.IsNotGlobal || !b.IsNotGlobal)
            return false;

        // prefer to compare by info we have readily available instead of looking up the remaining values

        if (a.rawName != null && b.rawName != null)
            return string.Equals(a.rawName, b.rawName, StringComparison.OrdinalIgnoreCase);

        if (a.rawId > 0 && b.rawId > 0)
            return a.rawId == b.rawId;

        if (a.rawId > 0)
            return a.rawId == b.Id;

        // Here a holds only a name, so b's name is resolved; an id that the cache cannot find
        // gives null and so false.
        return a.rawName?.Equals(b.Name, StringComparison.OrdinalIgnoreCase) == true;
    }

    public bool Equals(ApplicationId other) => Equals(this, other);

    public int CompareTo(ApplicationId other)
    {
        if (!this.IsNotGlobal && !other.IsNotGlobal)
            return 0;

        if (!this.IsNotGlobal)
            return -1;

        if (!other.IsNotGlobal)
            return 1;

        // Non-global values are ordered by resolved name, ignoring case; an unresolved name is
        // null and sorts first.
        return StringComparer.OrdinalIgnoreCase.Compare(this.Name, other.Name);
    }
}
