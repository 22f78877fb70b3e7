/*
 * Base for LDAP directories: derived classes supply synchronous lookups, and each async override
 * only wraps their result in a completed task or an async sequence. The work therefore runs on the
 * calling thread, and the cancellation tokens are never read. The static helpers escape filter
 * values as \XX hex pairs and reverse such escapes. They also turn the leading CN of each memberof
 * distinguished name into a case-insensitive set of group names.
 */
using System.DirectoryServices;
using System.Text.RegularExpressions;
using Privobex.Extensibility.UserDirectories;

namespace Privobex.BuildMaster.Web.Security.UserDirectories;
using UserDirectory = Privobex.Extensibility.UserDirectories.UserDirectory; // the product namespace UserDirectory hides the type

/// <summary>
/// Base implementation of an LDAP compliant directory service.
/// </summary>
public abstract class LdapDirectoryBase : UserDirectory
{
    /// <summary>
    /// Matches one character that must be escaped in a filter value: , \ # + &lt; &gt; ; " = ( ) *.
    /// </summary>
    private static readonly LazyRegex LdapEscapeRegex = new("[,\\\\#+<>;\"=()*]", RegexOptions.Compiled);
    /// <summary>
    /// Matches a backslash followed by two hex digits or, failing that, by any single character.
    /// </summary>
    private static readonly LazyRegex LdapUnescapeRegex = new(@"\\([a-fA-F0-9]{2}|.)", RegexOptions.Compiled);
    /// <summary>
    /// Splits on commas not preceded by a backslash, so "CN=Smith\, J,OU=X" splits into "CN=Smith\,
    /// J" and "OU=X".
    /// </summary>
    private static readonly LazyRegex LdapSplitRegex = new("(?<!\\\\),", RegexOptions.Compiled);

    public abstract IUserDirectoryUser TryGetUser(string userName);
    public abstract IUserDirectoryGroup TryGetGroup(string groupName);
    public abstract IEnumerable<IUserDirectoryUser> FindUsers(string searchTerm);
    public abstract IEnumerable<IUserDirectoryGroup> FindGroups(string searchTerm);
    public abstract IEnumerable<IUserDirectoryUser> GetGroupMembers(string groupName);
    public abstract IUserDirectoryUser TryGetAndValidateUser(string userName, string password);
    public abstract IUserDirectoryUser TryParseLogonUser(string logonUser);

    /// <summary>
    /// Users come before groups; both searches run to completion before the array is returned.
    /// </summary>
    public virtual IEnumerable<IUserDirectoryPrincipal> FindPrincipals(string searchTerm)
        => [.. this.FindUsers(searchTerm), .. this.FindGroups(searchTerm)];

    /// <summary>
    /// TryGetUser runs before the task is built, so its exceptions are thrown directly from this
    /// call rather than stored in the task.
    /// </summary>
    public override Task<IUserDirectoryUser> TryGetUserAsync(string userName, CancellationToken cancellationToken = default)
        => Task.FromResult(this.TryGetUser(userName));
    public override Task<IUserDirectoryGroup> TryGetGroupAsync(string groupName, CancellationToken cancellationToken = default)
        => Task.FromResult(this.TryGetGroup(groupName));
    public override IAsyncEnumerable<IUserDirectoryUser> FindUsersAsync(string searchTerm, CancellationToken cancellationToken = default)
        => this.FindUsers(searchTerm).ToAsyncEnumerable();
    public override IAsyncEnumerable<IUserDirectoryGroup> FindGroupsAsync(string searchTerm, CancellationToken cancellationToken = default)
        => this.FindGroups(searchTerm).ToAsyncEnumerable();
    public override IAsyncEnumerable<IUserDirectoryPrincipal> FindPrincipalsAsync(string searchTerm, CancellationToken cancellationToken = default)
        => this.FindPrincipals(searchTerm).ToAsyncEnumerable();
    public override IAsyncEnumerable<IUserDirectoryUser> GetGroupMembersAsync(string groupName, CancellationToken cancellationToken = default)
        => this.GetGroupMembers(groupName).ToAsyncEnumerable();
    public override Task<IUserDirectoryUser> TryGetAndValidateUserAsync(string userName, string password, CancellationToken cancellationToken = default)
        => Task.FromResult(this.TryGetAndValidateUser(userName, password));
    public override ValueTask<IUserDirectoryUser> TryParseLogonUserAsync(string logonUser, CancellationToken cancellationToken = default)
        => ValueTask.FromResult(this.TryParseLogonUser(logonUser));

    protected static string Escape(string s)
    {
        if (string.IsNullOrEmpty(s))
            return s;
        // Every matched character is ASCII, so the byte cast keeps its value: "a(b" becomes
        // "a\28b" and "*" becomes "\2A".
        return LdapEscapeRegex.Replace(s, m => @"\" + ((byte)m.Value[0]).ToString("X2"));
    }
    protected static string Unescape(string s)
    {
        if (string.IsNullOrEmpty(s))
            return s;
        return LdapUnescapeRegex.Replace(
            s,
            m =>
            {
                // Drops the backslash; a two-character remainder is a hex pair, so "\41" becomes
                // "A", while "\," becomes ",".
                var hex = m.Value[1..];
                if (hex.Length == 2)
                {
                    return ((char)byte.Parse(hex, System.Globalization.NumberStyles.HexNumber)).ToString();
                }
                return hex;
            }
        );
    }
    protected HashSet<string> ExtractGroups(SearchResult result)
    {
        if ((result == null) || !result.Properties.Contains("memberof"))
            return new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        var groups = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // Each value is a distinguished name, such as "CN=Build
        // Admins,OU=Groups,DC=corp,DC=local", which yields "Build Admins".
        foreach (var groupName in result.Properties["memberof"])
        {
            var splitGroup = LdapSplitRegex.Split(groupName.ToString());
            foreach (var list in splitGroup)
            {
                string[] keyValue;
                // Only a "CN" key in the first component is matched, whatever its case, and a value
                // holding '=' keeps just the part before it.
                keyValue = list.Split('=');
                if (string.Equals(keyValue[0], "CN", StringComparison.OrdinalIgnoreCase))
                {
                    var truncatedValue = Unescape(keyValue[1]);
                    // Names that repeat across memberof values collapse into one entry, ignoring
                    // case.
                    _ = groups.Add(truncatedValue);
                }
                // Ends the loop after the first component, so later components such as OU or DC
                // are never examined.
                break;
            }
        }

        return groups;
    }

    internal static string GetSearchResultPropertyValue(SearchResult sr, string propertyName)
    {
        var values = sr.Properties[propertyName];
        // A property with no values gives an empty string, and only the first value is used when
        // there are several.
        if (values.Count == 0)
            return string.Empty;

        return values[0].ToString();
    }
}
