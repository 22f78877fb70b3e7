/*
 * Serves a JSON API for listing, creating, updating and deleting servers, environments and server
 * roles. Each request is addressed by the URL segments entry-type/action-type/entry-name that
 * follow /api/infrastructure. The request handler checks the API key and splits the path. It then
 * opens a database context with a transaction and loads one snapshot of all infrastructure before
 * it dispatches on the action. Listing serializes part or all of that snapshot. The other actions
 * build an Entry subclass through Entry.Get, which binds the shared context, the URL name and the
 * snapshot, plus the request body deserialized into the subclass's model type except on delete.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using Privobex.Common.WebApplication.Abstractions;
using Privobex.BuildMaster.Infrastructure;
using Privobex.Data;
using Privobex.Web.PageFree;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static Privobex.BuildMaster.Data.DB;
using static Privobex.BuildMaster.Data.DB.Outputs;

namespace Privobex.Common.WebApplication.SimpleHandlers.Api.Infrastructure
{
    [RegexUrl("/api/infrastructure", "(/.*)?")]
    sealed class InfrastructureApiHandler : ApiKeySecuredHandler
    {
        /// <summary>
        /// Validates the key and the URL, then runs one action inside a single transaction. Every
        /// failure is reported by throwing HandlerException with an HTTP status code. On success,
        /// create sets 201, update and delete set 200, and list leaves the status as it is.
        /// </summary>
        protected override async Task ProcessRequestInternalAsync(HttpContext context, LoggedResponseStream output, WrappedApiKey apiKey)
        {
            // There are two distinct 403 cases: no key text was sent at all, or key text was sent
            // but did not resolve to a stored key (Key is null).
            if (string.IsNullOrEmpty(apiKey.KeyText))
                throw new HandlerException(403, "An API key is required to view or update infrastructure.");
            if (apiKey.Key == null)
                throw new HandlerException(403, "The specified API key was not found in the system.");

            // For example, "/api/infrastructure/servers/update/web%2001/" becomes ["servers",
            // "update", "web 01"]. The prefix is cut off, and the outer slashes are trimmed so a
            // trailing slash adds no empty segment. Each segment is then unescaped separately
            // after splitting.
            var args = context.Request.Url.AbsolutePath.Substring("/api/infrastructure".Length).Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
            if (args.Length == 0)
                throw new HandlerException(400, "Missing \"entry-type\" in URL.");
            if (args.Length == 1)
                throw new HandlerException(400, "Missing \"action-type\" in URL.");
            // At most three segments are accepted: entry-type, action-type and an optional
            // entry-name.
            if (args.Length > 3)
                throw new HandlerException(400, "Unexpected arguments following \"entry-name\" in URL.");

            var entryType = args[0];
            var actionType = args[1];
            var entryName = (args.Length > 2) ? args[2] : null;

            // A list action takes no name. This is rejected before any database context is opened.
            if (string.Equals(actionType, "list", StringComparison.OrdinalIgnoreCase) && entryName != null)
                throw new HandlerException(400, "The \"entry-name\" argument is not valid for a list action.");

            using (var db = new Context())
            {
                // The commit at the end of this block is reached only if the chosen branch returns
                // without throwing. A HandlerException from any check or action skips it.
                db.BeginTransaction();

                // One snapshot is read up front and shared by every lookup in this request.
                // Duplicate checks, existence checks and name-to-id resolution therefore all see
                // the state from before this request's own writes.
                var data = await db.Infrastructure_GetInfrastructureAsync();
                var infrastructure = new AllInfrastructureJsonModel(data);

                if (string.Equals(actionType, "list", StringComparison.OrdinalIgnoreCase))
                {
                    SharedApiHandler.EnsureMethod(context, "GET", "POST");

                    // Listing needs the view permission; the create, update and delete branches
                    // check the update permission instead.
                    if (!apiKey.Key.CanViewInfrastructure)
                        throw new HandlerException(403, "The specified API key does not permit viewing infrastructure.");

                    var response = AH.Switch<string, object>(entryType, StringComparer.OrdinalIgnoreCase)
                        .Case("servers", infrastructure.Servers)
                        .Case("environments", infrastructure.Environments)
                        .Case("roles", infrastructure.Roles)
                        .Case("all", infrastructure)
                        .Default(null)
                        .End();

                    if (response == null)
                        throw new HandlerException(400, "Invalid \"entry-type\" in URL.");

                    context.Response.ContentType = "application/json";
                    // The writer is created with leaveOpen set to true, so disposing it flushes
                    // the JSON into output without closing the underlying response stream.
                    using (var writer = new StreamWriter(output, PrivobexLib.UTF8Encoding, 4096, true))
                        new JsonSerializer().Serialize(writer, response);
                }
                else if (string.Equals(actionType, "create", StringComparison.OrdinalIgnoreCase))
                {
                    SharedApiHandler.EnsureMethod(context, "POST", "PUT");

                    if (!apiKey.Key.CanUpdateInfrastructure)
                        throw new HandlerException(403, "The specified API key does not permit creating or updating infrastructure.");

                    // The body is handed to Entry.Get as a JSON reader, and Get deserializes it
                    // into the entry kind's model type.
                    var reader = new JsonTextReader(new StreamReader(context.Request.InputStream, PrivobexLib.UTF8Encoding));
                    // Entry.Get sits outside the try, so an unknown entry-type keeps its 400
                    // status. Anything thrown by CreateAsync, including its own 422
                    // HandlerExceptions such as a duplicate name or an unknown parent, is rethrown
                    // as 422 carrying only the message.
                    var target = Entry.Get(entryType, entryName, infrastructure, reader, db);
                    try
                    {
                        await target.CreateAsync();
                    }
                    catch (Exception ex)
                    {
                        throw new HandlerException(422, ex.Message);
                    }

                    context.Response.StatusCode = 201;
                }
                else if (string.Equals(actionType, "update", StringComparison.OrdinalIgnoreCase))
                {
                    SharedApiHandler.EnsureMethod(context, "POST", "PUT");

                    if (!apiKey.Key.CanUpdateInfrastructure)
                        throw new HandlerException(403, "The specified API key does not permit creating or updating infrastructure.");

                    var reader = new JsonTextReader(new StreamReader(context.Request.InputStream, PrivobexLib.UTF8Encoding));
                    // As in create, entry-type errors from Get stay 400, while failures inside
                    // UpdateAsync become 422.
                    var target = Entry.Get(entryType, entryName, infrastructure, reader, db);
                    try
                    {
                        await target.UpdateAsync();
                    }
                    catch (Exception ex)
                    {
                        throw new HandlerException(422, ex.Message);
                    }

                    context.Response.StatusCode = 200;
                }
                else if (string.Equals(actionType, "delete", StringComparison.OrdinalIgnoreCase))
                {
                    SharedApiHandler.EnsureMethod(context, "POST", "DELETE");

                    if (!apiKey.Key.CanUpdateInfrastructure)
                        throw new HandlerException(403, "The specified API key does not permit deleting infrastructure.");

                    // Unlike create and update, delete refuses to run without an entry-name from
                    // the URL.
                    if (string.IsNullOrEmpty(entryName))
                        throw new HandlerException(400, "Missing entry-name.");

                    // A null reader means the request body is never read and Data stays null. The
                    // delete methods use only Name and the snapshot.
                    var target = Entry.Get(entryType, entryName, infrastructure, null, db);
                    try
                    {
                        await target.DeleteAsync();
                    }
                    catch (Exception ex)
                    {
                        throw new HandlerException(422, ex.Message);
                    }

                    context.Response.StatusCode = 200;
                }
                else
                {
                    // Action names are matched case-insensitively, so "LIST" and "list" both work;
                    // anything else ends here before the commit.
                    throw new HandlerException(400, "Invalid action-type.");
                }

                db.CommitTransaction();
            }
        }

        /// <summary>
        /// Base for the three entry kinds. Its private constructor lets only the nested subclasses
        /// derive from it. Instances are made through Get, which fills the fields that the actions
        /// read.
        /// </summary>
        private abstract class Entry
        {
            /// <summary>
            /// The handler's context, so every write an entry makes runs inside the handler's
            /// transaction.
            /// </summary>
            private Context db;

            public AllInfrastructureJsonModel Infrastructure { get; private set; }
            public string Name { get; private set; }
            /// <summary>
            /// Holds the deserialized request body as an instance of DataType. Each subclass casts
            /// it back to its own model type.
            /// </summary>
            public object Data { get; private set; }

            private Entry()
            {
            }

            public abstract Type DataType { get; }

            /// <summary>
            /// Picks the subclass by entry-type, case-insensitively, then assigns the context, URL
            /// name and snapshot before reading the body. This order means an invalid entry-type
            /// fails with 400 before any JSON is parsed.
            /// </summary>
            public static Entry Get(string entryType, string entryName, AllInfrastructureJsonModel allInfrastructure, JsonTextReader reader, Context db)
            {
                var entry = AH.Switch<string, Entry>(entryType, StringComparer.OrdinalIgnoreCase)
                    .Case("servers", () => new Server())
                    .Case("environments", () => new Environment())
                    .Case("roles", () => new Role())
                    .Default(null)
                    .End();

                if (entry == null)
                    throw new HandlerException(400, "Invalid entry-type.");

                entry.db = db;
                entry.Name = entryName;
                entry.Infrastructure = allInfrastructure;

                // Only create and update pass a reader. For delete, Data is left null.
                if (reader != null)
                    entry.Data = new JsonSerializer().Deserialize(reader, entry.DataType);

                return entry;
            }

            public abstract Task CreateAsync();
            public abstract Task UpdateAsync();
            public abstract Task DeleteAsync();

            public sealed class Environment : Entry
            {
                public override Type DataType
                {
                    get { return typeof(EnvironmentJsonModel); }
                }

                /// <summary>
                /// Rejects a name that already exists, ignoring case, and resolves an optional
                /// parent by name before writing anything. An unknown parent therefore aborts with
                /// no environment created.
                /// </summary>
                public async override Task CreateAsync()
                {
                    if (this.Infrastructure.Environments.Any(e => string.Equals(e.Name, this.Name, StringComparison.OrdinalIgnoreCase)))
                        throw new HandlerException(422, string.Format("Environment {0} already exists.", this.Name));

                    var jmodel = (EnvironmentJsonModel)this.Data;

                    EnvironmentJsonModel parentEnvironment = null;
                    if (!string.IsNullOrEmpty(jmodel.ParentEnvironmentName))
                    {
                        parentEnvironment = this.Infrastructure.Environments.FirstOrDefault(e => string.Equals(e.Name, jmodel.ParentEnvironmentName, StringComparison.OrdinalIgnoreCase));
                        if (parentEnvironment == null)
                            throw new HandlerException(422, string.Format("Parent environment {0} does not exist.", jmodel.ParentEnvironmentName));
                    }

                    // The new id is stored on the model before SetVariablesAsync runs, because the
                    // variables are scoped by jmodel.Id.
                    jmodel.Id = (await this.db.Environments_CreateOrUpdateEnvironmentAsync(this.Name, null, parentEnvironment?.Id).ConfigureAwait(false)).Value;

                    await this.SetVariablesAsync().ConfigureAwait(false);
                }
                /// <summary>
                /// The name comes from the URL and is used both to find the stored environment and
                /// in the write, so this path updates an environment without renaming it.
                /// </summary>
                public async override Task UpdateAsync()
                {
                    var environment = this.Infrastructure.Environments.FirstOrDefault(e => string.Equals(e.Name, this.Name, StringComparison.OrdinalIgnoreCase));
                    if (environment == null)
                        throw new HandlerException(422, string.Format("Environment {0} does not exist.", this.Name));

                    var jmodel = (EnvironmentJsonModel)this.Data;
                    // Variables are written against jmodel.Id, so it is the stored entry's.
                    jmodel.Id = environment.Id;

                    EnvironmentJsonModel parentEnvironment = null;
                    if (!string.IsNullOrEmpty(jmodel.ParentEnvironmentName))
                    {
                        // Self-parenting is rejected by a case-insensitive name comparison before
                        // the parent lookup.
                        if (string.Equals(this.Name, jmodel.ParentEnvironmentName, StringComparison.OrdinalIgnoreCase))
                            throw new HandlerException(422, "Environment cannot be its own parent.");

                        parentEnvironment = this.Infrastructure.Environments.FirstOrDefault(e => string.Equals(e.Name, jmodel.ParentEnvironmentName, StringComparison.OrdinalIgnoreCase));
                        if (parentEnvironment == null)
                            throw new HandlerException(422, string.Format("Parent environment {0} does not exist.", jmodel.ParentEnvironmentName));
                    }

                    int? parentEnvironmentId;
                    // When the body set the parent and gave an empty name, parentEnvironment stays
                    // null and null is passed. When the body did not set the parent, the stored
                    // environment's current parent name is resolved again to an id, so its parent
                    // is sent unchanged.
                    if (jmodel.ParentEnvironmentSet)
                        parentEnvironmentId = parentEnvironment?.Id;
                    else
                        parentEnvironmentId = this.Infrastructure.Environments.FirstOrDefault(e => string.Equals(e.Name, environment.ParentEnvironmentName, StringComparison.OrdinalIgnoreCase))?.Id;

                    // Passing environment.Id as the last argument makes this write target the
                    // existing row rather than create a new one.
                    await this.db.Environments_CreateOrUpdateEnvironmentAsync(this.Name, null, parentEnvironmentId, null, environment.Id).ConfigureAwait(false);

                    await this.SetVariablesAsync().ConfigureAwait(false);
                }
                /// <summary>
                /// A name that matches no environment is silently ignored, and the handler still
                /// answers 200.
                /// </summary>
                public async override Task DeleteAsync()
                {
                    var environment = this.Infrastructure.Environments.FirstOrDefault(e => string.Equals(e.Name, this.Name, StringComparison.OrdinalIgnoreCase));
                    if (environment != null)
                        await this.db.Environments_DeleteEnvironmentAsync(environment.Id).ConfigureAwait(false);
                }

                /// <summary>
                /// Writes only the variables present in the body, scoped to this environment.
                /// Variables absent from the body are neither touched nor removed here.
                /// </summary>
                private async Task SetVariablesAsync()
                {
                    var jmodel = (EnvironmentJsonModel)this.Data;
                    if (jmodel.Variables != null)
                    {
                        foreach (var variable in jmodel.Variables)
                        {
                            // Each value string is stored as its UTF-8 bytes, together with the
                            // type code and the sensitivity flag taken from the body.
                            await this.db.Variables_CreateOrUpdateVariableAsync(variable.Key, variable.Value.TypeCode, PrivobexLib.UTF8Encoding.GetBytes(variable.Value.Value),
                                environmentId: jmodel.Id,
                                sensitive: variable.Value.Sensitive,
                                backup: false
                            ).ConfigureAwait(false);
                        }
                    }
                }
            }
            public sealed class Role : Entry
            {
                public override Type DataType
                {
                    get { return typeof(RoleJsonModel); }
                }

                /// <summary>
                /// Only the name is written for a role. Everything else in the body is used only
                /// for its variables.
                /// </summary>
                public async override Task CreateAsync()
                {
                    if (this.Infrastructure.Roles.Any(r => string.Equals(r.Name, this.Name, StringComparison.OrdinalIgnoreCase)))
                        throw new HandlerException(422, string.Format("Role {0} already exists.", this.Name));

                    var jmodel = (RoleJsonModel)this.Data;

                    jmodel.Id = (await this.db.ServerRoles_CreateOrUpdateServerRoleAsync(this.Name).ConfigureAwait(false)).Value;

                    await this.SetVariablesAsync().ConfigureAwait(false);
                }
                public async override Task UpdateAsync()
                {
                    var role = this.Infrastructure.Roles.FirstOrDefault(r => string.Equals(r.Name, this.Name, StringComparison.OrdinalIgnoreCase));
                    if (role == null)
                        throw new HandlerException(422, string.Format("Role {0} does not exist.", this.Name));

                    var jmodel = (RoleJsonModel)this.Data;
                    jmodel.Id = role.Id;

                    // Passing serverRoleId updates the existing role under the URL name instead of
                    // creating a new one.
                    await this.db.ServerRoles_CreateOrUpdateServerRoleAsync(this.Name, serverRoleId: role.Id).ConfigureAwait(false);

                    await this.SetVariablesAsync().ConfigureAwait(false);
                }
                public async override Task DeleteAsync()
                {
                    // A missing role is ignored, as for environments.
                    var role = this.Infrastructure.Roles.FirstOrDefault(r => string.Equals(r.Name, this.Name, StringComparison.OrdinalIgnoreCase));
                    if (role != null)
                        await this.db.ServerRoles_DeleteServerRoleAsync(role.Id).ConfigureAwait(false);
                }

                /// <summary>
                /// Same as the environment version, but each variable is scoped by serverRoleId.
                /// </summary>
                private async Task SetVariablesAsync()
                {
                    var jmodel = (RoleJsonModel)this.Data;
                    if (jmodel.Variables != null)
                    {
                        foreach (var variable in jmodel.Variables)
                        {
                            await this.db.Variables_CreateOrUpdateVariableAsync(variable.Key, variable.Value.TypeCode, PrivobexLib.UTF8Encoding.GetBytes(variable.Value.Value),
                                serverRoleId: jmodel.Id,
                                sensitive: variable.Value.Sensitive,
                                backup: false
                            ).ConfigureAwait(false);
                        }
                    }
                }
            }
            public sealed class Server : Entry
            {
                public override Type DataType
                {
                    get { return typeof(ServerJsonModel); }
                }

                /// <summary>
                /// The duplicate check uses the URL name, while the write uses the body's Name when
                /// one is given and falls back to the URL name otherwise.
                /// </summary>
                public async override Task CreateAsync()
                {
                    if (this.Infrastructure.Servers.Any(s => string.Equals(s.Name, this.Name, StringComparison.OrdinalIgnoreCase)))
                        throw new HandlerException(422, string.Format("Server {0} already exists.", this.Name));

                    var jmodel = (ServerJsonModel)this.Data;

                    // The environment and role CSV arguments are evaluated before the call. An
                    // unknown environment or role name therefore throws 422 before this server is
                    // written. A null Active is passed as null; otherwise the bool is converted to
                    // YNIndicator.
                    jmodel.Id = (await this.db.Servers_CreateOrUpdateServerAsync(
                        jmodel?.Name ?? this.Name,
                        jmodel.GetAgentXml(),
                        jmodel.Active != null ? (YNIndicator?)(bool)jmodel.Active : null,
                        environmentIdsCsv: GetEnvironmentsCsv(),
                        serverRoleIdsCsv: GetRolesCsv()
                    ).ConfigureAwait(false)).Value;

                    await this.SetVariablesAsync().ConfigureAwait(false);
                }
                public async override Task UpdateAsync()
                {
                    var server = this.Infrastructure.Servers.FirstOrDefault(s => string.Equals(s.Name, this.Name, StringComparison.OrdinalIgnoreCase));
                    if (server == null)
                        throw new HandlerException(422, string.Format("Server {0} does not exist.", this.Name));

                    var jmodel = (ServerJsonModel)this.Data;
                    jmodel.Id = server.Id;
                    // This is called with the stored server before GetAgentXml reads jmodel, so
                    // the agent XML is built after the stored server's values are applied.
                    jmodel.SetDefaultAgentConfig(server);

                    // serverId pins the write to the existing server, even though the name sent
                    // may come from the body.
                    await this.db.Servers_CreateOrUpdateServerAsync(
                        jmodel?.Name ?? this.Name,
                        jmodel.GetAgentXml(),
                        jmodel.Active != null ? (YNIndicator?)(bool)jmodel.Active : null,
                        environmentIdsCsv: GetEnvironmentsCsv(),
                        serverRoleIdsCsv: GetRolesCsv(),
                        serverId: server.Id
                    ).ConfigureAwait(false);

                    await this.SetVariablesAsync().ConfigureAwait(false);
                }
                public async override Task DeleteAsync()
                {
                    var server = this.Infrastructure.Servers.FirstOrDefault(s => string.Equals(s.Name, this.Name, StringComparison.OrdinalIgnoreCase));
                    if (server != null)
                        await this.db.Servers_DeleteServerAsync(server.Id).ConfigureAwait(false);
                }

                /// <summary>
                /// Same as the other kinds, but each variable is scoped by serverId.
                /// </summary>
                private async Task SetVariablesAsync()
                {
                    var jmodel = (ServerJsonModel)this.Data;
                    if (jmodel.Variables != null)
                    {
                        foreach (var variable in jmodel.Variables)
                        {
                            await this.db.Variables_CreateOrUpdateVariableAsync(variable.Key, variable.Value.TypeCode, PrivobexLib.UTF8Encoding.GetBytes(variable.Value.Value),
                                serverId: jmodel.Id,
                                sensitive: variable.Value.Sensitive,
                                backup: false
                            ).ConfigureAwait(false);
                        }
                    }
                }

                /// <summary>
                /// Returns null when the body lists no environments, which is distinct from an
                /// empty array, which yields "". Names keep their order and match
                /// case-insensitively, so ["Dev", "prod"] with ids 3 and 7 yields "3,7". The first
                /// unknown name throws 422.
                /// </summary>
                private string GetEnvironmentsCsv()
                {
                    var server = (ServerJsonModel)this.Data;

                    if (server.Environments == null)
                        return null;

                    var ids = new List<int>(server.Environments.Length);
                    foreach (var name in server.Environments)
                    {
                        var environment = this.Infrastructure.Environments.FirstOrDefault(e => string.Equals(e.Name, name, StringComparison.OrdinalIgnoreCase));
                        if (environment == null)
                            throw new HandlerException(422, "Unknown environment: " + name);

                        ids.Add(environment.Id);
                    }

                    return string.Join(",", ids);
                }
                /// <summary>
                /// Works like GetEnvironmentsCsv, resolving role names from the snapshot into a
                /// comma-separated id list. It returns null when Roles is null and throws 422 on
                /// the first unknown name.
                /// </summary>
                private string GetRolesCsv()
                {
                    var server = (ServerJsonModel)this.Data;

                    if (server.Roles == null)
                        return null;

                    var ids = new List<int>(server.Roles.Length);
                    foreach (var name in server.Roles)
                    {
                        var role = this.Infrastructure.Roles.FirstOrDefault(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase));
                        if (role == null)
                            throw new HandlerException(422, "Unknown role: " + name);

                        ids.Add(role.Id);
                    }

                    return string.Join(",", ids);
                }
            }
        }
    }
}
