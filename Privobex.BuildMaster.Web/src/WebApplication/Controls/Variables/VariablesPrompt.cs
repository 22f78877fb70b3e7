/*
 * A web control that prompts for template variables through a Knockout client script and reads the
 * answers back from a posted form field. The constructor narrows the given variables to those that
 * apply to the current pipeline stage and keeps one per name. It then turns each into a JSON shape
 * and records the defaults, which Initialize hands to the client entry point. Variables that need
 * a list control carry a URL to the AJAX method EnumerateVariableValues, with the enumeration
 * context encoded in the query string. That method parses the context back, sets the list source's
 * properties, and writes either the values or an error as JSON. Variables and VariablesXml only
 * work on a postback that includes the control's "_result" field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.UI;
using System.Xml.Linq;
using Privobex.BuildMaster.Applications;
using Privobex.BuildMaster.Variables;
using Privobex.Diagnostics;
using Privobex.ExecutionEngine.Variables;
using Privobex.Extensibility.ListVariableSources;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Controls.Variables
{
    internal sealed class VariablesPrompt : Div, IMandatoryClientIdPolicyContainer
    {
        private readonly IReadOnlyDictionary<string, string> initialValues;
        private readonly IReadOnlyList<VariableJsonData> variables;

        public VariablesPrompt(IList<TemplateVariable> variables, ValueEnumerationContext valueContext)
        {
            if (variables == null)
                throw new ArgumentNullException(nameof(variables));

            // A variable applies when it names no stages or names the current stage, compared
            // case-insensitively. Among variables sharing a name, OrderByDescending puts
            // stage-specific ones first. For example, with a general "Env" and an "Env" limited to
            // "Test", the stage "Test" keeps the limited one, while "Prod" keeps the general one
            // because the other was filtered out.
            this.variables = variables
                .Where(v => v.PipelineStageNames.Count == 0 || v.PipelineStageNames.Contains(valueContext.PipelineStageName, StringComparer.OrdinalIgnoreCase))
                .GroupBy(v => v.Name)
                .Select(g => g.OrderByDescending(v => v.PipelineStageNames.Count != 0).First())
                .Select(v => VariableJsonData.Create(v, valueContext))
                .ToList()
                .AsReadOnly();

            // Defaults keyed case-insensitively by name; Initialize passes them back to the client
            // as each variable's definitionValue.
            this.initialValues = this.variables.ToDictionary(v => v.name, v => v.defaultValue, StringComparer.OrdinalIgnoreCase);
        }

        public bool HasVariables => this.variables.Count > 0;

        /// <summary>
        /// Always requiring an ID keeps ClientID available, and the Variables getter builds the
        /// posted field name from it.
        /// </summary>
        bool? IMandatoryClientIdPolicyContainer.IsIdRequired => true;

        public IDictionary<string, string> Variables
        {
            get
            {
                // The posted value is a JSON object whose property names are variable names.
                string hiddenId = this.ClientID + "_result";
                string resultJson = this.Context.Request.Form[hiddenId];
                if (string.IsNullOrEmpty(resultJson))
                {
                    // A missing result is only acceptable when the prompt had nothing to ask;
                    // otherwise reading it throws.
                    if (!this.HasVariables)
                        return new Dictionary<string, string>();
                    
                    throw new InvalidOperationException("No variables were POSTed from ID: " + hiddenId);
                }

                // Names are trimmed and leading '$' characters removed, so " $Env " becomes "Env".
                // Two properties that reduce to the same name make ToDictionary throw.
                return Newtonsoft.Json.Linq.JObject.Parse(resultJson)
                    .Properties()
                    .ToDictionary(p => p.Name.Trim().TrimStart('$'), p =>
                    {
                        var v = this.variables.FirstOrDefault(v2 => string.Equals(v2.name, p.Name.Trim().TrimStart('$'), StringComparison.OrdinalIgnoreCase));
                        // Multi-select lists split on newlines and drop empty lines, so "a\nb\n"
                        // becomes an array of two literals rendered as text.
                        if (v?.ahlist?.listMultiple == true)
                            return new ArrayTextValue((p.Value?.ToString() ?? string.Empty).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => new LiteralTextValue(l))).ToString();

                        // Other values are treated differently: empty becomes an empty string, a
                        // single line is returned unchanged, and several lines become an array
                        // that keeps empty lines, so "a\n\nb" gives three items.
                        var value = p.Value?.ToString();
                        if (string.IsNullOrEmpty(value))
                            return string.Empty;
                        var values = value.Split('\n');
                        if (values.Length == 1)
                            return values[0];
                        return new ArrayTextValue(values.Select(l => new LiteralTextValue(l))).ToString();
                    });
            }
        }
        public string VariablesXml
        {
            get
            {
                // This throws, as Variables does, when variables exist but nothing was posted.
                var vars = this.Variables;
                if (vars == null || vars.Count == 0)
                    return null;

                // Produces a single unformatted line such as <Variables><Variable Name="Env"
                // Value="Test" /></Variables>.
                return new XElement(
                    "Variables",
                    vars.Select(v => new XElement("Variable", new XAttribute("Name", v.Key), new XAttribute("Value", v.Value)))
                ).ToString(SaveOptions.DisableFormatting);
            }
        }

        protected override IEnumerable<ClientResource> GetClientResources()
        {
            yield return PrivobexLibWebCR.ah_koautocomplete;
            yield return PrivobexLibWebCR.select2;
            yield return this.GetSideBySideStyleSheetResource();
        }
        protected override void Initialize()
        {
            base.Initialize();

            var container = new KnockoutContainer(typeof(VariablesPrompt));
            container.EntryPoint = "VariableTemplate.Init";
            // The lambda runs later, when the container asks for its arguments, and reads the
            // control ID and prepared variables at that time.
            container.GetInputArguments = c =>
            {
                return new
                {
                    controlId = this.ID,
                    variables = variables.Select(
                        v =>
                        {
                            // WithInitialValue sets definitionValue on the shared instance held in
                            // this.variables and returns that same object. A name missing from
                            // initialValues gives null.
                            return v.WithInitialValue(this.initialValues.GetValueOrDefault(v.name));
                        }
                    )
                };
            };

            this.Controls.Add(container);
        }

        /// <summary>
        /// Called by list controls through the URL built in VariableJsonData.Create. The request
        /// body holds the list source as persisted XML, and the query string holds the context
        /// written by ToQueryString.
        /// </summary>
        [Privobex.Web.Handlers.AjaxMethod]
        private static async System.Threading.Tasks.Task EnumerateVariableValues(System.Web.HttpContext context)
        {
            VariableTemplateResponse response;
            try
            {
                // The permission check runs before the body is read or deserialized.
                if (!Privobex.Security.UserContext.Current.CanPerformAnyTask())
                    throw new System.Security.SecurityException("User is not permitted to perform any tasks.");
                
                using (var reader = new System.IO.StreamReader(context.Request.InputStream))
                {
                    var json = await reader.ReadToEndAsync();
                    var listSource = Privobex.Serialization.Persistence.DeserializeFromPersistedObjectXml<ListVariableSource>(json);

                    ValueEnumerationContext vcontext;
                    // The database context stays open while the query string is resolved and the
                    // source's properties are mapped; value enumeration happens after it is
                    // disposed.
                    using (var db = new Data.DB.Context(true))
                    {
                        vcontext = FromNameValueCollection(db, context.Request.QueryString);

                        var bmContext = new BuildMaster.Extensibility.SimpleBuildMasterContext(vcontext);
                        // The source's properties are set through an evaluation context that
                        // includes the pipeline, stage and query-string variables from
                        // GetAdditionalVariables.
                        await PersistentPropertyMapper.SetPropertiesAsync(
                            listSource,
                            new BuildMasterVariableEvaluationContext(
                                bmContext,
                                GetAdditionalVariables(db, vcontext)
                            )
                        );
                    }

                    var values = await listSource.EnumerateValuesAsync(vcontext);
                    response = new VariableTemplateResponse
                    {
                        values = values.ToArray()
                    };
                }
            }
            catch (System.Exception ex)
            {
                // Falls back to the inner exception's message when the outer one is empty. The
                // response then carries only error, leaving values null.
                var message = AH.CoalesceString(ex.Message, ex.InnerException?.Message);
                Logger.Log(MessageLevel.Debug, message, "Variable Sources", ex.StackTrace, ex);

                response = new VariableTemplateResponse
                {
                    error = message
                };
            }

            context.Response.ContentType = "application/json";
            Newtonsoft.Json.JsonSerializer.CreateDefault().Serialize(context.Response.Output, response);
        }

        /// <summary>
        /// A lazy iterator. Without a release, only the query-string variables are yielded, at
        /// Pipeline scope. With a release, it first yields pipeline variables as Release scope,
        /// then stage variables as PipelineStage scope when the stage name matches, and finally the
        /// query-string variables at the scope chosen.
        /// </summary>
        private static IEnumerable<BuildMasterVariable> GetAdditionalVariables(Data.DB.Context db, ValueEnumerationContext context)
        {
            BuildMasterVariableScope scope;
            if (context.ReleaseId == null)
            {
                scope = BuildMasterVariableScope.Pipeline;
            }
            else
            {
                // An unknown release ID throws; the message reports the application as ProjectId.
                var release = db.Releases_GetReleaseById(context.ReleaseId) ?? throw new InvalidOperationException($"Release (ID={context.ReleaseId}) in Application (ID={context.ProjectId}) not found.");
                var pipeline = BuildMaster.Pipelines.PipelineCache.GetPipeline(release.Application_Id, release.Pipeline_Name).Pipeline;

                foreach (var vari in pipeline.Variables)
                    yield return new BuildMasterVariable(vari.Key, vari.Value.Value, BuildMasterVariableScope.Release, vari.Value.Sensitive);

                var stage = pipeline.Stages.FirstOrDefault(s => string.Equals(s.Name, context.PipelineStageName, StringComparison.OrdinalIgnoreCase));
                if (stage != null)
                {
                    foreach (var vari in stage.Variables)
                        yield return new BuildMasterVariable(vari.Key, vari.Value.Value, BuildMasterVariableScope.PipelineStage, vari.Value.Sensitive);

                    scope = BuildMasterVariableScope.PipelineStage;
                }
                else
                {
                    scope = BuildMasterVariableScope.Pipeline;
                }
            }

            // Query-string variables are always marked as not sensitive.
            foreach (var var in context.Variables)
                yield return new BuildMasterVariable(var.Key, var.Value, scope, isSensitive: false);
        }
        /// <summary>
        /// Reverses ToQueryString. The four known keys are matched case-insensitively, and every
        /// other key becomes a variable. A missing applicationId stays 0, and a non-numeric one
        /// makes int.Parse throw.
        /// </summary>
        private static ValueEnumerationContext FromNameValueCollection(Data.DB.Context db, System.Collections.Specialized.NameValueCollection nameValues)
        {
            int applicationId = 0;
            int? releaseId = null;
            int? buildId = null;

            string pipelineStageName = string.Empty;
            var variables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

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
                    variables.Add(key, nameValues[key]);
            }

            return new ValueEnumerationContext(applicationId, releaseId, buildId, pipelineStageName, variables);
        }
        /// <summary>
        /// Only the stage name is escaped; the numeric IDs need none. For example, ProjectId 5,
        /// ReleaseId 12 and stage "QA Test" give
        /// "?applicationId=5&amp;releaseId=12&amp;pipelineStageName=QA%20Test". The context's
        /// variables are not written.
        /// </summary>
        private static string ToQueryString(ValueEnumerationContext context)
        {
            var query = new  StringBuilder("?applicationId=" + context.ProjectId);
            if (context.ReleaseId != null)
                query.Append("&releaseId=" + context.ReleaseId);
            if (context.BuildId != null)
                query.Append("&buildId=" + context.BuildId);
            if (!string.IsNullOrEmpty(context.PipelineStageName))
                query.Append("&pipelineStageName=" + Uri.EscapeDataString(context.PipelineStageName));

            return query.ToString();
        }

        public static VariablesPrompt ForPromotion(DataModels.BuildModel buildModel, string stageName)
        {
            // The template name falls back from the release's template, to the application's
            // default, to "Default".
            var templateName = AH.CoalesceString(
                buildModel.ReleaseModel?.Release?.ReleaseTemplate_Name,
                ApplicationConfiguration.TryCreate((ApplicationId)buildModel.Build.Application_Id)?.DefaultReleaseTemplateName,
                "Default"
            );

            var raft = ReleaseTemplate.LoadFromRaft((ApplicationId)buildModel.Build.Application_Id, templateName);

            // A template that fails to load yields an empty list, so the prompt has no variables
            // and HasVariables is false.
            var vars = raft.ReleaseTemplate?.DeploymentVariables ?? new List<TemplateVariable>();

            return new VariablesPrompt(vars, new ValueEnumerationContext(buildModel.Build.Application_Id, buildModel.Build.Release_Id, buildModel.Build.Build_Id, stageName));
        }

        /// <summary>
        /// The AJAX reply: a success sets only values, and a failure sets only error.
        /// </summary>
        [Newtonsoft.Json.JsonObject]
        private sealed class VariableTemplateResponse
        {
            public string error { get; set; }
            public string[] values { get; set; }
        }

        /// <summary>
        /// Property names are lower-case because the object is serialized as-is for the client
        /// script.
        /// </summary>
        private sealed class AhListJsonData
        {
            public bool listMultiple { get; set; }
            public bool listRestrict { get; set; }
            public List<string> staticValues { get; set; }
            public string listSourceUrl { get; set; }
            public string listSourceXml { get; set; }
        }

        private sealed class VariableJsonData
        {
            public string name { get; private set; }
            public string description { get; private set; }
            public string type { get; private set; }
            /// <summary>
            /// Filled only for "select" variables; every other type leaves it empty.
            /// </summary>
            public List<string> allowedValues { get; } = new List<string>(128);
            public string defaultValue { get; private set; }
            public bool required { get; private set; }
            public string regex { get; private set; }
            public string definitionValue { get; private set; }
            public AhListJsonData ahlist { get; private set; }
            public bool sensitive { get; private set; }

            public static VariableJsonData Create(TemplateVariable v, ValueEnumerationContext valueContext)
            {
                IEnumerable<string> allowedValues = null;
                string type;

                AhListJsonData ahlist = null;
                // A dynamic list source, or any static list values, needs a list control. "select"
                // is used only for a static list that is restricted and single-valued. For
                // example, ListValues ["a","b"] with restrict on and multiple off gives "select",
                // while turning multiple on gives "ahlist".
                if (v.ListValues.Length > 0 || v.Type is Privobex.Extensibility.VariableTemplates.DynamicListVariableType)
                {
                    if (!(v.Type is Privobex.Extensibility.VariableTemplates.DynamicListVariableType) && v.ListRestrict && !v.ListMultiple)
                    {
                        allowedValues = v.ListValues;
                        type = "select";
                    }
                    else
                    {
                        type = "ahlist";
                        ahlist = new AhListJsonData
                        {
                            listRestrict = v.ListRestrict,
                            listMultiple = v.ListMultiple,
                            staticValues = new List<string>(v.ListValues),
                            listSourceXml = v.ListSourceXml,
                            listSourceUrl = Privobex.Web.Controls.Ajax.GetUrl(EnumerateVariableValues) + ToQueryString(valueContext)
                        };
                    }
                }
                else
                {
                    // Non-list variables use their type's text in lower case as the client type.
                    type = v.Type.ToString().ToLower();
                }

                var data = new VariableJsonData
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
                    data.allowedValues.AddRange(allowedValues);

                return data;
            }
            /// <summary>
            /// Changes this instance in place and returns it, so the call can be used inside a
            /// Select.
            /// </summary>
            public VariableJsonData WithInitialValue(string initialValue)
            {
                this.definitionValue = initialValue;
                return this;
            }
        }
    }
}
