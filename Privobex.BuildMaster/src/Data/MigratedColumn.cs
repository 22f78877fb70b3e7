/*
 * Describes a column by its name and a ToLower flag, and holds fixed, ordered column lists for
 * specific tables, keyed by table name.
 */
using System.Collections.Frozen;
using System.Collections.Immutable;
using System.Runtime.InteropServices;

namespace Privobex.BuildMaster.Data;

public sealed class MigratedColumn(string name, bool toLower = false)
{
    /// <summary>
    /// Each list is written as plain strings that become MigratedColumn instances, with ToLower set
    /// to false, through the implicit conversion below; AsImmutableArray wraps the array without
    /// copying it.
    /// </summary>
    public static readonly FrozenDictionary<string, ImmutableArray<MigratedColumn>> ExplicitDefinitions = new Dictionary<string, ImmutableArray<MigratedColumn>>
    {
        ["ConfigurationFileVersions"] = ImmutableCollectionsMarshal.AsImmutableArray<MigratedColumn>(
        [
            "ConfigurationFile_Id",
            "Instance_Name",
            "Version_Number",
            "VersionNotes_Text",
            "File_Date",
            "File_Bytes",
            "CreatedBy_User_Name",
            "CreatedOn_Date"
        ])
    }.ToFrozenDictionary();

    public string Name { get; } = name;
    public bool ToLower { get; } = toLower;
    public static implicit operator MigratedColumn(string name) => new(name);
}
