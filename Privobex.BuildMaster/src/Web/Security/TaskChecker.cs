/*
 * Decides whether a directory user may perform a secured task, optionally narrowed to an
 * application group, application or environment. The constructor reads applications, environments,
 * roles, role tasks, task scoping flags and privilege rows once. It builds Privilege objects that
 * share two parent-chain checkers. A query keeps only the privileges that name the user or one of
 * their groups and whose role includes the task, sorts them most specific first, and returns the
 * id of the first one matching the requested scope. Positive ids grant, negative ids deny, zero
 * means no rule, and per-user-and-task lists are cached under a lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Extensibility.UserDirectories;
using Privobex.Security;

namespace Privobex.BuildMaster.Web.Security
{
    /// <summary>
    /// Every lookup works from data read at construction, so privilege or hierarchy changes made
    /// later are seen only by a new instance.
    /// </summary>
    [UndisclosedAttribute]
    public sealed class TaskChecker : ITaskChecker
    {
        /// <summary>
        /// Only applications that have a group are stored; GetValueOrDefault turns an application
        /// with no group, or an unknown id, into 0, which the finders treat as no group.
        /// </summary>
        private SortedList<int, int> applicationGroupsByApplication;  // application id -> application group id
        /// <summary>
        /// Each server maps to the environments it is linked to; links with no environment are
        /// dropped before grouping.
        /// </summary>
        private SortedList<int, int[]> serverEnvironments;  // server id -> environement ids
        private object syncLock = new object();
        /// <summary>
        /// Keyed by user name and task; distinct keys can point to the same PrivilegeList instance
        /// when their contents are equal, and entries are only ever added.
        /// </summary>
        private Dictionary<PrivilegeListKey, PrivilegeList> resolvedPrivileges = new Dictionary<PrivilegeListKey, PrivilegeList>();
        /// <summary>
        /// Every privilege row, each tied to its Role and the shared checkers; it is filtered on
        /// each build rather than indexed by user or task.
        /// </summary>
        private Privilege[] allPrivileges;
        /// <summary>
        /// Sorted by task value, which fixes the order in which GetEffectivePrivileges yields
        /// tasks.
        /// </summary>
        private SortedList<BuildMasterSecuredTask, TaskInfo> scopingRules;
        /// <summary>
        /// The same checker instances are also handed to each Privilege, so CompareTo can rank
        /// scopes by depth in the parent chain.
        /// </summary>
        private AppGroupPrivilegeChecker appGroupChecker;
        private EnvironmentPrivilegeChecker environmentChecker;

        /// <summary>
        /// Privileges are mapped through allRoles[p.Role_Id], and that indexer throws
        /// KeyNotFoundException when a privilege names a role absent from the role list, so
        /// construction fails rather than skipping that privilege.
        /// </summary>
        public TaskChecker()
        {
            // cache app group lookup for all applications
            this.applicationGroupsByApplication = new SortedList<int, int>(
                ApplicationCache.GetApplications(false)
                .Where(a => a.ApplicationGroup_Id != null)
                .ToDictionary(a => a.Application_Id, a => a.ApplicationGroup_Id.Value)
            );

            this.serverEnvironments = new SortedList<int, int[]>(
                Privobex.BuildMaster.Data.DB.Environments_GetEnvironmentsAndServers(true).EnvironmentServers_Extended
                .Where(s => s.Environment_Id != null)
                .GroupBy(s => s.Server_Id, s => s.Environment_Id.Value)
                .ToDictionary(s => s.Key, s => s.ToArray())
            );

            // The privileges are read before the roles, so every role a privilege names is among
            // the roles read after them (a role is saved before a privilege can name it).
            var privileges = DB.Security_GetPrivileges();

            // cache roles and associated tasks
            var roles = Privobex.BuildMaster.Data.DB.Security_GetRoles();
            // GroupJoin keeps every role, so a role with no task rows still gets an entry with an
            // empty task set.
            var roleTasks = Privobex.BuildMaster.Data.DB.Security_GetRoleTasks();
            // The dictionary is keyed by role id.
            var allRoles = roles.GroupJoin(roleTasks, r => r.Role_Id, t => t.Role_Id, (r, tasks) => new Role(r, tasks)).ToDictionary(r => r.Id);

            // cache task scoping rules for quick lookup
            this.scopingRules = new SortedList<BuildMasterSecuredTask, TaskInfo>(DB.Security_GetTasks().ToDictionary(t => (BuildMasterSecuredTask)t.Task_Id, t => new TaskInfo((bool)t.Application_Scopeable_Indicator, (bool)t.Environment_Scopeable_Indicator, false)));
            // Only groups that have a parent appear in the map, so any group missing from it is a
            // root; the environment map on the next line follows the same rule.
            this.appGroupChecker = new AppGroupPrivilegeChecker(DB.Context.Default.ApplicationGroups_GetApplicationGroups().Where(g => g.Parent_ApplicationGroup_Id != null).ToDictionary(g => g.ApplicationGroup_Id, g => g.Parent_ApplicationGroup_Id.Value));
            this.environmentChecker = new EnvironmentPrivilegeChecker(DB.Context.Default.Environments_GetEnvironments().Where(e => e.Parent_Environment_Id != null).ToDictionary(e => e.Environment_Id, e => e.Parent_Environment_Id.Value));

            // cache all privileges
            this.allPrivileges = privileges
                .Select(p => new Privilege(p, allRoles[p.Role_Id], appGroupChecker, environmentChecker))
                .ToArray();
        }

        /// <summary>
        /// The explicit interface member forwards to the public overload, so both paths share the
        /// null check.
        /// </summary>
        int ITaskChecker.FindPrivilege(IUserDirectoryUser user, in ScopedTask scopedTask) => this.FindPrivilege(user, in scopedTask);
        /// <summary>
        /// Returns a signed privilege id: positive grants, negative denies and 0 means no matching
        /// rule, while the API key user gets int.MaxValue.
        /// </summary>
        public int FindPrivilege(IUserDirectoryUser user, in ScopedTask scopedTask)
        {
            if (user == null)
                throw new ArgumentNullException(nameof(user));

            return this.FindPrivilegeInternal(user, (BuildMasterSecuredTask)scopedTask.Task, scopedTask.ApplicationGroupId, scopedTask.ApplicationId, scopedTask.EnvironmentId);
        }
        /// <summary>
        /// Null arguments become 0, the value every finder reads as unscoped.
        /// </summary>
        public IEnumerable<BuildMasterSecuredTask> GetEffectivePrivileges(
            IUserDirectoryUser user,
            int? applicationId = null,
            int? environmentId = null,
            int? feedId = null)
        {
            return this.GetEffectivePrivilegesInternal(user, applicationId ?? 0, environmentId ?? 0, feedId ?? 0);
        }
        /// <summary>
        /// True when any privilege names the user or a group they belong to, whatever its task and
        /// whether it grants or denies.
        /// </summary>
        public bool CanPerformAnyTask(IUserDirectoryUser user)
        {
            return this.GetSortedUserPrivileges(user).Any();
        }
        public bool CanPerformTask(IUserDirectoryUser user, BuildMasterSecuredTask task, int? applicationGroupId = null, int? applicationId = null, int? environmentId = null)
        {
            // A deny (negative id) and no rule (0) both give false; the API key's int.MaxValue
            // gives true.
            return this.FindPrivilegeInternal(user, task, applicationGroupId, applicationId, environmentId) > 0;
        }

        /// <summary>
        /// Because this is an iterator, the null check and all lookups run only when the result is
        /// enumerated, not when the method is called.
        /// </summary>
        private IEnumerable<BuildMasterSecuredTask> GetEffectivePrivilegesInternal(IUserDirectoryUser user, int applicationId, int environmentId, int feedId)
        {
            if (user == null)
                throw new ArgumentNullException(nameof(user));

            // API key has unlimited privileges
            if (user == UserDirectory.ApiKeyUser)
            {
                // Yields every defined task value, including any that have no entry in
                // scopingRules.
                foreach (var task in Enum.GetValues(typeof(BuildMasterSecuredTask)).Cast<BuildMasterSecuredTask>())
                    yield return task;
                yield break;
            }

            // The group comes from the application alone; it is 0 when applicationId is 0 or the
            // application has no group.
            int applicationGroupId = this.applicationGroupsByApplication.GetValueOrDefault(applicationId);

            foreach (var scopingRule in this.scopingRules)
            {
                // The list is built fresh for each task and does not go through GetPrivilegeList,
                // so nothing is added to resolvedPrivileges.
                var list = this.BuildPrivilegeList(user, scopingRule.Key);
                var info = scopingRule.Value;
                int? privilegeId;

                // The task's scoping flags, not which ids were passed, pick the finder. An
                // application-and-environment task asked with both ids 0 still uses the combined
                // finder, and there only rules with no application, group or environment match.
                if (info.ApplicationScopable && info.EnvironmentScopable)
                {
                    privilegeId = list.FindPrivilegeForApplicationAndEnvironment(applicationGroupId, applicationId, environmentId, this.appGroupChecker, this.environmentChecker);
                }
                else if (info.ApplicationScopable)
                {
                    privilegeId = list.FindPrivilegeForApplication(applicationGroupId, applicationId, this.appGroupChecker);
                }
                else if (info.EnvironmentScopable)
                {
                    privilegeId = list.FindPrivilegeForEnvironment(environmentId, this.environmentChecker);
                }
                else if (info.FeedScopable)
                {
                    privilegeId = list.FindPrivilegeForFeed(feedId);
                }
                else
                {
                    privilegeId = list.FindSystemPrivilege();
                }

                // This is a lifted comparison on int?, so a null id compares false, and a deny
                // (negative) is not yielded.
                if (privilegeId > 0)
                    yield return scopingRule.Key;
            }

        }
        /// <summary>
        /// Unlike the effective-privileges path, the passed ids rather than the task's scoping
        /// flags choose the finder, and the list comes from the shared cache.
        /// </summary>
        private int FindPrivilegeInternal(IUserDirectoryUser user, BuildMasterSecuredTask task, int? _applicationGroupId, int? _applicationId, int? _environmentId)
        {
            if (user == null)
                throw new ArgumentNullException(nameof(user));

            // API key has unlimited privileges
            if (user == UserDirectory.ApiKeyUser)
                return int.MaxValue;

            var applicationId = _applicationId ?? 0;
            // An application id overrides any group id passed in: the group becomes the
            // application's own group, or 0. Example: application 7 in group 3, with group 9
            // passed, gives group 3.
            var applicationGroupId = (applicationId > 0) ? this.applicationGroupsByApplication.GetValueOrDefault(applicationId) : _applicationGroupId ?? 0;
            var environmentId = _environmentId ?? 0;
            var list = this.GetPrivilegeList(user, task);
            var scopingRules = this.scopingRules.GetValueOrDefault(task);

            return FindPrivilegeFromRules(list, scopingRules, applicationGroupId, applicationId, environmentId);

        }
        private int FindPrivilegeFromRules(PrivilegeList list, TaskInfo scopingRules, int applicationGroupId, int applicationId, int environmentId)
        {
            // Dispatches on which ids are non-zero. Example: environment 4 with group 2 and
            // application 0 uses the combined finder, where any rule tied to an application fails
            // because application 0 matches only rules whose application id is 0.
            if (environmentId != 0)
            {
                if (applicationGroupId != 0 || applicationId != 0)
                    return list.FindPrivilegeForApplicationAndEnvironment(applicationGroupId, applicationId, environmentId, this.appGroupChecker, this.environmentChecker);
                else
                    return list.FindPrivilegeForEnvironment(environmentId, this.environmentChecker);
            }
            else if (applicationId != 0)
            {
                return list.FindPrivilegeForApplication(applicationGroupId, applicationId, this.appGroupChecker);
            }
            else if (applicationGroupId != 0)
            {
                return list.FindPrivilegeForApplicationGroup(applicationGroupId, this.appGroupChecker);
            }
            else
            {
                return list.FindSystemPrivilege();
            }
        }

        /// <summary>
        /// Ordered users first, then by scope kind, then denies first; CanPerformAnyTask only tests
        /// whether any entry exists.
        /// </summary>
        private Privilege[] GetSortedUserPrivileges(IUserDirectoryUser user)
        {
            return this.allPrivileges
                .Where(p => (!p.Group && string.Equals(p.Principal, user.Name, StringComparison.OrdinalIgnoreCase)) || (p.Group && IsMemberOfGroup(user, p.Principal)))
                .OrderBy(p => p.Group).ThenBy(p => p.ApplicationId != 0).ThenBy(p => p.EnvironmentId != 0).ThenBy(p => p.ApplicationGroupId != 0).ThenByDescending(p => p.Deny)
                .ToArray();
        }
        private PrivilegeList GetPrivilegeList(IUserDirectoryUser user, BuildMasterSecuredTask task)
        {
            // need to use a lock here because privilege list is shared with other threads
            lock (this.syncLock)
            {
                // The key compares names ordinally while privilege matching ignores case, so names
                // that differ only in case get separate entries; the step below lets them share
                // one list.
                var key = new PrivilegeListKey(user.Name, task);

                // first check cache to see if we've already resolved this list
                var list = this.resolvedPrivileges.GetValueOrDefault(key);
                // A cached list is returned as it was first built, even if the user's group
                // memberships have changed since.
                if (list != null)
                    return list;

                var userPrivileges = BuildPrivilegeList(user, task);

                // re-use a previous instance if we already have it cached
                var hashCode = userPrivileges.GetHashCode();
                // This is a linear scan over every cached list; the hash cheaply skips unequal
                // candidates, and Equals confirms by comparing ids in sorted order.
                var match = this.resolvedPrivileges.Values.Where(i => i.GetHashCode() == hashCode && i.Equals(userPrivileges)).FirstOrDefault();
                if (match != null)
                    userPrivileges = match;


                // Add cannot collide on the key, because the lock has been held since the lookup
                // above found no entry for it.
                this.resolvedPrivileges.Add(key, userPrivileges);

                return userPrivileges;
            }
        }
        /// <summary>
        /// The Where is lazy; the filter runs once, when the PrivilegeList constructor calls
        /// ToArray.
        /// </summary>
        private PrivilegeList BuildPrivilegeList(IUserDirectoryUser user, BuildMasterSecuredTask task)
        {
            // For a task missing from scopingRules this is a default TaskInfo with every flag
            // false, and MatchesScopingRules then keeps every scoped privilege.
            var effectiveScoping = this.scopingRules.GetValueOrDefault(task);

            var privileges = this.allPrivileges.Where(p =>
            {
                // only want privileges for the user and usergroups they are a member of, and only for the specific task
                if ((!p.Group && string.Equals(p.Principal, user.Name, StringComparison.OrdinalIgnoreCase)) || (p.Group && IsMemberOfGroup(user, p.Principal)))
                {
                    // Role.Tasks is a SortedSet, so this membership test is a tree lookup rather
                    // than a scan.
                    if (p.Role.Tasks.Contains(task))
                    {
                        // if the privilege is scoped, we need to make sure it is actually scopable (e.g. deploy approve task does not allow env scoping)
                        return MatchesScopingRules(p, effectiveScoping);
                    }
                }

                return false;
            });

            return new PrivilegeList(privileges);
        }

        /// <summary>
        /// The two built-in groups are matched by name, ignoring case, before the directory is
        /// asked; any other name goes to the user's own membership check.
        /// </summary>
        public static bool IsMemberOfGroup(IUserDirectoryUser user, string groupName)
        {
            if (string.Equals(groupName, UserDirectory.EveryoneGroup.Name, StringComparison.OrdinalIgnoreCase))
                return true;

            // Every user except one whose name matches the anonymous user's, ignoring case, counts
            // as authenticated.
            if (string.Equals(groupName, UserDirectory.AuthenticatedGroup.Name, StringComparison.OrdinalIgnoreCase))
                return !string.Equals(user.Name, UserDirectory.AnonymousUser.Name, StringComparison.OrdinalIgnoreCase);

            return user.IsMemberOfGroup(groupName);
        }

        /// <summary>
        /// Example: for a task that is environment-scopable only, an application-only privilege is
        /// dropped. A privilege on both an application and an environment is kept through the
        /// environment clause, and an unscoped one always stays.
        /// </summary>
        private static bool MatchesScopingRules(Privilege p, TaskInfo scopingRules) =>
            (
                (p.IsApplicationScoped && scopingRules.ApplicationScopable) ||
                (p.IsEnvironmentScoped && scopingRules.EnvironmentScopable) ||
                (!p.IsApplicationScoped && !p.IsEnvironmentScoped) ||
                (!scopingRules.ApplicationScopable && !scopingRules.EnvironmentScopable)
            );

        /// <summary>
        /// The cache key pairs a user name with a task; string equality here is ordinal and
        /// case-sensitive.
        /// </summary>
        private struct PrivilegeListKey : IEquatable<PrivilegeListKey>
        {
            private string userName;
            private BuildMasterSecuredTask task;

            public PrivilegeListKey(string userName, BuildMasterSecuredTask task)
            {
                this.userName = userName;
                this.task = task;
            }

            public bool Equals(PrivilegeListKey other)
            {
                return this.task == other.task && this.userName == other.userName;
            }
            public override bool Equals(object obj)
            {
                return (obj is PrivilegeListKey) && this.Equals((PrivilegeListKey)obj);
            }
            public override int GetHashCode()
            {
                // The task is shifted into the high bits so the same user's keys for different
                // tasks spread out; the ordinal name hash agrees with the ordinal == in Equals.
                return ((int)this.task << 24) ^ StringComparer.Ordinal.GetHashCode(this.userName);
            }
        }

        /// <summary>
        /// Says which scope kinds a privilege for one task may carry; BuildPrivilegeList and
        /// GetEffectivePrivilegesInternal both read it.
        /// </summary>
        private struct TaskInfo
        {
            public TaskInfo(bool applicationScopable, bool environmentScopable, bool feedScopable)
            {
                this.ApplicationScopable = applicationScopable;
                this.EnvironmentScopable = environmentScopable;
                this.FeedScopable = feedScopable;
            }

            public bool ApplicationScopable { get; }
            public bool EnvironmentScopable { get; }
            public bool FeedScopable { get; }
        }

        /// <summary>
        /// Holds privileges for one user and task in CompareTo order, so each finder returns the
        /// first, most specific match. Among matching rules, the user's own rule wins over any
        /// group rule, and at equal scope a deny comes before a grant.
        /// </summary>
        private sealed class PrivilegeList : IEquatable<PrivilegeList>
        {
            private Privilege[] privileges;

            public PrivilegeList(IEnumerable<Privilege> privileges)
            {
                var array = privileges.ToArray();
                Array.Sort(array);
                this.privileges = array;
            }


            /// <summary>
            /// Two lists are equal when they hold the same privilege ids in the same sorted order;
            /// reference equality short-circuits.
            /// </summary>
            public bool Equals(PrivilegeList other)
            {
                if (this == other)
                    return true;

                if (other == null)
                    return false;

                if (this.privileges.Length != other.privileges.Length)
                    return false;

                for (int i = 0; i < this.privileges.Length; i++)
                {
                    if (!this.privileges[i].Equals(other.privileges[i]))
                        return false;
                }

                return true;
            }
            public override bool Equals(object obj)
            {
                return this.Equals(obj as PrivilegeList);
            }
            public override int GetHashCode()
            {
                return (this.privileges.Length << 20) | (this.privileges.Length > 0 ? this.privileges[0].GetHashCode() : 0);
            }

            /// <summary>
            /// Returns the first rule whose group is the requested group or an ancestor, whose
            /// environment is the requested one or an ancestor, and whose application is unset or
            /// equal. Example: environment 5 under parent 3, with a deny on 3 and an unscoped
            /// grant; the environment rule sorts first, so a negative id is returned.
            /// </summary>
            public int FindPrivilegeForApplicationAndEnvironment(int applicationGroupId, int applicationId, int environmentId, AppGroupPrivilegeChecker appGroupChecker, EnvironmentPrivilegeChecker environmentChecker)
            {
                foreach (var p in this.privileges)
                {
                    if (appGroupChecker.PrivilegeApplies(p, applicationGroupId) && environmentChecker.PrivilegeApplies(p, environmentId))
                    {
                        if (p.ApplicationId == 0 || p.ApplicationId == applicationId)
                            return p.Id;
                    }
                }

                return 0;
            }
            /// <summary>
            /// A rule carrying an environment never matches here, so an environment-scoped grant
            /// does not cover a request that names no environment.
            /// </summary>
            public int FindPrivilegeForApplication(int applicationGroupId, int applicationId, AppGroupPrivilegeChecker appGroupChecker)
            {
                foreach (var p in this.privileges)
                {
                    if (p.ApplicationId == 0 || p.ApplicationId == applicationId)
                    {
                        if (appGroupChecker.PrivilegeApplies(p, applicationGroupId) && p.EnvironmentId == 0)
                            return p.Id;
                    }
                }

                return 0;
            }
            /// <summary>
            /// Example: a group-only rule with no environment fails both tests and is skipped, even
            /// though it has no environment.
            /// </summary>
            public int FindPrivilegeForEnvironment(int environmentId, EnvironmentPrivilegeChecker environmentChecker)
            {
                foreach (var p in this.privileges)
                {
                    // A rule scoped to this environment (or an ancestor), or a fully unscoped rule:
                    // an application-scoped rule with no environment does not reach an environment.
                    if ((p.EnvironmentId != 0 && environmentChecker.PrivilegeApplies(p, environmentId)) || (p.ApplicationGroupId | p.ApplicationId | p.EnvironmentId) == 0)
                        return p.Id;
                }

                return 0;
            }
            /// <summary>
            /// A rule tied to a specific application fails both tests, so it never answers a
            /// group-level request.
            /// </summary>
            public int FindPrivilegeForApplicationGroup(int applicationGroupId, AppGroupPrivilegeChecker appGroupChecker)
            {
                foreach (var p in this.privileges)
                {
                    // A rule scoped to this group (or an ancestor), or a fully unscoped rule.
                    if ((p.ApplicationGroupId != 0 && appGroupChecker.PrivilegeApplies(p, applicationGroupId)) || (p.ApplicationGroupId | p.ApplicationId | p.EnvironmentId) == 0)
                        return p.Id;
                }

                return 0;
            }
            /// <summary>
            /// The feed id is compared against ApplicationId, so a rule whose ApplicationId is 0
            /// matches any feed.
            /// </summary>
            public int FindPrivilegeForFeed(int feedId)
            {
                foreach (var p in this.privileges)
                {
                    if (p.ApplicationId == 0 || p.ApplicationId == feedId)
                        return p.Id;
                }

                return 0;
            }

            /// <summary>
            /// Only a rule with no application, group or environment answers a request that names
            /// no scope.
            /// </summary>
            public int FindSystemPrivilege()
            {
                foreach (var p in this.privileges)
                {
                    if ((p.ApplicationId | p.ApplicationGroupId | p.EnvironmentId) == 0)
                        return p.Id;
                }

                return 0;
            }
        }

        /// <summary>
        /// Resolves environment ancestry from the map of child to parent built in the constructor.
        /// </summary>
        private sealed class EnvironmentPrivilegeChecker
        {
            private IDictionary<int, int> parentEnvByEnv;

            public EnvironmentPrivilegeChecker(IDictionary<int, int> parentEnvironmentByEnvironment)
            {
                this.parentEnvByEnv = parentEnvironmentByEnvironment;
            }

            /// <summary>
            /// Walks up from the requested environment until it reaches the rule's environment or a
            /// root. Example: with 5 → 3 → 1, a rule on 1 applies to 5 after two steps, while a
            /// rule on 4 does not. A request for environment 0 matches only rules with no
            /// environment.
            /// </summary>
            public bool PrivilegeApplies(Privilege p, int environmentId)
            {
                if (p.EnvironmentId == 0 || p.EnvironmentId == environmentId)
                    return true;

                if (!this.parentEnvByEnv.ContainsKey(environmentId))
                    return false;

                return this.PrivilegeApplies(p, this.parentEnvByEnv[environmentId]);
            }
            /// <summary>
            /// Counts parent steps up to a root: a root is 0 and its child is 1. CompareTo uses
            /// this count so a deeper, more specific environment sorts first.
            /// </summary>
            public int GetDepth(int environmentId)
            {
                int depth = 0;
                for (int j = environmentId; this.parentEnvByEnv.ContainsKey(j); j = this.parentEnvByEnv[j])
                    depth++;

                return depth;
            }
        }

        private sealed class AppGroupPrivilegeChecker
        {
            private IDictionary<int, int> parentAppGroupByAppGroup;
            public AppGroupPrivilegeChecker(IDictionary<int, int> parentAppGroupByAppGroup)
            {
                this.parentAppGroupByAppGroup = parentAppGroupByAppGroup;
            }

            /// <summary>
            /// Uses the same upward walk as the environment checker, over application group
            /// parents; group 0 matches only rules with no group.
            /// </summary>
            public bool PrivilegeApplies(Privilege p, int applicationGroupId)
            {
                if (p.ApplicationGroupId == 0 || p.ApplicationGroupId == applicationGroupId)
                    return true;

                if (!this.parentAppGroupByAppGroup.ContainsKey(applicationGroupId))
                    return false;

                return this.PrivilegeApplies(p, this.parentAppGroupByAppGroup[applicationGroupId]);
            }
            /// <summary>
            /// Returns the number of parent steps from the group up to a root group, which is 0 for
            /// a root.
            /// </summary>
            public int GetDepth(int applicationGroupId)
            {
                int depth = 0;
                for (int j = applicationGroupId; this.parentAppGroupByAppGroup.ContainsKey(j); j = this.parentAppGroupByAppGroup[j])
                    depth++;

                return depth;
            }
        }

        private sealed class Role
        {
            public Role(Roles role, IEnumerable<RoleTasks_Extended> tasks)
            {
                this.Id = role.Role_Id;
                this.Name = role.Role_Name;
                // Duplicate task rows collapse into one entry in the set.
                this.Tasks = new SortedSet<BuildMasterSecuredTask>(tasks.Select(t => (BuildMasterSecuredTask)t.Task_Id).ToList());
            }

            public int Id { get; }
            public string Name { get; }
            public SortedSet<BuildMasterSecuredTask> Tasks { get; }
        }

        private sealed class Privilege : IEquatable<Privilege>, IComparable<Privilege>
        {
            private AppGroupPrivilegeChecker appGroupChecker;
            private EnvironmentPrivilegeChecker environmentChecker;

            public Privilege(Privileges_Extended privilege, Role role, AppGroupPrivilegeChecker appGroupChecker, EnvironmentPrivilegeChecker environmentChecker)
            {
                // The sign encodes the rule kind: type code "G" keeps the id positive as a grant,
                // and any other code negates it, which Deny and the callers of the finders read.
                // Example: row 12 with another type code becomes -12.
                this.Id = (privilege.PrivilegeType_Code == "G") ? privilege.Privilege_Id : -privilege.Privilege_Id;
                this.Principal = privilege.Principal_Name;
                // Null scope columns become 0, which every finder treats as unscoped.
                this.EnvironmentId = privilege.Environment_Id ?? 0;
                this.ApplicationId = privilege.Application_Id ?? 0;
                this.ApplicationGroupId = privilege.ApplicationGroup_Id ?? 0;
                this.Role = role;
                // Principal type "G" marks a group principal, matched through IsMemberOfGroup
                // rather than by user name.
                this.Group = privilege.PrincipalType_Code == "G";
                this.appGroupChecker = appGroupChecker;
                this.environmentChecker = environmentChecker;
            }

            public int Id { get; }
            public string Principal { get; }
            public Role Role { get; }
            public int ApplicationId { get; }
            public int EnvironmentId { get; }
            public int ApplicationGroupId { get; }
            public bool Group { get; }
            public bool Deny => this.Id < 0;
            /// <summary>
            /// A group scope also counts as application scoping in MatchesScopingRules.
            /// </summary>
            public bool IsApplicationScoped => (this.ApplicationId | this.ApplicationGroupId) != 0;
            public bool IsEnvironmentScoped => this.EnvironmentId != 0;

            public bool Equals(Privilege other)
            {
                if (this == other)
                    return true;

                if (other == null)
                    return false;

                // Identity is the Id alone, including its sign.
                return this.Id == other.Id;
            }
            public override bool Equals(object obj)
            {
                return this.Equals(obj as Privilege);
            }
            public override int GetHashCode()
            {
                return this.Role.GetHashCode();
            }

            /// <summary>
            /// Ascending order puts the most specific rule first: user before group, then
            /// application plus environment, group plus environment, application, environment,
            /// deeper environment, group, deeper group, and finally deny before grant. Each negated
            /// result puts true before false, because false compares lower than true.
            /// </summary>
            public int CompareTo(Privilege other)
            {
                int result;

                if ((result = this.Group.CompareTo(other.Group)) != 0)
                    // always prefer user show at the bottom, so groups show on top (if applicable)
                    return result;

                if ((result = (this.ApplicationId != 0 && this.EnvironmentId != 0).CompareTo(other.ApplicationId != 0 && other.EnvironmentId != 0)) != 0)
                    // prefer app/env scoped, so they show ON the bottom, not above app-scoped or env-scoped roles
                    return -result;

                if ((result = (this.ApplicationGroupId != 0 && this.EnvironmentId != 0).CompareTo(other.ApplicationGroupId != 0 && other.EnvironmentId != 0)) != 0)
                    // prefer app group/env scoped, so they show ON the bottom, not above app group/env-scoped roles
                    return -result;

                if ((result = (this.ApplicationId != 0).CompareTo(other.ApplicationId != 0)) != 0)
                    // prefer app scoped, so they show ON the bottom, not above env-scoped roles
                    return -result;

                if ((result = (this.EnvironmentId != 0).CompareTo(other.EnvironmentId != 0)) != 0)
                    // prefer env scoped, so they show ON the bottom, not above unscoped-roles
                    return -result;

                // Example: with both rules environment-scoped, depth 2 against depth 0 compares as
                // 1, negated to -1, so the deeper rule sorts first.
                if (this.EnvironmentId != 0 && other.EnvironmentId != 0)
                {
                    // need to evaluate depth here
                    // it doesn't make sense to compare a root-level env scope with any env
                    // but any env will be less than root-level env
                    if ((result = this.environmentChecker.GetDepth(this.EnvironmentId).CompareTo(this.environmentChecker.GetDepth(other.EnvironmentId))) != 0)
                        return -result;
                }
                if ((result = (this.ApplicationGroupId != 0).CompareTo(other.ApplicationGroupId != 0)) != 0)
                    // prefer app group scoped, so they show ON the bottom, not above unscoped-roles
                    return -result;

                // Group depth is consulted only after every environment criterion has tied, so
                // environment specificity outranks group depth.
                if (this.ApplicationGroupId != 0 && other.ApplicationGroupId != 0)
                {
                    // need to evaluate depth here
                    // it doesn't make sense to compare a root-level group scope with any group
                    // but any group will be less than root-level group
                    if ((result = this.appGroupChecker.GetDepth(this.ApplicationGroupId).CompareTo(this.appGroupChecker.GetDepth(other.ApplicationGroupId))) != 0)
                        return -result;
                }

                // always prefer deny
                return -this.Deny.CompareTo(other.Deny);
            }
        }
    }
}
