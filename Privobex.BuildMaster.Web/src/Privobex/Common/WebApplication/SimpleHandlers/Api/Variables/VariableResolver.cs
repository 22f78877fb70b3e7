/*
 * Turns variables posted to the API, whose scopes are given by name, into variables scoped by
 * database id, and writes them out. A ScopedVariableJsonModel arrives from JSON.
 * VariableResolver.ResolveScopedVariable then maps each scope name to its id, rejecting unknown
 * names or a variable with no scope, and the resulting ResolvedVariable stores itself through
 * WriteValueAsync. A resolver keeps one database context and loads each id-to-name table at most
 * once, on first use, building its name-to-id tables from those. Both models count two variables
 * as equal when the name and scope match, with strings compared ignoring case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.DB;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web;
using Privobex.Web.Handling;
using Newtonsoft.Json;

namespace Privobex.Common.WebApplication.SimpleHandlers.Api.Variables
{
    /// <summary>
    /// Represents a scoped variable as sent to the API.
    /// </summary>
    internal sealed class ScopedVariableJsonModel : IEquatable<ScopedVariableJsonModel>
    {
        /// <summary>
        /// Required.Always makes deserialization fail when the name is absent or null, so later
        /// code can put Name into error messages without checking it.
        /// </summary>
        [JsonProperty("name", Required = Required.Always)]
        public string Name { get; set; }
        [JsonProperty("value", Required = Required.Always)]
        public string Value { get; set; }
        [JsonProperty("sensitive")]
        public bool Sensitive { get; set; }
        /// <summary>
        /// Each scope property holds a name, not an id; null or empty leaves that scope unset,
        /// while a non-empty name must be found by VariableResolver or the request fails.
        /// </summary>
        [JsonProperty("server")]
        public string Server { get; set; }
        [JsonProperty("role")]
        public string ServerRole { get; set; }
        [JsonProperty("environment")]
        public string Environment { get; set; }
        [JsonProperty("application")]
        public string Application { get; set; }
        [JsonProperty("application-group")]
        public string ApplicationGroup { get; set; }
        /// <summary>
        /// Two models are equal when the name and all five scope names match ignoring case, so the
        /// same variable posted twice with a different Value or Sensitive still compares equal; two
        /// null scopes match each other, but null and empty do not.
        /// </summary>
        public static Boolean Equals(ScopedVariableJsonModel first, ScopedVariableJsonModel second)
        {
            if (ReferenceEquals(first, second))
                return true;
            // No == operator is declared on this type, so these are reference checks; after the
            // ReferenceEquals test, one null here means the other is not.
            if (first == null | second == null)
                return false;
            if (String.Equals(first.Name, second.Name, StringComparison.OrdinalIgnoreCase) 
                && String.Equals(first.Server, second.Server, StringComparison.OrdinalIgnoreCase) 
                && String.Equals(first.ServerRole, second.ServerRole, StringComparison.OrdinalIgnoreCase) 
                && String.Equals(first.Environment, second.Environment, StringComparison.OrdinalIgnoreCase) 
                && String.Equals(first.Application, second.Application, StringComparison.OrdinalIgnoreCase) 
                && String.Equals(first.ApplicationGroup, second.ApplicationGroup, StringComparison.OrdinalIgnoreCase))
                return true;

            return false;
        }
        public Boolean Equals(ScopedVariableJsonModel other)
        {
            return ScopedVariableJsonModel.Equals(this, other);            
        }
        public override bool Equals(object obj)
        {
            return this.Equals(obj as ScopedVariableJsonModel);
        }
        /// <summary>
        /// Hashing only the name with the same case-insensitive comparer keeps the hash consistent
        /// with Equals: equal models share a name ignoring case and so share a hash, while
        /// differently scoped copies of one name simply collide.
        /// </summary>
        public override Int32 GetHashCode()
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(this.Name ?? String.Empty);
        }
    }
    /// <summary>
    /// Represents a variable with its resolved scope.
    /// </summary>
    internal sealed class ResolvedVariable : IEquatable<ResolvedVariable>
    {
        /// <summary>
        /// Copies the scope ids straight from a variable row, with no name lookups.
        /// </summary>
        public ResolvedVariable(Privobex.BuildMaster.Data.Tables.Variables v)
        {
            this.Name = v.Variable_Name;
            this.ServerId = v.Server_Id;
            this.RoleId = v.ServerRole_Id;
            this.EnvironmentId = v.Environment_Id;
            this.ApplicationId = v.Application_Id;
            this.ApplicationGroupId = v.ApplicationGroup_Id;
        }
        /// <summary>
        /// Used by VariableResolver once each scope name has become an id; a null id means that
        /// scope is not set.
        /// </summary>
        public ResolvedVariable(
            String name,
            Int32? serverId,
            Int32? roleId,
            Int32? environmentId,
            Int32? applicationId,
            Int32? applicationGroupId)
        {
            this.Name = name;
            this.ServerId = serverId;
            this.RoleId = roleId;
            this.EnvironmentId = environmentId;
            this.ApplicationId = applicationId;
            this.ApplicationGroupId = applicationGroupId;
        }

        public String Name { get; }
        public Int32? ServerId { get; }
        public Int32? RoleId { get; }
        public Int32? EnvironmentId { get; }
        public Int32? ApplicationId { get; }
        public Int32? ApplicationGroupId { get; }
        public Int32? ProjectId { get; }

        /// <summary>
        /// Scopes compare by id here, and only Name is compared as text, ignoring case.
        /// </summary>
        public static Boolean Equals(ResolvedVariable first, ResolvedVariable second)
        {
            if (ReferenceEquals(first, second))
                return true;
            if (first == null | second == null)
                return false;

            return String.Equals(first.Name, second.Name, StringComparison.OrdinalIgnoreCase)
                && first.ServerId == second.ServerId
                && first.RoleId == second.RoleId
                && first.EnvironmentId == second.EnvironmentId
                && first.ApplicationId == second.ApplicationId
                && first.ApplicationGroupId == second.ApplicationGroupId
                && first.ProjectId == second.ProjectId;
        }

        public Boolean Equals(ResolvedVariable other)
        {
            return ResolvedVariable.Equals(this, other);
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as ResolvedVariable);
        }

        /// <summary>
        /// Only the name feeds the hash, matching the case-insensitive name check in Equals.
        /// </summary>
        public override Int32 GetHashCode()
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(this.Name ?? String.Empty);
        }

        /// <summary>
        /// Classifies the value by its first two characters, encodes it as UTF-8 and hands the
        /// create-or-update to the database context, returning that call's task without awaiting
        /// it.
        /// </summary>
        public System.Threading.Tasks.Task WriteValueAsync(Context db, String value, Boolean sensitive)
        {
            // A null value is stored as an empty string, which falls through to scalar.
            value = value ?? String.Empty;
            
            String valueType;
            // Example: "@(a, b)" is stored as a vector and "%(k: v)" as a map, while " @(a)" with
            // a leading space stays scalar, since only an exact prefix counts.
            if (value.StartsWith("@("))
            {
                valueType = VariableValueType.Vector;
            }
            else if(value.StartsWith("%("))
            {
                valueType = VariableValueType.Map;
            }
            else
            {
                valueType = VariableValueType.Scalar;
            }

            // The scope ids are passed in the order environment, role, server, application group,
            // application, which differs from the constructor's order, so any change here must
            // follow the called method's parameter order.
            return db.Variables_CreateOrUpdateVariableAsync(
                this.Name,
                valueType,
                PrivobexLib.UTF8Encoding.GetBytes(value),
                this.EnvironmentId,
                this.RoleId,
                this.ServerId,
                this.ApplicationGroupId,
                this.ApplicationId,
                null,
                sensitive,
                false,
                null);
        }
    }
    /// <summary>
    /// Resolves variable scopes.
    /// </summary>
    internal sealed class VariableResolver
    {
        /// <summary>
        /// Context used for every table load; no table is read from it until first needed.
        /// </summary>
        private Context db;
        /// <summary>
        /// Id-to-name tables, each filled by its Get method the first time its Value is read;
        /// Lazy's default mode runs that load once even under concurrent first reads and caches a
        /// thrown exception, so later reads rethrow it.
        /// </summary>
        private Lazy<SortedList<Int32, String>> serverIdToName;
        private Lazy<SortedList<Int32, String>> roleIdToName;
        private Lazy<SortedList<Int32, String>> environmentIdToName;
        private Lazy<SortedList<Int32, String>> applicationIdToName;
        private Lazy<SortedList<Int32, String>> applicationGroupIdToName;
        /// <summary>
        /// Name-to-id tables built from the matching id-to-name table, so the first name lookup
        /// also loads that table from the database.
        /// </summary>
        private Lazy<Dictionary<String, Int32>> serverNameToId;
        private Lazy<Dictionary<String, Int32>> roleNameToId;
        private Lazy<Dictionary<String, Int32>> environmentNameToId;
        private Lazy<Dictionary<String, Int32>> applicationNameToId;
        private Lazy<Dictionary<String, Int32>> applicationGroupNameToId;

        public VariableResolver(Context db)
        {
            this.db = db;

            this.serverIdToName = new Lazy<SortedList<Int32, String>>(this.GetServers);
            this.roleIdToName = new Lazy<SortedList<Int32, String>>(this.GetRoles);
            this.environmentIdToName = new Lazy<SortedList<Int32, String>>(this.GetEnvironments);
            this.applicationIdToName = new Lazy<SortedList<Int32, String>>(this.GetApplications);
            this.applicationGroupIdToName = new Lazy<SortedList<Int32, String>>(this.GetApplicationGroups);
            
            this.serverNameToId = new Lazy<Dictionary<String, Int32>>(() => GetReverseLookup(this.serverIdToName.Value));
            this.roleNameToId = new Lazy<Dictionary<String, Int32>>(() => GetReverseLookup(this.roleIdToName.Value));
            this.environmentNameToId = new Lazy<Dictionary<String, Int32>>(() => GetReverseLookup(this.environmentIdToName.Value));
            this.applicationNameToId = new Lazy<Dictionary<String, Int32>>(() => GetReverseLookup(this.applicationIdToName.Value));
            this.applicationGroupNameToId = new Lazy<Dictionary<String, Int32>>(() => GetReverseLookup(this.applicationGroupIdToName.Value));
        }

        /// <summary>
        /// Returns null both for a null id and for an id not in the table, since GetValueOrDefault
        /// yields the string default.
        /// </summary>
        public String GetServerName(Int32? serverId)
        {
            if (!serverId.HasValue)
                return null;

            return this.serverIdToName.Value.GetValueOrDefault(serverId.Value);
        }
        public String GetRoleName(Int32? roleId)
        {
            if (!roleId.HasValue)
                return null;

            return this.roleIdToName.Value.GetValueOrDefault(roleId.Value);
        }
        public String GetEnvironmentName(Int32? environmentId)
        {
            if (!environmentId.HasValue)
                return null;

            return this.environmentIdToName.Value.GetValueOrDefault(environmentId.Value);
        }
        public String GetApplicationName(Int32? applicationId)
        {
            if (!applicationId.HasValue)
                return null;

            return this.applicationIdToName.Value.GetValueOrDefault(applicationId.Value);
        }
        public String GetApplicationGroupName(Int32? applicationGroupId)
        {
            if (!applicationGroupId.HasValue)
                return null;

            return this.applicationGroupIdToName.Value.GetValueOrDefault(applicationGroupId.Value);
        }

        /// <summary>
        /// Null gives null, and names match ignoring case, so "PROD" finds an environment named
        /// "Prod".
        /// </summary>
        public Int32? GetServerId(String serverName)
        {
            return TryGetId(this.serverNameToId.Value, serverName);
        }
        public Int32? GetRoleId(String roleName)
        {
            return TryGetId(this.roleNameToId.Value, roleName);
        }
        public Int32? GetEnvironmentId(String environmentName)
        {
            return TryGetId(this.environmentNameToId.Value, environmentName);
        }
        public Int32? GetApplicationId(String applicationName)
        {
            return TryGetId(this.applicationNameToId.Value, applicationName);
        }
        public Int32? GetApplicationGroupId(String applicationGroupName)
        {
            return TryGetId(this.applicationGroupNameToId.Value, applicationGroupName);
        }

        /// <summary>
        /// The five scopes are resolved in turn, and the first name that is given but not found
        /// stops resolution with a 400 error; null or empty names leave that scope unset.
        /// </summary>
        public ResolvedVariable ResolveScopedVariable(ScopedVariableJsonModel variable)
        {
            Int32? serverId = this.GetServerId(variable.Server);
            // IsNullOrEmpty is tested separately because GetServerId returns null both for an
            // unknown name and for no name, and only the first is an error.
            if (!String.IsNullOrEmpty(variable.Server) && !serverId.HasValue)
                throw new HandlerException(400, $"Invalid server \"{variable.Server}\" on {variable.Name} variable.");

            Int32? roleId = this.GetRoleId(variable.ServerRole);
            if (!String.IsNullOrEmpty(variable.ServerRole) && !roleId.HasValue)
                throw new HandlerException(400, $"Invalid role \"{variable.ServerRole}\" on {variable.Name} variable.");

            Int32? environmentId = this.GetEnvironmentId(variable.Environment);
            if (!String.IsNullOrEmpty(variable.Environment) && !environmentId.HasValue)
                throw new HandlerException(400, $"Invalid environment \"{variable.Environment}\" on {variable.Name} variable.");

            Int32? applicationId = this.GetApplicationId(variable.Application);
            if (!String.IsNullOrEmpty(variable.Application) && !applicationId.HasValue)
                throw new HandlerException(400, $"Invalid application \"{variable.Application}\" on {variable.Name} variable.");

            Int32? applicationGroupId = this.GetApplicationGroupId(variable.ApplicationGroup);
            if (!String.IsNullOrEmpty(variable.ApplicationGroup) && !applicationGroupId.HasValue)
                throw new HandlerException(400, $"Invalid application group \"{variable.ApplicationGroup}\" on {variable.Name} variable.");

            // At least one of server, role, environment, application or application group must
            // resolve.
            if (!(serverId ?? roleId ?? environmentId ?? applicationId ?? applicationGroupId).HasValue)
                throw new HandlerException(400, $"Variable {variable.Name} is missing server, role, environment, application, and application group properties.");

            // Example: {name: "Port", environment: "prod"} with an environment "Prod" of id 3
            // yields environment id 3 and every other scope null, which passes the check above
            // because the ?? chain reaches 3.
            return new ResolvedVariable(
                variable.Name, 
                serverId: serverId, 
                roleId: roleId, 
                environmentId: environmentId, 
                applicationId: applicationId, 
                applicationGroupId: applicationGroupId);
        }

        /// <summary>
        /// Keeps only id and name from each server row, keyed by id; reached only through
        /// serverIdToName.
        /// </summary>
        private SortedList<Int32, String> GetServers()
        {
            return this.db.Servers_GetServers(includeSystemIndicator: true).ToSortedList(
                s => s.Server_Id, // key selector
                s => s.Server_Name // element selector
                );
        }
        private SortedList<Int32, String> GetRoles()
        {
            return this.db.ServerRoles_GetServerRoles().ToSortedList(
                r => r.ServerRole_Id,
                s => s.ServerRole_Name
                );
        }
        private SortedList<Int32, String> GetEnvironments()
        {
            return this.db.Environments_GetEnvironments().ToSortedList(
                e => e.Environment_Id,
                e => e.Environment_Name
                );
        }
        private SortedList<Int32, String> GetApplications()
        {
            // Passes null and includeSystemIndicator true to the query, keeping only id and name
            // per row.
            return this.db.Applications_GetApplications(null, includeSystemIndicator: true).ToSortedList(
                a => a.Application_Id,
                a => a.Application_Name
                );
        }
        private SortedList<Int32, String> GetApplicationGroups()
        {
            return this.db.ApplicationGroups_GetApplicationGroups().ToSortedList(
                g => g.ApplicationGroup_Id,
                g => g.ApplicationGroup_Name
                );
        }

        /// <summary>
        /// Inverts an id-to-name table with a case-insensitive key comparer so that lookups by name
        /// ignore case.
        /// </summary>
        private static Dictionary<String, Int32> GetReverseLookup(SortedList<Int32, String> source)
        {
            var rev = new Dictionary<String, Int32>(
                source.Count, 
                StringComparer.OrdinalIgnoreCase); // uniqueness is case-insens.

            foreach (var keyValPair in source)
            {
                // The indexer overwrites rather than throws on a repeated name; SortedList
                // enumerates by ascending id, so the highest id wins, e.g. ids 4 "Web" and 9 "web"
                // give "web" mapped to 9, and "WEB" also finds 9.
                rev[keyValPair.Value] = keyValPair.Key;
            }

            return rev;
        }

        private static Int32? TryGetId(Dictionary<String, Int32> source, String key) 
        {
            // Dictionary.TryGetValue throws on a null key, so null is answered here as not found.
            if (key == null)
                return null;

            Int32 id;
            // A missing name returns null rather than throwing, leaving the caller to decide
            // whether that is an error.
            if (!source.TryGetValue(key, out id))
                return null;

            return id;
        }
    }
}
