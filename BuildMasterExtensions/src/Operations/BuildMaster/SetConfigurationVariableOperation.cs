/*
 * Stores one runtime value as a BuildMaster variable scoped by any mix of environment, server
 * role, server, application group and application names. GetDescription builds the display text
 * straight from the configured strings, while ExecuteAsync turns the value into a type code and
 * UTF-8 bytes, resolves each given scope name to an id, and writes only after every given name has
 * resolved. The scope properties are the only shared state between the two methods.
 */
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.DB;
using Privobex.Documentation;
using Privobex.Diagnostics;
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Variables;
using Privobex.Extensibility;
using Privobex.Extensibility.Operations;
using Privobex.Web;

namespace Privobex.BuildMaster.Extensibility.Operations.BuildMaster
{
    /// <summary>
    /// Stores a variable at whatever combination of scopes is given; with none, it is stored
    /// globally.
    /// </summary>
    [ScriptAlias("Set-ConfigurationVariable")]
    [DisplayName("Set Configuration Variable")]
    [Description("Creates or updates a variable in BuildMaster.")]
    [DefaultProperty(nameof(VariableName))]
    [Tag("buildmaster")]
    [Tag("servers")]
    [Tag("applications")]
    public sealed class SetConfigurationVariableOperation : ExecuteOperation
    {
        [Required]
        [ScriptAlias("Variable")]
        [DisplayName("Variable name")]
        public string VariableName { get; set; }
        /// <summary>
        /// Its ValueType picks the stored type code, and its processed string form becomes the
        /// stored bytes.
        /// </summary>
        [Required]
        [ScriptAlias("Value")]
        [DisplayName("Variable value")]
        public RuntimeValue VariableValue { get; set; }
        /// <summary>
        /// This and the four scope properties below are names, not ids. A null or empty value
        /// leaves that scope unset. A non-empty value must match an existing item at run time, or
        /// nothing is stored.
        /// </summary>
        [ScriptAlias("Application")]
        [DisplayName("Application")]
        [SuggestableValue(typeof(ApplicationNameSuggestionProvider))]
        public string Application { get; set; }
        [ScriptAlias("ApplicationGroup")]
        [DisplayName("Application group")]
        [SuggestableValue(typeof(ApplicationGroupNameSuggestionProvider))]
        public string ApplicationGroup { get; set; }
        [ScriptAlias("Server")]
        [DisplayName("Server")]
        [SuggestableValue(typeof(ServerNameSuggestionProvider))]
        public string Server { get; set; }
        [ScriptAlias("ServerRole")]
        [DisplayName("Server role")]
        [SuggestableValue(typeof(ServerRoleNameSuggestionProvider))]
        public string ServerRole { get; set; }
        [ScriptAlias("Environment")]
        [DisplayName("Environment")]
        public string Environment { get; set; }

        /// <summary>
        /// Reads the raw configuration strings, so names appear as typed and are never checked
        /// against the database. For example, Application "App1" with Environment "Prod" reads "Set
        /// $X = v on application App1 on environment Prod".
        /// </summary>
        protected override ExtendedRichDescription GetDescription(IOperationConfiguration config)
        {
            // Each non-empty scope adds a phrase; an empty list falls back to "globally".
            var scope = new List<object>();
            if (!string.IsNullOrEmpty(config[nameof(Application)]))
            {
                scope.Add(" on application ");
                scope.Add(new ApplicationHilite(AH.CoalesceString(config[nameof(Application)], "?")));
            }

            if (!string.IsNullOrEmpty(config[nameof(ApplicationGroup)]))
            {
                scope.Add(" on application group ");
                scope.Add(new Hilite(config[nameof(ApplicationGroup)]));
            }

            if (!string.IsNullOrEmpty(config[nameof(Server)]))
            {
                scope.Add(" on server ");
                scope.Add(new Hilite(config[nameof(Server)]));
            }

            if (!string.IsNullOrEmpty(config[nameof(ServerRole)]))
            {
                scope.Add(" on server role ");
                scope.Add(new Hilite(config[nameof(ServerRole)]));
            }

            if (!string.IsNullOrEmpty(config[nameof(Environment)]))
            {
                scope.Add(" on environment ");
                scope.Add(new Hilite(config[nameof(Environment)]));
            }

            // DefaultIfEmpty gives a one-element sequence holding "globally" only when no scope
            // phrase was added, so the second line is never blank.
            return new ExtendedRichDescription(
                new RichDescription(
                    "Set ", new Hilite("$" + config[nameof(this.VariableName)]),
                    " = ", new Hilite(config[nameof(this.VariableValue)])
                ),
                new RichDescription(scope.DefaultIfEmpty("globally").ToArray())
            );
        }

        /// <summary>
        /// The scope ids are resolved in a fixed order: environment, server role, server,
        /// application group, then application. The first name that fails to resolve ends the
        /// method without an exception.
        /// </summary>
        public override async Task ExecuteAsync(IOperationExecutionContext context)
        {
            // The context is only type-checked. No application, release or build id is taken from
            // it, so the variable's scope comes only from the properties.
            if (!(context is IBuildMasterContext))
            {
                throw new System.NotSupportedException("An instance of IBuildMasterContext is required for this operation");
            }

            // These log lines run before any lookup, so they appear even when a scope name later
            // fails to resolve. Empty scopes show as "(any)".
            this.LogInformation("Setting " + this.VariableName + " variable...");
            this.LogDebug("Application: " + AH.CoalesceString(Application, "(any)"));
            this.LogDebug("Application group: " + AH.CoalesceString(ApplicationGroup, "(any)"));
            this.LogDebug("Server: " + AH.CoalesceString(Server, "(any)"));
            this.LogDebug("Server role: " + AH.CoalesceString(ServerRole, "(any)"));
            this.LogDebug("Environment: " + AH.CoalesceString(Environment, "(any)"));

            // Same type code mapping as for build variables: non-vector, non-map values are
            // scalars.
            var variableType = VariableValue.ValueType switch
            {
                RuntimeValueType.Scalar => "S",
                RuntimeValueType.Vector => "V",
                RuntimeValueType.Map => "M",
                _ => "S"
            };

            // The conversion happens before the database is opened, so an invalid value fails
            // before any lookup.
            var processedString = ProcessedString.FromRuntimeValue(VariableValue);

            // The value is stored as the UTF-8 bytes of its processed string form.
            byte[] valueBytes = PrivobexLib.UTF8Encoding.GetBytes(processedString.ToString());

            // The context is disposed on every path out of this block, including the early returns
            // after an unknown name.
            using (var db = new Context())
            {
                // Each named scope is resolved to an id before anything is written; the first
                // unknown name logs an error and returns, so nothing is saved and the operation
                // does not throw.
                int? environmentId = null;
                // Because of the lookup order, a run with both an unknown environment and an
                // unknown server reports only the environment.
                if (!string.IsNullOrEmpty(Environment))
                {
                    var environments = await db.Environments_GetEnvironmentsAsync().ConfigureAwait(false);
                    // Names match case-insensitively and the first match is taken.
                    environmentId = environments.FirstOrDefault(e => string.Equals(e.Environment_Name, Environment, System.StringComparison.OrdinalIgnoreCase))?.Environment_Id;

                    if (!environmentId.HasValue)
                    {
                        this.LogError("Unknown environment: " + Environment);
                        return;
                    }
                }

                int? serverRoleId = null;
                // Matched case-insensitively like environments; with several roles sharing a name
                // ignoring case, the first one returned is used.
                if (!string.IsNullOrEmpty(ServerRole))
                {
                    var serverRoles = await db.ServerRoles_GetServerRolesAsync().ConfigureAwait(false);
                    serverRoleId = serverRoles.FirstOrDefault(r => string.Equals(r.ServerRole_Name, ServerRole, System.StringComparison.OrdinalIgnoreCase))?.ServerRole_Id;

                    if (!serverRoleId.HasValue)
                    {
                        this.LogError("Unknown server role: " + ServerRole);
                        return;
                    }
                }

                int? serverId = null;
                if (!string.IsNullOrEmpty(Server))
                {
                    // All servers are fetched and filtered here rather than queried by name.
                    var servers = await db.Servers_GetServersAsync(null).ConfigureAwait(false);
                    // Matching ignores case, so "web01" finds a server named "WEB01".
                    serverId = servers.FirstOrDefault(s => string.Equals(s.Server_Name, Server, System.StringComparison.OrdinalIgnoreCase))?.Server_Id;

                    if (!serverId.HasValue)
                    {
                        this.LogError("Unknown server: " + Server);
                        return;
                    }
                }

                int? applicationGroupId = null;
                // Resolved after servers, so an unknown group is reported only when every earlier
                // given scope has resolved.
                if (!string.IsNullOrEmpty(ApplicationGroup))
                {
                    var groups = await db.ApplicationGroups_GetApplicationGroupsAsync().ConfigureAwait(false);
                    applicationGroupId = groups.FirstOrDefault(g => string.Equals(g.ApplicationGroup_Name, ApplicationGroup, System.StringComparison.OrdinalIgnoreCase))?.ApplicationGroup_Id;

                    if (!applicationGroupId.HasValue)
                    {
                        this.LogError("Unknown application group: " + ApplicationGroup);
                        return;
                    }
                }

                int? applicationId = null;
                if (!string.IsNullOrEmpty(Application))
                {
                    // Applications are looked up through the application cache rather than the
                    // database, so the match rules are those of the cache.
                    applicationId = Privobex.BuildMaster.ApplicationCache.GetApplication(Application)?.Application_Id;

                    // A null from the cache lookup, or a result with no id, is treated as an
                    // unknown application.
                    if (!applicationId.HasValue)
                    {
                        this.LogError("Unknown application: " + Application);
                        return;
                    }
                }

                // Scopes left unset stay null; the last three arguments are always null.
                await db.Variables_CreateOrUpdateVariableAsync(
                    this.VariableName,
                    variableType,
                    valueBytes,
                    environmentId,
                    serverRoleId,
                    serverId,
                    applicationGroupId,
                    applicationId,
                    null,
                    null,
                    null
                ).ConfigureAwait(false);
            }

            // Reached only after the write completes. Any early return after an unknown name skips
            // this line, so its absence in the log marks a run where nothing was stored.
            this.LogInformation("Variable set.");
        }
    }
}
