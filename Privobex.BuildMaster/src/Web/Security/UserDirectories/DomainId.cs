/*
 * Identifies a directory principal by a domain and an id, with equality and hashing both ignoring
 * case so instances can serve as set or dictionary keys. Instances come from LDAP search results
 * or are parsed from "id@domain" or "domain\id" strings. The search-result readers prefer
 * userPrincipalName, fall back to sAMAccountName or name for the id, and fall back to the DC=
 * parts of the entry path for the domain.
 */
using System;
using System.DirectoryServices;
using System.Linq;

namespace Privobex.BuildMaster.Web.Security.UserDirectories;

public sealed class DomainId : IEquatable<DomainId>
{
    /// <summary>
    /// The id must be non-empty, and an empty string also raises ArgumentNullException; the domain
    /// may be null, which Equals and GetHashCode allow for.
    /// </summary>
    public DomainId(string domain, string id)
    {
        if (string.IsNullOrEmpty(id))
            throw new ArgumentNullException(nameof(id));

        this.Domain = domain;
        this.Id = id;
    }

    public string Domain { get; }
    public string Id { get; }

    public static DomainId GetFromSearchResult(SearchResult result)
    {
        string id = null;
        string domain = null;

        string principalName = LdapDirectoryBase.GetSearchResultPropertyValue(result, "userPrincipalName");
        if (!string.IsNullOrWhiteSpace(principalName))
        {
            // A count of 2 splits only at the first '@', so any later '@' stays inside the domain
            // part.
            string[] parts = principalName.Split(['@'], 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length > 0)
            {
                id = parts[0];
                if (parts.Length > 1)
                    domain = parts[1];
            }
        }

        if (string.IsNullOrWhiteSpace(id))
        {
            id = LdapDirectoryBase.GetSearchResultPropertyValue(result, "sAMAccountName");
            if (string.IsNullOrWhiteSpace(id))
                id = LdapDirectoryBase.GetSearchResultPropertyValue(result, "name");
        }

        if (string.IsNullOrWhiteSpace(domain))
        {
            domain = string.Join(".", result.Path
                .Split(',')
                .Where(p => p.StartsWith("DC=", StringComparison.OrdinalIgnoreCase))
                .Select(p => p.Substring("DC=".Length)));
        }

        if (string.IsNullOrWhiteSpace(id) || string.IsNullOrWhiteSpace(domain))
            return null;

        return new DomainId(domain, id);
    }
    /// <summary>
    /// Unlike GetFromSearchResult, it ignores userPrincipalName, so the domain always comes from
    /// the DC= parts of the path.
    /// </summary>
    public static DomainId GetFromSearchResultEx(SearchResult result)
    {
        string id = LdapDirectoryBase.GetSearchResultPropertyValue(result, "sAMAccountName");
        if (string.IsNullOrWhiteSpace(id))
            id = LdapDirectoryBase.GetSearchResultPropertyValue(result, "name");

        string domain = string.Join(".", result.Path
            .Split(',')
            .Where(p => p.StartsWith("DC=", StringComparison.OrdinalIgnoreCase))
            .Select(p => p.Substring("DC=".Length)));

        if (string.IsNullOrWhiteSpace(id) || string.IsNullOrWhiteSpace(domain))
            return null;

        return new DomainId(domain, id);
    }
    public static DomainId Parse(string principalName)
    {
        var parts = principalName.Split(['@'], 2, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 2)
            return new DomainId(parts[1], parts[0]);

        parts = principalName.Split(['\\'], 2, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 2)
            return new DomainId(parts[0], parts[1]);

        return null;
    }

    public bool Equals(DomainId other)
    {
        if (object.ReferenceEquals(this, other))
            return true;
        if (other == null)
            return false;

        return string.Equals(this.Domain, other.Domain, StringComparison.OrdinalIgnoreCase)
            && string.Equals(this.Id, other.Id, StringComparison.OrdinalIgnoreCase);
    }
    public override bool Equals(object obj) => this.Equals(obj as DomainId);
    /// <summary>
    /// Hashes ignore case in the same way as Equals, and a null Domain adds 0, so equal instances
    /// always hash alike.
    /// </summary>
    public override int GetHashCode() => (this.Domain == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(this.Domain)) ^ StringComparer.OrdinalIgnoreCase.GetHashCode(this.Id);
    /// <summary>
    /// The output is "id@domain", which Parse reads back when both parts are non-empty.
    /// </summary>
    public override string ToString() => this.Id + '@' + this.Domain;
}
