using System.Runtime.Serialization;

namespace Privobex.BuildMaster.Files;

/// <summary>
/// Represents specifics of an item in the physical file system of a machine on which BuildMaster is installed.
/// </summary>
[Serializable]
public abstract class SystemEntryInfo : IComparable<SystemEntryInfo>, IComparable, IEquatable<SystemEntryInfo>, ISerializable
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SystemEntryInfo"/> class using specified properties.
    /// </summary>
    /// <param name="name">Item name.</param>
    /// <param name="path">Path to item.</param>
    protected SystemEntryInfo(string name, string path)
    {
        // No null checks here; derived constructors do their own checks.
        this.Name = name;
        this.Path = path;
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="SystemEntryInfo"/> class using deserialized values.
    /// </summary>
    /// <param name="info">Object containing serialized values.</param>
    /// <param name="context">Object defining how the object was serialized.</param>
    protected SystemEntryInfo(SerializationInfo info, StreamingContext context)
    {
        // Matched by suffix rather than exact key, so any key ending in "_Name" or "_Path" with a
        // string value sets the property, and the last match wins.
        var enumerator = info.GetEnumerator();
        while (enumerator.MoveNext())
        {
            var entry = enumerator.Current;
            if (entry.Name.EndsWith("_Name") && entry.ObjectType == typeof(string))
                this.Name = (string?)entry.Value!;
            if (entry.Name.EndsWith("_Path") && entry.ObjectType == typeof(string))
                this.Path = (string?)entry.Value!;
        }
    }

    /// <summary>
    /// Gets the name of the item, without the path.
    /// </summary>
    public string Name { get; private set; }
    /// <summary>
    /// Gets the path to the item.
    /// </summary>
    public string Path { get; private set; }

    /// <returns>
    ///     Path to item.
    /// </returns>
    public override string ToString() => this.Path;

    /// <summary>
    /// Entries sort by Path using culture-sensitive comparison, while equality uses ordinal
    /// comparison of Name and Path.
    /// </summary>
    int IComparable<SystemEntryInfo>.CompareTo(SystemEntryInfo? other)
    {
        if (other == null)
            throw new ArgumentNullException("other");

        return string.Compare(this.Path, other.Path);
    }
    int IComparable.CompareTo(object? obj)
    {
        if (obj == null)
            throw new ArgumentNullException("obj");

        // An object that is not a SystemEntryInfo throws InvalidCastException.
        return string.Compare(this.Path, ((SystemEntryInfo)obj).Path);
    }

    /// <summary>
    /// Determines whether the specified <see cref="SystemEntryInfo"/> is equal to this instance.
    /// </summary>
    /// <param name="other">The <see cref="SystemEntryInfo"/> to compare with this instance.</param>
    /// <returns>True if the specified object is equal to this instance; otherwise, false.</returns>
    public bool Equals(SystemEntryInfo? other) => InternalEquals(this, other);
    /// <summary>
    /// Determines whether the specified object is equal to this instance.
    /// </summary>
    /// <param name="obj">The <see cref="Object"/> to compare with this instance.</param>
    /// <returns>True if the specified object is equal to this instance; otherwise, false.</returns>
    public override bool Equals(object? obj) => InternalEquals(this, obj as SystemEntryInfo);
    /// <summary>
    /// Returns the hash code for this instance.
    /// </summary>
    /// <returns>Hash code for this instance.</returns>
    public override int GetHashCode() => SystemEntryInfoComparer.NamePathOrdinal.GetHashCode(this);

    /// <summary>
    /// Gets the names of the drives on the file system. Currently shorthand for <see cref="System.IO.DriveInfo.GetDrives"/>.
    /// </summary>
    /// <returns>Array of drive names.</returns>
    public static string[] GetDriveNames() => System.IO.DriveInfo.GetDrives().Select(s => s.Name).ToArray();

    /// <summary>
    /// Populates a <see cref="SerializationInfo"/> object with the data needed to serialize the object.
    /// </summary>
    /// <param name="info">Object containing serialized values.</param>
    /// <param name="context">Object defining how the object was serialized.</param>
    protected virtual void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        info.AddValue("_Name", this.Name);
        info.AddValue("_Path", this.Path);
    }

    private static bool InternalEquals(SystemEntryInfo? info1, SystemEntryInfo? info2)
    {
        return SystemEntryInfoComparer.NamePathOrdinal.Equals(info1, info2);
    }

    void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context) => this.GetObjectData(info, context);
}
