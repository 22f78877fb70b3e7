/*
 * Implements an API-key-secured JSON endpoint under /api/infrastructure that lists, creates,
 * updates or deletes servers, environments and roles. The URL is split into entry type, action
 * type and an optional entry name. Both the key and the web user's privileges are checked, and
 * then a database transaction is opened and a snapshot of all infrastructure is loaded. Listing
 * serializes part of that snapshot. Changes go through the nested Entry classes, which check the
 * request against the snapshot, write through the data context, and store variables under the new
 * or existing id before the handler commits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Privobex.Web.PageFree;
using Privobex.Web.Handlers.Api;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.ApiKeys;
using ApiKey = Privobex.BuildMaster.ApiKeys.ApiKey;
using Newtonsoft.Json;
using Privobex.Security;
using Privobex.Data;
using static Privobex.BuildMaster.Data.DB;
using Privobex.Web;
using Privobex.Web.Handlers;
using Privobex.BuildMaster.Infrastructure;

namespace Privobex.BuildMaster.Web.WebApplication.SimpleHandlers.Api.Infrastructure
{
    [RegexUrl(@"/api/infrastructure", "(/.*)?")]
    internal sealed class InfrastructureApiHandler : BuildMasterApiKeySecuredHandler
    {
        /// <summary>
        /// The key checks come first and the privilege check follows them, so a request without a
        /// usable key gets a 403 before anything touches the user context or the database.
        /// </summary>
        protected override async Task ProcessRequestAsync(HttpContext context, LoggedResponseStream output, WrappedApiKey apiKey)
        {
            // An empty key text means no key was supplied. A non-empty text whose Key is null
            // means a key was supplied but did not match a stored one.
            if (string.IsNullOrEmpty(apiKey.KeyText))
                throw new HttpException(403, "An API key is required to view or update infrastructure.");
            if (apiKey.Key == null)
                throw new HttpException(403, "The specified API key was not found in the system.");

            var urlPath = context.Request.Url.AbsolutePath;
            // Each segment is unescaped only after the split, so an encoded slash inside a name
            // stays within its segment. For example, "/api/infrastructure/servers/create/web%2F01"
            // becomes ["servers", "create", "web/01"].
            var pathParts = urlPath.Substring("/api/infrastructure".Length)
                .Trim('/')
                .Split('/')
                .Select(Uri.UnescapeDataString)
                .ToArray();

            if (pathParts.Length == 0)
                throw new HttpException(400, "Missing \"entry-type\" in URL.");
            if (pathParts.Length == 1)
                throw new HttpException(400, "Missing \"action-type\" in URL.");
            // Accepted shapes are entry-type/action-type and entry-type/action-type/entry-name.
            // Anything longer is rejected here.
            if (pathParts.Length > 3)
                throw new HttpException(400, "Unexpected arguments following \"entry-name\" in URL.");

            var entryType = pathParts[0];
            var actionType = pathParts[1];
            var entryName = pathParts.Length > 2 ? pathParts[2] : null;

            // A list request must have exactly two segments. Other actions may have two or three,
            // and only delete checks that the name is present.
            if (string.Equals(actionType, "list", StringComparison.OrdinalIgnoreCase) && entryName != null)
                throw new HttpException(400, "The \"entry-name\" argument is not valid for a list action.");

            // WebUserContext.ValidatePrivileges runs after HandleUserImpersonation, so the
            // ManageInfrastructure check applies to whatever user context that call leaves in
            // place.
            HandleUserImpersonation(context, apiKey.Key);
            WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.ManageInfrastructure);

            using (var db = new Context())
            {
                // All reads and writes for the request share this transaction. CommitTransaction
                // is reached only when no exception escapes the action branches.
                db.BeginTransaction();

                // This snapshot is loaded once, before the action is chosen. Every Entry checks
                // names against it, for duplicates on create, existence on update and delete, and
                // name-to-id lookups. Rows written earlier in the same request are not in it.
                var allInfrastructure = new AllInfrastructureJsonModel(await db.Infrastructure_GetInfrastructureAsync());

                if (string.Equals(actionType, "list", StringComparison.OrdinalIgnoreCase))
                {
                    // List accepts GET and POST, create and update accept POST and PUT, and delete
                    // accepts POST and DELETE.
                    EnsureMethod(context, "GET", "POST");

                    // Viewing and changing are governed by separate key flags,
                    // CanViewInfrastructure and CanUpdateInfrastructure. Both are checked per
                    // action, after the general ManageInfrastructure privilege.
                    if (!((ApiKey)apiKey.Key).CanViewInfrastructure)
                        throw new HttpException(403, "The specified API key does not permit viewing infrastructure.");

                    var o = Privobex.AH.Switch<string, object>(entryType, StringComparer.OrdinalIgnoreCase)
                        .Case("servers", allInfrastructure.Servers)
                        .Case("environments", allInfrastructure.Environments)
                        .Case("roles", allInfrastructure.Roles)
                        .Case("all", allInfrastructure)
                        .Default(null)
                        .End();

                    // A null result is reported as an invalid entry type. "all" serializes the
                    // whole snapshot model, not just one collection.
                    if (o == null)
                        throw new HttpException(400, "Invalid \"entry-type\" in URL.");

                    context.Response.ContentType = "application/json";
                    // The writer is created with leaveOpen true, so disposing it flushes the JSON
                    // into the logged output stream without closing that stream.
                    using (var writer = new System.IO.StreamWriter(output, Privobex.PrivobexLib.UTF8Encoding, 4096, true))
                    {
                        new JsonSerializer().Serialize(writer, o);
                    }
                }
                else if (string.Equals(actionType, "create", StringComparison.OrdinalIgnoreCase))
                {
                    EnsureMethod(context, "POST", "PUT");

                    if (!((ApiKey)apiKey.Key).CanUpdateInfrastructure)
                        throw new HttpException(403, "The specified API key does not permit creating or updating infrastructure.");

                    // The request body is read as UTF-8 JSON and deserialized by Entry.Get into
                    // the model type the chosen entry declares.
                    var reader = new JsonTextReader(new System.IO.StreamReader(context.Request.InputStream, Privobex.PrivobexLib.UTF8Encoding));
                    // Entry.Get is outside the try below, so an unknown entry type stays a 400 and
                    // is not turned into a 422.
                    var entry = Entry.Get(entryType, entryName, allInfrastructure, reader, db);

                    try
                    {
                        await entry.CreateAsync();
                    }
                    catch (Exception ex)
                    {
                        // Any failure from the entry, including the HttpExceptions it throws
                        // itself, is reported as 422 with the original message.
                        throw new HttpException(422, ex.Message);
                    }

                    // A successful create returns 201 with an empty body. Update and delete return
                    // 200, also with no body.
                    context.Response.StatusCode = 201;
                }
                else if (string.Equals(actionType, "update", StringComparison.OrdinalIgnoreCase))
                {
                    EnsureMethod(context, "POST", "PUT");

                    if (!((ApiKey)apiKey.Key).CanUpdateInfrastructure)
                        throw new HttpException(403, "The specified API key does not permit creating or updating infrastructure.");

                    var reader = new JsonTextReader(new System.IO.StreamReader(context.Request.InputStream, Privobex.PrivobexLib.UTF8Encoding));
                    var entry = Entry.Get(entryType, entryName, allInfrastructure, reader, db);

                    try
                    {
                        await entry.UpdateAsync();
                    }
                    catch (Exception ex)
                    {
                        throw new HttpException(422, ex.Message);
                    }

                    context.Response.StatusCode = 200;
                }
                else if (string.Equals(actionType, "delete", StringComparison.OrdinalIgnoreCase))
                {
                    EnsureMethod(context, "POST", "DELETE");

                    if (!((ApiKey)apiKey.Key).CanUpdateInfrastructure)
                        throw new HttpException(403, "The specified API key does not permit deleting infrastructure.");

                    // Delete needs the name because it has no body to identify the entry. Create
                    // and update are not checked for a name here.
                    if (string.IsNullOrEmpty(entryName))
                        throw new HttpException(400, "Missing entry-name.");

                    // No reader is passed, so Data becomes a freshly constructed model that delete
                    // never reads.
                    var entry = Entry.Get(entryType, entryName, allInfrastructure, null, db);

                    try
                    {
                        await entry.DeleteAsync();
                    }
                    catch (Exception ex)
                    {
                        throw new HttpException(422, ex.Message);
                    }

                    context.Response.StatusCode = 200;
                }
                else
                {
                    throw new HttpException(400, "Invalid action-type.");
                }

                db.CommitTransaction();
            }
        }

        /// <summary>
        /// Base for the per-type handlers, filled in by Get with the shared context, the requested
        /// name, the snapshot and the parsed body. Create, update and delete then act on those
        /// values.
        /// </summary>
        private abstract class Entry
        {
            private Context db;
            public abstract Type DataType { get; }

            public abstract Task CreateAsync();
            public abstract Task UpdateAsync();
            public abstract Task DeleteAsync();

            /// <summary>
            /// The private constructor means only the nested classes below can derive from Entry,
            /// and instances come only from Get.
            /// </summary>
            private Entry() { }

            public AllInfrastructureJsonModel Infrastructure { get; private set; }
            public string Name { get; private set; }
            public object Data { get; private set; }

            /// <summary>
            /// The entry type is matched case-insensitively to a new Server, Environment or Role.
            /// After that, db, Name and Infrastructure are set, and Data is deserialized as
            /// DataType when a reader is given.
            /// </summary>
            public static Entry Get(string entryType, string entryName, AllInfrastructureJsonModel allInfrastructure, JsonTextReader reader, Context db)
            {
                var entry = Privobex.AH.Switch<string, Entry>(entryType, StringComparer.OrdinalIgnoreCase)
                    .Case("servers", () => new Server())
                    .Case("environments", () => new Environment())
                    .Case("roles", () => new Role())
                    .Default(null)
                    .End();
                if (entry == null)
                    throw new HttpException(400, "Invalid entry-type.");

                entry.db = db;
                entry.Name = entryName;
                entry.Infrastructure = allInfrastructure;

                if (reader != null)
                    entry.Data = new JsonSerializer().Deserialize(reader, entry.DataType);

                // An empty body or a JSON null deserializes to null. In that case an empty model
                // is created instead, so every entry method can cast Data without a null check.
                if (entry.Data == null)
                    entry.Data = Activator.CreateInstance(entry.DataType);

                return entry;
            }

            /// <summary>
            /// Environment names are unique case-insensitively, and the parent is always referenced
            /// by name and resolved to an id from the snapshot.
            /// </summary>
            public sealed class Environment : Entry
            {
                public override Type DataType => typeof(EnvironmentJsonModel);

                public override async Task CreateAsync()
                {
                    // The duplicate check is case-insensitive, so creating "prod" fails when
                    // "Prod" exists.
                    if (this.Infrastructure.Environments.Any(e => string.Equals(e.Name, this.Name, StringComparison.OrdinalIgnoreCase)))
                        throw new HttpException(422, $"Environment {this.Name} already exists.");

                    var data = (EnvironmentJsonModel)this.Data;

                    EnvironmentJsonModel parentEnv = null;
                    // A parent is optional. When a name is given it must already exist in the
                    // snapshot, and the environment created in this request cannot be its own
                    // parent because it is not there yet.
                    if (!string.IsNullOrEmpty(data.ParentEnvironmentName))
                    {
                        parentEnv = this.Infrastructure.Environments.FirstOrDefault(
                            e => string.Equals(e.Name, data.ParentEnvironmentName, StringComparison.OrdinalIgnoreCase)
                        );
                        if (parentEnv == null)
                            throw new HttpException(422, $"Parent environment {data.ParentEnvironmentName} does not exist.");
                    }

                    // The last argument is null here and the existing id on update, which is how
                    // this call tells creation from change. The returned nullable id is stored on
                    // the model so SetVariablesAsync can scope the variables to it.
                    int entryId = (await this.db.Environments_CreateOrUpdateEnvironmentAsync(
                       this.Name,
                       null,
                       parentEnv?.Id,
                       null,
                       null
                   ).ConfigureAwait(false)).Value;

                    data.Id = entryId;

                    await this.SetVariablesAsync().ConfigureAwait(false);
                }
                public override async Task UpdateAsync()
                {
                    var existing = this.Infrastructure.Environments.FirstOrDefault(
                        e => string.Equals(e.Name, this.Name, StringComparison.OrdinalIgnoreCase)
                    );
                    if (existing == null)
                        throw new HttpException(422, $"Environment {this.Name} does not exist.");

                    var data = (EnvironmentJsonModel)this.Data;
                    // The id is taken from the snapshot rather than the body, so variables attach
                    // to the environment found by the URL name.
                    data.Id = existing.Id;

                    EnvironmentJsonModel parentEnv = null;
                    if (!string.IsNullOrEmpty(data.ParentEnvironmentName))
                    {
                        // This check catches only a direct self-reference by name. For example,
                        // updating "QA" with parent "qa" is rejected.
                        if (string.Equals(this.Name, data.ParentEnvironmentName, StringComparison.OrdinalIgnoreCase))
                            throw new HttpException(422, "Environment cannot be its own parent.");

                        parentEnv = this.Infrastructure.Environments.FirstOrDefault(
                            e => string.Equals(e.Name, data.ParentEnvironmentName, StringComparison.OrdinalIgnoreCase)
                        );
                        if (parentEnv == null)
                            throw new HttpException(422, $"Parent environment {data.ParentEnvironmentName} does not exist.");
                    }

                    // When ParentEnvironmentSet is true, the validated parent (or null, to clear
                    // it) is used. Otherwise the stored parent name is looked up, so the current
                    // parent is kept.
                    var parentId = data.ParentEnvironmentSet
                        ? parentEnv?.Id
                        : this.Infrastructure.Environments.FirstOrDefault(e => string.Equals(e.Name, existing.ParentEnvironmentName, StringComparison.OrdinalIgnoreCase))?.Id;

                    // The name passed is the URL name, so this call does not rename the
                    // environment.
                    await this.db.Environments_CreateOrUpdateEnvironmentAsync(
                       this.Name,
                        null,
                        parentId,
                        null,
                        existing.Id
                    ).ConfigureAwait(false);

                    await this.SetVariablesAsync().ConfigureAwait(false);
                }
                public override async Task DeleteAsync()
                {
                    var existing = this.Infrastructure.Environments.FirstOrDefault(
                        e => string.Equals(e.Name, this.Name, StringComparison.OrdinalIgnoreCase)
                    );

                    // Deleting a name that does not exist does nothing, and the handler still
                    // answers 200.
                    if (existing != null)
                        await this.db.Environments_DeleteEnvironmentAsync(existing.Id).ConfigureAwait(false);
                }

                /// <summary>
                /// Each body variable is written or updated one at a time, with its value encoded
                /// as UTF-8 bytes. Putting data.Id in the fourth slot scopes it to the environment.
                /// Variables not in the body are left alone, and false is passed as the second
                /// indicator for every variable.
                /// </summary>
                private async Task SetVariablesAsync()
                {
                    var data = (EnvironmentJsonModel)this.Data;
                    if (data.Variables != null)
                    {
                        foreach (var variable in data.Variables)
                        {
                            await this.db.Variables_CreateOrUpdateVariableAsync(
                                variable.Key,
                                variable.Value.TypeCode,
                                Privobex.PrivobexLib.UTF8Encoding.GetBytes(variable.Value.Value),
                                data.Id,
                                null,
                                null,
                                null,
                                null,
                                (YNIndicator)variable.Value.Sensitive,
                                (YNIndicator)false,
                                null
                           ).ConfigureAwait(false);
                        }
                    }
                }
            }

            /// <summary>
            /// A role carries only a name plus variables. Its id is assigned on create or taken
            /// from the snapshot on update.
            /// </summary>
            public sealed class Role : Entry
            {
                public override Type DataType => typeof(RoleJsonModel);

                public override async Task CreateAsync()
                {
                    if (this.Infrastructure.Roles.Any(r => string.Equals(r.Name, this.Name, StringComparison.OrdinalIgnoreCase)))
                        throw new HttpException(422, $"Role {this.Name} already exists.");

                    var data = (RoleJsonModel)this.Data;

                    // A null id as the last argument creates the role, and the returned value
                    // becomes data.Id for the variable writes that follow.
                    int entryId = (await this.db.ServerRoles_CreateOrUpdateServerRoleAsync(
                       this.Name,
                       null,
                       null
                   ).ConfigureAwait(false)).Value;

                    data.Id = entryId;

                    await this.SetVariablesAsync().ConfigureAwait(false);
                    await this.SetServersAsync().ConfigureAwait(false);
                }
                public override async Task UpdateAsync()
                {
                    var existing = this.Infrastructure.Roles.FirstOrDefault(
                        r => string.Equals(r.Name, this.Name, StringComparison.OrdinalIgnoreCase)
                    );
                    if (existing == null)
                        throw new HttpException(422, $"Role {this.Name} does not exist.");

                    var data = (RoleJsonModel)this.Data;
                    data.Id = existing.Id;

                    // The URL name and the existing id are passed, so this writes the role row
                    // again under its current id before the variables are applied.
                    await this.db.ServerRoles_CreateOrUpdateServerRoleAsync(
                        this.Name,
                        null,
                        existing.Id
                   ).ConfigureAwait(false);

                    await this.SetVariablesAsync().ConfigureAwait(false);
                    await this.SetServersAsync().ConfigureAwait(false);
                }
                public override async Task DeleteAsync()
                {
                    var existing = this.Infrastructure.Roles.FirstOrDefault(
                        r => string.Equals(r.Name, this.Name, StringComparison.OrdinalIgnoreCase)
                    );

                    // As with environments, an unknown role name is ignored and the request still
                    // succeeds.
                    if (existing != null)
                        await this.db.ServerRoles_DeleteServerRoleAsync(existing.Id).ConfigureAwait(false);
                }

                private Task SetServersAsync()
                {
                    return PrivobexLib.NullTask;
                }

                /// <summary>
                /// Same as the environment version, except that data.Id goes in the fifth slot,
                /// which scopes each variable to the role.
                /// </summary>
                private async Task SetVariablesAsync()
                {
                    var data = (RoleJsonModel)this.Data;
                    if (data.Variables != null)
                    {
                        foreach (var variable in data.Variables)
                        {
                            await this.db.Variables_CreateOrUpdateVariableAsync(
                                variable.Key,
                                variable.Value.TypeCode,
                                Privobex.PrivobexLib.UTF8Encoding.GetBytes(variable.Value.Value),
                                null,
                                data.Id,
                                null,
                                null,
                                null,
                                (YNIndicator)variable.Value.Sensitive,
                                (YNIndicator)false,
                                null
                           ).ConfigureAwait(false);
                        }
                    }
                }
            }

            /// <summary>
            /// Servers are linked to environments and roles by name in the body. Those names are
            /// turned into comma-separated id lists before the create-or-update call.
            /// </summary>
            public sealed class Server : Entry
            {
                public override Type DataType => typeof(ServerJsonModel);

                public override async Task CreateAsync()
                {
                    if (this.Infrastructure.Servers.Any(s => string.Equals(s.Name, this.Name, StringComparison.OrdinalIgnoreCase)))
                        throw new HttpException(422, $"Server {this.Name} already exists.");

                    var data = (ServerJsonModel)this.Data;
                    // GetEnvironmentsCsv and GetRolesCsv run while the arguments are evaluated,
                    // before the call itself. An unknown environment or role name therefore throws
                    // before any server row is written.
                    int entryId = (await this.db.Servers_CreateOrUpdateServerAsync(
                        data?.Name ?? this.Name,
                        data.GetAgentXml(),
                       (YNIndicator?)data.Active,
                        null,
                        this.GetEnvironmentsCsv(),
                        this.GetRolesCsv(),
                        null,
                        null
                   ).ConfigureAwait(false)).Value;

                    // The new id is stored on the model so SetVariablesAsync can scope server
                    // variables to it.
                    data.Id = entryId;
                    await this.SetVariablesAsync().ConfigureAwait(false);
                }
                public override async Task UpdateAsync()
                {
                    var existing = this.Infrastructure.Servers.FirstOrDefault(
                        s => string.Equals(s.Name, this.Name, StringComparison.OrdinalIgnoreCase)
                    );
                    if (existing == null)
                        throw new HttpException(422, $"Server {this.Name} does not exist.");

                    var data = (ServerJsonModel)this.Data;
                    data.Id = existing.Id;

                    // The existing snapshot server is handed to the model before GetAgentXml is
                    // called, so the agent XML for the update is built afterwards.
                    data.SetDefaultAgentConfig(existing);

                    // The final argument is existing.Id, which makes this an update of the server
                    // found by the URL name.
                    await this.db.Servers_CreateOrUpdateServerAsync(
                        data?.Name ?? this.Name,
                        data.GetAgentXml(),
                       (YNIndicator?)data.Active,
                        null,
                        this.GetEnvironmentsCsv(),
                        this.GetRolesCsv(),
                        null,
                        existing.Id
                   ).ConfigureAwait(false);

                    await this.SetVariablesAsync().ConfigureAwait(false);
                }
                public override async Task DeleteAsync()
                {
                    var existing = this.Infrastructure.Servers.FirstOrDefault(
                        s => string.Equals(s.Name, this.Name, StringComparison.OrdinalIgnoreCase)
                    );

                    // A missing server is ignored, and the handler still returns 200.
                    if (existing != null)
                        await this.db.Servers_DeleteServerAsync(existing.Id).ConfigureAwait(false);
                }

                /// <summary>
                /// Same loop as the other types, with data.Id in the sixth slot so each variable is
                /// scoped to this server.
                /// </summary>
                private async Task SetVariablesAsync()
                {
                    var data = (ServerJsonModel)this.Data;
                    if (data.Variables != null)
                    {
                        foreach (var variable in data.Variables)
                        {
                            await db.Variables_CreateOrUpdateVariableAsync(
                                variable.Key,
                                variable.Value.TypeCode,
                                Privobex.PrivobexLib.UTF8Encoding.GetBytes(variable.Value.Value),
                                null,
                                null,
                                data.Id,
                                null,
                                null,
                                (YNIndicator)variable.Value.Sensitive,
                                (YNIndicator)false,
                                null
                           ).ConfigureAwait(false);
                        }
                    }
                }

                /// <summary>
                /// A null Environments array returns null, while an empty array returns an empty
                /// string. Otherwise each name is resolved case-insensitively, so ["Prod", "test"]
                /// with ids 3 and 7 becomes "3,7". Any unknown name throws 422.
                /// </summary>
                private string GetEnvironmentsCsv()
                {
                    var data = (ServerJsonModel)this.Data;
                    if (data.Environments == null)
                    {
                        return null;
                    }

                    var ids = new List<int>(data.Environments.Length);
                    foreach (var environmentName in data.Environments)
                    {
                        var env = this.Infrastructure.Environments.FirstOrDefault(
                            e => string.Equals(e.Name, environmentName, StringComparison.OrdinalIgnoreCase)
                        );
                        if (env == null)
                        {
                            throw new HttpException(422, $"Unknown environment: {environmentName}");
                        }

                        ids.Add(env.Id);
                    }

                    // Ids are joined in the order of the names in the body, and a repeated name
                    // appears twice.
                    return string.Join(",", ids);
                }

                /// <summary>
                /// Works the same way as GetEnvironmentsCsv but against the snapshot's roles. A
                /// null array gives null, an empty array gives "", and an unknown role name gives a
                /// 422.
                /// </summary>
                private string GetRolesCsv()
                {
                    var data = (ServerJsonModel)this.Data;
                    if (data.Roles == null)
                    {
                        return null;
                    }

                    var ids = new List<int>(data.Roles.Length);
                    foreach (var roleName in data.Roles)
                    {
                        var role = this.Infrastructure.Roles.FirstOrDefault(
                            r => string.Equals(r.Name, roleName, StringComparison.OrdinalIgnoreCase)
                        );
                        if (role == null)
                        {
                            throw new HttpException(422, $"Unknown role: {roleName}");
                        }

                        ids.Add(role.Id);
                    }

                    return string.Join(",", ids);
                }
            }
        }
    }
}
