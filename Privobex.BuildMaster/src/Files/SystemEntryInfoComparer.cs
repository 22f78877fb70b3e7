namespace Privobex.BuildMaster.Files;

/// <summary>
/// Implements the <see cref="IEqualityComparer{T}"/> interface to compare <see cref="SystemEntryInfo"/>.
/// </summary>
public abstract class SystemEntryInfoComparer : IEqualityComparer<SystemEntryInfo?>
{
    /// <summary>
    /// Gets a <see cref="SystemEntryInfoComparer"/> object that uses name and path ordinal comparisons.
    /// </summary>
    /// <returns>Equality comparer.</returns>
#pragma warning disable CS8625
    public static readonly IEqualityComparer<SystemEntryInfo?> NamePathOrdinal = new NamePathOrdinalComparer();
    /// <summary>
    /// Gets a <see cref="SystemEntryInfoComparer"/> object that uses name ordinal comparisons.
    /// </summary>
    /// <returns>Equality comparer.</returns>
    public static readonly IEqualityComparer<SystemEntryInfo?> NameOrdinal = new NameOrdinalComparer();
    /// <summary>
    /// Gets a <see cref="SystemEntryInfoComparer"/> object that uses name and extended file information ordinal comparisons.
    /// </summary>
    /// <returns>Equality comparer.</returns>
    public static readonly IEqualityComparer<SystemEntryInfo?> NameOrdinalExtended = new NameOrdinalExtendedComparer();
#pragma warning restore CS8625

    /// <summary>
    /// Determines whether the specified objects are equal.
    /// </summary>
    /// <param name="x">First object.</param>
    /// <param name="y">Second object.</param>
    /// <returns>True if the objects are equal, otherwise false.</returns>
    public abstract bool Equals(SystemEntryInfo? x, SystemEntryInfo? y);
    /// <summary>
    /// Gets the hash value for the specified object.
    /// </summary>
    /// <param name="obj">Object to return hashcode for.</param>
    /// <returns>Object's hashcode.</returns>
    public abstract int GetHashCode(SystemEntryInfo? obj);

    /// <summary>
    /// Equal when both Name and Path match ordinally; two nulls are equal.
    /// </summary>
    private sealed class NamePathOrdinalComparer : SystemEntryInfoComparer
    {
        public override bool Equals(SystemEntryInfo? x, SystemEntryInfo? y) => InternalEquals(x, y);
        /// <summary>
        /// Hashes the path only; entries equal by name and path therefore always hash the same.
        /// </summary>
        public override int GetHashCode(SystemEntryInfo? obj) => ((obj ?? throw new ArgumentNullException(nameof(obj))).Path ?? string.Empty).GetHashCode();

        private static bool InternalEquals(SystemEntryInfo? info1, SystemEntryInfo? info2)
        {
            if (ReferenceEquals(info1, info2))
                return true;

            if (info1 is null || info2 is null)
                return false;

            return info1.Name == info2.Name && info1.Path == info2.Path;
        }
    }
    /// <summary>
    /// Paths are ignored, so entries with the same name in different folders are equal.
    /// </summary>
    private sealed class NameOrdinalComparer : SystemEntryInfoComparer
    {
        public override bool Equals(SystemEntryInfo? x, SystemEntryInfo? y) => InternalEquals(x, y);
        public override int GetHashCode(SystemEntryInfo? obj) => ((obj ?? throw new ArgumentNullException(nameof(obj))).Name ?? string.Empty).GetHashCode();

        private static bool InternalEquals(SystemEntryInfo? info1, SystemEntryInfo? info2)
        {
            if (ReferenceEquals(info1, info2))
                return true;

            if (info1 is null || info2 is null)
                return false;

            return info1.Name == info2.Name;
        }
    }
    /// <summary>
    /// Names must match; Size and LastModifiedDate are compared only when both sides carry extended
    /// file data.
    /// </summary>
    private sealed class NameOrdinalExtendedComparer : SystemEntryInfoComparer
    {
        public override bool Equals(SystemEntryInfo? x, SystemEntryInfo? y) => InternalEquals(x, y);
        public override int GetHashCode(SystemEntryInfo? obj) => ((obj ?? throw new ArgumentNullException(nameof(obj))).Name ?? string.Empty).GetHashCode();

        private static bool InternalEquals(SystemEntryInfo? info1, SystemEntryInfo? info2)
        {
            if (ReferenceEquals(info1, info2))
                return true;
            if (info1 is null || info2 is null)
                return false;

            if (info1.Name == info2.Name)
            {
                // If only one side is extended, a match on name alone is enough.
                if (info1 is IExtendedFileEntry eInfo1 && info2 is IExtendedFileEntry eInfo2)
                {
                    if (eInfo1.Size != eInfo2.Size || eInfo1.LastModifiedDate != eInfo2.LastModifiedDate)
                        return false;
                }

                return true;
            }

            return false;
        }
    }
}
