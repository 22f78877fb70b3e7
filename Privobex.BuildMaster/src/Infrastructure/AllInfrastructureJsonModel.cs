/*
 * Builds and validates a JSON snapshot of servers, environments and roles. The constructor takes
 * the rows of `Infrastructure_GetInfrastructure` and joins them in memory into arrays of per-item
 * models, each with its variables and its links to other items. Equality compares the three arrays
 * with `InfrastructureModelBase.AreEquivalent`. `Write` and `ToString` serialize through
 * Newtonsoft.Json using the `JsonProperty` names. `ValidateForImport` is meant for a model read
 * back from JSON: it fills missing arrays, checks that names are unique, and then checks every
 * cross-reference by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using static Privobex.BuildMaster.Data.DB.Outputs;
using Privobex.BuildMaster.Data.Tables;
using Newtonsoft.Json;

namespace Privobex.BuildMaster.Infrastructure
{
    public sealed class AllInfrastructureJsonModel : IEquatable<AllInfrastructureJsonModel>
    {
        public AllInfrastructureJsonModel()
        {
        }

        /// <summary>
        /// Variables are matched to their owner by nullable `Server_Id`, `Environment_Id` or
        /// `ServerRole_Id` keys, so a variable whose key for a given owner type is null is attached
        /// to no item of that type.
        /// </summary>
        public AllInfrastructureJsonModel(Infrastructure_GetInfrastructure infrastructure)
        {
            // Each GroupJoin is a left outer join, so a server with no environments, roles or
            // variables is still listed with empty collections. The older server groups share the
            // Servers table and are no servers here.
            var servers = infrastructure.Servers.Where(s => s.ServerGroup_Indicator == "N").GroupJoin(
                infrastructure.EnvironmentServers_Extended,
                s => s.Server_Id,
                e => e.Server_Id,
                (s, envs) => new { s, envs }
            ).GroupJoin(
                infrastructure.ServerRoleServers,
                a => a.s.Server_Id,
                r => r.Server_Id,
                (a, roles) => new { a.s, a.envs, roles }
            ).GroupJoin(
                infrastructure.Variables,
                a => (int?)a.s.Server_Id,
                v => v.Server_Id,
                (a, vars) => new ServerJsonModel(
                    a.s,
                    from se in a.envs
                    join e in infrastructure.Environments_Extended on se.Environment_Id equals (int?)e.Environment_Id
                    select e,
                    from sr in a.roles
                    join r in infrastructure.ServerRoles_Extended on sr.ServerRole_Id equals r.ServerRole_Id
                    select r,
                    vars
                )
            );

            // A left outer join again, so an environment with no variables still gets a model with
            // an empty variable sequence.
            var environments = infrastructure.Environments_Extended.GroupJoin(
                infrastructure.Variables,
                e => (int?)e.Environment_Id,
                v => v.Environment_Id,
                (e, vars) => new EnvironmentJsonModel(e, vars)
            );

            // For a role with no servers, `DefaultIfEmpty` yields a single null, so
            // `server?.Server_Id` is null and matches no `Servers` row. The role then ends up with
            // an empty server list rather than being dropped.
            var roles = infrastructure.ServerRoles_Extended.GroupJoin(
                infrastructure.Variables,
                r => (int?)r.ServerRole_Id,
                v => v.ServerRole_Id,
                (r, vars) => new { r, vars }
            ).GroupJoin(
                infrastructure.ServerRoleServers,
                a => a.r.ServerRole_Id,
                rs => rs.ServerRole_Id,
                (a, srs) => new RoleJsonModel(
                    a.r,
                    a.vars,
                    from server in srs.DefaultIfEmpty()
                    join s in infrastructure.Servers on server?.Server_Id equals (int?)s.Server_Id
                    select s
                )
            );

            // The queries above are deferred, so all joins and model constructors actually run
            // here, once, and the arrays hold the finished models.
            this.Servers = servers.ToArray();
            this.Environments = environments.ToArray();
            this.Roles = roles.ToArray();
        }

        [JsonProperty("servers")]
        public ServerJsonModel[] Servers { get; set; }
        [JsonProperty("environments")]
        public EnvironmentJsonModel[] Environments { get; set; }
        [JsonProperty("roles")]
        public RoleJsonModel[] Roles { get; set; }
        /// <summary>
        /// Handles identical references and nulls before the element comparison, so two null models
        /// are equal and a null is never equal to a non-null model.
        /// </summary>
        public static bool Equals(AllInfrastructureJsonModel model1, AllInfrastructureJsonModel model2)
        {
            if (ReferenceEquals(model1, model2))
                return true;
            if (model1 == null || model2 == null)
                return false;

            return
                InfrastructureModelBase.AreEquivalent(model1.Servers, model2.Servers) &&
                InfrastructureModelBase.AreEquivalent(model1.Environments, model2.Environments) &&
                InfrastructureModelBase.AreEquivalent(model1.Roles, model2.Roles);
        }

        public bool Equals(AllInfrastructureJsonModel other)
        {
            return Equals(this, other);
        }
        public override bool Equals(object obj)
        {
            return this.Equals(obj as AllInfrastructureJsonModel);
        }
        /// <summary>
        /// Uses only the three array lengths. For example, 2 servers, 3 environments and 1 role
        /// give 2&lt;&lt;20 | 3&lt;&lt;10 | 1 = 2100225. A count of 1024 or more reaches into the
        /// bits of the next field.
        /// </summary>
        public override int GetHashCode()
        {
            return (this.Servers?.Length ?? 0) << 20 | (this.Environments?.Length ?? 0) << 10 | (this.Roles?.Length ?? 0);
        }
        /// <summary>
        /// Produces indented JSON through the same path as `Write`.
        /// </summary>
        public override string ToString()
        {
            using (var writer = new StringWriter())
            {
                this.Write(writer, true);
                writer.Flush();
                return writer.ToString();
            }
        }
        /// <summary>
        /// A fresh default `JsonSerializer` is used, so the output names come from the
        /// `JsonProperty` attributes, such as "servers".
        /// </summary>
        public void Write(JsonTextWriter writer)
        {
            new JsonSerializer().Serialize(writer, this);
        }
        /// <summary>
        /// Wraps the caller's writer without disposing it, so the caller keeps ownership of
        /// `writer`.
        /// </summary>
        public void Write(TextWriter writer, bool indent)
        {
            var jsonWriter = new JsonTextWriter(writer);
            jsonWriter.Formatting = indent ? Formatting.Indented : Formatting.None;
            this.Write(jsonWriter);
        }
        /// <summary>
        /// The order matters. Null arrays become empty so the loops below can run. Uniqueness is
        /// checked before the name sets are built, which guarantees that no item is null and no
        /// name is empty when `Select(e =&gt; e.Name)` runs.
        /// </summary>
        public void ValidateForImport()
        {
            if (this.Servers == null)
                this.Servers = [];
            if (this.Environments == null)
                this.Environments = [];
            if (this.Roles == null)
                this.Roles = [];

            ValidateUniqueNames(this.Servers, "server");
            ValidateUniqueNames(this.Environments, "environment");
            ValidateUniqueNames(this.Roles, "role");

            // These sets ignore case, so a server that lists "prod" matches an environment named
            // "Prod".
            var environmentNames = this.Environments.Select(e => e.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
            var roleNames = this.Roles.Select(r => r.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);

            foreach (var server in this.Servers)
            {
                // The server's own checks run before its environment and role references are
                // checked.
                server.ValidateForImport();

                var invalidEnvironment = GetFirstInvalidName(server.Environments, environmentNames);
                if (invalidEnvironment != null)
                    throw new InvalidOperationException($"Unknown environment \"{invalidEnvironment}\" specified in server {server.Name}.");

                var invalidRole = GetFirstInvalidName(server.Roles, roleNames);
                if (invalidRole != null)
                    throw new InvalidOperationException($"Unknown role \"{invalidRole}\" specified in server {server.Name}.");
            }

            foreach (var environment in this.Environments)
            {
                environment.ValidateForImport();
                // A null or empty parent means no parent. The environment's own validation has
                // already turned an empty parent into null.
                if (!string.IsNullOrEmpty(environment.ParentEnvironmentName) && !environmentNames.Contains(environment.ParentEnvironmentName))
                    throw new InvalidOperationException($"Unknown parent environment \"{environment.ParentEnvironmentName}\" specified in environment {environment.Name}.");
            }

            foreach (var role in this.Roles)
                role.ValidateForImport();
        }

        /// <summary>
        /// Throws on the first null item, missing name or duplicate name. Names are compared
        /// ignoring case, so "Web" and "web" count as a duplicate.
        /// </summary>
        private static void ValidateUniqueNames(InfrastructureModelBase[] items, string typeName)
        {
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var item in items)
            {
                if (item == null)
                    throw new InvalidOperationException("Null value in list of " + typeName + "s.");
                if (string.IsNullOrEmpty(item.Name))
                    throw new InvalidOperationException("Missing name of " + typeName + ".");
                if (!names.Add(item.Name))
                    throw new InvalidOperationException("Duplicate " + typeName + ": " + item.Name);
            }
        }

        /// <summary>
        /// Returns the first name not found in `validNames`, or null when every name is found or
        /// the sequence is empty.
        /// </summary>
        private static string GetFirstInvalidName(System.Collections.Generic.IEnumerable<string> names, HashSet<string> validNames)
        {
            foreach (var name in names)
            {
                if (!validNames.Contains(name))
                    return name;
            }

            return null;
        }
    }
}
