using System.ComponentModel;
using System.DirectoryServices;
using Privobex.Documentation;
using Privobex.Extensibility.UserDirectories;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Web.Security.UserDirectories;

/// <summary>
/// Provides an <see cref="IUserDirectory"/> implementation based on a LDAP compliant directory service.
/// </summary>
[DisplayName("V1: LDAP or Single Domain Active Directory (Legacy)")]
[Description("BuildMaster will use the user and group information of a single domain or a generic LDAP directory.")]
[PersistFrom("Privobex.BuildMaster.Web.Security.UserDirectory.LdapDirectory,BuildMaster")]
public sealed class LdapDirectory : LdapDirectoryBase
{
    /// <summary>
    /// Initializes a new instance of the <see cref="LdapDirectory"/> class.
    /// </summary>
    public LdapDirectory()
    {
    }

    /// <summary>
    /// Gets or sets the property name to use when looking up a username.
    /// </summary>
    [Persistent]
    [DefaultValue("sAMAccountName")]
    public string UserNamePropertyName { get; set; } = "sAMAccountName";

    /// <summary>
    /// Gets or sets the property name to use when looking up groups.
    /// </summary>
    [Persistent]
    [DefaultValue("name")]
    public string GroupNamePropertyName { get; set; } = "name";

    /// <summary>
    /// Gets or sets the property name to use to retrieve the full name (display name) of a user.
    /// </summary>
    [Persistent]
    [DefaultValue("displayName")]
    public string DisplayNamePropertyName { get; set; } = "displayName";

    /// <summary>
    /// Gets or sets the property name to use to retrieve the email address of a user.
    /// </summary>
    [Persistent]
    [DefaultValue("mail")]
    public string EmailAddressPropertyName { get; set; } = "mail";

    /// <summary>
    /// Gets or sets the property name to use to retrieve the groups of which the user is a member.
    /// </summary>
    [Persistent]
    [DefaultValue("memberof")]
    public string GroupNamesPropertyName { get; set; } = "memberof";

    /// <summary>
    /// Gets or sets the property name to use for the filter for users (e.g. (objectCategory=user)).
    /// </summary>
    [Persistent]
    [DefaultValue("(objectCategory=user)")]
    public string UsersFilterBase { get; set; } = "(objectCategory=user)";

    /// <summary>
    /// Gets or sets the property name to use for the filter for groups.
    /// </summary>
    [Persistent]
    [DefaultValue("(objectCategory=group)")]
    public string GroupsFilterBase { get; set; } = "(objectCategory=group)";

    /// <summary>
    /// Gets or sets the name or IP address of the server running a directory service to bind to.
    /// </summary>
    [Persistent]
    public string SearchRootPath { get; set; }
    /// <summary>
    /// Gets or sets the user name.
    /// </summary>
    [Persistent]
    public string SearchRootUserName { get; set; }
    /// <summary>
    /// Gets or sets the search root password.
    /// </summary>
    [Persistent(Encrypted = true)]
    public string SearchRootPassword { get; set; }

    /// <summary>
    /// Returns this instance's <see cref="RichDescription"/>.
    /// </summary>
    /// <returns>Instance of <see cref="RichDescription"/></returns>
    public override RichDescription GetDescription() => new RichDescription("V1: LDAP Provider (Legacy)");

    /// <summary>
    /// Gets a user from the user directory.
    /// </summary>
    /// <param name="userName">User to retrieve from the directory.</param>
    /// <returns>
    /// Instance of <see cref="IUserDirectoryUser"/> if the username is found, otherwise null.
    /// </returns>
    public override IUserDirectoryUser TryGetUser(string userName)
    {
        if (string.IsNullOrEmpty(userName))
            throw new ArgumentNullException(nameof(userName));

        // The name is escaped before it goes into the filter so characters such as '(' or '*'
        // match literally instead of altering the query.
        using (var searcher = this.CreateUserSearcher("(" + this.UserNamePropertyName + "=" + Escape(userName) + ")"))
        {
            var sr = searcher.FindOne();
            if (sr == null)
                return null;

            return this.CreateUserFromSearchResult(sr);
        }
    }
    /// <summary>
    /// Gets and validates the existence of a user using the supplied credentials.
    /// </summary>
    /// <param name="userName">Username for which to validate.</param>
    /// <param name="password">Password of user for credential validation.</param>
    /// <returns>
    /// Instance of <see cref="IUserDirectoryUser"/> if the username and password are valid, otherwise null.
    /// </returns>
    public override IUserDirectoryUser TryGetAndValidateUser(string userName, string password)
    {
        if (string.IsNullOrEmpty(userName))
            throw new ArgumentNullException(nameof(userName));

        // An empty password returns null before any bind is attempted, so an empty password never
        // counts as valid.
        if (string.IsNullOrEmpty(password))
            return null;

        var escapedUserName = Escape(userName);

        // Binding with the caller's own credentials is what checks the password; an empty search
        // root is turned into null first.
        using (var entry = new DirectoryEntry(AH.NullIf(this.SearchRootPath, string.Empty), userName, password))
        using (var searcher = new DirectorySearcher(entry, this.UserNamePropertyName + "=" + escapedUserName))
        {
            try
            {
                var sr = searcher.FindOne();
                if (sr == null)
                    return null;

                return this.CreateUserFromSearchResult(sr);
            }
            catch (System.DirectoryServices.DirectoryServicesCOMException)
            {
                //invalid username and/or password
                return null;
            }
        }
    }

    /// <summary>
    /// Gets a group from the group directory.
    /// </summary>
    /// <param name="groupName">Group to retrieve from the directory.</param>
    /// <returns>
    /// Instance of <see cref="IUserDirectoryGroup"/> if the group is found, otherwise null.
    /// </returns>
    public override IUserDirectoryGroup TryGetGroup(string groupName)
    {
        if (string.IsNullOrEmpty(groupName))
            throw new ArgumentNullException(nameof(groupName));

        groupName = Escape(groupName);

        // Groups are looked up by CN here, not by GroupNamePropertyName, and the name returned is
        // read from UserNamePropertyName.
        var filter = String.Format("(CN={0})", groupName);
        using (var searcher = this.CreateGroupSearcher(filter))
        {
            if (!string.IsNullOrEmpty(this.SearchRootPath))
                searcher.SearchRoot = string.IsNullOrEmpty(this.SearchRootUserName) || string.IsNullOrEmpty(this.SearchRootPassword)
                    ? new DirectoryEntry(this.SearchRootPath)
                    : new DirectoryEntry(this.SearchRootPath, this.SearchRootUserName, this.SearchRootPassword);
            searcher.Filter = filter;
            var sr = searcher.FindOne();
            // A matching entry without the user-name attribute is treated as not found.
            if (sr == null || sr.Properties[this.UserNamePropertyName].Count == 0)
                return null;

            return new BasicGroupInfo(sr.Properties[this.UserNamePropertyName][0].ToString());
        }

    }

    public override IEnumerable<IUserDirectoryUser> FindUsers(string searchTerm)
    {
        if (string.IsNullOrEmpty(searchTerm))
            return [];

        searchTerm = Escape(searchTerm);

        // Builds a prefix match on user name, then wraps it with display name and then email, e.g.
        // "ab" gives |(mail=ab*)(|(displayName=ab*)(sAMAccountName=ab*)).
        var filter = string.Format("({0}={1}*)", this.UserNamePropertyName, searchTerm);
        filter = string.Format("|({0}={1}*)({2})", this.DisplayNamePropertyName, searchTerm, filter);
        filter = string.Format("|({0}={1}*)({2})", this.EmailAddressPropertyName, searchTerm, filter);

        var list = new List<LdapUser>();
        using (var searcher = this.CreateUserSearcher(filter))
        {
            using var results = searcher.FindAll();

            foreach (SearchResult sr in results)
            {
                var u = this.CreateUserFromSearchResult(sr);
                // Entries with no user name are skipped, so every listed user has a non-null name
                // to sort on.
                if (u != null)
                    list.Add(u);
            }
        }

        // CompareTo is culture-sensitive, so ordering can differ from the server's own sort.
        list.Sort((u1, u2) => u1.Name.CompareTo(u2.Name));

        return list;
    }
    public override IEnumerable<IUserDirectoryGroup> FindGroups(string searchTerm)
    {
        if (string.IsNullOrWhiteSpace(searchTerm))
            return [];

        searchTerm = Escape(searchTerm);

        var filter = string.Format("(CN={0}*)", searchTerm);

        var list = new List<BasicGroupInfo>();
        using (var searcher = this.CreateGroupSearcher(filter))
        {
            using var results = searcher.FindAll();

            foreach (SearchResult sr in results)
            {
                // Groups whose entry lacks the user-name attribute are left out instead of
                // appearing with an empty name.
                if (sr.Properties[this.UserNamePropertyName].Count > 0)
                    list.Add(new BasicGroupInfo(sr.Properties[this.UserNamePropertyName][0].ToString()));
            }
        }

        list.Sort((g1, g2) => g1.Name.CompareTo(g2.Name));

        return list;
    }
    public override IUserDirectoryUser TryParseLogonUser(string logonUser)
    {
        if (string.IsNullOrEmpty(logonUser))
            throw new ArgumentNullException(nameof(logonUser));

        // Only the Id part of the parsed logon name is looked up; an unparsable name gives null.
        var domainId = DomainId.Parse(logonUser);

        return domainId != null ? this.TryGetUser(domainId.Id) : null;
    }

    public override IEnumerable<IUserDirectoryUser> GetGroupMembers(string groupName) => throw new NotSupportedException();

    /// <summary>
    /// Adds the user's direct groups to groupList and, when recurse is set, walks up through each
    /// group's parents.
    /// </summary>
    private void GetParentGroupsOfUser(string userName, HashSet<string> groupList, bool recurse)
    {
        var escapedUserName = Escape(userName);

        using (var searcher = this.CreateUserSearcher("(" + this.UserNamePropertyName + "=" + escapedUserName + ")"))
        {

            var sr = searcher.FindOne();

            if (sr == null)
                return;

            var groups = this.ExtractGroups(sr);
            foreach (var groupName in groups)
            {
                // Add returning false means the group was already visited, which stops recursion
                // on cyclic or shared group nesting.
                bool newGroup = groupList.Add(groupName);
                if (newGroup && recurse)
                {
                    this.GetParentGroupsOfGroup(groupName, groupList, true);
                }
            }
        }
    }
    /// <summary>
    /// Looks the group up by GroupNamePropertyName and adds its parent groups; the shared set
    /// bounds the recursion.
    /// </summary>
    private void GetParentGroupsOfGroup(string userName, HashSet<string> groupList, bool recurse)
    {
        var escapedUserName = Escape(userName);

        using (var searcher = this.CreateGroupSearcher("(" + this.GroupNamePropertyName + "=" + escapedUserName + ")"))
        {

            var sr = searcher.FindOne();

            if (sr == null)
                return;

            var groups = this.ExtractGroups(sr);
            foreach (var groupName in groups)
            {
                bool newGroup = groupList.Add(groupName);
                if (newGroup && recurse)
                {
                    this.GetParentGroupsOfGroup(groupName, groupList, true);
                }
            }
        }
    }
    private DirectorySearcher CreateSearcher()
    {
        // Every searcher loads the same four attributes, so any result can be turned into a user
        // or have its groups read.
        var s = new DirectorySearcher
        {
            PropertiesToLoad = { this.UserNamePropertyName, this.DisplayNamePropertyName, this.EmailAddressPropertyName, this.GroupNamesPropertyName }
        };

        // Server-side sorting is requested where supported; when it is not, results come back
        // unsorted and callers sort them.
        try
        {
            s.Sort = new SortOption("name", SortDirection.Ascending);
        }
        catch (NotImplementedException)
        {
        }

        if (!string.IsNullOrWhiteSpace(this.SearchRootPath))
        {
            // Explicit credentials are used only when both user name and password are set;
            // otherwise the entry binds as the process identity.
            if (string.IsNullOrEmpty(this.SearchRootUserName) || string.IsNullOrEmpty(this.SearchRootPassword))
            {
                s.SearchRoot = new DirectoryEntry(this.SearchRootPath);
            }
            else
            {
                s.SearchRoot = new DirectoryEntry(this.SearchRootPath, this.SearchRootUserName, this.SearchRootPassword);
            }
        }

        return s;
    }
    private DirectorySearcher CreateUserSearcher(string filter = null)
    {
        if (string.IsNullOrEmpty(filter))
        {
            filter = this.UsersFilterBase;
        }
        else
        {
            // The caller's filter is ANDed with the base filter, e.g.
            // (&((sAMAccountName=bob))((objectCategory=user))).
            filter = string.Format("(&({0})({1}))", filter, this.UsersFilterBase);
        }

        var s = this.CreateSearcher();
        s.Filter = filter;

        return s;
    }
    private DirectorySearcher CreateGroupSearcher(string filter = null)
    {
        if (string.IsNullOrEmpty(filter))
        {
            // With no filter, the users base filter is used even for a group searcher.
            filter = this.UsersFilterBase;
        }
        else
        {
            filter = string.Format("(&({0})({1}))", filter, this.GroupsFilterBase);
        }

        var s = this.CreateSearcher();
        s.Filter = filter;

        return s;
    }
    /// <summary>
    /// Returns null when the entry has no user name; display name and email fall back to empty
    /// strings.
    /// </summary>
    private LdapUser CreateUserFromSearchResult(SearchResult sr)
    {
        var name = GetSearchResultPropertyValue(sr, this.UserNamePropertyName);
        if (string.IsNullOrEmpty(name))
            return null;
        var displayName = GetSearchResultPropertyValue(sr, this.DisplayNamePropertyName);
        var emailAddress = GetSearchResultPropertyValue(sr, this.EmailAddressPropertyName);

        var groups = this.ExtractGroups(sr);

        return new LdapUser(name, displayName, emailAddress, groups, this);
    }

    /// <summary>
    /// User whose group list starts as the direct groups from the search result and grows to the
    /// full nested set on first miss.
    /// </summary>
    private sealed class LdapUser : Privobex.Extensibility.UserDirectories.BasicUserInfo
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

        public override bool IsMemberOfGroup(string groupName)
        {
            // Direct groups are checked first so the common case needs no further directory
            // queries.
            if (this.groups.Contains(groupName))
                return true;

            // The nested set is built at most once per instance; later misses return false without
            // querying again.
            if (!this.expanded)
            {
                var allGroups = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                this.directory.GetParentGroupsOfUser(this.Name, allGroups, true);
                this.groups = allGroups;
                this.expanded = true;
                return this.groups.Contains(groupName);
            }

            return false;
        }
    }
}
