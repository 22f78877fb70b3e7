/*
 * Looks up and authenticates users and groups stored in the application database. User lookups
 * read a user row and its group rows through DB and wrap them in BuiltInUser. Password checks
 * derive a PBKDF2 key from the stored salt and compare it with the stored bytes. Legacy-flagged
 * accounts are checked by the database and then rehashed through SetPassword. Searches filter the
 * full user and group lists in memory by case-insensitive substring, and principal lookups try
 * users before groups.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility.UserDirectories;
using Privobex.Data;
using Privobex.Diagnostics;

namespace Privobex.BuildMaster.Web.Security.UserDirectory
{
    public sealed class BuiltInDirectory : UserDirectoryBase
    {
        /// <summary>
        /// Group names are either passed to the base up front by the first constructor, which
        /// leaves lazyGroups null, or loaded from the database on the first membership check by the
        /// second constructor.
        /// </summary>
        private sealed class BuiltInUser : BasicUserInfo
        {
            private readonly Lazy<HashSet<string>> lazyGroups;
            public BuiltInUser(Privobex.BuildMaster.Data.Tables.Users user, IEnumerable<UserGroups> groups)
                : base(string.Intern(user.User_Name), user.Display_Name, user.Email_Address, groups.Select(g => string.Intern(g.Group_Name)))
            {
            }

            public BuiltInUser(string name, string displayName, string emailAddress)
                : base(name, displayName, emailAddress)
            {
                this.lazyGroups = new Lazy<HashSet<string>>(this.GetGroups);
            }

            public override bool IsMemberOfGroup(string groupName)
            {
                // A null lazyGroups means the groups were supplied at construction, so the base
                // class check is used.
                if (this.lazyGroups == null)
                    return base.IsMemberOfGroup(groupName);

                return this.lazyGroups.Value.Contains(groupName);
            }

            private HashSet<string> GetGroups()
            {
                var userView = DB.Users_GetUser(this.Name);
                // Names loaded this way are interned and compared case-insensitively, so checking
                // "admins" finds a group stored as "Admins".
                return userView.UserGroups.Select(g => string.Intern(g.Group_Name)).ToHashSet(StringComparer.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Generates a random 10-byte salt and derives a 20-byte key using 10,000 iterations.
        /// TryGetAndValidateUser uses the same byte count and iteration count, so changing either
        /// in only one place stops stored passwords from matching.
        /// </summary>
        public static void SetPassword(string userName, string password, bool clearChangePasswordFlag = false)
        {
            using (var hash = new Rfc2898DeriveBytes(password,10,10000))
            {
                var passBytes = hash.GetBytes(20);
                DB.Users_SetPassword(userName, passBytes, hash.Salt, (YNIndicator)clearChangePasswordFlag);
            }
        }

        public override string GetDescription()
        {
            return "Built-In";
        }

        public override IUserDirectoryUser TryGetUser(string userName)
        {
            if (string.IsNullOrEmpty(userName)) throw new ArgumentNullException("userName");

            // Any exception, including a database error, is logged at debug level and returned as
            // null, the same result as an unknown user name.
            try
            {
                var types = DB.Users_GetUser(userName);

                var user = types.Users.FirstOrDefault();
                if (user == null)
                    return null;

                return new BuiltInUser(user, types.UserGroups);
            }
            catch (Exception ex)
            {
                this.LogDebug("TryGetUser: " + ex);
                return null;
            }
        }

        public override IUserDirectoryGroup TryGetGroup(string groupName)
        {
            if (string.IsNullOrEmpty(groupName)) throw new ArgumentNullException("groupName");

            // Compares group names case-insensitively, so "admins" returns the group stored as
            // "Admins" under its stored spelling.
            var group = new DB.Context(isReadOnly: false).Users_GetGroups().FirstOrDefault(g => string.Equals(g.Group_Name, groupName, StringComparison.OrdinalIgnoreCase));
            if (group == null)
                return null;

            return new BasicGroupInfo(string.Intern(group.Group_Name));
        }

        public override IUserDirectoryUser TryGetAndValidateUser(string userName, string password)
        {
            if (string.IsNullOrEmpty(userName)) throw new ArgumentNullException("userName");
            
            try
            {
                var types = DB.Users_GetUser(userName);
                var user = types.Users.FirstOrDefault();
                if (user == null)
                    return null;

                // Legacy accounts are verified by the database. On success the password is
                // rehashed through SetPassword, with false passed for clearChangePasswordFlag.
                if ((bool)user.LegacyPassword_Indicator)
                {
                    var result = DB.Users_ValidateLogin(userName, password);
                    if (result == YNIndicator.No)
                    {
                        return null; //user failed to log in
                    }
                    else
                    {
                        BuiltInDirectory.SetPassword(userName, password);
                    }
                }
                else
                {
                    // Re-derives the key from the supplied password and the user's stored salt.
                    // StructuralEqualityComparer compares the arrays element by element, because
                    // plain array Equals would compare only references.
                    using (var hash = new Rfc2898DeriveBytes(password, user.Salt_Bytes, 10000))
                    {
                        var derivedBytes = hash.GetBytes(20);
                        if (!StructuralComparisons.StructuralEqualityComparer.Equals(derivedBytes, user.Password_Bytes))
                        {
                            return null; //user failed to log in
                        }
                    }
                }

                return new BuiltInUser(user, types.UserGroups);
            }
            catch (Exception ex)
            {
                this.LogDebug("TryGetAndValidateUser: " + ex);
                return null;
            }
        }

        public override IUserDirectoryPrincipal TryGetPrincipal(string principalName)
        {
            if (string.IsNullOrEmpty(principalName))
                throw new ArgumentNullException("principalName");

            // Users are tried first, so a name held by both a user and a group resolves to the
            // user.
            var user = this.TryGetUser(principalName);
            if (user != null)
                return user;

            return this.TryGetGroup(principalName);
        }
        public override IEnumerable<IUserDirectoryUser> FindUsers(string searchTerm)
        {
            var types = DB.Users_GetUsers();
            // A null or empty searchTerm keeps every user; otherwise the term may appear anywhere
            // in the user name or display name, ignoring case. GroupJoin attaches group rows by
            // user name using default string equality, and users without groups get an empty list.
            return types.Users.Where(u => 
                string.IsNullOrEmpty(searchTerm) || 
                u.User_Name.IndexOf(searchTerm, StringComparison.OrdinalIgnoreCase) >= 0 || 
                u.Display_Name.IndexOf(searchTerm, StringComparison.OrdinalIgnoreCase) >= 0)
            .GroupJoin(
                types.UserGroups, 
                u => u.User_Name, 
                g => g.User_Name, 
                (u, groups) => new BasicUserInfo(string.Intern(u.User_Name), u.Display_Name, u.Email_Address, groups.Select(g => string.Intern(g.Group_Name))));
        }
        public override IEnumerable<IUserDirectoryGroup> FindGroups(string searchTerm)
        {
            // The group list is read when this method is called, while the filter runs only when
            // the result is enumerated.
            return DB.Users_GetGroups()
                .Where(g => string.IsNullOrEmpty(searchTerm) || g.Group_Name.IndexOf(searchTerm, StringComparison.OrdinalIgnoreCase) >= 0)
                .Select(g => new BasicGroupInfo(string.Intern(g.Group_Name)));
        }
        public override IEnumerable<IUserDirectoryPrincipal> FindPrincipals(string searchTerm)
        {
            // Users come before groups, and a term matching both a user and a group yields one
            // entry from each list.
            return this.FindUsers(searchTerm).AsEnumerable<IUserDirectoryPrincipal>().Concat(this.FindGroups(searchTerm));
        }
        public override IEnumerable<IUserDirectoryUser> GetGroupMembers(string groupName)
        {
            // Each user is reloaded through TryGetUser, one database lookup per user, and users
            // that fail to load are dropped. The query is deferred, so these lookups run only when
            // the result is enumerated.
            var users = DB.Users_GetUsers().Users.Select(u => this.TryGetUser(u.User_Name));
            return users.Where(u => u != null && u.IsMemberOfGroup(groupName));
        }
    }
}
