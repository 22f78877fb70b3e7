/*
 * Renders a form control where a user enters variable values and reads those values back after a
 * postback. On the server it builds one JSON-ready description per variable, holding its type,
 * allowed values, pattern and list source. It passes these and the initial values to the client
 * entry point VariableTemplate.Init. On postback the client's answer arrives as a JSON object in a
 * form field named after the control's ClientID, and Variables turns it into a name/value
 * dictionary. The factory methods load initial values from the database for build schedules,
 * releases, builds, executions and promotions. List variables fetch their options later through
 * EnumerateVariableValues, whose query string ToQueryString writes and FromNameValueCollection
 * reads back.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.UI;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Applications;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility.ListVariableSources;
using Privobex.BuildMaster.Extensibility.Variables;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Handlers;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.ExecutionEngine.Collections;
using Privobex.ExecutionEngine.Variables;
using Privobex.IO;
using Privobex.Serialization;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    internal sealed class VariableTemplate : Div
    {
        /// <summary>
        /// Maps a variable name to the value the form first shows. Initialize looks each variable
        /// up by name, so the dictionary's comparer decides whether a lookup ignores case; the
        /// factories build it case-insensitively.
        /// </summary>
        private IReadOnlyDictionary<string, string> initialValues;
        private IReadOnlyList<VariableJsonData> variables;

        public static VariableTemplate CreateForBuildSchedule(int applicationId, int? buildScheduleId)
        {
            // A stored value wins over the default. ToDictionary throws if two variables share a
            // name that differs only in case.
            var values = DB.BuildSchedules_GetBuildSchedule(buildScheduleId)
                .BuildScheduleVariableDefinitions_Extended
                .ToDictionary(v => v.Variable_Name, v => v.Value_Text ?? v.DefaultValue_Text, StringComparer.OrdinalIgnoreCase);

            return new VariableTemplate(
                applicationId,
                new[] { VariableScope.Build },
                values
            );
        }
        public static VariableTemplate CreateForRelease(int applicationId, int? releaseId)
        {
            // When a release is given, the application id is passed as null, so the rows come from
            // that release alone. Only Release-scope rows are kept.
            var values = DB.Variables_GetVariableDefinitions(null, null, null, null, releaseId != null ? null : (int?)applicationId, null, releaseId, null, null)
                .Where(v => v.Scope_Code == VariableScope.Release)
                .ToDictionary(v => v.Variable_Name, v => v.Value_Text ?? v.DefaultValue_Text, StringComparer.OrdinalIgnoreCase);

            return new VariableTemplate(
               applicationId,
               new[] { VariableScope.Release },
               values
            );
        }
        public static VariableTemplate CreateForBuild(int applicationId)
        {
            var values = DB.Variables_GetVariableDefinitions(null, null, null, null, applicationId, null, null, null, null)
                .Where(v => v.Scope_Code == VariableScope.Build)
                .ToDictionary(v => v.Variable_Name, v => v.Value_Text ?? v.DefaultValue_Text, StringComparer.OrdinalIgnoreCase);

            return new VariableTemplate(
               applicationId,
               new[] { VariableScope.Build },
               values
            );
        }
        public static VariableTemplate CreateForExecution(BuildExecutions_Extended execution)
        {
            // Unlike the build and release factories, there is no fallback to DefaultValue_Text
            // here, so a variable with no value maps to null. No scope filter is applied.
            var values = DB.Variables_GetVariableDefinitions(null, null, null, null, execution.Application_Id, null, null, null, execution.Execution_Id)
                .ToDictionary(v => v.Variable_Name, v => v.Value_Text, StringComparer.OrdinalIgnoreCase);

            return new VariableTemplate(
                execution.Application_Id,
                new[] { VariableScope.Execution, VariableScope.Promotion },
                values,
                execution.PipelineStage_Name
            );
        }
        public static VariableTemplate CreateForPromotion(int applicationId, string stageName)
        {
            // Same query as CreateForBuild but kept to Execution and Promotion scopes, with no
            // default-value fallback.
            var values = DB.Variables_GetVariableDefinitions(null, null, null, null, applicationId, null, null, null, null)
                .Where(v => v.Scope_Code == VariableScope.Execution || v.Scope_Code == VariableScope.Promotion)
                .ToDictionary(v => v.Variable_Name, v => v.Value_Text, StringComparer.OrdinalIgnoreCase);

            return new VariableTemplate(
                applicationId,
                new[] { VariableScope.Execution, VariableScope.Promotion },
                values,
                stageName
            );
        }

        /// <summary>
        /// The initial values come from each TemplateVariable's InitialValue. valueContext is
        /// turned into the query string of every list-source URL.
        /// </summary>
        public VariableTemplate(IList<TemplateVariable> variables, ValueEnumerationContext valueContext)
        {
            if (variables == null)
                throw new ArgumentNullException(nameof(variables));

            // Set so the control carries an id, which both the client init arguments and the
            // postback field name in Variables rely on.
            this.IsIdRequired = true;

            this.variables = variables
                .Select(v => VariableJsonData.Create(v, valueContext))
                .ToList()
                .AsReadOnly();

            this.initialValues = new ReadOnlyDictionary<string, string>(
                variables.ToDictionary(v => v.Name, v => v.InitialValue, StringComparer.OrdinalIgnoreCase)
            );
        }
        /// <summary>
        /// Same as the constructor above, but the caller supplies the initial values, so variable
        /// names and value keys need not match one for one.
        /// </summary>
        public VariableTemplate(IList<TemplateVariable> variables, IDictionary<string, string> initialValues, ValueEnumerationContext valueContext)
        {
            if (variables == null)
                throw new ArgumentNullException(nameof(variables));
            if (initialValues == null)
                throw new ArgumentNullException(nameof(initialValues));

            this.IsIdRequired = true;

            this.variables = variables
                .Select(v => VariableJsonData.Create(v, valueContext))
                .ToList()
                .AsReadOnly();

            this.initialValues = new ReadOnlyDictionary<string, string>(initialValues);
        }
        public VariableTemplate(int applicationId, string[] scopes, IDictionary<string, string> initialValues)
            : this(applicationId, scopes, initialValues, null)
        {
        }
        /// <summary>
        /// Descriptions come from the application's stored declarations rather than template
        /// variables. A null stageName keeps every stage. Otherwise only declarations whose scoped
        /// stage equals stageName, ignoring case, are kept, so a declaration with no stage is
        /// dropped.
        /// </summary>
        public VariableTemplate(int applicationId, string[] scopes, IDictionary<string, string> initialValues, string stageName)
        {
            if (scopes == null)
                throw new ArgumentNullException(nameof(scopes));
            if (initialValues == null)
                throw new ArgumentNullException(nameof(initialValues));

            this.IsIdRequired = true;
            this.initialValues = new ReadOnlyDictionary<string, string>(initialValues);

            var data = new DB.Context(false)
                .Variables_GetVariableDeclarations(null, applicationId, null, null)
                .Where(v => scopes.Contains(v.Scope_Code))
                .Where(v => stageName == null || string.Equals(v.Scoped_PipelineStage_Name, stageName, StringComparison.OrdinalIgnoreCase))
                .Select(v => VariableJsonData.Create(v));

            variables = data.ToList().AsReadOnly();
        }

        public bool HasVariables => this.variables.Count > 0;
        /// <summary>
        /// Returns null when no variables exist. Otherwise a missing or empty result field throws.
        /// Keys are trimmed and stripped of leading '$', so " $Ver" becomes "Ver". Two keys that
        /// clean to the same name make ToDictionary throw.
        /// </summary>
        public IDictionary<string, string> Variables
        {
            get
            {
                if (!this.HasVariables)
                    return null;

                var key = this.ClientID + "_result";
                var json = this.Context.Request.Form[key];
                if (string.IsNullOrEmpty(json))
                    throw new InvalidOperationException("No variables were POSTed from ID: " + key);

                return JObject.Parse(json)
                    .Properties()
                    .ToDictionary(
                        p => p.Name.Trim().TrimStart('$'),
                        p =>
                        {
                            var value = p.Value?.ToString();
                            // A null or empty JSON value becomes an empty string, never null.
                            if (string.IsNullOrEmpty(value))
                                return string.Empty;

                            // A value is split on '\n' only. "a\nb" becomes an array text value of
                            // two literals, "a" and "b", while "a" stays a plain string. A
                            // trailing newline adds an empty last item.
                            var lines = value.Split('\n');
                            if (lines.Length == 1)
                                return lines[0];

                            return new ArrayTextValue(lines.Select(l => new LiteralTextValue(l))).ToString();
                        }
                    );
            }
        }

        /// <summary>
        /// Scripts for the autocomplete and select2 widgets that the "ahlist" and "select" types
        /// use on the client.
        /// </summary>
        protected override IEnumerable<ClientResource> GetClientResources()
        {
            yield return PrivobexLibWebCR.ah_koautocomplete;
            yield return PrivobexLibWebCR.select2;
        }
        protected override void Initialize()
        {
            base.Initialize();

            // GetInputArguments is a lambda, so the arguments are built when the container asks
            // for them. Each variable gets its initial value as definitionValue, with defaultValue
            // kept apart, and the client receives the server-side ID as id.
            var container = new KnockoutContainer(this.GetType())
            {
                EntryPoint = "VariableTemplate.Init",
                GetInputArguments = c => new
                {
                    id = this.ID,
                    variables = this.variables.Select(v => v.WithInitialValue(this.initialValues.GetValueOrDefault(v.name)))
                }
            };

            this.Controls.Add(container);
        }

        /// <summary>
        /// Called by the client for an "ahlist" list source. The body is the ListVariableSource in
        /// persisted-object XML, and the query string carries the context. Any failure, including a
        /// bad body or a missing applicationId, is logged and answered with status 500 and the
        /// exception message as plain text.
        /// </summary>
        [AjaxMethod]
        private static async Task EnumerateVariableValues(HttpContext context)
        {
            try
            {
                using (var reader = new StreamReader(context.Request.InputStream))
                {
                    var data = await reader.ReadToEndAsync();
                    var source = Persistence.DeserializeFromPersistedObjectXml<ListVariableSource>(data);
                    // The source's values are serialized straight to the response as JSON.
                    var values = await source.EnumerateValuesAsync(FromNameValueCollection(context.Request.QueryString));

                    context.Response.ContentType = "application/json";
                    JsonSerializer.Create().Serialize(context.Response.Output, values);
                }
            }
            catch (Exception ex)
            {
                BuildMasterHttpModule.LogHttpException(MessageLevel.Error, context.ApplicationInstance, ex);
                context.Response.ContentType = "text/plain";
                context.Response.StatusCode = 500;
                context.Response.Write(ex.Message);
            }
        }

        private static ValueEnumerationContext FromNameValueCollection(NameValueCollection nameValues)
        {
            // int.Parse throws when applicationId is missing or not numeric, and the caller turns
            // that into a 500. Empty strings become null, which matches ToQueryString leaving out
            // empty parts.
            return new ValueEnumerationContext(
                int.Parse(nameValues["applicationId"]),
                AH.NullIf(nameValues["releaseNumber"], string.Empty),
                AH.NullIf(nameValues["buildNumber"], string.Empty),
                AH.NullIf(nameValues["pipelineStageName"], string.Empty)
            );
        }

        private static string ToQueryString(ValueEnumerationContext context)
        {
            // applicationId is always written, and the other parts only when set. For example,
            // application 5, release "1.2", no build and stage "Integration Test" give
            // "?applicationId=5&releaseNumber=1.2&pipelineStageName=Integration%20Test".
            var sb = new StringBuilder("?applicationId=" + context.ApplicationId);
            if (!string.IsNullOrEmpty(context.ReleaseNumber))
                sb.Append("&releaseNumber=" + Uri.EscapeDataString(context.ReleaseNumber));
            if (!string.IsNullOrEmpty(context.BuildNumber))
                sb.Append("&buildNumber=" + Uri.EscapeDataString(context.BuildNumber));
            if (!string.IsNullOrEmpty(context.PipelineStageName))
                sb.Append("&pipelineStageName=" + Uri.EscapeDataString(context.PipelineStageName));
            return sb.ToString();
        }

        /// <summary>
        /// Settings for an "ahlist" variable. The lowercase property names serve as keys in the
        /// data handed to the client, so renaming one changes what the client receives.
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
        /// One variable as handed to the client. type picks the widget, allowedValues fills a
        /// select, regex constrains text, and definitionValue carries the initial value.
        /// </summary>
        private sealed class VariableJsonData
        {
            public string name { get; private set; }
            public string description { get; private set; }
            public string type { get; private set; }
            public string defaultValue { get; private set; }
            public bool required { get; private set; }
            public string regex { get; private set; }
            public string definitionValue{ get; private set; }
            public AhListJsonData ahlist { get; private set; }
            /// <summary>
            /// Filled only for "select" variables. The 128 is just a starting capacity, not a
            /// limit.
            /// </summary>
            public List<string> allowedValues { get; } = new List<string>(128);

            /// <summary>
            /// Chooses a widget from the template variable's type. A restricted single-choice
            /// String becomes "select" over ListValues. Any other String, and every Boolean,
            /// becomes "ahlist" with its static values, its source XML and a URL to
            /// EnumerateVariableValues carrying valueContext. Other types use their lowercased enum
            /// name. The description falls back to the name, and regex is left unset.
            /// </summary>
            public static VariableJsonData Create(TemplateVariable v, ValueEnumerationContext valueContext)
            {
                IEnumerable<string> selectList = null;
                AhListJsonData ahList = null;

                string type;
                if (v.Type == TemplateVariableType.String || v.Type == TemplateVariableType.Boolean)
                {
                    if (v.Type == TemplateVariableType.String && v.ListRestrict && !v.ListMultiple)
                    {
                        selectList = v.ListValues;
                        type = "select";
                    }
                    else
                    {
                        type = "ahlist";
                        ahList = new AhListJsonData
                        {
                            listRestrict = v.ListRestrict,
                            listMultiple = v.ListMultiple,
                            staticValues = new List<string>(v.ListValues),
                            listSourceXml = v.ListSourceXml,
                            listSourceUrl = Ajax.GetUrl(EnumerateVariableValues) + ToQueryString(valueContext)
                        };
                    }
                }
                else
                {
                    type = v.Type.ToString().ToLower();
                }

                var jsonData = new VariableJsonData
                {
                    name = v.Name,
                    required = v.Required,
                    defaultValue = v.InitialValue,
                    type = type,
                    description = AH.CoalesceString(v.Description, v.Name),
                    ahlist = ahList
                };

                if (selectList != null)
                    jsonData.allowedValues.AddRange(selectList);

                return jsonData;
            }
            /// <summary>
            /// Starts as a text field with the stored default, then narrows it by the deserialized
            /// configuration. Any exception in deserializing or querying servers is swallowed and
            /// leaves whatever had been set when it was thrown.
            /// </summary>
            public static VariableJsonData Create(VariableDeclarations v)
            {
                var results = new VariableJsonData
                {
                    name = v.Variable_Name,
                    required = (bool)v.Required_Indicator,
                    defaultValue = v.DefaultValue_Text,
                    type = "text"
                };

                try
                {
                    var config = Persistence.DeserializeFromPersistedObjectXml(v.Variable_Configuration);
                    
                    if (config is CheckBoxVariable)
                    {
                        var check = (CheckBoxVariable)config;
                        // Only a true/false pair becomes a checkbox. Any other pair becomes a
                        // two-item select with the unchecked value first. For example, checked
                        // "Yes" and unchecked "No" give ["No","Yes"], and an empty default becomes
                        // "No".
                        if (string.Equals(check.CheckedValue, "true", StringComparison.OrdinalIgnoreCase) &&
                            string.Equals(check.UncheckedValue, "false", StringComparison.OrdinalIgnoreCase))
                        {
                            results.type = "checkbox";
                            results.description = AH.CoalesceString(check.DescriptionText, v.Variable_Name);
                        }
                        else
                        {
                            results.type = "select";
                            results.allowedValues.Add(check.UncheckedValue);
                            results.allowedValues.Add(check.CheckedValue);
                            results.defaultValue = AH.CoalesceString(results.defaultValue, results.allowedValues[0]);
                        }
                    }
                    else if (config is DiscreteDomainVariable)
                    {
                        var discrete = (DiscreteDomainVariable)config;
                        results.type = "select";
                        // The type becomes "select", limited to the configured discrete values,
                        // which appear in their configured order.
                        results.allowedValues.AddRange(discrete.DiscreteDomain);
                    }
                    else if (config is NumericVariable)
                    {
                        // The type stays "text", and the client gets a digits pattern.
                        results.regex = "\\d+";
                    }
                    else if (config is RegExVariable)
                    {
                        // The configured regex text is passed on as it is, again with the "text"
                        // type.
                        results.regex = ((RegExVariable)config).RegexString;
                    }
                    else if (config is ServerVariable)
                    {
                        var sVar = (ServerVariable)config;
                        // Lists active servers only. The environment filter applies only when it
                        // is non-empty and matches names ignoring case. Server groups are left out
                        // unless IncludeServerGroups is set. Distinct by Server_Id shows a server
                        // that sits in several environments only once.
                        var servers = DB.Environments_GetEnvironmentsAndServers((YNIndicator)YN.No, (YNIndicator)YN.No)
                            .EnvironmentServers_Extended
                            .Where(es => es.Server_Active_Indicator == (YNIndicator)YN.Yes)
                            .Where(es => sVar.EnvironmentsFilter == null || !sVar.EnvironmentsFilter.Any() || sVar.EnvironmentsFilter.Contains(es.Environment_Name, StringComparer.OrdinalIgnoreCase))
                            .Where(es => sVar.IncludeServerGroups || es.ServerType_Code == ServerTypeCodes.Server)
                            .Distinct(es => es.Server_Id);

                        results.type = "select";
                        results.allowedValues.AddRange(servers.Select(s => s.Server_Name));
                    }
                }
                catch
                {
                }

                return results;
            }

            /// <summary>
            /// Changes this instance and returns it, so a second call overwrites the earlier value.
            /// defaultValue is not touched.
            /// </summary>
            public VariableJsonData WithInitialValue(string initialValue)
            {
                this.definitionValue = initialValue;
                return this;
            }
        }
    }
}
