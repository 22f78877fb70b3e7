using System;
using System.Linq;

namespace Privobex.BuildMaster.Web.Security.UserDirectory
{
    public sealed class DomainId : IEquatable<DomainId>
    {
        /// <summary>
        /// Id must be non-empty. Domain may be null, which GetHashCode allows for.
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

        /// <summary>
        /// Splits the user principal name at its first '@' into id and domain. If no id results,
        /// sAMAccountName and then name are tried. If no domain results, the DC components of the
        /// entry path are joined with dots, e.g. CN=Build,OU=Staff,DC=corp,DC=local gives
        /// corp.local. Returns null when either part is still blank.
        /// </summary>
        public static DomainId GetFromSearchResult(System.DirectoryServices.SearchResult result)
        {
            string id = null;
            string domain = null;

            string upn = LdapDirectoryBase.GetSearchResultPropertyValue(result, "userPrincipalName");
            if (!string.IsNullOrWhiteSpace(upn))
            {
                var parts = upn.Split(new[] { '@' }, 2, StringSplitOptions.RemoveEmptyEntries);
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
                domain = string.Join(".", result.Path.Split(',')
                    .Where(p => p.StartsWith("DC=", StringComparison.OrdinalIgnoreCase))
                    .Select(p => p.Substring("DC=".Length)));

            if (string.IsNullOrWhiteSpace(id) || string.IsNullOrWhiteSpace(domain))
                return null;

            return new DomainId(domain, id);
        }
        /// <summary>
        /// Works like GetFromSearchResult but ignores the principal name, always taking the id from
        /// sAMAccountName or name and the domain from the path's DC parts.
        /// </summary>
        public static DomainId GetFromSearchResultEx(System.DirectoryServices.SearchResult result)
        {
            string id = LdapDirectoryBase.GetSearchResultPropertyValue(result, "sAMAccountName");
            if (string.IsNullOrWhiteSpace(id))
                id = LdapDirectoryBase.GetSearchResultPropertyValue(result, "name");

            string domain = string.Join(".", result.Path.Split(',')
                .Where(p => p.StartsWith("DC=", StringComparison.OrdinalIgnoreCase))
                .Select(p => p.Substring("DC=".Length)));

            if (string.IsNullOrWhiteSpace(id) || string.IsNullOrWhiteSpace(domain))
                return null;

            return new DomainId(domain, id);
        }

        public static DomainId Parse(string principalName)
        {
            var parts = principalName.Split(new[] { '@' }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 2)
                return new DomainId(parts[1], parts[0]);

            parts = principalName.Split(new[] { '\\' }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 2)
                return new DomainId(parts[0], parts[1]);

            return null;
        }

        public bool Equals(DomainId other)
        {
            if (ReferenceEquals(this, other))
                return true;
            if (other == null)
                return false;

            return string.Equals(this.Domain, other.Domain, StringComparison.OrdinalIgnoreCase)
                && string.Equals(this.Id, other.Id, StringComparison.OrdinalIgnoreCase);
        }
        public override bool Equals(object obj)
        {
            return this.Equals(obj as DomainId);
        }

        /// <summary>
        /// Uses the same case-insensitive comparer as Equals, so values that differ only by case
        /// hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return (this.Domain == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(this.Domain)) ^ StringComparer.OrdinalIgnoreCase.GetHashCode(this.Id);
        }
        public override string ToString()
        {
            return this.Id + "@" + this.Domain;
        }
    }
}
