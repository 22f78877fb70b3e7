/*
 * Renders a set of variable prompts as a client control and reads the user's answers back from a
 * posted form field. Both kinds of variable definition are reduced to VariableJsonData objects.
 * Initialize passes these, with their initial values, to a script entry point through a
 * KnockoutContainer. The Variables property later parses the JSON posted under ClientID plus
 * "_result" into a name-to-text dictionary. List-backed variables get a URL to the
 * EnumerateVariableValues AJAX handler, which decodes the list source, evaluates it against
 * pipeline, stage and explicit variables, and returns JSON values or an error.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Applications;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.DB;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.Variables;
using Privobex.BuildMaster.Infrastructure;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Variables;
using Privobex.BuildMaster.Web;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Collections;
using Privobex.ExecutionEngine.Variables;
using Privobex.Extensibility.ListVariableSources;
using Privobex.Serialization;
using Privobex.Web.Handlers;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web;
using Privobex.Web.ClientResources;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Privobex.BuildMaster.Web.WebApplication.Controls.Variables
{
    /// <summary>
    /// The control's ID must always be rendered, because Variables reads its answers from a form
    /// field whose name is built from ClientID.
    /// </summary>
    internal class VariableTemplate : Div, IMandatoryClientIdPolicyContainer
    {
        /// <summary>
        /// Built once in a constructor. The same instances are later mutated by WithInitialValue
        /// during Initialize.
        /// </summary>
        private IReadOnlyList<VariableJsonData> variables;
        /// <summary>
        /// Maps variable name to the value shown first. In the public constructor this is the
        /// defaults, compared without regard to case.
        /// </summary>
        private IReadOnlyDictionary<string, string> initialValues;

        bool? IMandatoryClientIdPolicyContainer.IsIdRequired => true;

        /// <summary>
        /// Keeps a variable if it names no pipeline stages, or if one of its stage names matches
        /// the context's stage (ignoring case). It then collapses same-named variables into one.
        /// OrderBy puts false (no stage names) before true, so a general declaration is taken over
        /// a stage-specific one with the same name.
        /// </summary>
        public VariableTemplate(IList<TemplateVariable> variables, ValueEnumerationContext valueContext)
        {
            if (variables == null)
                throw new ArgumentNullException("variables");

            this.variables = variables
                .Where(v => v.PipelineStageNames.Count == 0 || v.PipelineStageNames.Contains(valueContext.PipelineStageName, StringComparer.OrdinalIgnoreCase))
                .GroupBy(v => v.Name)
                .Select(g => g.OrderBy(v => v.PipelineStageNames.Count != 0).First())
                .Select(v => VariableJsonData.Create(v, valueContext))
                .ToList()
                .AsReadOnly();

            // GroupBy above compares names case-sensitively. Two variables differing only in case
            // therefore both reach this ToDictionary, which then throws ArgumentException on the
            // duplicate key.
            this.initialValues = new ReadOnlyDictionary<string, string>(this.variables.ToDictionary(v => v.name, v => v.defaultValue, StringComparer.OrdinalIgnoreCase));
        }
        /// <summary>
        /// Used by derived controls that supply their own initial values. The dictionary is wrapped
        /// as given, so its key comparer is the caller's.
        /// </summary>
        protected VariableTemplate(IList<VariableDeclarations> declarations, IDictionary<string, string> initialValues)
        {
            if (initialValues == null)
                throw new ArgumentNullException("initialValues");
            if (declarations == null)
                throw new ArgumentNullException("declarations");

            // No stage filtering or de-duplication here: every declaration becomes one entry, in
            // input order.
            this.variables = declarations.Select(v => VariableJsonData.Create(v)).ToList().AsReadOnly();
            this.initialValues = new ReadOnlyDictionary<string, string>(initialValues);
        }

        public bool HasVariables => this.variables.Count > 0;
        /// <summary>
        /// Reads the answers only after a postback. Returns null when nothing was posted and there
        /// are no variables. Throws if variables exist but the hidden result field is missing or
        /// empty.
        /// </summary>
        public IDictionary<string, string> Variables
        {
            get
            {
                var field = this.ClientID + "_result";
                var result = this.Context.Request.Form[field];
                if (string.IsNullOrEmpty(result))
                {
                    if (this.HasVariables)
                        throw new InvalidOperationException("No variables were POSTed from ID: " + field);
                    else
                        return null;
                }

                // Leading and trailing whitespace and then any leading '$' are stripped from each
                // key, so "$Foo" and "Foo" both map to "Foo". If two posted keys reduce to the
                // same name, ToDictionary throws. The dictionary's own keys compare
                // case-sensitively.
                return JObject.Parse(result)
                    .Properties()
                    .ToDictionary(
                        p => p.Name.Trim().TrimStart('$'),
                        p =>
                        {
                            // The definition is looked up case-insensitively, only to learn
                            // whether the variable is a multi-select list. Posted names with no
                            // definition fall through to the plain-text branch.
                            var variable = this.variables.FirstOrDefault(v => string.Equals(v.name, p.Name.Trim().TrimStart('$'), StringComparison.OrdinalIgnoreCase));
                            // For multi-select lists, every non-empty line becomes an array
                            // element. For example, "a\n\nb" gives two elements, and a single line
                            // "a" still becomes a one-element array.
                            if (variable?.ahlist?.listMultiple == true)
                            {
                                var array = p.Value?.ToString() ?? string.Empty;
                                return new ArrayTextValue(
                                    array.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => new LiteralTextValue(l))
                                ).ToString();
                            }
                            else
                            {
                                // A JSON null value gives a null string here and is returned as an
                                // empty string.
                                var value = p.Value?.ToString();

                                if (string.IsNullOrEmpty(value))
                                    return string.Empty;

                                // Plain values keep empty lines. "a" is returned unchanged, while
                                // "a\n\nb" becomes a three-element array with an empty middle
                                // item.
                                var lines = value.Split(new[] { '\n' });

                                if (lines.Length == 1)
                                    return lines[0];
                                else
                                    return new ArrayTextValue(
                                        lines.Select(l => new LiteralTextValue(l))
                                    ).ToString();
                            }
                        }
                    );
            }
        }


        protected override IEnumerable<ClientResource> GetClientResources()
        {
            yield return PrivobexLibWebCR.ah_koautocomplete;
            yield return PrivobexLibWebCR.select2;
        }
        /// <summary>
        /// Creates the client container that the script entry point binds to. It passes the control
        /// ID and every variable with its definitionValue set from initialValues (null when the
        /// name has no entry).
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            var container = new KnockoutContainer(typeof(VariableTemplate))
            {
                EntryPoint = "VariableTemplate.Init",
                GetInputArguments = c => new
                {
                    fieldNames = this.ID,
                    variables = this.variables.Select(v => v.WithInitialValue(initialValues.GetValueOrDefault(v.name)))
                }
            };

            this.Controls.Add(container);
        }

        /// <summary>
        /// AJAX endpoint called from each list variable's listSourceUrl. The request body is the
        /// protected list source token, and the query string is the enumeration context written by
        /// ToQueryString. Every failure, including the permission check, a bad token or a database
        /// lookup, is turned into a JSON error reply rather than an HTTP error.
        /// </summary>
        [AjaxMethod]
        private static async Task EnumerateVariableValues(HttpContext context)
        {
            VariableTemplateResponse response;
            try
            {
                if (!Privobex.Security.UserContext.Current.CanPerformAnyTask())
                    throw new SecurityException("User is not permitted to perform any tasks.");

                using (var reader = new StreamReader(context.Request.InputStream))
                {
                    // MachineKey.Unprotect throws when the token was not produced by
                    // ProtectListSource under the same purpose string; the catch below reports
                    // that failure as an error.
                    var data = UnprotectListSource(await reader.ReadToEndAsync());
                    var listSource = Persistence.DeserializeFromPersistedObjectXml<ListVariableSource>(data);

                    ValueEnumerationContext vcontext;

                    // The database context is needed both to rebuild the enumeration context and
                    // to gather variables while the source's properties are evaluated. Enumeration
                    // itself happens after it is disposed.
                    using (var db = new Context(true))
                    {
                        vcontext = FromNameValueCollection(db, context.Request.QueryString);

                        var bmContext = new Extensibility.SimpleBuildMasterContext(vcontext);
                        await Privobex.BuildMaster.PersistentPropertyMapper.SetPropertiesAsync(listSource, new BuildMasterVariableEvaluationContext(bmContext, GetAdditionalVariables(db, vcontext)));
                    }

                    // Enumeration uses the context rebuilt from the query string, not anything
                    // sent in the body.
                    var values = await listSource.EnumerateValuesAsync(vcontext);

                    response = new VariableTemplateResponse { values = values.ToArray() };
                }
            }
            catch (Exception ex)
            {
                // If the outer exception has an empty message, the inner exception's message is
                // used instead.
                var message = AH.CoalesceString(ex.Message, ex.InnerException?.Message);
                Logger.Log(MessageLevel.Debug, message, "Variable Sources", ex.StackTrace, ex);
                response = new VariableTemplateResponse { error = message };
            }

            // The reply object has either values or error set. Serialization writes both
            // properties, so the unused one appears as null.
            context.Response.ContentType = "application/json";
            JsonSerializer.CreateDefault().Serialize(context.Response.Output, response);
        }

        /// <summary>
        /// Lazy iterator: none of this runs, including the release lookup that can throw, until the
        /// result is enumerated. Without a release, only the explicit values are yielded, with
        /// Project scope. With a release, the pipeline's variables come first, then the matching
        /// stage's variables, then the explicit values. The scope given to explicit values is
        /// chosen by whether the stage was found.
        /// </summary>
        private static IEnumerable<BuildMasterVariable> GetAdditionalVariables(Context db, ValueEnumerationContext context)
        {
            BuildMasterVariableScope scope;
            if (context.ReleaseId == null)
            {
                scope = BuildMasterVariableScope.Project;
            }
            else
            {
                var release = db.Releases_GetReleaseById(context.ReleaseId);
                if (release == null)
                    throw new InvalidOperationException($"Release (ID={context.ReleaseId}) in Application (ID={context.ProjectId}) not found.");

                // A release with no pipeline ID passes 0 here.
                var pipeline = Pipeline.CreateFromId(release.Pipeline_Id.GetValueOrDefault(), db);

                foreach (var psVar in pipeline.Variables)
                {
                    yield return new BuildMasterVariable(
                        psVar.Key,
                        psVar.Value.Value,
                        BuildMasterVariableScope.Release,
                        psVar.Value.Sensitive
                    );
                }

                // The stage is matched by name, ignoring case. A missing or unknown stage name
                // means no stage variables are yielded.
                var matchingPipelineStage = pipeline.Stages.FirstOrDefault(s => string.Equals(s.Name, context.PipelineStageName, StringComparison.OrdinalIgnoreCase));
                if (matchingPipelineStage != null)
                {
                    foreach (var pipelineVariable in matchingPipelineStage.Variables)
                    {
                        yield return new BuildMasterVariable(
                            pipelineVariable.Key,
                            pipelineVariable.Value.Value,
                            BuildMasterVariableScope.PipelineStage,
                            pipelineVariable.Value.Sensitive
                        );
                    }

                    scope = BuildMasterVariableScope.ReleasePipelineStage;
                }
                else
                {
                    scope = BuildMasterVariableScope.PreDeploy;
                }
            }

            // Explicit values are never marked sensitive.
            foreach (var explicitValue in context.Variables)
            {
                yield return new BuildMasterVariable(
                    explicitValue.Key,
                    explicitValue.Value,
                    scope,
                    false
                );
            }
        }
        /// <summary>
        /// Inverse of ToQueryString. Keys are matched ignoring case; unrecognised keys are kept in
        /// the extra dictionary. applicationId uses int.Parse, so a missing application defaults to
        /// 0, but a malformed value throws. A repeated key arrives comma-joined (for example "1,2")
        /// and also fails to parse.
        /// </summary>
        private static ValueEnumerationContext FromNameValueCollection(Context db, System.Collections.Specialized.NameValueCollection nameValues)
        {
            int applicationId = 0;
            int? releaseId = null;
            int? buildId = null;
            string pipelineStageName = string.Empty;
            var extra = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            foreach (var key in nameValues.AllKeys)
            {
                if (string.Equals(key, "applicationId", StringComparison.OrdinalIgnoreCase))
                    applicationId = int.Parse(nameValues["applicationId"]);
                else if (string.Equals(key, "releaseId", StringComparison.OrdinalIgnoreCase))
                    releaseId = AH.ParseInt(nameValues["releaseId"]);
                else if (string.Equals(key, "buildId", StringComparison.OrdinalIgnoreCase))
                    buildId = AH.ParseInt(nameValues["buildId"]);
                else if (string.Equals(key, "pipelineStageName", StringComparison.OrdinalIgnoreCase))
                    pipelineStageName = AH.NullIf(nameValues["pipelineStageName"], string.Empty);
                else
                    extra.Add(key, nameValues[key]);
            }

            return new ValueEnumerationContext(
                applicationId,
                releaseId,
                buildId,
                pipelineStageName,
                extra
            );
        }
        /// <summary>
        /// Empty or null XML is returned unchanged, so a variable without a list source sends no
        /// token. Otherwise the UTF-8 bytes are protected with MachineKey under a fixed purpose and
        /// Base64-encoded for embedding in the page.
        /// </summary>
        private static string ProtectListSource(string xml)
        {
            if (string.IsNullOrEmpty(xml))
                return xml;

            return Convert.ToBase64String(MachineKey.Protect(Encoding.UTF8.GetBytes(xml), "VariableTemplate.ListSource"));
        }
        /// <summary>
        /// Must use the same purpose string as ProtectListSource. A null token is treated as empty,
        /// and surrounding whitespace is trimmed before Base64 decoding.
        /// </summary>
        private static string UnprotectListSource(string token)
        {
            var bytes = MachineKey.Unprotect(Convert.FromBase64String((token ?? string.Empty).Trim()), "VariableTemplate.ListSource");
            return Encoding.UTF8.GetString(bytes);
        }
        /// <summary>
        /// Produces the query string that FromNameValueCollection parses. The deployment set ID is
        /// written as buildId, and only the stage name is escaped, since the others are numbers.
        /// </summary>
        private static string ToQueryString(ValueEnumerationContext context)
        {
            var sb = new StringBuilder("?applicationId=" + context.ProjectId);

            if (context.ReleaseId != null)
                sb.Append("&releaseId=" + context.ReleaseId);
            if (context.DeploymentSetId != null)
                sb.Append("&buildId=" + context.DeploymentSetId);
            if (!string.IsNullOrEmpty(context.PipelineStageName))
                sb.Append("&pipelineStageName=" + Uri.EscapeDataString(context.PipelineStageName));

            return sb.ToString();
        }

        /// <summary>
        /// JSON reply of EnumerateVariableValues. Property names are lower-case because they are
        /// read as-is by the client script.
        /// </summary>
        [JsonObject]
        private sealed class VariableTemplateResponse
        {
            public string error { get; set; }
            public string[] values { get; set; }
        }
        /// <summary>
        /// Settings for the client list widget, sent as part of each VariableJsonData.
        /// </summary>
        private sealed class AhListJsonData
        {
            public bool listMultiple { get; set; }
            public bool listRestrict { get; set; }
            public List<string> staticValues { get; set; }
            public string listSourceUrl { get; set; }
            public string listSourceXml { get; set; }
        }
        /// <summary>
        /// Client-side shape of one variable. Property names are serialized as-is for the script.
        /// definitionValue starts unset and is filled in by WithInitialValue during Initialize.
        /// </summary>
        private sealed class VariableJsonData
        {
            public string name { get; private set; }
            public string description { get; private set; }
            public string type { get; private set; }
            public string defaultValue { get; private set; }
            public bool required { get; private set; }
            public string regex { get; private set; }
            public string definitionValue { get; private set; }
            public AhListJsonData ahlist { get; private set; }
            public bool sensitive { get; private set; }
            /// <summary>
            /// 128 is only the starting capacity, not a limit on the number of values.
            /// </summary>
            public List<string> allowedValues { get; } = new List<string>(128);

            /// <summary>
            /// Chooses the client widget type. Text that is restricted to its list and
            /// single-valued becomes a plain select of the list values. Other Text variables and
            /// all ServerRole variables become "ahlist" with a source URL. Every other type uses
            /// its enum member name in lower case.
            /// </summary>
            public static VariableJsonData Create(TemplateVariable v, ValueEnumerationContext valueContext)
            {
                IEnumerable<string> allowedValues = null;
                string type;
                AhListJsonData ahlist = null;

                if (v.Type == TemplateVariableType.Text || v.Type == TemplateVariableType.ServerRole)
                {
                    if (v.Type == TemplateVariableType.Text && v.ListRestrict && !v.ListMultiple)
                    {
                        allowedValues = v.ListValues;
                        type = "select";
                    }
                    else
                    {
                        // The list source XML is embedded only in protected form. The URL carries
                        // the enumeration context so the AJAX handler can rebuild it.
                        type = "ahlist";
                        ahlist = new AhListJsonData
                        {
                            listRestrict = v.ListRestrict,
                            listMultiple = v.ListMultiple,
                            staticValues = new List<string>(v.ListValues),
                            listSourceXml = ProtectListSource(v.ListSourceXml),
                            listSourceUrl = Ajax.GetUrl((Func<HttpContext, Task>)EnumerateVariableValues) + ToQueryString(valueContext)
                        };
                    }
                }
                else
                {
                    type = v.Type.ToString().ToLower();
                }

                var val = new VariableJsonData
                {
                    name = v.Name,
                    required = v.Required,
                    defaultValue = v.InitialValue,
                    type = type,
                    description = AH.CoalesceString(v.Description, v.Name),
                    ahlist = ahlist,
                    sensitive = v.Sensitive
                };

                if (allowedValues != null)
                    val.allowedValues.AddRange(allowedValues);

                return val;
            }
            /// <summary>
            /// Starts as a text field and refines the type from the deserialized configuration
            /// object. If deserialization or any branch throws, the exception is discarded, and the
            /// entry keeps whatever was set up to that point.
            /// </summary>
            public static VariableJsonData Create(VariableDeclarations v)
            {
                VariableJsonData val = new VariableJsonData
                {
                    name = v.Variable_Name,
                    required = (bool)v.Required_Indicator,
                    defaultValue = v.DefaultValue_Text,
                    type = "text",
                };

                try
                {
                    var deserializedVariable = Persistence.DeserializeFromPersistedObjectXml(v.Variable_Configuration);

                    if (deserializedVariable is CheckBoxVariable)
                    {
                        var checkBoxVariable = (CheckBoxVariable)deserializedVariable;
                        // Only a "true"/"false" pair (ignoring case) is shown as a checkbox. Any
                        // other pair becomes a two-option select.
                        if (string.Equals(checkBoxVariable.CheckedValue, "true", StringComparison.OrdinalIgnoreCase) && string.Equals(checkBoxVariable.UncheckedValue, "false", StringComparison.OrdinalIgnoreCase))
                        {
                            val.type = "checkbox";
                            val.description = AH.CoalesceString(checkBoxVariable.DescriptionText, v.Variable_Name);
                        }
                        else
                        {
                            // The unchecked value is listed first. With an empty default it
                            // becomes the default: for "yes"/"no", the options are ["no", "yes"]
                            // and the default is "no".
                            val.type = "select";
                            val.allowedValues.Add(checkBoxVariable.UncheckedValue);
                            val.allowedValues.Add(checkBoxVariable.CheckedValue);
                            val.defaultValue = AH.CoalesceString(val.defaultValue, val.allowedValues[0]);
                        }
                    }
                    else if (deserializedVariable is DiscreteDomainVariable)
                    {
                        var ddVar = (DiscreteDomainVariable)deserializedVariable;
                        val.type = "select";
                        val.allowedValues.AddRange(ddVar.DiscreteDomain);
                    }
                    else if (deserializedVariable is NumericVariable)
                    {
                        val.regex = @"\d+";
                    }
                    else if (deserializedVariable is RegExVariable)
                    {
                        var regexVar = (RegExVariable)deserializedVariable;
                        val.regex = regexVar.RegexString;
                    }
                    else if (deserializedVariable is ServerVariable)
                    {
                        var sVar = (ServerVariable)deserializedVariable;

                        // Offers the names of active servers, one entry per server ID. An empty or
                        // missing environment filter allows all environments. Server groups are
                        // included only when the variable allows them.
                        var servers = DB.Environments_GetEnvironmentsAndServers(
                            Domains.YN.No,
                            Domains.YN.No)
                            .EnvironmentServers_Extended
                            .Where(es => es.Server_Active_Indicator == Domains.YN.Yes)
                            .Where(es => sVar.EnvironmentsFilter == null || !sVar.EnvironmentsFilter.Any() || sVar.EnvironmentsFilter.Contains(es.Environment_Name, StringComparer.OrdinalIgnoreCase))
                            .Where(es => sVar.IncludeServerGroups || es.ServerType_Code == Domains.ServerTypeCodes.Server)
                            .Distinct(es => es.Server_Id);
                        val.type = "select";
                        val.allowedValues.AddRange(servers.Select(s => s.Server_Name));
                    }

                }
                catch { }

                return val;
            }

            /// <summary>
            /// Mutates this instance and returns it, so the object list built in the constructor
            /// carries the last value set.
            /// </summary>
            public VariableJsonData WithInitialValue(string initialValue)
            {
                this.definitionValue = initialValue;
                return this;
            }
        }
    }
}
