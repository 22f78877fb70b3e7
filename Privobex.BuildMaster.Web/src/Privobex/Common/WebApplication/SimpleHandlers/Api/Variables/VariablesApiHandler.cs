/*
 * Serves an HTTP API for reading, replacing and deleting variables at five levels: global, scoped,
 * a single named entity, a release, and a package (build). ProcessRequestInternalAsync first
 * checks the API key, then matches the request path against five patterns in a fixed order. It
 * hands the decoded path segments to one Process method, which resolves names to database ids and
 * branches on the HTTP method. GET writes either a JSON dictionary through WriteVariables or one
 * raw stored value. POST and PUT either replace a whole set from a JSON body parsed by
 * GetVariableInfo, or set one value from the raw body text. The dictionary shape WriteVariables
 * emits is the shape GetVariableInfo accepts, so a GET result can be sent back as a PUT body.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.DB;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Web.Handlers.Api;
using Privobex.BuildMaster.Web.WebApplication.SimpleHandlers.Api.Variables;
using Privobex.Data;
using Privobex.ExecutionEngine;
using Privobex.Web.PageFree;

namespace Privobex.Common.WebApplication.SimpleHandlers.Api.Variables
{
    /// <summary>
    /// Handler for the variables API; the override below receives the wrapped API key from the base
    /// class, and the five regexes split the path among the endpoints.
    /// </summary>
    [RegexUrl("/api/variables/", ".*")]
    internal sealed class VariablesApiHandler : ApiKeySecuredHandler
    {
        /// <summary>
        /// Global endpoint; group 1 is the optional variable name. "/api/variables/global/Port"
        /// yields "Port", while "/api/variables/global" leaves the group empty and selects the
        /// whole-dictionary branch. "/api/variables/global/" does not match, because the name group
        /// needs at least one character.
        /// </summary>
        private static readonly LazyRegex GlobalRegex = new LazyRegex(@"/api/variables/global(/(?<1>[^/]+))?$", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Compiled | RegexOptions.CultureInvariant);
        /// <summary>
        /// Accepts only "all" or "single" after /scoped/, in any letter case. Any other word fails
        /// here and falls through to the entity pattern. For example, "/api/variables/scoped/other"
        /// becomes entity type "scoped", which ProcessEntityAsync rejects with 400.
        /// </summary>
        private static readonly LazyRegex ScopedRegex = new LazyRegex(@"/api/variables/scoped/(?<1>all|single)$", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Compiled | RegexOptions.CultureInvariant);
        /// <summary>
        /// Group 1 is the application name, group 2 the release number, and group 3 an optional
        /// variable name, e.g. "/api/variables/releases/WebApp/1.2/Port".
        /// "/api/variables/releases/WebApp/1.2/" also matches with group 3 empty, which selects the
        /// dictionary branch.
        /// </summary>
        private static readonly LazyRegex ReleasesRegex = new LazyRegex(@"/api/variables/releases/(?<1>[^/]+)/(?<2>[^/]+)(/(?<3>[^/]+)?)?$", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Compiled | RegexOptions.CultureInvariant);
        /// <summary>
        /// Same shape as the release pattern with a build number added:
        /// "/api/variables/packages/WebApp/1.2/7/Port" gives WebApp, 1.2, 7 and Port.
        /// </summary>
        private static readonly LazyRegex PackagesRegex = new LazyRegex(@"/api/variables/packages/(?<1>[^/]+)/(?<2>[^/]+)/(?<3>[^/]+)(/(?<4>[^/]+)?)?$", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Compiled | RegexOptions.CultureInvariant);
        /// <summary>
        /// General two- or three-segment pattern: entity type, entity name, optional variable name.
        /// It also matches "/api/variables/global/Port" (type "global") and
        /// "/api/variables/releases/WebApp/1.2" (type "releases"), so it has to be tried after the
        /// other four.
        /// </summary>
        private static readonly LazyRegex EntityRegex = new LazyRegex(@"/api/variables/(?<1>[^/]+)/(?<2>[^/]+)(/(?<3>[^/]+)?)?$", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// Handles variables stored with all five scope ids null. An empty variableName means the
        /// whole set; otherwise only that one variable is read, written or deleted.
        /// </summary>
        private async Task ProcessGlobalAsync(string httpMethod, Stream input, LoggedResponseStream output, string variableName)
        {
            if (httpMethod == "GET")
            {
                // The read uses a fresh DB.Context(false) with every scope id null and begins no
                // transaction; the result is filtered in memory below.
                var variables = new DB.Context(false).Variables_GetVariablesForScope(null, null, null, null, null);
                if (string.IsNullOrEmpty(variableName))
                {
                    // Whole global set as one JSON object; see WriteVariables for the shape.
                    WriteVariables(variables, output);
                }
                else
                {
                    // Names match case-insensitively, so a request for "port" finds a stored
                    // "Port"; the first match wins.
                    var variable = variables.FirstOrDefault(v => string.Equals(v.Variable_Name, variableName, StringComparison.OrdinalIgnoreCase));
                    if (variable == null)
                        throw new HandlerException(404, "Global variable not found.");

                    // Writes the stored bytes unchanged, not as a JSON string, even though the
                    // content type is application/json. A value abc comes back as the three bytes
                    // abc, without quotes.
                    await output.WriteAsync(variable.Variable_Value, 0, variable.Variable_Value.Length);
                }
            }
            else if (httpMethod == "POST" || httpMethod == "PUT")
            {
                // POST and PUT behave the same. With no name in the URL, the body replaces the
                // entire global set.
                if (string.IsNullOrEmpty(variableName))
                {
                    // no var name specified; read json representation of full dictionary
                    var vars = new Dictionary<string, VariableInfo>(StringComparer.OrdinalIgnoreCase);

                    // The body must be a single JSON object whose property names are variable
                    // names; JObject.Load fails on an array or a scalar at the top level.
                    using (var reader = new RequestInputStreamReader(input))
                    using (var jsonReader = new JsonTextReader(reader))
                    {
                        foreach (var property in JObject.Load(jsonReader).Properties())
                        {
                            var variable = GetVariableInfo(property);
                            // The dictionary compares names with OrdinalIgnoreCase, so "Port" and
                            // "port" in one body count as a duplicate and produce 400 before
                            // anything is written.
                            if (vars.ContainsKey(variable.Name))
                                throw new HandlerException(400, string.Format("Variable {0} was specified more than once.", variable.Name));

                            vars.Add(variable.Name, variable);
                        }
                    }

                    // update or create variables
                    using (var db = new Context())
                    {
                        // The upserts and deletions below share this transaction.
                        // CommitTransaction is reached only if every write and delete completes
                        // without throwing.
                        db.BeginTransaction();

                        // Each entry is stored with all scope ids null and a null Variable_Id. The
                        // value is saved as UTF-8 bytes, and the type comes from
                        // VariableInfo.ValueTypeCode.
                        foreach (var variable in vars.Values)
                        {
                            await db.Variables_CreateOrUpdateVariableAsync(
                                Variable_Name: variable.Name,
                                ValueType_Code: variable.ValueTypeCode,
                                Variable_Value: PrivobexLib.UTF8Encoding.GetBytes(variable.Value ?? string.Empty),
                                Environment_Id: null,
                                ServerRole_Id: null,
                                Server_Id: null,
                                ApplicationGroup_Id: null,
                                Application_Id: null,
                                Sensitive_Indicator: variable.Sensitive,
                                EvaluateVariables_Indicator: false,
                                Variable_Id: null
                            );
                        }

                        // now delete all variables that don't exist in the dictionary
                        var missingFromDictionary = (await db.Variables_GetVariablesForScopeAsync(
                            Environment_Id: null,
                            ServerRole_Id: null,
                            Server_Id: null,
                            ApplicationGroup_Id: null,
                            Application_Id: null))
                            .Where(v => !vars.ContainsKey(v.Variable_Name))
                            .ToList();

                        // The stale rows come from a fresh read taken after the upserts, and
                        // ToList fixes that list before deletion starts. The ContainsKey check is
                        // case-insensitive. Example: stored {Port, Host} and body
                        // {"port":"80","Debug":"true"} give an updated port, a new Debug and a
                        // deleted Host. A body of {} deletes every global variable.
                        foreach (var variable in missingFromDictionary)
                        {
                            await db.Variables_DeleteVariableAsync(variable.Variable_Id);
                        }

                        // Commit only after all writes and deletes have succeeded.
                        db.CommitTransaction();
                    }
                }
                else
                {
                    // simply set the value of the specified variable
                    string value;
                    // For a named variable the body is read whole as plain text, not as JSON.
                    using (var reader = new RequestInputStreamReader(input))
                        value = reader.ReadToEnd();

                    // The type is inferred from a two-character prefix: "@(a, b)" becomes Vector,
                    // "%(k: v)" becomes Map, and "@a" stays Scalar. ValueTypeCode classifies by
                    // the first character alone. This write is a single static call with all scope
                    // ids null and sensitive set to false, outside any Context transaction.
                    DB.Variables_CreateOrUpdateVariable(
                        variableName,
                        value.StartsWith("@(") ? VariableValueType.Vector : (value.StartsWith("%(") ? VariableValueType.Map : VariableValueType.Scalar),
                        PrivobexLib.UTF8Encoding.GetBytes(value),
                        null,
                        null,
                        null,
                        null,
                        null,
                        null,
                        false,
                        false,
                        null
                    );
                }
            }
            else if (httpMethod == "DELETE")
            {
                // DELETE needs a name; this endpoint offers no delete of the whole global set.
                if (string.IsNullOrEmpty(variableName))
                    throw new HandlerException(400, "Missing variable name.");

                using (var db = new Context())
                {
                    db.BeginTransaction();

                    // The lookup runs inside the transaction, and names match case-insensitively.
                    var variable = (await db.Variables_GetVariablesForScopeAsync(
                        Environment_Id: null,
                        ServerRole_Id: null,
                        Server_Id: null,
                        ApplicationGroup_Id: null,
                        Application_Id: null))
                        .Where(v => string.Equals(v.Variable_Name, variableName, StringComparison.OrdinalIgnoreCase))
                        .FirstOrDefault();

                    // An unknown name is not an error: the transaction still commits and the
                    // request succeeds with nothing deleted.
                    if (variable != null)
                        await db.Variables_DeleteVariableAsync(variable.Variable_Id);

                    db.CommitTransaction();
                }
            }
            else
            {
                // Any method other than GET, POST, PUT or DELETE ends here.
                throw new HandlerException(405, "Method not supported.");
            }
        }
        /// <summary>
        /// Lists or replaces scoped variables across all scopes at once. VariableResolver
        /// identifies scopes by name: it turns ids into names for output and names into ids for
        /// writes.
        /// </summary>
        private async Task ProcessScopedAllAsync(string httpMethod, Stream input, LoggedResponseStream output)
        {
            if (httpMethod == "GET")
            {
                using (var db = new Context())
                {
                    var resolver = new VariableResolver(db);
                    // leaveOpen is true, so disposing the writer flushes into the response stream
                    // without closing it; 16 is the writer's buffer size in characters. The output
                    // is a JSON array of objects.
                    using (var writer = new StreamWriter(output, PrivobexLib.UTF8Encoding, 16, true))
                    using (var jsonWriter = new JsonTextWriter(writer))
                    {
                        jsonWriter.WriteStartArray();

                        // ToList loads every variable row before any JSON is written.
                        foreach (var variable in db.Variables_GetVariables().ToList())
                        {
                            string server = resolver.GetServerName(variable.Server_Id);
                            string environment = resolver.GetEnvironmentName(variable.Environment_Id);
                            string role = resolver.GetRoleName(variable.ServerRole_Id);
                            string application = resolver.GetApplicationName(variable.Application_Id);
                            string applicationGroup = resolver.GetApplicationGroupName(variable.ApplicationGroup_Id);

                            // A row is written only when at least one of its five resolved names
                            // is non-null, so rows whose names all come back null are left out. A
                            // row can carry several scopes; every one of the five names is
                            // written, and missing ones become JSON null.
                            if ((server ?? environment ?? role ?? application ?? applicationGroup) != null)
                            {
                                jsonWriter.WriteStartObject();

                                jsonWriter.WritePropertyName("name");
                                jsonWriter.WriteValue(variable.Variable_Name);

                                jsonWriter.WritePropertyName("value");
                                // Bytes are decoded as UTF-8 and written as text; the sensitive
                                // flag goes into its own property.
                                jsonWriter.WriteValue(PrivobexLib.UTF8Encoding.GetString(variable.Variable_Value));

                                jsonWriter.WritePropertyName("sensitive");
                                jsonWriter.WriteValue((bool)variable.Sensitive_Indicator);

                                jsonWriter.WritePropertyName("server");
                                jsonWriter.WriteValue(server);

                                jsonWriter.WritePropertyName("role");
                                jsonWriter.WriteValue(role);

                                jsonWriter.WritePropertyName("environment");
                                jsonWriter.WriteValue(environment);

                                jsonWriter.WritePropertyName("application");
                                jsonWriter.WriteValue(application);

                                // The hyphenated property name matches the "application-group"
                                // entity type keyword used in URLs.
                                jsonWriter.WritePropertyName("application-group");
                                jsonWriter.WriteValue(applicationGroup);

                                jsonWriter.WriteEndObject();
                            }
                        }

                        jsonWriter.WriteEndArray();
                    }
                }
            }
            else if (httpMethod == "POST" || httpMethod == "PUT")
            {
                // The body must be a JSON array of ScopedVariableJsonModel objects. Any
                // deserialization failure becomes a 400 that carries the exception message.
                ScopedVariableJsonModel[] vars;
                using (var reader = new RequestInputStreamReader(input))
                using (var jsonReader = new JsonTextReader(reader))
                {
                    try
                    {
                        vars = new JsonSerializer().Deserialize<ScopedVariableJsonModel[]>(jsonReader);
                    }
                    catch (Exception ex)
                    {
                        throw new HandlerException(400, "Invalid scoped variable object: " + ex.Message);
                    }
                }

                using (var db = new Context())
                {
                    // The upserts and the deletion of rows left out of the body share one
                    // transaction.
                    db.BeginTransaction();

                    // keep track of every variable included here so the remaining (non-included)
                    // variables can be deleted afterwards
                    var resolver = new VariableResolver(db);
                    // Duplicate detection here, and the membership test later, both use whatever
                    // equality ResolvedVariable defines.
                    var includedVars = new HashSet<ResolvedVariable>();
                    foreach (var variable in vars)
                    {
                        var resolved = resolver.ResolveScopedVariable(variable);
                        // Add returns false when an equal entry is already in the set, which gives
                        // 400. Writes made for earlier entries are still uncommitted at that
                        // point.
                        if (!includedVars.Add(resolved))
                            throw new HandlerException(400, string.Format("Variable {0} was specified more than once for the same scope.", variable.Name));

                        // Each value is written as soon as it is resolved, before later entries
                        // are checked.
                        await resolved.WriteValueAsync(db, variable.Value, variable.Sensitive);
                    }

                    // Ids to delete are collected during the scan and removed in a separate loop
                    // afterwards.
                    var varsToDelete = new List<int>();
                    foreach (var variable in db.Variables_GetVariables())
                    {
                        // The first non-null scope id is used only to tell scoped rows from global
                        // ones. Global rows (all five null) are skipped, so replacing scoped
                        // variables never removes a global variable.
                        var scopeId = variable.Server_Id ?? variable.ServerRole_Id ?? variable.Environment_Id ?? variable.Application_Id ?? variable.ApplicationGroup_Id;
                        if (!scopeId.HasValue)
                            continue;

                        // A scoped row survives only if a ResolvedVariable built from it equals
                        // one written from the body. If the body holds only Port for environment
                        // Prod, every other scoped row is deleted, including Port on a server. The
                        // array [] deletes every scoped variable.
                        if (!includedVars.Contains(new ResolvedVariable(variable)))
                            varsToDelete.Add(variable.Variable_Id);
                    }

                    foreach (var varId in varsToDelete)
                        await db.Variables_DeleteVariableAsync(varId);

                    // Commit after all upserts and deletions.
                    db.CommitTransaction();
                }
            }
            else
            {
                // GET, POST and PUT are the only methods on the all endpoint.
                throw new HandlerException(405, "Method not allowed.");
            }
        }
        /// <summary>
        /// Writes or deletes one scoped variable described by a JSON object in the body, leaving
        /// other scoped variables alone. GET gets 405. Deserialization errors are not turned into a
        /// 400 here.
        /// </summary>
        private async Task ProcessScopedSingleAsync(string httpMethod, Stream input, LoggedResponseStream output)
        {
            if (httpMethod == "POST" || httpMethod == "PUT")
            {
                ScopedVariableJsonModel variable;
                using (var reader = new RequestInputStreamReader(input))
                using (var jsonReader = new JsonTextReader(reader))
                {
                    // The body is one ScopedVariableJsonModel object, not an array.
                    variable = new JsonSerializer().Deserialize<ScopedVariableJsonModel>(jsonReader);
                }

                using (var db = new Context())
                {
                    db.BeginTransaction();

                    var resolver = new VariableResolver(db);
                    // Resolves names to ids, then writes the value and sensitive flag inside the
                    // transaction.
                    await resolver.ResolveScopedVariable(variable).WriteValueAsync(db, variable.Value, variable.Sensitive);

                    db.CommitTransaction();
                }
            }
            else if (httpMethod == "DELETE")
            {
                ScopedVariableJsonModel variable;
                using (var reader = new RequestInputStreamReader(input))
                using (var jsonReader = new JsonTextReader(reader))
                {
                    // For DELETE the target is named in the request body, not in the URL.
                    variable = new JsonSerializer().Deserialize<ScopedVariableJsonModel>(jsonReader);
                }

                using (var db = new Context())
                {
                    db.BeginTransaction();

                    var resolver = new VariableResolver(db);
                    var resolved = resolver.ResolveScopedVariable(variable);
                    // Reads the rows for the resolved scope and takes the first whose
                    // ResolvedVariable equals the target, so the match uses full ResolvedVariable
                    // equality rather than the name alone.
                    var checkVar = (await
                        db.Variables_GetVariablesForScopeAsync(
                            Environment_Id: resolved.EnvironmentId,
                            ServerRole_Id: resolved.RoleId,
                            Server_Id: resolved.ServerId,
                            ApplicationGroup_Id: resolved.ApplicationGroupId,
                            Application_Id: resolved.ApplicationId))
                        .Where(v => new ResolvedVariable(v).Equals(resolved))
                        .FirstOrDefault();

                    // If no such row exists, nothing is deleted and the transaction still commits.
                    if (checkVar != null)
                        await db.Variables_DeleteVariableAsync(checkVar.Variable_Id);

                    db.CommitTransaction();
                }
            }
            else
            {
                throw new HandlerException(405, "Method not allowed.");
            }
        }
        /// <summary>
        /// Serves variables of one named server, role, environment, application or application
        /// group. The entityType keyword picks which id is looked up, and that single id is the
        /// scope for every operation below.
        /// </summary>
        private async Task ProcessEntityAsync(
            string httpMethod,
            Stream input,
            LoggedResponseStream output,
            string entityType,
            string entityName,
            string variableName
        )
        {
            // Exactly one of these five gets a value and the rest stay null. For example,
            // ".../role/Web/Port" sets only variableRoleId.
            int? variableServerId = null;
            int? variableRoleId = null;
            int? variableEnvironmentId = null;
            int? variableApplicationId = null;
            int? variableApplicationGroupId = null;

            // Pull entity information from DB
            using (var db = new Context())
            {
                // The transaction covers the entity lookup and every method branch, GET included,
                // and commits at the end only if nothing threw.
                db.BeginTransaction();

                // Type keywords and entity names both compare case-insensitively, so "Server"
                // works; the first entity with a matching name wins.
                if (string.Equals(entityType, "server", StringComparison.OrdinalIgnoreCase))
                {
                    variableServerId = db.Servers_GetServers(true).FirstOrDefault(s => string.Equals(s.Server_Name, entityName, StringComparison.OrdinalIgnoreCase))?.Server_Id;
                    if (variableServerId == null)
                        throw new HandlerException(404, "The specified server was not found.");
                }
                else if (string.Equals(entityType, "role", StringComparison.OrdinalIgnoreCase))
                {
                    variableRoleId = db.ServerRoles_GetServerRoles().FirstOrDefault(r => string.Equals(r.ServerRole_Name, entityName, StringComparison.OrdinalIgnoreCase))?.ServerRole_Id;
                    if (variableRoleId == null)
                        throw new HandlerException(404, "The specified role was not found.");
                }
                else if (string.Equals(entityType, "environment", StringComparison.OrdinalIgnoreCase))
                {
                    variableEnvironmentId = db.Environments_GetEnvironments().FirstOrDefault(e => string.Equals(e.Environment_Name, entityName, StringComparison.OrdinalIgnoreCase))?.Environment_Id;
                    if (variableEnvironmentId == null)
                        throw new HandlerException(404, "The specified environment was not found.");
                }
                else if (string.Equals(entityType, "application", StringComparison.OrdinalIgnoreCase))
                {
                    variableApplicationId = db.Applications_GetApplications(null, true).FirstOrDefault(a => string.Equals(a.Application_Name, entityName, StringComparison.OrdinalIgnoreCase))?.Application_Id;
                    if (variableApplicationId == null)
                        throw new HandlerException(404, "The specified application was not found.");
                }
                else if (string.Equals(entityType, "application-group", StringComparison.OrdinalIgnoreCase))
                {
                    variableApplicationGroupId = db.ApplicationGroups_GetApplicationGroups().FirstOrDefault(g => string.Equals(g.ApplicationGroup_Name, entityName, StringComparison.OrdinalIgnoreCase))?.ApplicationGroup_Id;
                    if (variableApplicationGroupId == null)
                        throw new HandlerException(404, "The specified application group was not found.");
                }
                else
                {
                    // An unknown type keyword gives 400, not 404; it is detected after the
                    // transaction has begun.
                    throw new HandlerException(400, "Invalid entity type.");
                }

                // With no variable name, GET lists and POST or PUT replace the whole set for this
                // entity.
                if (string.IsNullOrEmpty(variableName))
                {
                    if (httpMethod == "GET")
                    {
                        // GET returns only the rows for this entity's scope ids.
                        WriteVariables(db.Variables_GetVariablesForScope(variableEnvironmentId, variableRoleId, variableServerId, variableApplicationGroupId, variableApplicationId), output);
                    }
                    else if (httpMethod == "POST" || httpMethod == "PUT")
                    {
                        // no var name specified; read json representation of full dictionary
                        var vars = new Dictionary<string, VariableInfo>(StringComparer.OrdinalIgnoreCase);

                        using (var reader = new RequestInputStreamReader(input))
                        using (var jsonReader = new JsonTextReader(reader))
                        {
                            // Same parsing and case-insensitive duplicate check as the global
                            // dictionary body.
                            foreach (var property in JObject.Load(jsonReader).Properties())
                            {
                                var variable = GetVariableInfo(property);
                                if (vars.ContainsKey(variable.Name))
                                    throw new HandlerException(400, string.Format("Variable {0} was specified more than once.", variable.Name));

                                vars.Add(variable.Name, variable);
                            }
                        }

                        // update or create variables
                        foreach (var variable in vars.Values)
                        {
                            // Each entry is stored with this entity's single id and the other four
                            // scope ids null.
                            await db.Variables_CreateOrUpdateVariableAsync(
                                Variable_Name: variable.Name,
                                ValueType_Code: variable.ValueTypeCode,
                                Variable_Value: PrivobexLib.UTF8Encoding.GetBytes(variable.Value ?? string.Empty),
                                Environment_Id: variableEnvironmentId,
                                ServerRole_Id: variableRoleId,
                                Server_Id: variableServerId,
                                ApplicationGroup_Id: variableApplicationGroupId,
                                Application_Id: variableApplicationId,
                                Sensitive_Indicator: variable.Sensitive,
                                EvaluateVariables_Indicator: false,
                                Variable_Id: null
                            );
                        }

                        // now delete all variables that don't exist in the dictionary
                        var missingFromDictionary = (await db.Variables_GetVariablesForScopeAsync(variableEnvironmentId, variableRoleId, variableServerId, variableApplicationGroupId, variableApplicationId))
                            .Where(v => !vars.ContainsKey(v.Variable_Name))
                            .ToList();

                        // Replace semantics apply only within this entity's scope, and other
                        // scopes are untouched. A body of {} clears all of this entity's
                        // variables.
                        foreach (var variable in missingFromDictionary)
                        {
                            await db.Variables_DeleteVariableAsync(variable.Variable_Id);
                        }
                    }
                    else
                    {
                        // DELETE without a variable name is not offered for entities.
                        throw new HandlerException(405, "Method not allowed.");
                    }
                }
                else
                {
                    // variable name given; set or get just this variable
                    var variable = db.Variables_GetVariablesForScope(variableEnvironmentId, variableRoleId, variableServerId, variableApplicationGroupId, variableApplicationId).FirstOrDefault(v => string.Equals(v.Variable_Name, variableName, StringComparison.OrdinalIgnoreCase));
                    // The lookup above runs for every method: GET requires a match, DELETE uses
                    // one if present, and POST or PUT ignore it.
                    if (httpMethod == "GET")
                    {
                        if (variable == null)
                            throw new HandlerException(404, "Variable not found.");

                        // Raw stored bytes, not a JSON string, as on the global endpoint.
                        output.Write(variable.Variable_Value, 0, variable.Variable_Value.Length);
                    }
                    else if (httpMethod == "POST" || httpMethod == "PUT")
                    {
                        // simply set the value of the specified variable
                        string value;
                        using (var reader = new RequestInputStreamReader(input))
                        {
                            value = reader.ReadToEnd();
                        }

                        // Uses the same "@(" and "%(" prefix inference as the global single write.
                        // Sensitive is passed as false, so rewriting a sensitive variable through
                        // this path stores false.
                        await db.Variables_CreateOrUpdateVariableAsync(
                            variableName,
                            value.StartsWith("@(") ? VariableValueType.Vector : (value.StartsWith("%(") ? VariableValueType.Map : VariableValueType.Scalar),
                            PrivobexLib.UTF8Encoding.GetBytes(value),
                            variableEnvironmentId,
                            variableRoleId,
                            variableServerId,
                            variableApplicationGroupId,
                            variableApplicationId,
                            false,
                            false,
                            null
                        );
                    }
                    else if (httpMethod == "DELETE")
                    {
                        // A missing variable is silently ignored and the transaction still
                        // commits.
                        if (variable != null)
                            await db.Variables_DeleteVariableAsync(variable.Variable_Id);
                    }
                    else
                    {
                        throw new HandlerException(405, "Method not allowed.");
                    }
                }

                // Reached only when no branch threw; commits whatever writes the branch made.
                db.CommitTransaction();
            }
        }
        /// <summary>
        /// Release-level variables are stored through the release-variable calls and keyed by
        /// release id and name instead of scope ids. The application is found by name, then the
        /// release by number.
        /// </summary>
        private async Task ProcessReleasesAsync(string httpMethod, Stream input, LoggedResponseStream output, string applicationName, string releaseNumber, string variableName)
        {
            using (var db = new Context())
            {
                db.BeginTransaction();

                // Application names match case-insensitively, and the first match wins.
                var application = db.Applications_GetApplications(null, true).FirstOrDefault(a => string.Equals(a.Application_Name, applicationName, StringComparison.OrdinalIgnoreCase));
                if (application == null)
                    throw new HandlerException(404, "The specified application was not found.");

                // A missing release gives 404 before any variable is touched.
                var release = db.Releases_GetReleaseSlim(application.Application_Id, releaseNumber);
                if (release == null)
                    throw new HandlerException(404, "The specified release was not found.");

                if (string.IsNullOrEmpty(variableName))
                {
                    // if variable name is omitted, return dictionary of all release variables
                    if (httpMethod == "GET")
                    {
                        // GET with no name returns all variables of this release as a JSON object.
                        WriteVariables(db.Variables_GetReleaseVariables(release.Release_Id), output);
                    }
                    else if (httpMethod == "POST" || httpMethod == "PUT")
                    {
                        // no var name specified; read json representation of full dictionary
                        var vars = new Dictionary<string, VariableInfo>(StringComparer.OrdinalIgnoreCase);

                        using (var reader = new RequestInputStreamReader(input))
                        using (var jsonReader = new JsonTextReader(reader))
                        {
                            foreach (var property in JObject.Load(jsonReader).Properties())
                            {
                                var variable = GetVariableInfo(property);
                                if (vars.ContainsKey(variable.Name))
                                    throw new HandlerException(400, string.Format("Variable {0} was specified more than once.", variable.Name));

                                vars.Add(variable.Name, variable);
                            }
                        }

                        foreach (var variable in vars.Values)
                        {
                            // Each body entry is upserted against this release id.
                            await db.Variables_CreateOrUpdateReleaseVariableAsync(
                                release.Release_Id,
                                variable.Name,
                                variable.ValueTypeCode,
                                PrivobexLib.UTF8Encoding.GetBytes(variable.Value ?? string.Empty),
                                variable.Sensitive,
                                false
                            );
                        }

                        // now delete all variables that don't exist in the dictionary
                        var missingFromDictionary = (await db.Variables_GetReleaseVariablesAsync(release.Release_Id))
                            .Where(v => !vars.ContainsKey(v.Variable_Name))
                            .ToList();

                        // Release-variable rows are deleted by release id and name, not by a
                        // variable id. A body of {} removes every variable of the release.
                        foreach (var variable in missingFromDictionary)
                        {
                            await db.Variables_DeleteReleaseVariableAsync(variable.Release_Id, variable.Variable_Name);
                        }
                    }
                    else
                    {
                        throw new HandlerException(405, "Method not allowed.");
                    }
                }
                else
                {
                    // we have a specified variable name, so only operate in the context of that variable
                    var variable = db.Variables_GetReleaseVariables(release.Release_Id).FirstOrDefault(v => string.Equals(v.Variable_Name, variableName, StringComparison.OrdinalIgnoreCase));
                    if (httpMethod == "GET")
                    {
                        if (variable == null)
                            throw new HandlerException(404, "Variable not found.");

                        // Raw stored bytes, as on the other single-variable GETs.
                        output.Write(variable.Variable_Value, 0, variable.Variable_Value.Length);
                    }
                    else if (httpMethod == "POST" || httpMethod == "PUT")
                    {
                        // write value for specified variable
                        string value;
                        using (var reader = new RequestInputStreamReader(input))
                        {
                            value = reader.ReadToEnd();
                        }

                        // Same prefix-based type inference as elsewhere; null is passed for the
                        // sensitive argument.
                        await db.Variables_CreateOrUpdateReleaseVariableAsync(
                            release.Release_Id,
                            variableName,
                            value.StartsWith("@(") ? VariableValueType.Vector : (value.StartsWith("%(") ? VariableValueType.Map : VariableValueType.Scalar),
                            PrivobexLib.UTF8Encoding.GetBytes(value),
                            null,
                            false
                        );
                    }
                    else if (httpMethod == "DELETE")
                    {
                        // A missing variable is silently ignored.
                        if (variable != null)
                            await db.Variables_DeleteReleaseVariableAsync(release.Release_Id, variable.Variable_Name);
                    }
                    else
                    {
                        throw new HandlerException(405, "Method not allowed.");
                    }
                }

                db.CommitTransaction();
            }
        }
        /// <summary>
        /// Same flow as ProcessReleasesAsync, with variables keyed on a build id. The build is
        /// found from the application id, release number and build number.
        /// </summary>
        private async Task ProcessPackagesAsync(string httpMethod, Stream input, LoggedResponseStream output, string applicationName, string releaseNumber, string buildNumber, string variableName)
        {
            using (var db = new Context())
            {
                db.BeginTransaction();

                var application = db.Applications_GetApplications(null, true).FirstOrDefault(a => string.Equals(a.Application_Name, applicationName, StringComparison.OrdinalIgnoreCase));
                if (application == null)
                    throw new HandlerException(404, "The specified application was not found.");

                // A missing build gives 404 with "release package" wording.
                var build = db.Builds_GetBuild(application.Application_Id, releaseNumber, buildNumber);
                if (build == null)
                    throw new HandlerException(404, "The specified release package was not found.");

                if (string.IsNullOrEmpty(variableName))
                {
                    // if variable name is omitted, return dictionary of all package variables
                    if (httpMethod == "GET")
                    {
                        // GET with no name returns all variables of this build as a JSON object.
                        WriteVariables(db.Variables_GetPackageVariables(build.Build_Id), output);
                    }
                    else if (httpMethod == "POST" || httpMethod == "PUT")
                    {
                        // no var name specified; read json representation of full dictionary
                        var vars = new Dictionary<string, VariableInfo>(StringComparer.OrdinalIgnoreCase);

                        using (var reader = new RequestInputStreamReader(input))
                        using (var jsonReader = new JsonTextReader(reader))
                        {
                            foreach (var property in JObject.Load(jsonReader).Properties())
                            {
                                var variable = GetVariableInfo(property);
                                if (vars.ContainsKey(variable.Name))
                                    throw new HandlerException(400, string.Format("Variable {0} was specified more than once.", variable.Name));

                                vars.Add(variable.Name, variable);
                            }
                        }

                        foreach (var variable in vars.Values)
                        {
                            // Each body entry is upserted against this build id.
                            await db.Variables_CreateOrUpdateBuildVariableAsync(
                                build.Build_Id,
                                variable.Name,
                                variable.ValueTypeCode,
                                PrivobexLib.UTF8Encoding.GetBytes(variable.Value ?? string.Empty),
                                variable.Sensitive,
                                false
                            );
                        }

                        // now delete all variables that don't exist in the dictionary
                        var missingFromDictionary = (await db.Variables_GetBuildVariablesAsync(build.Build_Id))
                            .Where(v => !vars.ContainsKey(v.Variable_Name))
                            .ToList();

                        // Rows are deleted by build id and name; a body of {} removes every
                        // variable of the build.
                        foreach (var variable in missingFromDictionary)
                        {
                            await db.Variables_DeleteBuildVariableAsync(variable.Build_Id, variable.Variable_Name);
                        }
                    }
                    else
                    {
                        throw new HandlerException(405, "Method not allowed.");
                    }
                }
                else
                {
                    // we have a specified variable name, so only operate in the context of that variable
                    var variable = db.Variables_GetPackageVariables(build.Build_Id).FirstOrDefault(v => string.Equals(v.Variable_Name, variableName, StringComparison.OrdinalIgnoreCase));
                    if (httpMethod == "GET")
                    {
                        if (variable == null)
                            throw new HandlerException(404, "Variable not found.");

                        output.Write(variable.Variable_Value, 0, variable.Variable_Value.Length);
                    }
                    else if (httpMethod == "POST" || httpMethod == "PUT")
                    {
                        // write value for specified variable
                        string value;
                        using (var reader = new RequestInputStreamReader(input))
                        {
                            value = reader.ReadToEnd();
                        }

                        // Same prefix-based type inference; null is passed for the sensitive
                        // argument.
                        await db.Variables_CreateOrUpdateBuildVariableAsync(
                            build.Build_Id,
                            variableName,
                            value.StartsWith("@(") ? VariableValueType.Vector : (value.StartsWith("%(") ? VariableValueType.Map : VariableValueType.Scalar),
                            PrivobexLib.UTF8Encoding.GetBytes(value),
                            null,
                            false
                        );
                    }
                    else if (httpMethod == "DELETE")
                    {
                        // A missing variable is silently ignored.
                        if (variable != null)
                            await db.Variables_DeleteBuildVariableAsync(build.Build_Id, variable.Variable_Name);
                    }
                    else
                    {
                        throw new HandlerException(405, "Method not allowed.");
                    }
                }

                db.CommitTransaction();
            }
        }

        /// <summary>
        /// Entry point: checks the key, switches to the impersonated user, then dispatches on the
        /// path. Every HandlerException thrown below carries the status code meant for the
        /// response.
        /// </summary>
        protected override async Task ProcessRequestInternalAsync(HttpContext context, LoggedResponseStream output, WrappedApiKey apiKey)
        {
            // all methods require an API key that permits variables management;
            // so just get this out of the way up-front
            if (string.IsNullOrEmpty(apiKey.KeyText))
                throw new HandlerException(403, "An API key is required to manage variables.");
            // The key checks come before any path matching, so a request with no usable key gets
            // 403 even on an unknown URL.
            if (apiKey.Key == null || !apiKey.Key.AllowVariablesManagementApi)
                throw new HandlerException(403, "The specified API key does not permit access to the Variables API.");
            // The request runs as the key's impersonated user (or the API key user), whose privileges the scoped writes check.
            Privobex.BuildMaster.Web.WebApplication.SimpleHandlers.Api.BuildMasterApiKeySecuredHandler.HandleUserImpersonation(context, apiKey.Key);

            // The method string is compared exactly ("GET", "POST", "PUT", "DELETE") in the
            // Process methods. The JSON content type is set here for every endpoint, including raw
            // single-value responses.
            string httpMethod = context.Request.HttpMethod;
            context.Response.ContentType = "application/json";

            // The match order is global, scoped, releases, packages, then entity. The entity
            // pattern would also accept global and release paths, so it has to come last.
            var match = GlobalRegex.Match(context.Request.Url.AbsolutePath);
            if (match.Success)
            {
                // Group.Value is an empty string, never null, when the optional group did not
                // match, so an omitted name arrives as "". UnescapeDataString decodes percent
                // escapes, e.g. "My%20Var" becomes "My Var".
                var variableName = Uri.UnescapeDataString(match.Groups[1].Value ?? string.Empty);
                await ProcessGlobalAsync(httpMethod, context.Request.InputStream, output, variableName);
                return;
            }

            match = ScopedRegex.Match(context.Request.Url.AbsolutePath);
            if (match.Success)
            {
                // The pattern already limits this to all or single; the comparison ignores letter
                // case to match the IgnoreCase regex.
                var allOrSingle = Uri.UnescapeDataString(match.Groups[1].Value ?? string.Empty);
                if (string.Equals(allOrSingle, "all", StringComparison.OrdinalIgnoreCase))
                    await ProcessScopedAllAsync(httpMethod, context.Request.InputStream, output);
                else if (string.Equals(allOrSingle, "single", StringComparison.OrdinalIgnoreCase))
                    await ProcessScopedSingleAsync(httpMethod, context.Request.InputStream, output);
                else
                    throw new HandlerException(404, "Invalid URL endpoint.");

                return;
            }

            match = ReleasesRegex.Match(context.Request.Url.AbsolutePath);
            if (match.Success)
            {
                // Each captured segment is decoded on its own after the path has been split on
                // '/'.
                var applicationName = Uri.UnescapeDataString(match.Groups[1].Value);
                var releaseNumber = Uri.UnescapeDataString(match.Groups[2].Value);
                var variableName = Uri.UnescapeDataString(match.Groups[3].Value ?? string.Empty);

                await ProcessReleasesAsync(httpMethod, context.Request.InputStream, output, applicationName, releaseNumber, variableName);
                return;
            }

            match = PackagesRegex.Match(context.Request.Url.AbsolutePath);
            if (match.Success)
            {
                var applicationName = Uri.UnescapeDataString(match.Groups[1].Value);
                var releaseNumber = Uri.UnescapeDataString(match.Groups[2].Value);
                var buildNumber = Uri.UnescapeDataString(match.Groups[3].Value);
                var variableName = Uri.UnescapeDataString(match.Groups[4].Value ?? string.Empty);

                await ProcessPackagesAsync(httpMethod, context.Request.InputStream, output, applicationName, releaseNumber, buildNumber, variableName);
                return;
            }

            match = EntityRegex.Match(context.Request.Url.AbsolutePath);
            if (match.Success)
            {
                // The entity type is passed without unescaping, unlike the name segments, and
                // ProcessEntityAsync compares it case-insensitively.
                var entityType = match.Groups[1].Value;
                var entityName = Uri.UnescapeDataString(match.Groups[2].Value);
                var variableName = Uri.UnescapeDataString(match.Groups[3].Value ?? string.Empty);

                await ProcessEntityAsync(httpMethod, context.Request.InputStream, output, entityType, entityName, variableName);
                return;
            }

            // A path that no pattern accepts gives 404, e.g. "/api/variables/global/" or
            // "/api/variables/server/Web1/Port/extra".
            throw new HandlerException(404, "Invalid URL endpoint.");
        }

        /// <summary>
        /// Common shape for the three row types after their byte values are decoded to text, so a
        /// single JSON writer serves global, release and package listings.
        /// </summary>
        private class VariableShim
        {
            public string Variable_Name { get; set; }
            public string Variable_Value { get; set; }
            public bool Sensitive_Indicator { get; set; }
        }

        /// <summary>
        /// One entry parsed from a dictionary body; Sensitive stays false unless the body sets it.
        /// </summary>
        private class VariableInfo
        {
            public string Name { get; set; }
            public string Value { get; set; }
            public bool Sensitive { get; set; }

            public string ValueTypeCode
            {
                get
                {
                    var val = this.Value;
                    if (val == null)
                        return VariableValueType.Scalar;
                    if (val.StartsWith("@"))
                        return VariableValueType.Vector;
                    if (val.StartsWith("%"))
                        return VariableValueType.Map;

                    return VariableValueType.Scalar;
                }
            }
        }
        /// <summary>
        /// Splits a property from a dictionary body into its name and value token.
        /// </summary>
        private static VariableInfo GetVariableInfo(JProperty property)
        {
            return GetVariableInfo(property.Name, property.Value);
        }
        /// <summary>
        /// Validates one dictionary entry. A value may be a bare string, or an object with a
        /// required "value" and an optional boolean "sensitive". Every rejection is a 400 that
        /// names the variable.
        /// </summary>
        private static VariableInfo GetVariableInfo(string name, JToken token)
        {
            // The name is checked before the value, so an illegal name fails even when its value
            // is well formed.
            if (!RuntimeVariableName.IsLegalVariableName(name))
                throw new HandlerException(400, name + " is not a legal variable name.");

            // A bare string gives a non-sensitive variable.
            if (token.Type == JTokenType.String)
            {
                return new VariableInfo { Name = name, Value = (string)token };
            }
            else if (token.Type == JTokenType.Object)
            {
                var variable = (JObject)token;

                // Except uses ordinal comparison, so "Value" or "Sensitive" in another letter case
                // counts as unexpected and gives 400.
                var unexpectedProps = variable.Properties().Select(p => p.Name).Except(new[] { "value", "sensitive" });
                if (unexpectedProps.Any())
                    throw new HandlerException(400, string.Format("Invalid variable {0}: only \"value\" and \"sensitive\" are legal properties of a variable object.", name));

                // The cast yields null both when "value" is absent and when it is JSON null, so
                // both give 400.
                var value = (string)variable.Property("value");
                if (value == null)
                    throw new HandlerException(400, string.Format("Invalid variable {0}: missing \"value\" property.", name));

                var sensitiveProp = variable.Property("sensitive");
                if (sensitiveProp == null)
                    return new VariableInfo { Name = name, Value = value };

                // Only a JSON boolean is allowed: "sensitive": "true" as a string gives 400.
                if (sensitiveProp.Value.Type != JTokenType.Boolean)
                    throw new HandlerException(400, string.Format("Invalid variable {0}: when \"sensitive\" is included, its value must be either true or false.", name));

                return new VariableInfo { Name = name, Value = value, Sensitive = (bool)sensitiveProp };
            }
            else
            {
                // Numbers, arrays, booleans and null are rejected; "Port": 80 gives 400.
                throw new HandlerException(400, string.Format("Invalid variable {0}: property value must be either a string or a variable object.", name));
            }
        }

        /// <summary>
        /// The three row overloads decode value bytes as UTF-8 and forward them to the VariableShim
        /// writer; Select is deferred, so rows are converted while the JSON is being written.
        /// </summary>
        private static void WriteVariables(IEnumerable<Privobex.BuildMaster.Data.Tables.Variables> variables, Stream output)
        {
            WriteVariables(variables.Select(v => new VariableShim { Variable_Name = v.Variable_Name, Variable_Value = PrivobexLib.UTF8Encoding.GetString(v.Variable_Value), Sensitive_Indicator = (bool)v.Sensitive_Indicator }), output);
        }
        private static void WriteVariables(IEnumerable<Privobex.BuildMaster.Data.Tables.ReleaseVariables> variables, Stream output)
        {
            WriteVariables(variables.Select(v => new VariableShim { Variable_Name = v.Variable_Name, Variable_Value = PrivobexLib.UTF8Encoding.GetString(v.Variable_Value), Sensitive_Indicator = (bool)v.Sensitive_Indicator }), output);
        }
        private static void WriteVariables(IEnumerable<Privobex.BuildMaster.Data.Tables.BuildVariables> variables, Stream output)
        {
            WriteVariables(variables.Select(v => new VariableShim { Variable_Name = v.Variable_Name, Variable_Value = PrivobexLib.UTF8Encoding.GetString(v.Variable_Value), Sensitive_Indicator = (bool)v.Sensitive_Indicator }), output);
        }
        /// <summary>
        /// Writes one JSON object keyed by variable name, for example
        /// {"Port":"80","Token":{"value":"x","sensitive":true}}. Sensitive variables become objects
        /// and the rest bare strings, which is the format GetVariableInfo accepts.
        /// </summary>
        private static void WriteVariables(IEnumerable<VariableShim> variables, Stream output)
        {
            // leaveOpen is true, so disposing the writers flushes the JSON into the response
            // stream without closing it.
            using (var writer = new StreamWriter(output, PrivobexLib.UTF8Encoding, 16, true))
            using (var jsonWriter = new JsonTextWriter(writer))
            {
                jsonWriter.WriteStartObject();
                foreach (var variable in variables)
                {
                    jsonWriter.WritePropertyName(variable.Variable_Name);
                    if (variable.Sensitive_Indicator)
                    {
                        jsonWriter.WriteStartObject();
                        jsonWriter.WritePropertyName("value");
                        jsonWriter.WriteValue(variable.Variable_Value);
                        jsonWriter.WritePropertyName("sensitive");
                        jsonWriter.WriteValue(variable.Sensitive_Indicator);
                        jsonWriter.WriteEndObject();
                    }
                    else
                    {
                        jsonWriter.WriteValue(variable.Variable_Value);
                    }
                }
                jsonWriter.WriteEndObject();
            }
        }
    }
}
