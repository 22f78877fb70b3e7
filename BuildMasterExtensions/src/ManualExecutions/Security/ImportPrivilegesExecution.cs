/*
 * Imports security roles and their privileges from the JSON document stored in PrivilegesJson. The
 * bytes are deserialized and validated first; a validation failure is logged and nothing is
 * written. All changes run in one transaction, which is rolled back when DryRun is set and
 * committed otherwise. For each imported role, the code creates or updates the role with its task
 * ids and then adds each listed privilege. When Mirror is set, it also removes that role's
 * privileges that the import does not list, and afterwards deletes roles that hold privileges but
 * are absent from the import.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Execution;
using Privobex.BuildMaster.GeneralExecutions;
using Privobex.BuildMaster.Web.Security;
using Privobex.Diagnostics;
using Privobex.ExecutionEngine.Executer;
using Privobex.ExecutionEngine.Serialization;
using Privobex.Serialization;
using Newtonsoft.Json;

namespace Privobex.BuildMaster.Extensibility.ManualExecutions.Security;

public sealed class ImportPrivilegesExecution : GeneralExecution
{
    [Persistent]
    public byte[] PrivilegesJson { get; set; }

    [Persistent]
    public bool Mirror { get; set; }

    [Persistent]
    public bool DryRun { get; set; }

    public override async Task ExecuteAsync(IGeneralExecutionContext context)
    {
        // The stream is opened read-only over the persisted bytes and decoded with the library's
        // UTF-8 encoding before JSON deserialization.
        using var stream = new MemoryStream(this.PrivilegesJson, false);
        using var reader = new StreamReader(stream, PrivobexLib.UTF8Encoding);
        using var jsonReader = new JsonTextReader(reader);
        var serializer = new JsonSerializer();
        var model = serializer.Deserialize<AllPrivilegesJsonModel>(jsonReader);

        try
        {
            model.ValidateForImport();
        }
        catch (InvalidOperationException ex)
        {
            context.Log.LogError("Imported configuration failed validation: " + ex.Message);
            return;
        }

        using var db = new DB.Context();

        // The transaction is opened before any write, so the rollback or commit at the end covers
        // every role, privilege and deletion made below.
        db.BeginTransaction();

        if (this.DryRun)
            context.Log.LogWarning("Dry run mode is enabled; Task and permission changes will not be saved.");

        if (this.Mirror)
            context.Log.LogInformation("Mirror enabled; missing tasks and permissions will be removed.");

        // These snapshots are taken once, before the loop. Privileges added during the loop are
        // therefore not in bmPrivileges, and the mirror step cannot remove them.
        var bmRoleTasks = await db.Security_GetRoleTasksAsync(null);
        var bmTasks = await db.Security_GetTasksAsync();
        var bmPrivileges = await db.Security_GetPrivilegesAsync(null);
        // Role names are matched case-insensitively throughout, so "Admins" in the import updates
        // an existing "admins" role.
        var existingRoles = bmRoleTasks.Select(r => r.Role_Name).Distinct().ToHashSet(StringComparer.InvariantCultureIgnoreCase);

        foreach (var role in model.Tasks)
        {
            int? roleId = null;
            if (existingRoles.Contains(role.Name))
            {
                // The id comes from the first role-task row with that name. For an unknown name
                // roleId stays null, and the id returned by the create-or-update call below is
                // what the privileges are attached to.
                roleId = bmRoleTasks.Where(p => p.Role_Name.Equals(role.Name, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault()?.Role_Id;
                context.Log.LogInformation("Updating task " + role.Name);
            }
            else
            {
                context.Log.LogInformation("Creating tasks " + role.Name);
            }

            var selectedTasks = role.Attributes.ToHashSet(StringComparer.InvariantCultureIgnoreCase);
            // Builds a comma-separated id list. For example, attributes ["Deploy","view"] matching
            // tasks Deploy=3 and View=7 give "3,7". Attribute names with no matching task are
            // silently dropped.
            var taskIds = string.Join(",", bmTasks.Where(t => selectedTasks.Contains(t.Task_Name)).Select(t => t.Task_Id));

            roleId = await db.Security_CreateOrUpdateRoleAsync(roleId, role.Name, role.Description, taskIds);

            using (var scope = context.Log.CreateChildScope(role.Name + " Permissions"))
            {
                foreach (var privilege in role.Permissions)
                {
                    int? applicationId = null;
                    if (!string.IsNullOrWhiteSpace(privilege.ApplicationName))
                    {
                        applicationId = (await db.Applications_GetApplicationAsync(null, privilege.ApplicationName))?.Application_Id;
                    }

                    int? applicationGroupId = null;
                    if (!string.IsNullOrWhiteSpace(privilege.ApplicationGroupName))
                    {
                        // Groups and environments are reloaded for every privilege that names one.
                        // A name with no case-insensitive match leaves the id null, and the
                        // privilege is still added with that id null instead of failing.
                        var applicationGroups = await db.ApplicationGroups_GetApplicationGroupsAsync();
                        applicationGroupId = applicationGroups.Where(g => g.ApplicationGroup_Name.Equals(privilege.ApplicationGroupName, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault()?.ApplicationGroup_Id;
                    }

                    int? environmentId = null;
                    if (!string.IsNullOrWhiteSpace(privilege.EnvironmentName))
                    {
                        var environments = await db.Environments_GetEnvironmentsAsync();
                        environmentId = environments.Where(g => g.Environment_Name.Equals(privilege.EnvironmentName, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault()?.Environment_Id;
                    }

                    scope.LogInformation($"Create {(privilege.Restrict ? "restriction" : "permission")} for {(privilege.IsUser ? "user" : "group")} {privilege.PrincipalName}{(applicationGroupId != null ? " to " + privilege.ApplicationGroupName : string.Empty)} {(applicationId != null ? " to " + privilege.ApplicationName : string.Empty)} {(environmentId != null ? " to " + privilege.EnvironmentName : string.Empty)}");
                    // The principal type is passed as "U" for a user or "G" for a group. The
                    // privilege kind is "D" for a restriction or "G" for a permission.
                    await db.Security_AddPrivilegeAsync(null, privilege.PrincipalName, privilege.IsUser ? "U" : "G", roleId, applicationGroupId, applicationId, environmentId, privilege.Restrict ? "D" : "G");
                }

                if (this.Mirror)
                {
                    // Existing privileges of this role are converted to PermissionJsonModel and
                    // checked against the imported list with Contains, so which ones are removed
                    // depends on that type's equality. Every privilege not matched is removed.
                    foreach (var privilege in bmPrivileges.Where(p => p.Role_Id == roleId).Select(p => new { Privilege = p, Model = new PermissionJsonModel(p) }).Where(p => !role.Permissions.Contains(p.Model)))
                    {
                        scope.LogInformation($"Delete {(privilege.Model.Restrict ? "restriction" : "permission")} for {(privilege.Model.IsUser ? "user" : "group")} {privilege.Model.PrincipalName}{(privilege.Privilege.Environment_Id != null ? " to " + privilege.Model.EnvironmentName : string.Empty)}");
                        await db.Security_RemovePrivilegeAsync(privilege.Privilege.Privilege_Id);
                    }
                }
            }
        }

        if (this.Mirror)
        {
            var importedRoles = model.Tasks.Select(t => t.Name).ToHashSet(StringComparer.InvariantCultureIgnoreCase);
            // Distinct works on the anonymous id/name pairs. Only roles present in the privilege
            // snapshot are considered, and each one whose name is missing from the import is
            // deleted.
            foreach (var bmRole in bmPrivileges.Select(r => new { r.Role_Id, r.Role_Name }).Distinct().Where(r => !importedRoles.Contains(r.Role_Name)))
            {
                context.Log.LogInformation("Deleting task " + bmRole.Role_Name);
                await db.Security_DeleteRoleAsync(bmRole.Role_Id);
            }
        }

        // With DryRun, every change above, deletions included, is discarded here. Without it, all
        // changes are committed together.
        if (this.DryRun)
        {
            db.RollbackTransaction();
        }
        else
        {
            db.CommitTransaction();
        }
    }
}
