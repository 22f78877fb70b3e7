/*
 * Reads a JSON description of server roles, environments and servers from a persisted byte array
 * and validates it. Inside one database transaction it then brings the stored infrastructure in
 * line with that description, handling roles first, then environments, then servers. When Mirror
 * is set, the stored entries whose names are missing from the import are deleted. When
 * IncludeVariables is set, each entry's variables are synced as well. The import steps share the
 * `current` snapshot and the `imported` model, and they write database ids back into the imported
 * objects so that servers can refer to role and environment ids. With DryRun set, changes are only
 * logged and the transaction is rolled back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Privobex.BuildMaster.Execution;
using Privobex.BuildMaster.GeneralExecutions;
using Privobex.BuildMaster.Infrastructure;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.Serialization;
using Newtonsoft.Json;

using DB = Privobex.BuildMaster.Data.DB;

namespace Privobex.BuildMaster.Extensibility.ManualExecutions;

/// <summary>
/// Runs as a general execution: the persisted properties carry the input, and ExecuteAsync is the
/// entry point that drives all private steps in a fixed order.
/// </summary>
public sealed class ImportInfrastructureExecution : GeneralExecution
{
    /// <summary>
    /// UTF-8 encoded JSON that deserializes to an AllInfrastructureJsonModel; it is read once at
    /// the start of ExecuteAsync.
    /// </summary>
    [Persistent]
    public byte[] InfrastructureJson { get; set; } = null!;
    /// <summary>
    /// When true, each Delete step removes stored roles, environments or servers whose names
    /// (compared ignoring case) do not appear in the import.
    /// </summary>
    [Persistent]
    public bool Mirror { get; set; }
    /// <summary>
    /// When true, every create, update and delete call is skipped, but the same log messages are
    /// written, and the transaction is rolled back instead of committed.
    /// </summary>
    [Persistent]
    public bool DryRun { get; set; }
    /// <summary>
    /// When true, variables on roles, environments and servers are created, updated and removed to
    /// match the import.
    /// </summary>
    [Persistent]
    public bool IncludeVariables { get; set; }

    /// <summary>
    /// Snapshot of the stored infrastructure, loaded inside the transaction;
    /// ImportEnvironmentsAsync replaces its Environments so later steps also see the environments
    /// it created.
    /// </summary>
    private AllInfrastructureJsonModel current = null!;
    /// <summary>
    /// Deserialized import; the Import steps set the Id of each role, environment and server on
    /// these objects, taken from the database result or from the matching stored entry.
    /// </summary>
    private AllInfrastructureJsonModel imported = null!;
    /// <summary>
    /// Both maps hold the same objects as the imported lists, so ids assigned later by the import
    /// steps are visible through them; ToDictionary throws if two names differ only in case.
    /// </summary>
    private Dictionary<string, RoleJsonModel> importedRoleMap = null!;
    private Dictionary<string, EnvironmentJsonModel> importedEnvironmentMap = null!;

    public override async Task ExecuteAsync(IGeneralExecutionContext context)
    {
        context.Log.LogDebug("Starting infrastructure import...");

        if (this.Mirror)
            context.Log.LogInformation("Mirroring enabled; infrastructure will be deleted if it is not defined in imported configuration.");

        if (this.IncludeVariables)
        {
            context.Log.LogDebug("Variables will be imported.");
        }
        else
        {
            context.Log.LogDebug("Variables will be skipped.");
        }

        if (this.DryRun)
            context.Log.LogWarning("Dry run mode is enabled; infrastruture changes will not be saved.");

        // The stream is opened read-only over the persisted bytes and decoded as UTF-8 before JSON
        // deserialization.
        using (var stream = new MemoryStream(this.InfrastructureJson, false))
        using (var reader = new StreamReader(stream, PrivobexLib.UTF8Encoding))
        using (var json = new JsonTextReader(reader))
        {
            this.imported = new JsonSerializer().Deserialize<AllInfrastructureJsonModel>(json)!;
        }

        // Only an InvalidOperationException from validation is turned into a logged error that
        // ends the execution before any database access; other exception types propagate.
        try
        {
            this.imported.ValidateForImport();
        }
        catch (InvalidOperationException ex)
        {
            context.Log.LogError("Imported configuration failed validation: " + ex.Message);
            return;
        }

        // The maps are built after validation and are used by ImportServersAsync to turn a
        // server's role and environment names into ids.
        this.importedRoleMap = this.imported.Roles.ToDictionary(r => r.Name, StringComparer.OrdinalIgnoreCase);
        this.importedEnvironmentMap = this.imported.Environments.ToDictionary(e => e.Name, StringComparer.OrdinalIgnoreCase);

        using (var db = new DB.Context())
        {
            // Reading the snapshot and every change share this transaction, so a dry run or a
            // thrown exception leaves nothing committed by this method.
            db.BeginTransaction();

            var currentInfra = await db.Infrastructure_GetInfrastructureAsync().ConfigureAwait(false);
            this.current = new AllInfrastructureJsonModel(currentInfra);

            // The order matters: servers are imported last because their create/update call needs
            // the ids that the role and environment steps wrote into the imported models.
            using (var scope = context.Log.CreateChildScope("Import Roles"))
                await ImportRolesAsync(db, scope).ConfigureAwait(false);
            if (this.Mirror)
            {
                using (var scope = context.Log.CreateChildScope("Delete Roles"))
                    await DeleteRolesAsync(db, scope).ConfigureAwait(false);
            }

            using (var scope = context.Log.CreateChildScope("Import Environments"))
                await ImportEnvironmentsAsync(db, scope).ConfigureAwait(false);
            if (this.Mirror)
            {
                using (var scope = context.Log.CreateChildScope("Delete Environments"))
                    await DeleteEnvironmentsAsync(db, scope).ConfigureAwait(false);
            }

            using (var scope = context.Log.CreateChildScope("Import Servers"))
                await ImportServersAsync(db, scope).ConfigureAwait(false);
            if (this.Mirror)
            {
                using (var scope = context.Log.CreateChildScope("Delete Servers"))
                    await DeleteServersAsync(db, scope).ConfigureAwait(false);
            }

            // Commit happens only after all steps finish without throwing; in dry-run mode the
            // transaction is rolled back even though no writes were issued.
            if (!this.DryRun)
            {
                context.Log.LogDebug("Committing transaction...");
                db.CommitTransaction();
            }
            else
            {
                db.RollbackTransaction();
            }
            context.Log.LogInformation("Import complete.");
        }
    }

    /// <summary>
    /// For each imported role, looks up the stored role by name ignoring case and compares them
    /// with RoleJsonModel.Equals; a differing or missing role is created or updated, and an
    /// unchanged one takes over the stored id.
    /// </summary>
    private async Task ImportRolesAsync(DB.Context db, ScopedExecutionLog log)
    {
        var currentLookup = this.current.Roles.ToDictionary(r => r.Name, StringComparer.OrdinalIgnoreCase);

        foreach (var importedRole in this.imported.Roles)
        {
            using (var roleScope = log.CreateChildScope("Import " + importedRole.Name))
            {
                var currentRole = currentLookup.GetValueOrDefault(importedRole.Name);
                if (!RoleJsonModel.Equals(currentRole, importedRole))
                {
                    if (currentRole == null)
                    {
                        roleScope.LogInformation("Creating role " + importedRole.Name + "...");
                    }
                    else
                    {
                        roleScope.LogInformation($"Updating role {importedRole.Name} (id={currentRole.Id})...");
                    }

                    if (!this.DryRun)
                        importedRole.Id = (await db.ServerRoles_CreateOrUpdateServerRoleAsync(importedRole.Name, null, currentRole?.Id).ConfigureAwait(false))!.Value;
                }
                else
                {
                    roleScope.LogDebug($"Role {currentRole.Name} (id={currentRole.Id}) has not changed.");
                    importedRole.Id = currentRole.Id;
                }

                // Variables are synced after the role itself so that importedRole.Id already holds
                // the database id the callbacks scope to.
                if (this.IncludeVariables)
                {
                    // Mutates importedRole by adding inherited variables, so both the comparison
                    // and the later deletion treat inherited variables as the role's own.
                    var importedRoleModified = includeDependencyVariables(importedRole);
                    // The save callback scopes each variable to this role through Server_Role_Id,
                    // stores the type code as text and the value as UTF-8 bytes, and never marks
                    // it promotable.
                    await ImportVariablesAsync(db, currentRole, importedRoleModified,
                            saveVariableAsync: (id, name, value) =>
                                db.Variables_CreateOrUpdateVariableAsync(
                                    Variable_Name: name,
                                    Value_Text: value.TypeCode,
                                    Value_Blob: PrivobexLib.UTF8Encoding.GetBytes(value.Value)!,
                                    Environment_Id: default,
                                    Server_Role_Id: importedRoleModified.Id,
                                    Server_Id: default,
                                    Application_Id: default,
                                    Deployable_Id: default,
                                    Sensitive_Indicator: value.Sensitive,
                                    Promotable_Indicator: false
                                ),
                            log: roleScope
                        ).ConfigureAwait(false);

                    // The lookup callback reloads all variables of this role's scope and picks the
                    // first whose name matches ignoring case; it runs once for each variable to
                    // delete.
                    await DeleteVariablesAsync(db, currentRole, importedRoleModified,
                            getVariableIdAsync: async (name) =>
                                (
                                    await db.Variables_GetVariablesForScopeAsync(
                                        Environment_Id: default,
                                        ServerRole_Id: importedRoleModified.Id,
                                        Server_Id: default,
                                        Application_Id: default
                                    )
                                ).Where(v => string.Equals(v.Variable_Name, name, StringComparison.OrdinalIgnoreCase))
                                .Select(v => v.Variable_Id)
                                .FirstOrDefault(),
                            log: roleScope
                        ).ConfigureAwait(false);
                }
            }
        }

        // variables of the roles a role depends on are copied to that role, unless the role defines them itself
        RoleJsonModel includeDependencyVariables(RoleJsonModel role)
        {
            // Dependencies are matched by exact name, and each dependency is expanded first, so
            // variables flow down the whole chain. For example, role A depends on B, B has X=1 and
            // Y=2, and A has X=5: A ends with X=5 and Y=2.
            foreach (var dependency in this.imported.Roles.Where(r => role.Dependencies?.Contains(r.Name) == true))
            {
                // If role.Variables is null, the comparison `null == false` is false, so nothing
                // is added; existing keys on the role, compared with ==, are never overwritten.
                foreach (var kv in includeDependencyVariables(dependency).Variables!.Where(kv => role.Variables?.Any(v => v.Key == kv.Key) == false))
                {
                    role.Variables!.Add(kv.Key, kv.Value);
                }
            }

            return role;
        }
    }

    /// <summary>
    /// Deletes stored roles whose names are absent from the import; it runs after ImportRolesAsync,
    /// so the roles it created are never candidates.
    /// </summary>
    private async Task DeleteRolesAsync(DB.Context db, ScopedExecutionLog log)
    {
        var importedLookup = this.imported.Roles.Select(r => r.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
        foreach (var role in this.current.Roles)
        {
            if (!importedLookup.Contains(role.Name))
            {
                log.LogInformation("Deleting role " + role.Name + "...");

                if (!this.DryRun)
                    await db.ServerRoles_DeleteServerRoleAsync(role.Id).ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// Works in two passes because a parent environment may appear later in the list or may not
    /// exist yet. Pass 1 creates missing environments without a parent so every name has an id, and
    /// pass 2 sets parents by id and applies updates.
    /// </summary>
    private async Task ImportEnvironmentsAsync(DB.Context db, ScopedExecutionLog log)
    {
        var currentLookup = this.current.Environments.ToDictionary(e => e.Name, StringComparer.OrdinalIgnoreCase);
        // Keeps the log scope opened in pass 1 for new environments, so pass 2 reuses it and does
        // not report them as "Updating".
        var environmentProgress = new Dictionary<string, ScopedExecutionLog>(StringComparer.OrdinalIgnoreCase);
        // Pass 1: create any new environments (no parent reference yet)
        foreach (var importedEnv in this.imported.Environments)
        {
            if (!currentLookup.ContainsKey(importedEnv.Name))
            {
                var envScope = log.CreateChildScope("Import " + importedEnv.Name);
                environmentProgress.Add(importedEnv.Name, envScope);
                envScope.LogInformation("Creating environment " + importedEnv.Name + "...");
                if (!this.DryRun)
                {
                    var id = (await db.Environments_CreateOrUpdateEnvironmentAsync(importedEnv.Name, null, null).ConfigureAwait(false))!.Value;
                    currentLookup[importedEnv.Name] = new() { Id = id, Name = importedEnv.Name, ParentEnvironmentName = null };
                }
                else
                {
                    // In a dry run no id exists, so a placeholder id of -1 and the imported parent
                    // name are recorded, which lets pass 2 resolve parent names that refer to
                    // environments not yet created.
                    currentLookup[importedEnv.Name] = new() { Id = -1, Name = importedEnv.Name, ParentEnvironmentName = importedEnv.ParentEnvironmentName };
                }
            }
        }

        // Pass 2: create or update all environments, resolving parent references by imported name
        foreach (var importedEnv in this.imported.Environments)
        {
            // `using var` disposes the scope at the end of each iteration, including the scopes
            // created in pass 1.
            using var envScope = environmentProgress.GetValueOrDefault(importedEnv.Name) ?? log.CreateChildScope("Import " + importedEnv.Name);
            var currentEnv = currentLookup.GetValueOrDefault(importedEnv.Name);
            if (!EnvironmentJsonModel.Equals(currentEnv, importedEnv))
            {
                if (!environmentProgress.ContainsKey(importedEnv.Name))
                    envScope.LogInformation($"Updating environment {importedEnv.Name} (id={currentEnv.Id})...");

                EnvironmentJsonModel? parentEnv = null;
                if (!String.IsNullOrEmpty(importedEnv.ParentEnvironmentName))
                {
                    // Parents resolve against both stored and newly created environments; a name
                    // found in neither throws and aborts the whole import before the commit.
                    parentEnv = currentLookup.GetValueOrDefault(importedEnv.ParentEnvironmentName);
                    if (parentEnv == null)
                        throw new InvalidOperationException($"Could not resolve parent environment name {importedEnv.ParentEnvironmentName}");
                }

                if (!this.DryRun)
                    importedEnv.Id = (await db.Environments_CreateOrUpdateEnvironmentAsync(importedEnv.Name, null, parentEnv?.Id, null, (currentEnv.Id > 0) ? currentEnv.Id : null).ConfigureAwait(false))!.Value;
            }
            else
            {
                envScope.LogDebug($"Environment {currentEnv.Name} (id={currentEnv.Id}) has not changed.");
                // For an environment created in pass 1 that needs no changes, this copies the new
                // id from the lookup entry.
                importedEnv.Id = currentEnv.Id;
            }

            // Variable sync for environments matches the role case, but scopes variables through
            // Environment_Id.
            if (this.IncludeVariables)
            {
                await ImportVariablesAsync(db, currentEnv, importedEnv,
                    (id, name, value) =>
                        db.Variables_CreateOrUpdateVariableAsync(
                            Variable_Name: name,
                            Value_Text: value.TypeCode,
                            Value_Blob: PrivobexLib.UTF8Encoding.GetBytes(value.Value)!,
                            Environment_Id: importedEnv.Id,
                            Server_Role_Id: default,
                            Server_Id: default,
                            Application_Id: default,
                            Deployable_Id: default,
                            Sensitive_Indicator: value.Sensitive,
                            Promotable_Indicator: false
                        ),
                    envScope
                ).ConfigureAwait(false);

                await DeleteVariablesAsync(db, currentEnv, importedEnv,
                    async (name) =>
                        (
                            await db.Variables_GetVariablesForScopeAsync(
                                Environment_Id: importedEnv.Id,
                                ServerRole_Id: default,
                                Server_Id: default,
                                Application_Id: default
                            )
                        ).Where(v => string.Equals(v.Variable_Name, name, StringComparison.OrdinalIgnoreCase))
                        .Select(v => v.Variable_Id)
                        .FirstOrDefault(),
                    envScope
                ).ConfigureAwait(false);
            }
        }

        // Replaces the snapshot's environments with the lookup values, so DeleteEnvironmentsAsync
        // sees the environments created above along with their ids.
        this.current.Environments = currentLookup.Values.ToArray();
    }

    /// <summary>
    /// Deletes stored environments whose names are absent from the import, comparing names ignoring
    /// case.
    /// </summary>
    private async Task DeleteEnvironmentsAsync(DB.Context db, ScopedExecutionLog log)
    {
        var importedLookup = this.imported.Environments.Select(e => e.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
        foreach (var env in this.current.Environments)
        {
            if (!importedLookup.Contains(env.Name))
            {
                log.LogInformation("Deleting environment " + env.Name + "...");

                if (!this.DryRun)
                    await db.Environments_DeleteEnvironmentAsync(env.Id).ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// For each imported server, first expands its role list with all transitive role dependencies,
    /// then compares the server with the stored one by name and creates or updates it when they
    /// differ.
    /// </summary>
    private async Task ImportServersAsync(DB.Context db, ScopedExecutionLog log)
    {
        var currentLookup = this.current.Servers.ToDictionary(s => s.Name, StringComparer.OrdinalIgnoreCase);

        foreach (var importedServer in this.imported.Servers)
        {
            using (var serverScope = log.CreateChildScope("Import " + importedServer.Name))
            {
                var importedServerModified = convertRolesToIds(importedServer);
                var currentServer = currentLookup.GetValueOrDefault(importedServerModified.Name);
                if (!ServerJsonModel.Equals(currentServer, importedServerModified))
                {
                    if (currentServer == null)
                    {
                        serverScope.LogInformation("Creating server " + importedServerModified.Name + "...");
                    }
                    else
                    {
                        serverScope.LogInformation($"Updating server {importedServerModified.Name} (id={currentServer.Id})...");
                    }

                    if (!this.DryRun)
                        importedServer.Id = (await db.Servers_CreateOrUpdateServerAsync(importedServerModified.Name, importedServerModified.GetAgentXml(), importedServerModified.Active, null, string.Join(",", importedServerModified.Environments.Select(e => importedEnvironmentMap[e].Id)), string.Join(",", importedServerModified.Roles.Select(r => importedRoleMap[r].Id)), null, currentServer?.Id).ConfigureAwait(false))!.Value;
                }
                else
                {
                    serverScope.LogDebug($"Server {currentServer.Name} (id={currentServer.Id}) has not changed.");
                    importedServer.Id = currentServer.Id;
                }

                // Variable sync for servers scopes variables through Server_Id.
                if (this.IncludeVariables)
                {
                    await ImportVariablesAsync(db, currentServer, importedServer,
                        (id, name, value) =>
                            db.Variables_CreateOrUpdateVariableAsync(
                                Variable_Name: name,
                                Value_Text: value.TypeCode,
                                Value_Blob: PrivobexLib.UTF8Encoding.GetBytes(value.Value)!,
                                Environment_Id: default,
                                Server_Role_Id: default,
                                Server_Id: importedServer.Id,
                                Application_Id: default,
                                Deployable_Id: default,
                                Sensitive_Indicator: value.Sensitive,
                                Promotable_Indicator: false
                            ),
                        serverScope
                    ).ConfigureAwait(false);

                    await DeleteVariablesAsync(db, currentServer, importedServer,
                        async (name) =>
                            (
                                await db.Variables_GetVariablesForScopeAsync(
                                    Environment_Id: default,
                                    ServerRole_Id: default,
                                    Server_Id: importedServer.Id,
                                    Application_Id: default
                                )
                            ).Where(v => string.Equals(v.Variable_Name, name, StringComparison.OrdinalIgnoreCase))
                            .Select(v => v.Variable_Id)
                            .FirstOrDefault(),
                        serverScope
                    ).ConfigureAwait(false);
                }
            }
        }
        // Rewrites the server's Roles in place with role names, not ids: its own roles first,
        // followed by the dependencies recurseRoles finds.
        ServerJsonModel convertRolesToIds(ServerJsonModel serverJsonModel)
        {
            var includedRoles = serverJsonModel.Roles?.ToList() ?? new List<string>();
            // Iterates the server's original roles while includedRoles grows. For example, roles
            // [web], where web depends on base and base depends on os, ends as [web, os, base].
            foreach (var roleName in serverJsonModel.Roles)
            {
                includedRoles = recurseRoles(roleName, includedRoles);
            }

            serverJsonModel.Roles = includedRoles.ToArray();

            return serverJsonModel;
        }

        List<string> recurseRoles(string role, List<string> roles)
        {
            // Collects the distinct dependencies of the role with this exact name. Each
            // dependency's own dependencies are added before it, and names already in the list are
            // skipped.
            foreach (var includedRole in this.imported.Roles?.Where(r => r.Name == role)?.SelectMany(r => r.Dependencies ?? []).Distinct() ?? [])
            {
                roles = recurseRoles(includedRole, roles);

                if (!roles.Contains(includedRole))
                    roles.Add(includedRole);
            }

            return roles;
        }
    }

    /// <summary>
    /// Deletes stored servers whose names are absent from the import; it runs last, after roles and
    /// environments have been imported or deleted.
    /// </summary>
    private async Task DeleteServersAsync(DB.Context db, ScopedExecutionLog log)
    {
        var importedLookup = this.imported.Servers.Select(s => s.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
        foreach (var server in this.current.Servers)
        {
            if (!importedLookup.Contains(server.Name))
            {
                log.LogInformation("Deleting server " + server.Name + "...");

                if (!this.DryRun)
                    await db.Servers_DeleteServerAsync(server.Id).ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// Writes each imported variable that is missing from the stored entry or differs from it,
    /// through the caller's save callback. When the stored entry is null, which means it is new,
    /// every variable counts as missing.
    /// </summary>
    private async Task ImportVariablesAsync(
        DB.Context db,
        InfrastructureModelBase? current,
        InfrastructureModelBase imported,
        Func<int, string, VariableValueJsonModel, Task> saveVariableAsync,
        ScopedExecutionLog log
    )
    {
        var currentVars = current?.Variables ?? new Dictionary<string, VariableValueJsonModel>();
        foreach (var variable in imported.Variables)
        {
            if (!currentVars.TryGetValue(variable.Key, out var currentValue) || !currentValue.Equals(variable.Value))
            {
                // Sensitive values are logged as "[hidden]" on both sides of an update message.
                var currentValueString = currentValue.Sensitive ? "[hidden]" : currentValue.Value;
                var desiredValueString = variable.Value.Sensitive ? "[hidden]" : variable.Value.Value;
                if (currentValue.Equals(default(VariableValueJsonModel)))
                {
                    log.LogInformation($"Creating variable {variable.Key}={desiredValueString}...");
                }
                else
                {
                    log.LogInformation($"Updating variable {variable.Key} ({currentValueString} -> {desiredValueString})...");
                }

                if (!this.DryRun)
                    await saveVariableAsync(imported.Id, variable.Key, variable.Value).ConfigureAwait(false);
            }
            else
            {
                log.LogDebug("Variable " + variable.Key + " has not changed.");
            }
        }
    }

    /// <summary>
    /// Removes variables that exist on the stored entry but not in the imported one; it runs after
    /// ImportVariablesAsync for the same entry, and for roles the imported set already contains
    /// inherited variables.
    /// </summary>
    private async Task DeleteVariablesAsync(
        DB.Context db,
        InfrastructureModelBase? current,
        InfrastructureModelBase imported,
        Func<string, Task<int?>> getVariableIdAsync,
        ScopedExecutionLog log
    )
    {
        var currentVars = current?.Variables ?? new Dictionary<string, VariableValueJsonModel>();
        foreach (var currentVariable in currentVars)
        {
            if (!imported.Variables.ContainsKey(currentVariable.Key))
            {
                log.LogDebug("Deleting variable " + currentVariable.Key + "...");
                if (!this.DryRun)
                {
                    // The id is looked up in the database for each variable; when the lookup
                    // returns null, the deletion is skipped and only a debug message is logged.
                    var varId = await getVariableIdAsync(currentVariable.Key);
                    if (varId != null)
                        await db.Variables_DeleteVariableAsync(varId).ConfigureAwait(false);
                    else
                        log.LogDebug("Variable " + currentVariable.Key + " was not found.");
                }
            }
        }
    }
}
