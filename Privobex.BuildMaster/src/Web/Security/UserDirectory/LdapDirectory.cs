/*
 * Implements a user directory over LDAP or a single Active Directory domain using
 * System.DirectoryServices searches. Most lookups build their searcher through CreateUserSearcher
 * or CreateGroupSearcher, which combine the caller's filter with the configured user or group base
 * filter. The attribute names used in filters and results are configurable and persisted. Users
 * are returned as LdapUser objects holding their directly listed groups. On the first membership
 * check that misses, those groups are expanded to all transitive parent groups through the
 * GetParentGroups methods. Group members are collected by walking nested groups with an explicit
 * stack.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.DirectoryServices;
using System.Linq;
using Privobex.Extensibility.UserDirectories;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Web.Security.UserDirectory
{
    [DisplayName("LDAP or Single Domain Active Directory (Legacy)")]
    [Description("BuildMaster will use the user and group information of a single domain or a generic LDAP directory.")]
    public sealed class LdapDirectory : LdapDirectoryBase
    {
        /// <summary>
        /// Defaults suited to Active Directory: sAMAccountName identifies users, name identifies
        /// groups, and memberof lists a user's groups.
        /// </summary>
        public LdapDirectory()
        {
            this.UserNamePropertyName = "sAMAccountName";
            this.GroupNamePropertyName = "name";
            this.DisplayNamePropertyName = "displayName";
            this.EmailAddressPropertyName = "mail";
            this.GroupNamesPropertyName = "memberof";
            this.UsersFilterBase = "(objectCategory=user)";
            this.GroupsFilterBase = "(objectCategory=group)";
        }

        /// <summary>
        /// LDAP path of the search root; when blank, searches run from the default root.
        /// </summary>
        [Persistent]
        public string SearchRootPath { get; set; }
        [Persistent]
        public string UserNamePropertyName { get; set; }
        [Persistent]
        public string GroupNamePropertyName { get; set; }
        [Persistent]
        public string DisplayNamePropertyName { get; set; }
        [Persistent]
        public string EmailAddressPropertyName { get; set; }
        [Persistent]
        public string GroupNamesPropertyName { get; set; }
        [Persistent]
        public string UsersFilterBase { get; set; }
        [Persistent]
        public string GroupsFilterBase { get; set; }

        public override IUserDirectoryUser TryGetUser(string userName)
        {
            if (string.IsNullOrEmpty(userName))
                throw new ArgumentNullException(nameof(userName));

            // Exact match on the configured user-name attribute, combined with the user base
            // filter. Returns null when nothing matches or when the match has no user name.
            using (var searcher = this.CreateUserSearcher($"({this.UserNamePropertyName}={Escape(userName)})"))
            {
                var result = searcher.FindOne();
                if (result == null)
                    return null;

                return this.CreateUserFromSearchResult(result);
            }
        }
        /// <summary>
        /// Binds with the supplied credentials, so finding the user also checks the password. A
        /// DirectoryServicesCOMException, such as one from a failed bind, is reported as null
        /// rather than thrown.
        /// </summary>
        public override IUserDirectoryUser TryGetAndValidateUser(string userName, string password)
        {
            if (string.IsNullOrEmpty(userName))
                throw new ArgumentNullException(nameof(userName));

            string escapedUserName = Escape(userName);

            using (var entry = new DirectoryEntry(AH.NullIf(this.SearchRootPath, string.Empty), userName, password))
            using (var searcher = new DirectorySearcher(entry, this.UserNamePropertyName + "=" + escapedUserName))
            {
                try
                {
                    var result = searcher.FindOne();
                    if (result == null)
                        return null;

                    return this.CreateUserFromSearchResult(result);
                }
                catch (DirectoryServicesCOMException)
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// Looks up a group by exact CN and names it by the configured user-name attribute. Returns
        /// null when no group matches or when that attribute is missing.
        /// </summary>
        public override IUserDirectoryGroup TryGetGroup(string groupName)
        {
            if (string.IsNullOrEmpty(groupName))
                throw new ArgumentNullException(nameof(groupName));

            groupName = Escape(groupName);
            string filter = $"(CN={groupName})";

            using (var searcher = this.CreateGroupSearcher(filter))
            {
                if (!string.IsNullOrEmpty(this.SearchRootPath))
                    searcher.SearchRoot = new DirectoryEntry(this.SearchRootPath);

                searcher.Filter = filter;

                var result = searcher.FindOne();
                if (result == null || result.Properties[this.UserNamePropertyName].Count == 0)
                    return null;

                return new BasicGroupInfo(result.Properties[this.UserNamePropertyName][0].ToString());
            }
        }
        public override IEnumerable<IUserDirectoryUser> FindUsers(string searchTerm)
        {
            if (string.IsNullOrEmpty(searchTerm))
                return Enumerable.Empty<IUserDirectoryUser>();

            searchTerm = Escape(searchTerm);
            string filter = $"({this.UserNamePropertyName}={searchTerm}*)";
            // The filter is built from the inside out: a prefix match on the user name, ORed with
            // the display name, then ORed with the email. A term therefore matches the start of
            // any of the three.
            filter = $"|({this.DisplayNamePropertyName}={searchTerm}*)({filter})";
            filter = $"|({this.EmailAddressPropertyName}={searchTerm}*)({filter})";

            var results = new List<LdapUser>();
            using (var searcher = this.CreateUserSearcher(filter))
            {
                using (var found = searcher.FindAll())
                foreach (SearchResult result in found)
                {
                    // Entries without a user name yield null and are skipped.
                    var user = this.CreateUserFromSearchResult(result);
                    if (user != null)
                        results.Add(user);
                }
            }

            return results;
        }
        public override IEnumerable<IUserDirectoryGroup> FindGroups(string searchTerm)
        {
            if (string.IsNullOrWhiteSpace(searchTerm))
                return Enumerable.Empty<IUserDirectoryGroup>();

            searchTerm = Escape(searchTerm);
            // Prefix match on CN; a blank term returns an empty result without querying.
            string filter = $"(CN={searchTerm}*)";

            var results = new List<BasicGroupInfo>();
            using (var searcher = this.CreateGroupSearcher(filter))
            {
                using (var found = searcher.FindAll())
                foreach (SearchResult result in found)
                {
                    // Groups lacking the user-name attribute are skipped.
                    if (result.Properties[this.UserNamePropertyName].Count > 0)
                        results.Add(new BasicGroupInfo(result.Properties[this.UserNamePropertyName][0].ToString()));
                }
            }

            return results;
        }
        public override IUserDirectoryUser TryParseLogonUser(string logonUser)
        {
            if (string.IsNullOrEmpty(logonUser))
                throw new ArgumentNullException(nameof(logonUser));

            var id = DomainId.Parse(logonUser);
            if (id != null)
                return this.TryGetUser(id.Id);

            return null;
        }
        public override IEnumerable<IUserDirectoryUser> GetGroupMembers(string groupName)
        {
            if (string.IsNullOrEmpty(groupName))
                throw new ArgumentNullException(nameof(groupName));

            return this.GetGroupMembersInternal(groupName);
        }

        /// <summary>
        /// Walks nested groups depth-first with an explicit stack instead of recursion. Each popped
        /// account name is looked up as either a user or a group. A group is expanded only once, by
        /// pushing the account names of its members. A user is added only once, so nested and
        /// cyclic memberships yield each user a single time.
        /// </summary>
        private IEnumerable<IUserDirectoryUser> GetGroupMembersInternal(string samAccountName)
        {
            var users = new List<IUserDirectoryUser>();
            var userStack = new Stack<string>();
            var addedUsers = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var addedGroups = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            userStack.Push(samAccountName);
            // Caps the walk: reaching the 10000th pop throws rather than continuing through a huge
            // tree.
            int maxIterations = 10000;
            while (userStack.Count > 0)
            {
                if(--maxIterations == 0)
                    throw new InvalidOperationException("10000 users and groups were iterated attempting to get LDAP group members.");

                string user = userStack.Pop();
                if (!string.IsNullOrEmpty(user))
                {
                    // This searcher is built directly rather than through CreateSearcher. It
                    // therefore matches samAccountName on users or groups without the configured
                    // base filters, search root or property list.
                    using (var searcher = new DirectorySearcher("(&(|(objectCategory=user)(objectCategory=group))(samAccountName=" + Escape(user) + "))"))
                    {
                        var sr = searcher.FindOne();
                        if (sr == null)
                            continue;

                        if (sr.Properties["objectclass"].Contains("group"))
                        {
                            if (addedGroups.Contains(user) || !sr.Properties.Contains("member"))
                                continue; // group already expanded, or group is empty

                            addedGroups.Add(user);
                            foreach (var member in sr.Properties["member"])
                            {
                                using (var entry = new DirectoryEntry("LDAP://" + member.ToString()))
                                {
                                    if (entry.Properties.Contains("samaccountname"))
                                    {
                                        string memberSamAccountName = entry.Properties["samaccountname"].Value.ToString();
                                        userStack.Push(memberSamAccountName);
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (addedUsers.Add(user))
                                users.Add(CreateUserFromSearchResult(sr));
                        }
                    }
                }
            }

            return users.Select(u => u);
        }
        /// <summary>
        /// Adds the user's direct groups to groupList and, when recurse is set, their ancestors
        /// too. HashSet.Add returns false for a group already seen, which stops recursion into it,
        /// so cyclic nesting terminates.
        /// </summary>
        private void GetParentGroupsOfUser(string userName, HashSet<string> groupList, bool recurse)
        {
            string escapedUserName = Escape(userName);
            using (var searcher = this.CreateUserSearcher($"({this.UserNamePropertyName}={escapedUserName})"))
            {
                var user = searcher.FindOne();
                if (user == null)
                    return;

                foreach (string group in this.ExtractGroups(user))
                {
                    if (groupList.Add(group) && recurse)
                        this.GetParentGroupsOfGroup(group, groupList, true);
                }
            }
        }
        /// <summary>
        /// Same as GetParentGroupsOfUser, except the name is looked up as a group by the configured
        /// group-name attribute.
        /// </summary>
        private void GetParentGroupsOfGroup(string userName, HashSet<string> groupList, bool recurse)
        {
            string escapedUserName = Escape(userName);
            using (var searcher = this.CreateGroupSearcher($"({this.GroupNamePropertyName}={escapedUserName})"))
            {
                var group = searcher.FindOne();
                if (group == null)
                    return;

                foreach (string p in this.ExtractGroups(group))
                {
                    if (groupList.Add(p) && recurse)
                        this.GetParentGroupsOfGroup(p, groupList, true);
                }
            }
        }

        /// <summary>
        /// Shared base for the configured searches: results are sorted by name in ascending order,
        /// and only the user-name, display-name, email and group-list attributes are loaded.
        /// </summary>
        private DirectorySearcher CreateSearcher()
        {
            var searcher = new DirectorySearcher { Sort = new SortOption("name", SortDirection.Ascending) };
            if (!string.IsNullOrWhiteSpace(this.SearchRootPath))
                searcher.SearchRoot = new DirectoryEntry(this.SearchRootPath);

            searcher.PropertiesToLoad.AddRange(new[] { this.UserNamePropertyName, this.DisplayNamePropertyName, this.EmailAddressPropertyName, this.GroupNamesPropertyName });
            return searcher;
        }
        /// <summary>
        /// With no filter, the base filter alone is used. Otherwise the filter and the base filter
        /// are each wrapped in parentheses and ANDed, so both must match.
        /// </summary>
        private DirectorySearcher CreateUserSearcher(string filter = null)
        {
            if (string.IsNullOrEmpty(filter))
                filter = this.UsersFilterBase;
            else
                filter = $"(&({filter})({this.UsersFilterBase}))";

            var searcher = this.CreateSearcher();
            searcher.Filter = filter;
            return searcher;
        }
        /// <summary>
        /// A non-empty filter is ANDed with the group base filter in the same way as for users.
        /// </summary>
        private DirectorySearcher CreateGroupSearcher(string filter = null)
        {
            if (string.IsNullOrEmpty(filter))
                filter = this.UsersFilterBase;
            else
                filter = $"(&({filter})({this.GroupsFilterBase}))";

            var searcher = this.CreateSearcher();
            searcher.Filter = filter;
            return searcher;
        }
        /// <summary>
        /// Returns null when the entry lacks the user-name attribute; every caller in this class
        /// either skips that null or passes it on.
        /// </summary>
        private LdapUser CreateUserFromSearchResult(SearchResult sr)
        {
            string userName = LdapDirectoryBase.GetSearchResultPropertyValue(sr, this.UserNamePropertyName);
            if (string.IsNullOrEmpty(userName))
                return null;

            return new LdapUser(
                userName,
                LdapDirectoryBase.GetSearchResultPropertyValue(sr, this.DisplayNamePropertyName),
                LdapDirectoryBase.GetSearchResultPropertyValue(sr, this.EmailAddressPropertyName),
                this.ExtractGroups(sr),
                this
            );
        }

        /// <summary>
        /// Caches the user's groups, starting with the direct ones from the search result, and
        /// widens them once on demand.
        /// </summary>
        private sealed class LdapUser : BasicUserInfo
        {
            private HashSet<string> groups;
            private bool expanded;
            private LdapDirectory directory;

            public LdapUser(string name, string displayName, string emailAddress, HashSet<string> groups, LdapDirectory directory)
                : base(name, displayName, emailAddress)
            {
                this.groups = groups;
                this.directory = directory;
            }

            /// <summary>
            /// A hit in the current set returns true at once. On the first miss, the transitive
            /// parent groups are fetched into a case-insensitive set, which replaces the cached one
            /// and marks it expanded. Later misses then return false without querying the directory
            /// again.
            /// </summary>
            public override bool IsMemberOfGroup(string groupName)
            {
                if (this.groups.Contains(groupName))
                    return true;

                if (!this.expanded)
                {
                    var list = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    this.directory.GetParentGroupsOfUser(this.Name, list, true);
                    this.groups = list;
                    this.expanded = true;

                    return list.Contains(groupName);
                }

                return false;
            }
        }
    }
}
