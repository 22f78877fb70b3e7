/*
 * Represents one privilege grant as JSON: a principal, whether that principal is a user, whether
 * the grant is restricted, and the environment, application and application group it is scoped to.
 * It is built from a Privileges_Extended row and compared field by field, with names matched
 * ignoring case. Before import it is checked for a principal name.
 */
using Privobex.BuildMaster.Data.Tables;
using Newtonsoft.Json;

namespace Privobex.BuildMaster.Web.Security;

public sealed class PermissionJsonModel : IEquatable<PermissionJsonModel>
{
    /// <summary>
    /// Gets or sets the principal name (user or group).
    /// </summary>
    [JsonProperty("principalName", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public string? PrincipalName { get; set; }

    /// <summary>
    /// Gets or sets a value indicating if the principal is a user instead of a group.
    /// </summary>
    [JsonProperty("isUser", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public bool IsUser { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the privilege is restricted or unrestricted.
    /// </summary>
    [JsonProperty("restrict", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public bool Restrict { get; set; }

    /// <summary>
    /// Gets or sets the name of the environment.
    /// </summary>
    [JsonProperty("environmentName", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public string? EnvironmentName { get; set; }

    /// <summary>
    /// Gets or sets the name of the application.
    /// </summary>
    [JsonProperty("applicationName", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public string? ApplicationName { get; set; }

    /// <summary>
    /// Gets or sets the name of the application group.
    /// </summary>
    [JsonProperty("applicationGroupName", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public string? ApplicationGroupName { get; set; }

    public PermissionJsonModel()
    {
    }

    /// <summary>
    /// Row codes map to flags. Principal type "U" sets IsUser and any other code means a group.
    /// Privilege type "G" gives an unrestricted grant, and any other code, including null, sets
    /// Restrict.
    /// </summary>
    public PermissionJsonModel(Privileges_Extended p)
    {
        this.PrincipalName = p.Principal_Name;
        this.IsUser = p.PrincipalType_Code == "U";
        this.Restrict = p.PrivilegeType_Code != "G";
        this.EnvironmentName = p.Environment_Name;
        this.ApplicationName = p.Application_Name;
        this.ApplicationGroupName = p.ApplicationGroup_Name;
    }
    public static bool Equals(PermissionJsonModel? privilege1, PermissionJsonModel? privilege2)
    {
        if (ReferenceEquals(privilege1, privilege2))
            return true;
        if (privilege1 is null || privilege2 is null)
            return false;
        // Requires privilege1.PrincipalName to be non-null, which ValidateForImport ensures for
        // imported models; the comparison ignores case under the invariant culture.
        if (!privilege1.PrincipalName!.Equals(privilege2.PrincipalName, StringComparison.InvariantCultureIgnoreCase))
            return false;
        // The two flags must match exactly, while the three scope names below use the same
        // case-insensitive rule as the principal.
        if (privilege1.IsUser != privilege2.IsUser)
            return false;
        if (privilege1.Restrict != privilege2.Restrict)
            return false;
        // string.Equals treats two nulls as equal and null against any string, even an empty one,
        // as different. So an unscoped grant never matches one scoped to an empty name.
        if (!string.Equals(privilege1.EnvironmentName, privilege2.EnvironmentName, StringComparison.InvariantCultureIgnoreCase))
            return false;
        if (!string.Equals(privilege1.ApplicationName, privilege2.ApplicationName, StringComparison.InvariantCultureIgnoreCase))
            return false;
        if (!string.Equals(privilege1.ApplicationGroupName, privilege2.ApplicationGroupName, StringComparison.InvariantCultureIgnoreCase))
            return false;
        return true;
    }

    public bool Equals(PermissionJsonModel? other) => Equals(this, other);
    public override bool Equals(object? obj) => this.Equals(obj as PermissionJsonModel);
    /// <summary>
    /// Folds the six fields into the seed in declaration order; each step multiplies by -1521134295
    /// and adds the field's hash, and null strings add 0.
    /// </summary>
    public override int GetHashCode()
    {
        int hashCode = -1911770394;
        hashCode = hashCode * -1521134295 + EqualityComparer<string?>.Default.GetHashCode(PrincipalName);
        hashCode = hashCode * -1521134295 + IsUser.GetHashCode();
        hashCode = hashCode * -1521134295 + Restrict.GetHashCode();
        hashCode = hashCode * -1521134295 + EqualityComparer<string?>.Default.GetHashCode(EnvironmentName);
        hashCode = hashCode * -1521134295 + EqualityComparer<string?>.Default.GetHashCode(ApplicationName);
        hashCode = hashCode * -1521134295 + EqualityComparer<string?>.Default.GetHashCode(ApplicationGroupName);
        return hashCode;
    }

    public void ValidateForImport()
    {
        // Names that are blank or only whitespace fail too, not just null or empty ones.
        if (string.IsNullOrWhiteSpace(this.PrincipalName))
            throw new InvalidOperationException("Missing principal name property.");
    }
}
