/*
 * Imports users and groups from a JSON blob held in UsersJson and validates it. Inside one
 * database transaction it then creates missing groups and creates or updates each listed user with
 * their groups and password. With Mirror set, it also deletes the groups and users that the import
 * does not list. At the end it rolls back for DryRun and commits otherwise. Group and user names
 * are compared without regard to case.
 */
using System.Xml.Linq;
using Privobex.BuildMaster.Extensibility.UserDirectories;
using Privobex.BuildMaster.GeneralExecutions;
using Privobex.BuildMaster.Web.Security;
using Privobex.Diagnostics;
using Privobex.Serialization;
using Newtonsoft.Json;
using static Privobex.BuildMaster.Data.DB;

namespace Privobex.BuildMaster.Extensibility.ManualExecutions.Security;

public sealed class ImportUsersAndGroupsExecution : GeneralExecution
{
    [Persistent]
    public byte[]? UsersJson { get; set; }
    [Persistent]
    public bool Mirror { get; set; }
    [Persistent]
    public bool DryRun { get; set; }

    public override async Task ExecuteAsync(IGeneralExecutionContext context)
    {
        // UsersJson must be set; MemoryStream throws on a null array.
        using var stream = new MemoryStream(this.UsersJson, writable: false);
        using var reader = new StreamReader(stream, PrivobexLib.UTF8Encoding);
        using var jsonReader = new JsonTextReader(reader);
        var serializer = new JsonSerializer();
        var model = serializer.Deserialize<AllUsersJsonModel>(jsonReader);
        // A validation failure is logged and returns before any database work begins.
        try
        {
            model.ValidateForImport();
        }
        catch (InvalidOperationException ex)
        {
            context.Log.LogError($"Imported configuration failed validation: {ex.Message}");
            return;
        }

        using var db = new Context();
        db.BeginTransaction();

        if (this.DryRun)
            context.Log.LogWarning("Dry run mode is enabled; user changes will not be saved.");
        if (this.Mirror)
            context.Log.LogInformation("Mirror enabled; missing groups and users will be removed.");

        var users = await db.Users_GetUsersAsync(null);
        var groupsUsers = await db.Users_GetUserGroupsAsync(null);
        var groups = await db.Users_GetGroupsAsync();

        var existing = new AllUsersJsonModel(users, groupsUsers, groups, false);

        // Case-insensitive, so "Admins" in the import matches an existing "admins" and no
        // duplicate is created.
        HashSet<string> existingGroups = existing.Groups.ToHashSet(StringComparer.InvariantCultureIgnoreCase);
        HashSet<string> existingUsers = existing.Users.Select(u => u.UserName).ToHashSet(StringComparer.InvariantCultureIgnoreCase);

        using (var scope = context.Log.CreateChildScope("Import Groups"))
            foreach (var group in model.Groups.Where(g => !existingGroups.Contains(g)))
            {
                scope.LogInformation($"Creating group {group}");
                await db.Users_CreateGroupAsync(group);
                // Adding the new group here lets the user step map names onto it and lets Mirror
                // see it.
                existingGroups.Add(group);
            }

        using (var scope = context.Log.CreateChildScope("Import Users"))
            foreach (var user in model.Users)
            {
                if (existingUsers.Contains(user.UserName))
                    scope.LogInformation($"Updating user {user.UserName}");
                else
                    scope.LogInformation($"Creating user {user.UserName}");
                // Each group name takes the stored spelling when a case-insensitive match exists,
                // so "admins" becomes "Admins" and an unknown name stays as written. The result
                // looks like <groups><group>Admins</group></groups>.
                string groupsXml = new XElement("groups", user.Groups.Select(l => new XElement("group", existingGroups.FirstOrDefault(g => g.Equals(l, StringComparison.InvariantCultureIgnoreCase)) ?? l))).ToString(SaveOptions.DisableFormatting);
                await db.Users_CreateOrUpdateUserAsync(user.UserName, user.DisplayName, user.EmailAddress, groupsXml);
                // A plain password is set through BuiltInDirectory. Otherwise the stored hash and
                // salt bytes are copied as given.
                if (!string.IsNullOrWhiteSpace(user.Password))
                {
                    scope.LogDebug($"Setting password for {user.UserName}");
                    BuiltInDirectory.SetPassword(user.UserName, user.Password, db);
                }
                else
                {
                    scope.LogDebug($"Setting password bytes for {user.UserName}");
                    await db.Users_SetPasswordAsync(user.UserName, user.PasswordBytes, user.SaltBytes);
                }
            }

        if (this.Mirror)
        {
            using (var scope = context.Log.CreateChildScope("Removing Groups"))
            {
                var newGroups = model.Groups.ToHashSet(StringComparer.InvariantCultureIgnoreCase);
                // Groups created in this run are in existingGroups but also in the import, so they
                // are never deleted.
                foreach (var group in existingGroups.Where(g => !newGroups.Contains(g)))
                {
                    scope.LogInformation($"Deleting group {group}");
                    await db.Users_DeleteGroupAsync(group);
                }
            }

            using (var scope = context.Log.CreateChildScope("Removing Users"))
            {
                var newUsers = model.Users.Select(u => u.UserName).ToHashSet(StringComparer.InvariantCultureIgnoreCase);
                foreach (var user in existingUsers.Where(u => !newUsers!.Contains(u)))
                {
                    scope.LogInformation($"Deleting user {user}");
                    await db.Users_DeleteUserAsync(user);
                }
            }
        }

        // A dry run rolls back every create, update and delete made above.
        if (this.DryRun)
            db.RollbackTransaction();
        else
            db.CommitTransaction();
    }
}
