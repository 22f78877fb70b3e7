/*
 * Implements a user directory that finds users and groups through Active Directory global
 * catalogs: the current forest's, those of domains reached through inbound or two-way trusts, and
 * an optional extra domain reached with its own stored credentials. Each lookup builds an LDAP
 * filter, gets a searcher for the right domain from CreateSearcher, and wraps each hit in a nested
 * ActiveDirectoryUser or ActiveDirectoryGroup. Password checks bind again to the found entry with
 * the supplied credentials. Trusted domains are found once per instance, on first use by a search,
 * and reused after that. Each user keeps a reference back to the directory so its group membership
 * can be loaded later: direct groups first, then the full nested set on demand.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.Extensibility.UserDirectories;
using Privobex.Serialization;
using Forest = System.DirectoryServices.ActiveDirectory.Forest;

namespace Privobex.BuildMaster.Web.Security.UserDirectories
{
    using Diagnostics = Privobex.Diagnostics; // the product namespace Diagnostics hides the library's
    [DisplayName("V2: Active Directory Domain Forest (Legacy)")]
    [Description("BuildMaster will use the global catalog for the current forest, and also all domains which have an inbound trust. If you only have one domain, the LDAP directory should be used instead.")]
    [PersistFrom("Privobex.BuildMaster.Web.Security.UserDirectory.MultiDomainActiveDirectory,BuildMaster")]//<-- this tricks legacy UserDirectory into behaving like a new one
    public sealed class MultiDomainActiveDirectory : LdapDirectoryBase
    {
        /// <summary>
        /// Filled on first access of Value, which happens only in FindPrincipalsInternal.
        /// GetTrustedDomains catches its own exceptions, so a failed discovery gives a partial or
        /// empty set, and that set stays cached for the life of this instance.
        /// </summary>
        private Lazy<HashSet<string>> trustedDomains;
        public MultiDomainActiveDirectory()
        {
            trustedDomains = new Lazy<HashSet<string>>(GetTrustedDomains);
        }

        #region Config Properties

        /// <summary>
        /// When a domain name resolves through GetDomainFullName to AdditionalDomainName,
        /// CreateSearcher binds to that domain's catalog with the user name and password below, and
        /// GetTrustedDomains adds it to the trusted set. GetDomainFullName also passes these
        /// credentials when it resolves any domain name.
        /// </summary>
        [Persistent]
        public string AdditionalDomainName { get; set; }
        [Persistent]
        public string AdditionalDomainUserName { get; set; }
        [Persistent(Encrypted = true)]
        public string AdditionalDomainPassword { get; set; }

        #endregion
        #region description

        public override RichDescription GetDescription()
        {
            return new RichDescription("V2: Active Directory with Multiple Domains (Legacy)");
        }

        #endregion

        #region Try, Find methods

        /// <summary>
        /// Attempts to find the specified user in the directory.
        /// </summary>
        /// <param name="userName">User name to look for.</param>
        /// <returns>User instance representing the user, or null if the user was not found.</returns>
        public override IUserDirectoryUser TryGetUser(string userName)
        {
            // An empty name is an error rather than "not found". A name that DomainId.Parse cannot
            // read passes through TryGetPrincipalInternal and comes back as null.
            if (string.IsNullOrEmpty(userName))
                throw new ArgumentNullException("userName");

            SearchResult result;
            return TryGetPrincipalInternal("user", userName, out result) as IUserDirectoryUser;
        }

        /// <summary>
        /// Attempts to find the specified group in the directory.
        /// </summary>
        /// <param name="groupName">Group name to look for.</param>
        /// <returns>Group instance representing the group, or null if the group was not found.</returns>
        public override IUserDirectoryGroup TryGetGroup(string groupName)
        {
            // Same rules as TryGetUser, but the filter is restricted to group objects, so a user
            // with that name is not returned.
            if (string.IsNullOrEmpty(groupName))
                throw new ArgumentNullException("groupName");

            SearchResult result;
            return TryGetPrincipalInternal("group", groupName, out result) as IUserDirectoryGroup;
        }

        /// <summary>
        /// Attempts to validate user credentials against the directory.
        /// </summary>
        /// <param name="userName">User name to validate.</param>
        /// <param name="password">Password to validate.</param>
        /// <returns>User instance representing the user, or null if the credentails are invalid.</returns>
        public override IUserDirectoryUser TryGetAndValidateUser(string userName, string password)
        {
            if (string.IsNullOrEmpty(userName))
                throw new ArgumentNullException("userName");
            if (string.IsNullOrEmpty(password))
                throw new ArgumentNullException("password");

            SearchResult result;
            // The principal is looked up first because its search result supplies the Path to bind
            // to. A group, an unknown name or an unparsable name returns null before any bind is
            // tried.
            var user = TryGetPrincipalInternal("user", userName, out result) as ActiveDirectoryUser;
            if (user == null || result == null)
                return null;

            // Binding with the found entry's path, the supplied name (which carries its domain) and
            // password is the credential check; a bad password makes FindOne throw, which is
            // caught below and yields null.
            using (var entry = new DirectoryEntry(result.Path, userName, password))
            using (var searcher = new DirectorySearcher(entry))
            {
                try
                {
                    if (searcher.FindOne() != null)
                        return user;
                }
                catch (Exception ex)
                {
                    // Every failure ends here, whether it is a bad password, a locked account or
                    // an unreachable server, and the method then returns null.
                    LogSink.LogDebug(this, $"Searcher could not find user \"{userName}\", error was: {ex}");
                }
            }

            return null;
        }

        /// <summary>
        /// Attempts to find users in the directory.
        /// </summary>
        /// <param name="searchTerm">Term to match on.</param>
        /// <returns>Collection of user instances.</returns>
        public override IEnumerable<IUserDirectoryUser> FindUsers(string searchTerm)
        {
            // FindPrincipalsInternal is an iterator, so no directory query runs until the caller
            // starts enumerating. OfType drops any principal of the other kind.
            return FindPrincipalsInternal("user", searchTerm).OfType<IUserDirectoryUser>();
        }

        /// <summary>
        /// Attempts to find groups in the directory.
        /// </summary>
        /// <param name="searchTerm">Term to match on.</param>
        /// <returns>Collection of group instances.</returns>
        public override IEnumerable<IUserDirectoryGroup> FindGroups(string searchTerm)
        {
            return FindPrincipalsInternal("group", searchTerm).OfType<IUserDirectoryGroup>();
        }

        /// <summary>
        /// Attempts to find users and groups in the directory.
        /// </summary>
        /// <param name="searchTerm">Term to match on.</param>
        /// <returns>Collection of group or user instances.</returns>
        public override IEnumerable<IUserDirectoryPrincipal> FindPrincipals(string searchTerm)
        {
            // A null category searches users and groups together and sorts each hit by its
            // objectCategory.
            return FindPrincipalsInternal(null, searchTerm);
        }

        /// <summary>
        /// Attempts to parse a logged in user name into a user.
        /// </summary>
        /// <param name="logonUser">Logon user name.</param>
        /// <returns>User instance representing the user, or null if the credentails are invalid.</returns>
        /// <remarks>
        /// This method parses LOGON_USER that is supplied with IIS authentication into a user. 
        /// If the change of logon user was changed with Integrated Windows, the logon user usually
        /// includes the name of the Domain.  Here we attempt to only use the user name to get 
        /// the user.  If the user is not found using the use name, we then search any additional
        /// domains that might not be a part of the current forest.  If we find more than one of
        /// the same user with a different domain we return null.
        /// </remarks>
        public override IUserDirectoryUser TryParseLogonUser(string logonUser)
        {
            if (string.IsNullOrEmpty(logonUser))
                throw new ArgumentNullException("logonUser");

            Diagnostics.LogSink.LogDebug(this, "Attempting to parse LOGON_USER...");
            // If DomainId.Parse cannot read the logon name, no lookup is tried and null is
            // returned.
            var parsed = DomainId.Parse(logonUser);
            if (parsed != null)
            {
                Diagnostics.LogSink.LogDebug(this, "Attempting to get user: " + parsed.ToString());
                var user = this.TryGetUser(parsed.ToString());
                if (user == null)
                {
                    Diagnostics.LogSink.LogDebug(this, "User was not found in domain \"" + parsed.Domain + "\", searching other domains...");
                    using (Forest currentForest = Forest.GetCurrentForest())
                    {
                        Diagnostics.LogSink.LogDebug(this, "Current forest is: " + currentForest.Name);
                        // Picks the forest domains whose first DNS label equals the parsed domain,
                        // ignoring case. With a parsed domain of CORP, corp.local matches, while
                        // dev.local and a single-label name do not.
                        var domains =
                            from d in currentForest.Domains.Cast<Domain>()
                            let split = d.Name.Split('.')
                            where split.Length > 1 && string.Equals(split[0], parsed.Domain, StringComparison.OrdinalIgnoreCase)
                            select d;

                        Diagnostics.LogSink.LogDebug(this, "Other domains in forest:");
                        foreach (var d in domains)
                        {
                            Diagnostics.LogSink.LogDebug(this, " - " + d.Name);
                        }
                        // Only a single, unambiguous match is retried, as Id@dnsName. Zero or
                        // several candidates fall through to a null result.
                        if (domains.ToList().Count == 1)
                        {
                            return this.TryGetUser(parsed.Id + "@" + domains.Single().Name);
                        }
                        Diagnostics.LogSink.LogDebug(this, "Match count was not 1.");
                    }
                }
                else
                {
                    Diagnostics.LogSink.LogDebug(this, "User found: " + user.Name);
                    return user;
                }
            }
            // Also reached when parsing worked but neither lookup found a user, so in both cases
            // the caller gets null.
            Diagnostics.LogSink.LogDebug(this, "Could not parse LOGON_USER.");
            return null;
        }

        /// <summary>
        /// This directory cannot list group members, so every call throws.
        /// </summary>
        public override IEnumerable<IUserDirectoryUser> GetGroupMembers(string groupName) => throw new NotSupportedException();

        #endregion
        #region Private methods


        /// <summary>
        /// Searches the domain named in principalName for a user, a group, or either when category
        /// is null, and returns the first hit that DomainId.GetFromSearchResult can identify.
        /// searchResult is set to that hit, or to null when the name cannot be parsed or nothing
        /// usable matches. Only exact matches are made here, with no wildcards.
        /// </summary>
        private IUserDirectoryPrincipal TryGetPrincipalInternal(string category, string principalName, out SearchResult searchResult)
        {

            var parsed = DomainId.Parse(principalName);
            if (parsed != null)
            {
                string prefix;
                if (string.IsNullOrEmpty(category))
                {
                    prefix = "(|(objectCategory=user)(objectCategory=group))";
                }
                else
                {
                    prefix = "(objectCategory=" + category + ")";
                }

                // Matches userPrincipalName against the full parsed name, or sAMAccountName and
                // name against the bare Id. Both values go through Escape before they are put into
                // the filter.
                var filter = string.Format("(&{0}(|(userPrincipalName={1})(sAMAccountName={2})(name={2})))", prefix, Escape(parsed.ToString()), Escape(parsed.Id));

                var isUser = string.Equals(category, "user", StringComparison.OrdinalIgnoreCase);
                var isGroup = string.Equals(category, "group", StringComparison.OrdinalIgnoreCase);

                using (var searcher = this.CreateSearcher(parsed.Domain))
                {
                    searcher.Filter = filter;
                    using (var results = searcher.FindAll())
                    foreach (SearchResult result in results)
                    {
                        var id = DomainId.GetFromSearchResult(result);
                        if (id != null)
                        {
                            searchResult = result;
                            bool isResultUser;
                            // A category fixed by the caller decides the kind of object. Otherwise
                            // an objectCategory containing CN=Person marks a user and anything
                            // else a group, and a hit with no objectCategory is skipped.
                            if (isUser || isGroup)
                            {
                                isResultUser = isUser;
                            }
                            else
                            {

                                var objectCategory = GetSearchResultPropertyValue(result, "objectCategory");
                                if (objectCategory == null)
                                    continue;

                                isResultUser = objectCategory.IndexOf("CN=Person", StringComparison.OrdinalIgnoreCase) >= 0;
                            }

                            // If the directory's own identity for the hit equals the requested
                            // one, that identity is used. Otherwise the hit is still returned, but
                            // under the name the caller asked for, so its Name echoes the input
                            // rather than the stored form.
                            if (id.Equals(parsed))
                            {
                                if (isResultUser)
                                {
                                    return new ActiveDirectoryUser(id, result, this);
                                }
                                else
                                {
                                    return new ActiveDirectoryGroup(id, this);
                                }
                            }

                            if (isResultUser)
                                return new ActiveDirectoryUser(parsed, result, this);
                            else
                                return new ActiveDirectoryGroup(parsed, this);
                        }

                    }
                }

            }

            searchResult = null;
            return null;
        }

        /// <summary>
        /// Lazily yields prefix matches, first from the catalog for the search term's own domain
        /// (or the forest catalog when it has none), then from each trusted domain in turn. Hits
        /// are not de-duplicated across these searches, and each domain's searcher and results are
        /// disposed as enumeration moves past them.
        /// </summary>
        private IEnumerable<IUserDirectoryPrincipal> FindPrincipalsInternal(string category, string searchTerm)
        {
            // An empty or null term yields nothing; without this check the trailing wildcards
            // would match every user and group.
            if (string.IsNullOrEmpty(searchTerm))
            {
                yield break;
            }

            string prefix;
            if (string.IsNullOrEmpty(category))
            {
                prefix = "(|(objectCategory=user)(objectCategory=group))";
            }
            else
            {
                prefix = "(objectCategory=" + category + ")";
            }

            // Each attribute is matched as a prefix. Example: the term smi matches sAMAccountName
            // smith or displayName Smith, Ann.
            var filter = string.Format("(&{0}(|(userPrincipalName={1}*)(sAMAccountName={1}*)(name={1}*)(displayName={1}*)))", prefix, Escape(searchTerm));

            var isUser = string.Equals(category, "user", StringComparison.OrdinalIgnoreCase);
            var isGroup = string.Equals(category, "group", StringComparison.OrdinalIgnoreCase);

            // A term that DomainId.Parse reads as domain-qualified narrows the first search to
            // that domain. Otherwise domain is null and the forest-wide catalog is searched.
            string domain = DomainId.Parse(searchTerm ?? string.Empty)?.Domain;

            using (var searcher = this.CreateSearcher(domain))
            {
                searcher.Filter = filter;
                using (var results = searcher.FindAll())
                foreach (SearchResult result in results)
                {
                    // Unlike TryGetPrincipalInternal, the identity comes from
                    // GetFromSearchResultEx, and each hit keeps the directory's identity rather
                    // than the search term.
                    var id = DomainId.GetFromSearchResultEx(result);
                    if (id != null)
                    {
                        bool isResultUser;
                        if (isUser || isGroup)
                        {
                            isResultUser = isUser;
                        }
                        else
                        {
                            var objectCategory = GetSearchResultPropertyValue(result, "objectCategory");
                            if (objectCategory == null)
                                continue;

                            isResultUser = objectCategory.IndexOf("CN=Person", StringComparison.OrdinalIgnoreCase) >= 0;
                        }

                        if (isResultUser)
                        {
                            yield return new ActiveDirectoryUser(id, result, this);
                        }
                        else
                        {
                            yield return new ActiveDirectoryGroup(id, this);
                        }
                    }
                }
            }

            // Reading Value here starts the one-time trust discovery, so it runs only if the
            // caller keeps enumerating past the first domain's results.
            foreach (var trustedDomain in this.trustedDomains.Value)
            {
                using (var searcher = this.CreateSearcher(trustedDomain))
                {
                    searcher.Filter = filter;

                    SearchResultCollection results;
                    // A trusted domain that cannot be queried is logged and skipped, so the
                    // remaining domains are still searched. The first search has no such handler,
                    // and its errors reach the caller.
                    try
                    {
                        results = searcher.FindAll();
                    }
                    catch (System.Runtime.InteropServices.COMException ex)
                    {
                        LogSink.LogDebug(this, "COMException while enumerating trusted domain: " + ex.Message);
                        continue;
                    }

                    using (results)
                    foreach (SearchResult result in results)
                    {
                        var id = DomainId.GetFromSearchResultEx(result);
                        if (id != null)
                        {
                            bool isResultUser;
                            if (isUser || isGroup)
                            {
                                isResultUser = isUser;
                            }
                            else
                            {
                                var objectCategory = GetSearchResultPropertyValue(result, "objectCategory");
                                if (objectCategory == null)
                                    continue;

                                isResultUser = objectCategory.IndexOf("CN=Person", StringComparison.OrdinalIgnoreCase) >= 0;
                            }

                            if (isResultUser)
                            {
                                yield return new ActiveDirectoryUser(id, result, this);
                            }
                            else
                            {
                                yield return new ActiveDirectoryGroup(id, this);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds to groupList each group listed on domainId's directory object, paired with
        /// domainId's domain. With recurse set, it climbs upward from every newly added group.
        /// Because Add returns false for a group already present, nested groups that loop back end
        /// the climb. Any exception is logged as a warning and leaves groupList holding whatever
        /// was collected so far.
        /// </summary>
        private void GetParentGroups(DomainId domainId, HashSet<DomainId> groupList, bool recurse)
        {
            var filter = string.Format("(&(|(objectCategory=user)(objectCategory=group))(|(userPrincipalName={0})(sAMAccountName={1})(name={1})))", Escape(domainId.ToString()), Escape(domainId.Id));

            try
            {
                using (var searcher = this.CreateSearcher(domainId))
                {
                    searcher.Filter = filter;

                    var result = searcher.FindOne();
                    if (result == null)
                        return;

                    foreach (var parentGroup in this.ExtractGroups(result))
                    {
                        // Each parent name is paired with the child's domain, so for a user in
                        // CORP every group found at every level is recorded as a CORP group.
                        var domaindParentGroup = new DomainId(domainId.Domain, parentGroup);
                        if (groupList.Add(domaindParentGroup) && recurse) // <-- important to call Add first due to boolean circuting rules
                        {
                            this.GetParentGroups(domaindParentGroup, groupList, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogSink.LogWarning(this, "Failed to get active directory groups: " + ex.Message);
            }
        }

        /// <summary>
        /// Picks the global catalog to search. With no domain it uses the current forest's catalog.
        /// When the domain resolves to AdditionalDomainName it uses that domain's catalog with the
        /// stored credentials. Otherwise it uses a catalog for the domain itself, after trying to
        /// turn a NetBIOS name into its DNS name.
        /// </summary>
        private DirectorySearcher CreateSearcher(string domain = null)
        {
            if (string.IsNullOrEmpty(domain))
            {
                return new DirectorySearcher(new DirectoryEntry("GC://" + Forest.GetCurrentForest().Name));
            }
            else if (string.Equals(this.GetDomainFullName(domain), this.AdditionalDomainName, StringComparison.OrdinalIgnoreCase))
            {
                return new DirectorySearcher(new DirectoryEntry("GC://" + this.AdditionalDomainName, this.AdditionalDomainUserName, this.AdditionalDomainPassword));
            }

            string netbiosName;
            try
            {
                netbiosName = this.GetNetbiosDomainName(domain);
            }
            catch (Exception ex)
            {
                LogSink.LogWarning(this, $"Failed to GetNetbiosDomainName from {domain} with \"{ex.Message}\" assuming {domain} is a FQDN in the first place.");
                netbiosName = null;
            }

            string searchDomain;
            // A non-empty NetBIOS lookup shows that domain is a DNS name with a crossRef entry, so
            // it is used as is. Otherwise domain is treated as a NetBIOS name: CORP is looked up
            // in the forest's Partitions container and replaced by its dnsRoot, such as
            // corp.local, or kept unchanged if no entry exists.
            if (!string.IsNullOrEmpty(netbiosName))
            {
                searchDomain = domain;
            }
            else
            {
                searchDomain = GetFqdnFromNetBiosName(domain);
                if (string.IsNullOrEmpty(searchDomain))
                {
                    searchDomain = domain;
                }
            }

            return new DirectorySearcher(new DirectoryEntry("GC://" + searchDomain));
        }

        /// <summary>
        /// Searches the crossRef objects one level below the forest's Partitions container for the
        /// entry whose nETBIOSName equals the given name, and returns its dnsRoot. Returns an empty
        /// string when there is no match, and directory errors propagate to the caller.
        /// </summary>
        private string GetFqdnFromNetBiosName(string netBiosName)
        {
            string value = string.Empty;
            var rootEntry = new DirectoryEntry(string.Format("LDAP://{0}/RootDSE", Forest.GetCurrentForest().Name));
            var configNC = rootEntry.Properties["configurationNamingContext"][0].ToString();
            var consoleEntry = new DirectoryEntry("LDAP://cn=Partitions," + configNC);
            var searcher = new DirectorySearcher(consoleEntry);
            searcher.SearchScope = SearchScope.OneLevel;
            searcher.PropertiesToLoad.Add("dnsRoot");
            searcher.Filter = string.Format("(&(objectcategory=Crossref)(nETBIOSName={0}))", Escape(netBiosName));
            var result = searcher.FindOne();
            if (result != null)
            {
                value = result.Properties["dnsRoot"][0].ToString();
            }
            return value;
        }

        /// <summary>
        /// Reads the configuration naming context from the named domain's RootDSE, then returns the
        /// netbiosname of the crossRef whose dnsRoot equals that name, or an empty string. Errors
        /// from binding to the RootDSE propagate, and CreateSearcher catches them and falls back to
        /// a NetBIOS lookup.
        /// </summary>
        private string GetNetbiosDomainName(string dnsDomainName)
        {
            string value = string.Empty;
            var rootEntry = new DirectoryEntry(string.Format("LDAP://{0}/RootDSE", dnsDomainName));
            var configNC = rootEntry.Properties["configurationNamingContext"][0].ToString();
            var consoleEntry = new DirectoryEntry("LDAP://cn=Partitions," + configNC);
            var searcher = new DirectorySearcher(consoleEntry);
            searcher.SearchScope = SearchScope.OneLevel;
            searcher.PropertiesToLoad.Add("netbiosname");
            searcher.Filter = string.Format("(&(objectcategory=Crossref)(dnsRoot={0})(netBIOSName=*))", Escape(dnsDomainName));
            var result = searcher.FindOne();
            if (result != null)
            {
                value = result.Properties["netbiosname"][0].ToString();
            }
            return value;
        }

        /// <summary>
        /// Turns a short domain name into the name Domain.GetDomain reports, passing the additional
        /// domain's credentials. On failure it logs a warning and returns the input, so callers
        /// still get a string they can compare.
        /// </summary>
        private string GetDomainFullName(string friendlyName)
        {
            try
            {
                DirectoryContext objContext = new DirectoryContext(DirectoryContextType.Domain, friendlyName, this.AdditionalDomainUserName, this.AdditionalDomainPassword);
                Domain objDomain = Domain.GetDomain(objContext);
                return objDomain.Name;
            }
            catch (Exception ex)
            {
                LogSink.LogWarning(this, "Failed getting FQDN from friendly name: " + ex.Message);
                return friendlyName;
            }
        }

        private DirectorySearcher CreateSearcher(DomainId scope)
        {
            // A null scope, or one with no domain, searches the forest-wide catalog.
            return this.CreateSearcher(scope?.Domain);
        }

        /// <summary>
        /// Determines a list of all trusted domains.
        /// </summary>
        /// <returns></returns>
        public HashSet<string> GetTrustedDomains()
        {
            // Case-insensitive, so a domain that appears in both the forest and the domain trust
            // lists, or that is also configured as AdditionalDomainName, is stored only once.
            var domainList = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // Any failure is logged and the partial set collected so far is returned. If it
            // happens before the additional domain is added, that domain is left out as well.
            try
            {
                using (Domain domain = Domain.GetCurrentDomain())
                using (Forest forest = Forest.GetCurrentForest())
                {
                    Diagnostics.LogSink.LogDebug(this, "Current forest is: " + forest.Name);
                    TrustRelationshipInformationCollection trusts = forest.GetAllTrustRelationships();
                    domainList.UnionWith(this.GetTrustedDomains(trusts));

                    Diagnostics.LogSink.LogDebug(this, "Current domain is: " + domain.Name);

                    trusts = domain.GetAllTrustRelationships();
                    domainList.UnionWith(this.GetTrustedDomains(trusts));
                }

                if (!string.IsNullOrWhiteSpace(this.AdditionalDomainName))
                {
                    domainList.Add(this.AdditionalDomainName);
                }
            }
            catch (Exception ex)
            {
                LogSink.LogWarning(this, ex.ToString());
            }

            return domainList;
        }

        private IEnumerable<string> GetTrustedDomains(TrustRelationshipInformationCollection trusts)
        {
            foreach (TrustRelationshipInformation trust in trusts)
            {
                LogSink.LogDebug(this, $"Trust relationship found, source: {trust.SourceName}, target: {trust.TargetName}, type: {trust.TrustType}, direction: {trust.TrustDirection} ");
                // Inbound and two-way trusts are kept and outbound-only ones are skipped, since
                // only the first two can let this forest's catalog reach the target. The target
                // name is what later gets searched.
                if (trust.TrustDirection != TrustDirection.Outbound)
                {
                    yield return trust.TargetName;
                }
                else
                {
                    LogSink.LogDebug(this, "Trust direction was Outbound, ignoring.");
                }
            }

            // Because this is an iterator, this check runs only once the caller has enumerated
            // every trust, which UnionWith does.
            if (trusts.Count == 0)
            {
                LogSink.LogDebug(this, "No trust relationships found.");
            }
        }

        #endregion

        /// <summary>
        /// A user built from a search hit. Building it queries the directory once for its direct
        /// groups. The first membership miss then triggers a single full nested load that replaces
        /// the cached set. Equality and hashing ignore case on both domain and user name.
        /// </summary>
        private sealed class ActiveDirectoryUser : IUserDirectoryUser, IEquatable<ActiveDirectoryUser>
        {
            private bool expanded;
            private MultiDomainActiveDirectory directory;

            public ActiveDirectoryUser(DomainId domainId, SearchResult result, MultiDomainActiveDirectory directory)
            {
                this.UserName = domainId.Id;
                this.Domain = domainId.Domain;
                this.DisplayName = AH.NullIf(GetSearchResultPropertyValue(result, "displayName"), string.Empty) ?? this.UserName;
                this.EmailAddress = GetSearchResultPropertyValue(result, "mail");

                // Only direct groups are loaded here (recurse is false), so every user created
                // from a search costs one more directory query.
                directory.GetParentGroups(domainId, this.groups, false);
                this.directory = directory;
            }

            public string UserName { get; }
            public string Domain { get; }
            string IUserDirectoryPrincipal.Name => this.PrincipalName;
            public string EmailAddress { get; }
            public string DisplayName { get; }
            public string PrincipalName => $"{this.UserName}@{this.Domain}";
            public string SAMAccountName => $"{this.Domain}\\{this.UserName}";
            private HashSet<DomainId> groups = new HashSet<DomainId>();

            public bool IsMemberOfGroup(string groupName)
            {
                // A bare group name is taken to belong to the user's domain. For a user in CORP,
                // Builders is checked as Builders in CORP; a group from another domain must be
                // given with its domain.
                var id = DomainId.Parse(groupName);
                if (id == null)
                    id = new DomainId(this.Domain, groupName);
                if (this.groups.Contains(id))
                {
                    return true;
                }

                // The nested load happens at most once per user. After it, a miss returns false
                // without querying again, so later changes in the directory are not seen by this
                // instance.
                if (!this.expanded)
                {
                    var groups = new HashSet<DomainId>();
                    this.directory.GetParentGroups(new DomainId(this.Domain, this.UserName), groups, true);
                    this.groups = groups;
                    this.expanded = true;
                    return groups.Contains(id);
                }

                return false;
            }

            public ValueTask<bool> IsMemberOfGroupAsync(string groupName, CancellationToken cancellationToken = default)
            {
                return ValueTask.FromResult(this.IsMemberOfGroup(groupName));
            }

            public bool Equals(ActiveDirectoryUser other)
            {
                if (ReferenceEquals(this, other))
                    return true;
                if (other == null)
                    return false;

                return string.Equals(this.Domain, other.Domain, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(this.UserName, other.UserName, StringComparison.OrdinalIgnoreCase);
            }

            /// <summary>
            /// A principal of any other type never compares equal, because the cast gives null.
            /// </summary>
            bool IEquatable<IUserDirectoryUser>.Equals(IUserDirectoryUser other)
            {
                return this.Equals(other as ActiveDirectoryUser);
            }

            bool IEquatable<IUserDirectoryPrincipal>.Equals(IUserDirectoryPrincipal other)
            {
                return this.Equals(other as ActiveDirectoryUser);
            }

            public override bool Equals(object obj)
            {
                return this.Equals(obj as ActiveDirectoryUser);
            }

            /// <summary>
            /// Hashes with the same case-insensitive comparer that Equals uses, so two users that
            /// differ only in case produce the same hash and compare equal.
            /// </summary>
            public override int GetHashCode()
            {
                return StringComparer.OrdinalIgnoreCase.GetHashCode(this.Domain) ^ StringComparer.OrdinalIgnoreCase.GetHashCode(this.UserName);
            }

            public override string ToString()
            {
                return this.PrincipalName;
            }
        }

        /// <summary>
        /// A group holds only its name and domain. Asking it about membership is not supported, and
        /// the async version throws that same exception directly rather than returning a faulted
        /// ValueTask, because the call is made before the ValueTask is created.
        /// </summary>
        private sealed class ActiveDirectoryGroup : IUserDirectoryGroup, IEquatable<ActiveDirectoryGroup>
        {
            private MultiDomainActiveDirectory directory;

            public ActiveDirectoryGroup(DomainId domainId, MultiDomainActiveDirectory directory)
            {
                this.GroupName = domainId.Id;
                this.Domain = domainId.Domain;
                this.directory = directory;
            }

            public string GroupName { get; }
            public string Domain { get; }
            /// <summary>
            /// Name gives the group@domain form, while DisplayName and ToString give only the group
            /// name.
            /// </summary>
            string IUserDirectoryPrincipal.Name => this.GroupName + "@" + this.Domain;
            string IUserDirectoryPrincipal.DisplayName => this.GroupName;
            public bool IsMemberOfGroup(string groupName)
            {
                throw new NotSupportedException();
            }

            public ValueTask<bool> IsMemberOfGroupAsync(string groupName, CancellationToken cancellationToken = default)
            {
                return ValueTask.FromResult(this.IsMemberOfGroup(groupName));
            }

            public bool Equals(ActiveDirectoryGroup other)
            {
                if (ReferenceEquals(this, other))
                    return true;
                if (other == null)
                    return false;

                return string.Equals(this.Domain, other.Domain, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(this.GroupName, other.GroupName, StringComparison.OrdinalIgnoreCase);
            }

            bool IEquatable<IUserDirectoryGroup>.Equals(IUserDirectoryGroup other)
            {
                return this.Equals(other as ActiveDirectoryGroup);
            }

            bool IEquatable<IUserDirectoryPrincipal>.Equals(IUserDirectoryPrincipal other)
            {
                return this.Equals(other as ActiveDirectoryGroup);
            }

            public override bool Equals(object obj)
            {
                return this.Equals(obj as ActiveDirectoryGroup);
            }

            public override int GetHashCode()
            {
                // Uses the same case-insensitive comparer as Equals, so groups that differ only in
                // case share a hash.
                return StringComparer.OrdinalIgnoreCase.GetHashCode(this.Domain) ^ StringComparer.OrdinalIgnoreCase.GetHashCode(this.GroupName);
            }

            public override string ToString()
            {
                return this.GroupName;
            }
        }
    }
}
