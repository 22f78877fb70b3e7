/*
 * Implements a user directory backed by the product's own user and group tables. Static helpers
 * look up users and set or check passwords stored as salted PBKDF2 hashes. The overridden
 * directory methods wrap these synchronous database calls in completed tasks or async sequences.
 * The search methods load all user rows and all user-group rows, filter in memory by a
 * case-insensitive substring, and join group memberships by user name. BuiltInUser either carries
 * a group list fixed at construction or loads its groups lazily on its first membership check.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using static Privobex.BuildMaster.Data.DB;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Extensibility.UserDirectories;
using Privobex.Serialization;

#nullable enable

namespace Privobex.BuildMaster.Extensibility.UserDirectories
{
    using Users = Privobex.BuildMaster.Data.Tables.Users; // the product namespace Users hides the type
    [DisplayName("Built-In")]
    [Description("This directory provides access to internally-stored users and groups, and is used by the default Admin account first installed.")]
    [PersistFrom("Privobex.BuildMaster.Web.Security.UserDirectory.BuiltInDirectory,BuildMaster")]
    public sealed class BuiltInDirectory : UserDirectory
    {
        /// <summary>
        /// Loads one user together with its group rows and returns null when no row matches. A null
        /// or empty name throws ArgumentNullException instead of querying.
        /// </summary>
        public static BuiltInUser? GetUser(string userName)
        {
            if (string.IsNullOrEmpty(userName))
                throw new ArgumentNullException(nameof(userName));

            var user = Users_GetUsers(userName).FirstOrDefault();
            if (user == null)
                return null;

            return new BuiltInUser(user, Users_GetUserGroups(userName));
        }
        /// <summary>
        /// Returns null both for an unknown user and for a wrong password, so the result alone does
        /// not tell a caller which case happened.
        /// </summary>
        public static BuiltInUser? GetUser(string userName, string password)
        {
            var user = Users_GetUsers(userName).FirstOrDefault();
            if (user == null)
                return null;

            if (!CheckPassword(password, user.Password_Bytes, user.Salt_Bytes))
                return null;

            return new BuiltInUser(user, Users_GetUserGroups(userName));
        }
        /// <summary>
        /// Each call draws a fresh 10-byte random salt and stores it with the 20-byte derived hash;
        /// a null password is hashed as empty. When a context is given, the update goes through it
        /// instead of the default one.
        /// </summary>
        public static void SetPassword(string userName, string password, Context? dbContext = null)
        {
            ArgumentException.ThrowIfNullOrEmpty(userName);

            var salt = RandomNumberGenerator.GetBytes(10);
            var hashedBytes = Rfc2898DeriveBytes.Pbkdf2(
                password: password ?? string.Empty,
                salt: salt,
                iterations: 10_000,
                hashAlgorithm: HashAlgorithmName.SHA1,
                outputLength: 20
            );

            if (dbContext == null)
                Users_SetPassword(userName, hashedBytes, salt);
            else
                dbContext.Users_SetPassword(userName, hashedBytes, salt);
        }

        /// <summary>
        /// Rederives the hash from the given text and the stored salt using the same iteration
        /// count, algorithm and length as SetPassword. Those parameters must stay identical in both
        /// places, or stored passwords stop verifying.
        /// </summary>
        public static bool CheckPassword(string passwordText, byte[] passwordBytes, byte[] saltBytes)
        {
            var hashedBytes = Rfc2898DeriveBytes.Pbkdf2(
                password: passwordText,
                salt: saltBytes,
                iterations: 10_000,
                hashAlgorithm: HashAlgorithmName.SHA1,
                outputLength: 20
            );

            return AH.Equals(hashedBytes, passwordBytes);
        }

        public override Task<IUserDirectoryUser?> TryGetUserAsync(string userName, CancellationToken cancellationToken) => Task.FromResult((IUserDirectoryUser?)GetUser(userName));
        public override Task<IUserDirectoryGroup?> TryGetGroupAsync(string groupName, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(groupName))
                throw new ArgumentNullException(nameof(groupName));

            // Loads every group and matches the name ignoring case. The returned info carries the
            // stored spelling, so asking for 'admins' can return 'Admins'.
            var group = Context.Default.Users_GetGroups().FirstOrDefault(g => string.Equals(g.Group_Name, groupName, StringComparison.OrdinalIgnoreCase));
            if (group == null)
                return Task.FromResult((IUserDirectoryGroup?)null);

            // Interning lets repeated group names share one string instance across the returned
            // objects.
            return Task.FromResult((IUserDirectoryGroup?)new BasicGroupInfo(string.Intern(group.Group_Name)));
        }
        public override Task<IUserDirectoryUser?> TryGetAndValidateUserAsync(string userName, string password, CancellationToken cancellationToken) => Task.FromResult((IUserDirectoryUser?)GetUser(userName, password));
        /// <summary>
        /// The search term is matched as a case-insensitive substring of either the user name or
        /// the display name; a null or empty term returns every user.
        /// </summary>
        public override IAsyncEnumerable<IUserDirectoryUser> FindUsersAsync(string? searchTerm, CancellationToken cancellationToken)
        {
            IList<Users> users = Users_GetUsers(null);
            IList<UserGroups> userGroups = Users_GetUserGroups(null);

            return users
                .Where(u => string.IsNullOrEmpty(searchTerm) || u.User_Name.IndexOf(searchTerm, StringComparison.OrdinalIgnoreCase) >= 0 || u.Display_Name.IndexOf(searchTerm, StringComparison.OrdinalIgnoreCase) >= 0)
                .GroupJoin(
                  userGroups,
                  u => u.User_Name,
                  g => g.User_Name,
                  (u, groups) => new BasicUserInfo(
                      string.Intern(u.User_Name),
                      u.Display_Name,
                      u.Email_Address,
                      groups.Select(g => string.Intern(g.Group_Name))
                  )
                )
                .ToAsyncEnumerable();
        }
        public override IAsyncEnumerable<IUserDirectoryGroup> FindGroupsAsync(string? searchTerm, CancellationToken cancellationToken)
        {
            return Context.Default.Users_GetGroups()
                .Where(g => string.IsNullOrEmpty(searchTerm) || g.Group_Name.IndexOf(searchTerm, StringComparison.OrdinalIgnoreCase) >= 0)
                .Select(g => new BasicGroupInfo(string.Intern(g.Group_Name)))
                .ToAsyncEnumerable();
        }
        /// <summary>
        /// All matching users come before all matching groups, and the two searches run
        /// independently.
        /// </summary>
        public override IAsyncEnumerable<IUserDirectoryPrincipal> FindPrincipalsAsync(string? searchTerm, CancellationToken cancellationToken)
        {
            return FindUsersAsync(searchTerm, cancellationToken).Cast<IUserDirectoryPrincipal>()
                .Concat(this.FindGroupsAsync(searchTerm, cancellationToken));
        }
        /// <summary>
        /// The group name is matched ignoring case, while user rows are paired with group rows by
        /// exact name. Each member is built with its full group list, so its later membership
        /// checks need no further query.
        /// </summary>
        public override IAsyncEnumerable<IUserDirectoryUser> GetGroupMembersAsync(string groupName, CancellationToken cancellationToken)
        {
            IList<Users> users = Users_GetUsers(null);
            IList<UserGroups> userGroups = Users_GetUserGroups(null);

            return users
                .Select(
                    user => new
                    {
                        user,
                        groups = userGroups.Where(userGroup => user.User_Name == userGroup.User_Name)
                    }
                )
                .Where(a => a.groups.Any(g => string.Equals(g.Group_Name, groupName, StringComparison.OrdinalIgnoreCase)))
                .Select(a => new BuiltInUser(a.user, a.groups))
                .ToAsyncEnumerable();
        }

        /// <summary>
        /// An instance built from database rows leaves lazyGroups null and answers from the group
        /// list given to the base. An instance built from plain name fields queries its groups on
        /// first need and caches them.
        /// </summary>
        public sealed class BuiltInUser : BasicUserInfo
        {
            private readonly Lazy<HashSet<string>>? lazyGroups;

            public BuiltInUser(Users user, IEnumerable<UserGroups> groups)
                : base(
                    string.Intern(user.User_Name),
                    user.Display_Name,
                    user.Email_Address,
                    groups.Select(g => string.Intern(g.Group_Name))
                )
            { }
            public BuiltInUser(string name, string displayName, string emailAddress)
                : base(name, displayName, emailAddress)
            {
                // Lazy runs GetGroups at most once per instance, on the first read of Value.
                lazyGroups = new Lazy<HashSet<string>>(this.GetGroups);
            }

            public override bool IsMemberOfGroup(string groupName)
            {
                if (lazyGroups == null)
                    return base.IsMemberOfGroup(groupName);

                // The cached set uses an ordinal case-insensitive comparer, so 'Admins' matches
                // 'admins'.
                return lazyGroups.Value.Contains(groupName);
            }

            private HashSet<string> GetGroups() => Users_GetUserGroups(base.Name)
                .Select(g => string.Intern(g.Group_Name))
                .ToHashSet(StringComparer.OrdinalIgnoreCase);
        }
    }
}
