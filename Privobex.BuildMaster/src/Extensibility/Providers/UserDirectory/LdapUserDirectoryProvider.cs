using System.DirectoryServices;
using Privobex.BuildMaster.Web.Security.UserDirectories;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Extensibility.Providers.UserDirectory;

/// <summary>
/// The older provider over an LDAP directory (Active Directory), looked up as
/// <see cref="LdapDirectory"/> does, from the search root it is configured with.
/// </summary>
public sealed class LdapUserDirectoryProvider : UserDirectoryProviderBase
{
    /// <summary>The LDAP path searched; empty for the directory of the process's domain.</summary>
    [Persistent]
    public string SearchRootPath { get; set; }
    [Persistent]
    public string SearchRootUserName { get; set; }
    [Persistent]
    public string SearchRootPassword { get; set; }

    /// <summary>The user with its direct groups (the common names its memberOf attribute lists).</summary>
    public override UserInfo GetUser(string userName)
    {
        var user = this.CreateDirectory().TryGetUser(userName);
        if (user == null)
            return null;

        using var searcher = new DirectorySearcher(this.CreateSearchRoot(), "(&(objectCategory=user)(sAMAccountName=" + Escape(user.Name) + "))", ["memberof"]);
        var groups = searcher.FindOne()?.Properties["memberof"].Cast<object>().Select(g => CommonName(g.ToString())) ?? [];
        return new UserInfo(user.Name, user.DisplayName, groups);
    }

    public override GroupInfo GetGroup(string groupName)
    {
        var group = this.CreateDirectory().TryGetGroup(groupName);
        return group == null ? null : new GroupInfo(group.Name);
    }

    public override IEnumerable<IPrincipalInfo> FindUsers(string searchText)
        => this.CreateDirectory().FindUsers(searchText).Select(u => new UserInfo(u.Name, u.DisplayName)).ToList();

    public override IEnumerable<IPrincipalInfo> FindGroups(string searchText)
        => this.CreateDirectory().FindGroups(searchText).Select(g => new GroupInfo(g.Name)).ToList();

    public override IEnumerable<IPrincipalInfo> FindUsersAndGroups(string searchText) => this.FindUsers(searchText).Concat(this.FindGroups(searchText));

    /// <summary>Binds to the search root, which throws when the directory can't be reached.</summary>
    public override void ValidateConnection()
    {
        using var root = this.CreateSearchRoot();
        _ = root.NativeObject;
    }

    public override string ToString() => string.IsNullOrWhiteSpace(this.SearchRootPath) ? "LDAP" : "LDAP (" + this.SearchRootPath + ")";

    private LdapDirectory CreateDirectory() => new()
    {
        SearchRootPath = this.SearchRootPath,
        SearchRootUserName = this.SearchRootUserName,
        SearchRootPassword = this.SearchRootPassword
    };

    private DirectoryEntry CreateSearchRoot()
    {
        if (string.IsNullOrWhiteSpace(this.SearchRootPath))
            return new DirectoryEntry();
        if (string.IsNullOrEmpty(this.SearchRootUserName) || string.IsNullOrEmpty(this.SearchRootPassword))
            return new DirectoryEntry(this.SearchRootPath);
        return new DirectoryEntry(this.SearchRootPath, this.SearchRootUserName, this.SearchRootPassword);
    }

    /// <summary>The first CN of a distinguished name, e.g. "Ops" of "CN=Ops,OU=Groups,DC=corp".</summary>
    private static string CommonName(string distinguishedName)
    {
        var first = distinguishedName.Split(',')[0];
        return first.StartsWith("CN=", StringComparison.OrdinalIgnoreCase) ? first.Substring(3) : distinguishedName;
    }

    /// <summary>Escapes the characters that would change an LDAP filter (RFC 4515).</summary>
    private static string Escape(string value)
        => value.Replace("\\", "\\5c").Replace("*", "\\2a").Replace("(", "\\28").Replace(")", "\\29").Replace("\0", "\\00");
}
