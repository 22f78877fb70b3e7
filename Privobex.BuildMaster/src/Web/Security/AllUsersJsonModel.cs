/*
 * Holds all users, their group memberships and the group list as a JSON-serializable model for
 * export and import. The constructor joins user rows to user-group rows by user name, and Equals
 * compares both lists without regard to order. ValidateForImport turns null lists into empty ones
 * and checks names for duplicates and reserved values. It also checks each user's groups against
 * the declared and reserved group names.
 */
using Privobex.BuildMaster.Data.Tables;
using Privobex.Extensibility.UserDirectories;
using Newtonsoft.Json;

namespace Privobex.BuildMaster.Web.Security;
using Users = Privobex.BuildMaster.Data.Tables.Users; // the product namespace Users hides the type

public sealed class AllUsersJsonModel : IEquatable<AllUsersJsonModel>
{
    public AllUsersJsonModel()
    {
    }
    public AllUsersJsonModel(IList<Users> users, IList<UserGroups> userGroups, IList<Groups> groups, bool hidePasswordBytes = false)
    {
        // GroupJoin keeps every user and gives those with no user-group rows an empty membership;
        // hidePasswordBytes is passed through to each UserJsonModel.
        this.Users = [.. users.GroupJoin(userGroups, u => u.User_Name, g => g.User_Name, (u, ugroups) => new UserJsonModel(u, ugroups, hidePasswordBytes))];

        this.Groups = groups.Select(g => g.Group_Name).ToArray() ?? [];
    }

    /// <summary>
    /// User names an imported user may not take; ValidateForImport compares them ignoring case.
    /// </summary>
    internal static IEnumerable<string> ReservedUserNames { get; } = [UserDirectory.AnonymousUser.Name, UserDirectory.ApiKeyUser.Name];
    /// <summary>
    /// Group names that always count as valid memberships during import, even when they are absent
    /// from Groups.
    /// </summary>
    internal static IEnumerable<string> ReservedGroupNames = [UserDirectory.EveryoneGroup.Name, UserDirectory.AuthenticatedGroup.Name];

    [JsonProperty("users")]
    public UserJsonModel[]? Users { get; set; }

    [JsonProperty("groups")]
    public string[]? Groups { get; set; }

    public static bool Equals(AllUsersJsonModel? model1, AllUsersJsonModel? model2)
    {
        if (ReferenceEquals(model1, model2)) return true;
        if (model1 == null || model2 == null) return false;

        return AreEquivalent(model1.Users, model2.Users) && AreEquivalent(model1.Groups, model2.Groups);
    }

    public bool Equals(AllUsersJsonModel? other) => Equals(this, other);
    public override bool Equals(object? obj) => this.Equals(obj as AllUsersJsonModel);
    /// <summary>
    /// Combines only the two counts, with the user count shifted left ten bits. For example, 2
    /// users and 3 groups give 2048 | 3 = 2051. Counts do not depend on order, which matches
    /// Equals.
    /// </summary>
    public override int GetHashCode() => (this.Users?.Length ?? 0) << 10 | (this.Groups?.Length ?? 0);

    public void Write(JsonTextWriter writer) => new JsonSerializer().Serialize(writer, this);
    public void Write(TextWriter writer, bool indent)
    {
        var jsonWriter = new JsonTextWriter(writer);
        jsonWriter.Formatting = indent ? Formatting.Indented : Formatting.None;
        this.Write(jsonWriter);
    }
    public override string ToString()
    {
        using var writer = new StringWriter();
        this.Write(writer, true);
        writer.Flush();
        return writer.ToString();
    }

    /// <summary>
    /// Same order-insensitive check as in AllPrivilegesJsonModel: null and empty are equal, lengths
    /// must match, and every element of the first array must occur in the second.
    /// </summary>
    internal static bool AreEquivalent<T>(T[]? array1, T[]? array2) where T : IEquatable<T>
    {
        var count = array1?.Length ?? 0;
        if (count != (array2?.Length ?? 0))
            return false;

        if (count > 0)
        {
            foreach (var value in array1!)
            {
                if (Array.IndexOf(array2!, value) < 0)
                    return false;
            }
        }

        return true;
    }
    public void ValidateForImport()
    {
        // Null lists become empty so the checks below never iterate over null.
        this.Users ??= [];
        this.Groups ??= [];
        ValidateUniqueNames(this.Users);
        ValidateUniqueGroupNames(this.Groups);

        // A user's group is valid if it is declared in Groups or is one of ReservedGroupNames,
        // matched ignoring case.
        var validGroupNames = ReservedGroupNames.Concat(this.Groups).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var reserved = ReservedUserNames.ToHashSet(StringComparer.OrdinalIgnoreCase);
        foreach (var item in this.Users)
        {
            // Each user validates itself before its name and groups are checked here.
            item.ValidateForImport();

            if (reserved.Contains(item.UserName))
                throw new InvalidOperationException($"Cannot import user \"{item.UserName}\" because it has the same name as a reserved user name");

            // Only the first unknown group is reported, and the whole import stops at the first
            // user that fails.
            var badName = GetFirstInvalidName(item.Groups, validGroupNames);
            if (badName != null)
                throw new InvalidOperationException($"Unknown group \"{badName}\" specified in user {item.UserName}.");
        }

        var badGroupName = GetFirstInvalidName(ReservedGroupNames, validGroupNames);
        if (badGroupName != null)
            throw new InvalidOperationException($"Cannot import group \"{badGroupName}\" because it has the same name as a reserved group name");
    }

    private static void ValidateUniqueNames(UserJsonModel[] items)
    {
        var hashSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var item in items)
        {
            if (item == null)
                throw new InvalidOperationException("Null value in list of users.");
            if (string.IsNullOrEmpty(item.UserName))
                throw new InvalidOperationException("Missing name of user.");
            if (!hashSet.Add(item.UserName))
                throw new InvalidOperationException("Duplicate user: " + item.UserName);
        }
    }
    private static void ValidateUniqueGroupNames(string[] items)
    {
        var hashSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var item in items)
        {
            // Null is tested before emptiness so the two cases give different messages.
            if (item == null)
                throw new InvalidOperationException("Null value in list of groups.");
            if (string.IsNullOrEmpty(item))
                throw new InvalidOperationException("Missing name of group.");
            if (!hashSet.Add(item))
                throw new InvalidOperationException("Duplicate group: " + item);
        }
    }

    /// <summary>
    /// Returns the first name not found in validNames, using that set's own comparer. Returns null
    /// when every name is valid, including when names is empty.
    /// </summary>
    private static string? GetFirstInvalidName(IEnumerable<string> names, HashSet<string> validNames)
    {
        foreach (var name in names)
        {
            if (!validNames.Contains(name))
                return name;
        }

        return null;
    }
}
