/*
 * Reaches the configured user directories for lookups, searches and user sync, and keeps the
 * caches those lookups use. Directory records are read from the database and turned into directory
 * instances on first use, then held until ClearCache invalidates them. The license picks which of
 * them are active, and each single lookup asks the active directories in order, taking the first
 * non-null answer and skipping any that throw. Looked-up users are kept in the request cache under
 * the "inedobm_userinfo:" prefix, and ClearCache removes those entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;
using System.Security;
using System.Threading.Tasks;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility.UserDirectories;
using Privobex.BuildMaster.Licensing;
using Privobex.BuildMaster.Web.Security.UserDirectories;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.Extensibility.UserDirectories;
using Privobex.Licensing;
using Privobex.Security;
using Privobex.Web;
using UserDirectoryRecord = Privobex.BuildMaster.Data.Tables.UserDirectories;

namespace Privobex.BuildMaster.Web.Security;
using UserDirectory = Privobex.Extensibility.UserDirectories.UserDirectory; // the product namespace UserDirectory hides the type

public static class WebSecurity
{
    /// <summary>
    /// Built by GetUserDirectories on first access; ClearCache invalidates it.
    /// </summary>
    public static readonly LazyCached<IReadOnlyList<(UserDirectoryRecord UserDirectory, UserDirectory Directory)>> UserDirectories = new(GetUserDirectories);

    /// <summary>
    /// This is also true when no directory is active, since Any over an empty sequence is false.
    /// </summary>
    public static bool UsingOnlyBuiltIn => !ActiveUserDirectories.Any(d => d is not BuiltInDirectory);
    public static bool BuiltInActive => ActiveUserDirectories.Any(d => d is BuiltInDirectory);
    /// <summary>
    /// First throws InvalidOperationException if no built-in directory was created.
    /// </summary>
    public static int BuiltInDirectoryId => UserDirectories.Value.Where(d => d.Directory is BuiltInDirectory).Select(d => d.UserDirectory.UserDirectory_Id).First();
    public static bool DefaultAdminCredentialsEnabled => ActiveUserDirectories.OfType<BuiltInDirectory>().Any() && BuiltInDirectory.GetUser("Admin", "Admin") != null;
    public static IUserDirectoryUser UserInfo => UserContext.Current?.UserInfo;

    /// <summary>
    /// A free license keeps only the built-in directory whether it is enabled or not; any other
    /// license, including no key at all (a null type is not Free), keeps every enabled directory.
    /// </summary>
    public static IEnumerable<UserDirectory> ActiveUserDirectories => UserDirectories.Value.Where(d => (LicensingInformation.Current.LicenseKey?.LicenseType != BuildMasterLicenseType.Free && d.UserDirectory.Enabled_Indicator) || (LicensingInformation.Current.LicenseKey?.LicenseType == BuildMasterLicenseType.Free && d.Directory is BuiltInDirectory)).Select(d => d.Directory);

    /// <summary>
    /// The prefix removed here must match the key built in LoadCachedUser, or stale users would
    /// stay cached until they expire.
    /// </summary>
    public static void ClearCache()
    {
        UserDirectories.Invalidate();
        UserContext.InvalidateCache();

        if (AhHttpContext.Current?.Cache == null)
            return;

        foreach (var item in AhHttpContext.Current?.Cache)
        {
            var key = item.Key;
            if (key != null && key.StartsWith("inedobm_userinfo:"))
                AhHttpContext.Current?.Cache?.Remove(key);
        }
    }

    /// <summary>
    /// Each single-result lookup below returns the first non-null answer in ActiveUserDirectories
    /// order, or null.
    /// </summary>
    public static IUserDirectoryUser TryParseLogonUser(string logonUser)
    {
        return TryGetResult(d => d.TryParseLogonUserAsync(logonUser).AsTask());
    }
    public static IUserDirectoryUser GetUser(string userName)
    {
        return TryGetResult(d => d.TryGetUserAsync(userName));
    }
    public static IUserDirectoryUser GetUser(string userName, string password)
    {
        return TryGetResult(d => d.TryGetAndValidateUserAsync(userName, password));
    }
    public static IUserDirectoryUser GetUser(string userName, SecureString password)
    {
        // The password is turned into a plain string and checked by the string overload.
        return GetUser(userName, AH.Unprotect(password));
    }
    public static IUserDirectoryGroup GetGroup(string groupName)
    {
        return TryGetResult(d => d.TryGetGroupAsync(groupName));
    }

    /// <summary>
    /// List lookups return the whole list of the first active directory that does not throw, even
    /// if it is empty.
    /// </summary>
    public static IEnumerable<IUserDirectoryUser> FindUsers(string searchTerm)
    {
        return TryGetList(d => d.FindUsersAsync(searchTerm));
    }
    public static IEnumerable<IUserDirectoryGroup> FindGroups(string searchTerm)
    {
        return TryGetList(d => d.FindGroupsAsync(searchTerm));
    }

    public static IEnumerable<IUserDirectoryUser> GetGroupMembers(string groupName)
    {
        return TryGetList(d => d.GetGroupMembersAsync(groupName));
    }

    /// <summary>
    /// Users found in a directory other than the built-in one return at once; unknown or built-in
    /// users are written to the database with a group list.
    /// </summary>
    public static void EnsureUser(ExternalUserInfo user)
    {
        var bmUser = GetUser(user.Name);
        if (bmUser != null && bmUser is not BuiltInDirectory.BuiltInUser)
            return;

        var oldUserGroupList = DB.Users_GetUserGroups(user.Name);

        // A null Groups gives null > 0, which is false, so such users keep their previous groups.
        if (user.Groups?.Count() > 0)
        {
            var activeGroups = new List<string>();
            // Only groups already in the database are kept, matched without case and stored in the
            // database's spelling: incoming "ADMINS" against stored "Admins" yields
            // "<groups><group>Admins</group></groups>".
            foreach (var bmGroup in DB.Users_GetGroups().Where(g => user.Groups?.Any(ug => ug.Equals(g.Group_Name, StringComparison.OrdinalIgnoreCase)) == true))
                activeGroups.Add(bmGroup.Group_Name);

            string groupsXml = new System.Xml.Linq.XElement("groups", activeGroups.Select(l => new System.Xml.Linq.XElement("group", l))).ToString(System.Xml.Linq.SaveOptions.DisableFormatting);

            DB.Users_CreateOrUpdateUser(user.Name, user.DisplayName, user.EmailAddress, groupsXml);
        }
        else
        {
            // With no previous groups this writes "<groups />".
            string groupsXml = new System.Xml.Linq.XElement("groups", oldUserGroupList?.Select(l => new System.Xml.Linq.XElement("group", l.Group_Name)) ?? []).ToString(System.Xml.Linq.SaveOptions.DisableFormatting);

            DB.Users_CreateOrUpdateUser(user.Name, user.DisplayName, user.EmailAddress, groupsXml);
        }
    }

    public static bool IsUserAnonymous => object.Equals(UserContext.Current?.UserInfo, UserDirectory.AnonymousUser);
    public static IUserDirectoryUser LoadCachedUser(AhHttpContext context) => LoadCachedUser(context.Cache, context.User.Identity.Name);
    /// <summary>
    /// An entry that is missing or not an IUserDirectoryUser counts as a miss and triggers a
    /// directory lookup.
    /// </summary>
    public static IUserDirectoryUser LoadCachedUser(MemoryCache cache, string userName)
    {
        var cacheKey = "inedobm_userinfo:" + userName;
        if (cache[cacheKey] is not IUserDirectoryUser user)
        {
            user = GetUser(userName);
            if (user == null)
                return null;

            // Built-in users are never cached, so each call looks them up again; other users
            // expire after PrivilegeCacheExpiration minutes.
            if (user is not BuiltInDirectory.BuiltInUser)
            {
                cache.Add(cacheKey, user, DateTime.UtcNow + TimeSpan.FromMinutes(BuildMasterConfig.Web.PrivilegeCacheExpiration));
            }
        }

        return user;
    }

    private static IReadOnlyList<(UserDirectoryRecord UserDirectory, UserDirectory Directory)> GetUserDirectories()
    {
        // Records the factory cannot turn into a directory are dropped, and the database order is
        // kept, which sets lookup precedence.
        return DB.UserDirectories_GetDirectories()
            .AsEnumerable()
            .Select(d => (UserDirectory: d, Directory: Factory.TryCreateUserDirectory(d)))
            .Where(d => d.Directory != null)
            .ToList();
    }
    /// <summary>
    /// Blocks the caller until the async walk finishes; exceptions are logged only when directory
    /// debug logging is on, and default is returned when no directory answers.
    /// </summary>
    private static TResult TryGetResult<TResult>(Func<UserDirectory, Task<TResult>> method)
    {
        return getResultAsync().GetAwaiter().GetResult();

        async Task<TResult> getResultAsync()
        {
            foreach (var d in WebSecurity.ActiveUserDirectories)
            {
                try
                {
                    var result = await method(d);
                    if (result != null)
                        return result;
                }
                catch (Exception ex)
                {
                    if (BuildMasterConfig.Web.UserDirectoryDebugLoggingEnabled)
                        Logger.Log(MessageLevel.Debug, ex.Message + "\r\n" + ex.ToString(), "User Directory");
                }
            }

            return default;
        }
    }
    /// <summary>
    /// An exception during enumeration discards that directory's partial items and moves to the
    /// next one; null is returned when all of them fail or none is active.
    /// </summary>
    private static List<TResult> TryGetList<TResult>(Func<UserDirectory, IAsyncEnumerable<TResult>> method)
    {
        return getListAsync().GetAwaiter().GetResult();

        async Task<List<TResult>> getListAsync()
        {
            foreach (var d in WebSecurity.ActiveUserDirectories)
            {
                try
                {
                    return await method(d).ToListAsync();
                }
                catch (Exception ex)
                {
                    if (BuildMasterConfig.Web.UserDirectoryDebugLoggingEnabled)
                        Logger.Log(MessageLevel.Debug, ex.Message + "\r\n" + ex.ToString(), "User Directory");
                }
            }

            return null;
        }
    }
}
