/*
 * Shows a modal form that creates a new variable or edits an existing one. Edit mode starts from
 * the stored row, looked up lazily by VariableId; create mode starts from scope IDs in the query
 * string, with an optional default name. The form data and lookup lists go to a client entry point
 * through a KnockoutContainer. On save, the handler reads the form field named by HiddenFieldName
 * as JSON and checks manage permissions against the submitted scope. It then splits the name into
 * name, type and value, writes the row and closes the modal. Access to the page is checked against
 * the stored row's scope, or against the query arguments when there is no row.
 */
using System;
using System.Linq;
using System.Threading;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Variables;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Variables;
using Privobex.BuildMaster.Web.Security;
using Privobex.Data;
using Privobex.Extensibility.VariableFunctions;
using Privobex.Web;
using Privobex.Web.HttpArgs;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.PageFree;
using Newtonsoft.Json;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Variables
{
    using Rafts = Privobex.BuildMaster.Rafts;

    [ModalPage(Width = 650, Height = 500), CanonicalUrl("/variables/edit")]
    internal sealed class CreateOrEditVariablePage : BuildMasterSimplePage, IPrivilegesValidator
    {
        /// <summary>
        /// Holds the stored row being edited, fetched at most once per page instance. A null Value
        /// is treated everywhere below as create mode.
        /// </summary>
        private Lazy<Privobex.BuildMaster.Data.Tables.Variables> variable;

        /// <summary>
        /// The same name goes to the client as hiddenFieldName and is read back from the posted
        /// form on save, so both sides must agree on it.
        /// </summary>
        private const string HiddenFieldName = "ctlJsonResult";

        public CreateOrEditVariablePage()
        {
            // The lambda reads VariableId only when Value is first accessed, not when the page is
            // constructed.
            this.variable = new Lazy<Privobex.BuildMaster.Data.Tables.Variables>(() => DB.Variables_GetVariable(this.VariableId));
        }

        public static string BuildUrl(int variableId)
        {
            return HttpArgumentProvider.BuildUrl<CreateOrEditVariablePage>(SimplePageBase.Arg("VariableId", variableId));
        }
        /// <summary>
        /// Copies only the six scope IDs of the context into the URL. Build, release and pipeline
        /// members of the context are not carried.
        /// </summary>
        public static string BuildUrl(IBuildMasterContext context)
        {
            return BuildUrl(context.EnvironmentId, context.ServerRoleId, context.ServerId, context.ApplicationGroupId, context.ApplicationId, context.DeployableId);
        }
        /// <summary>
        /// Prefills the name for a new variable; the page uses it only when no stored name exists.
        /// </summary>
        public static string BuildUrl(string defaultVariableName, int? applicationId = null)
        {
            return HttpArgumentProvider.BuildUrl<CreateOrEditVariablePage>(SimplePageBase.Arg("DefaultVariableName", defaultVariableName), SimplePageBase.Arg("ApplicationId", applicationId));
        }
        public static string BuildUrl(int? environmentId = null, int? serverRoleId = null, int? serverId = null, int? applicationGroupId = null, int? applicationId = null, int? deployableId = null)
        {
            return HttpArgumentProvider.BuildUrl<CreateOrEditVariablePage>(
                SimplePageBase.Arg("EnvironmentId", environmentId),
                SimplePageBase.Arg("ServerRoleId", serverRoleId),
                SimplePageBase.Arg("ServerId", serverId),
                SimplePageBase.Arg("ApplicationGroupId", applicationGroupId),
                SimplePageBase.Arg("ApplicationId", applicationId),
                SimplePageBase.Arg("DeployableId", deployableId)
            );
        }

        /// <summary>
        /// Null means create. The title, the lazy row lookup and the last argument of the save call
        /// all depend on this value.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public int? VariableId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? EnvironmentId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? ServerRoleId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? ServerId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? ApplicationGroupId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? ApplicationId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? DeployableId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string DefaultVariableName { get; set; }

        protected override void CreateChildControls()
        {
            this.Title = (this.VariableId == null ? "Create" : "Edit") + " Variable";

            // Set by the save handler and returned to the client by the input-argument lambda, so
            // both closures share this one local.
            string error = null;

            var saveLink = new PostBackButtonLink(
                "Save Variable",
                () =>
                {
                    try
                    {
                        // A missing or malformed form value throws here, and the catch below turns
                        // that into the error message.
                        var pageData = JsonConvert.DeserializeObject<VariableJsonData>(this.Context.Request.Form[HiddenFieldName]);
                        // Permissions are checked against the scope the user submitted, not the
                        // page's query arguments, so a scope changed in the form is checked too.
                        // VariableJsonData works as the context because it implements
                        // IBuildMasterContext.
                        Util.Variables.ValidateManagePermissions(pageData);

                        // A null value becomes an empty string before parsing. The returned name,
                        // type code and value come from the submitted name together with that
                        // value.
                        var parts = Util.Variables.ExtractVariableData(pageData.name, pageData.value ?? "");
                        // Passing VariableId last decides between insert (null) and update of that
                        // row. The bool flags are cast to YNIndicator for storage.
                        DB.Variables_CreateOrUpdateVariable(
                            parts.Name.Name,
                            parts.VariableTypeCode,
                            parts.Value,
                            pageData.environmentId,
                            pageData.roleId,
                            pageData.serverId,
                            pageData.applicationGroupId,
                            pageData.applicationId,
                            pageData.deployableId,
                            (YNIndicator)pageData.sensitive,
                            (YNIndicator)pageData.evaluateVariables,
                            this.VariableId
                        );
                        // Reached only when every earlier step succeeded; any exception skips the
                        // close and the modal stays open.
                        this.CloseModalWindow();
                    }
                    catch (Exception ex)
                    {
                        // Any failure, including a permission failure, is caught and shown to the
                        // user as text instead of propagating.
                        error = "There was an error saving the variable: " + ex.Message;
                    }
                }
            );

            // An existing row takes priority, so in edit mode the scope arguments in the query
            // string are ignored.
            var jsonVariable = VariableJsonData.Get(this.variable.Value) ?? VariableJsonData.FromPageArguments(this);

            // The default name is applied only when the name is null or empty, so it never
            // overwrites a stored name.
            if (string.IsNullOrEmpty(jsonVariable.name))
            {
                jsonVariable.name = this.DefaultVariableName;
            }

            var knockoutContainer = new KnockoutContainer(this)
            {
                EntryPoint = "CreateOrEditVariablePage.Init",
                GetInputArguments = c => {

                    var variable = jsonVariable;

                    // Each lookup list is reduced to id and name pairs for the client's scope
                    // choices.
                    var environments = from e in DB.Environments_GetEnvironments() select new NameIdPair(e.Environment_Id, e.Environment_Name);
                    var roles = from r in DB.ServerRoles_GetServerRoles() select new NameIdPair(r.ServerRole_Id, r.ServerRole_Name);
                    var servers = from s in DB.Servers_GetServers() select new NameIdPair(s.Server_Id, s.Server_Name);
                    var appGroups = from g in DB.ApplicationGroups_GetApplicationGroups() select new NameIdPair(g.ApplicationGroup_Id, g.ApplicationGroup_Name);
                    var apps = from a in DB.Applications_SearchApplications() select new NameIdPair(a.Application_Id, a.Application_Name);
                    var deployables = from d in DB.Applications_GetDeployables(null) select new NameIdPair(d.Deployable_Id, d.Deployable_Name);

                    var hiddenFieldName = HiddenFieldName;

                    // Hides the scope choice unless exactly one scope ID is set. Example: only
                    // environmentId 3 gives a count of 1, so the scope is shown; environment plus
                    // application gives 2, so it is hidden.
                    var hideScope = GetScopeCount(jsonVariable) != 1;

                    // True only when creating a variable whose single scope is an application.
                    bool applicationContext = (this.variable.Value == null && GetScopeCount(jsonVariable) == 1 && jsonVariable.applicationId != null);

                    return new
                    {
                        data = variable,
                        environments = environments,
                        roles = roles,
                        servers = servers,
                        appGroups = appGroups,
                        apps = apps,
                        deployables = deployables,
                        hiddenFieldName = hiddenFieldName,
                        hideScope = hideScope,
                        appContext = applicationContext,
                        error = error
                    };
                }
            };

            // The custom rendering button is built even when hidden. PrefixName and the
            // null-conditional Application_Id tolerate a null row, and visibility requires an
            // existing row with an application ID.
            this.MainContent.Add(
                knockoutContainer,
                    new ActionButtonContainer(
                    new LeftAlignedButtonContainer(
                        new ButtonLink(EditVariableValueRendererPage.BuildUrl(null, PrefixName(this.variable.Value), this.variable.Value?.Application_Id, null), "Custom Rendering...") { Class = "button solid grey" }
                    ) { Visible = this.variable.Value?.Application_Id != null },
                    saveLink,
                    new CloseModalButtonLink()
                )
            );
        }

        /// <summary>
        /// Adds the sigil for the value type: Scalar gets "$", Vector gets "@" and Map gets "%".
        /// For example, a Map named Ports becomes "%Ports". Other types stay unprefixed, and a null
        /// row gives null.
        /// </summary>
        private static string PrefixName(Privobex.BuildMaster.Data.Tables.Variables v)
        {
            if (v == null)
                return null;

            if (v.ValueType_Code == VariableValueType.Scalar)
                return "$" + v.Variable_Name;
            else if (v.ValueType_Code == VariableValueType.Vector)
                return "@" + v.Variable_Name;
            else if (v.ValueType_Code == VariableValueType.Map)
                return "%" + v.Variable_Name;
            else
                return v.Variable_Name;
        }

        /// <summary>
        /// Counts how many of the six scope IDs are set. With none set the count is 0, which hides
        /// the scope in the form.
        /// </summary>
        private static int GetScopeCount(VariableJsonData data)
        {
            return new[] { data.environmentId, data.roleId, data.serverId, data.applicationGroupId, data.applicationId, data.deployableId }
                .Count(s => s.HasValue);
        }

        /// <summary>
        /// Builds the permission context field by field, taking the stored row's value and falling
        /// back to the query argument when the row or that field is null. The null positions are
        /// context members this page never scopes by.
        /// </summary>
        void IPrivilegesValidator.ValidatePrivileges()
        {
            var v = this.variable.Value;

            var context = new SimpleBuildMasterContext(
                v?.ApplicationGroup_Id ?? this.ApplicationGroupId,
                v?.Application_Id ?? this.ApplicationId,
                v?.Deployable_Id ?? this.DeployableId,
                null,
                v?.Environment_Id ?? this.EnvironmentId,
                v?.Server_Id ?? this.ServerId,
                null,
                v?.ServerRole_Id ?? this.ServerRoleId,
                null,
                null);

            Util.Variables.ValidateManagePermissions(context);
        }

        /// <summary>
        /// Its lowercase property names are the JSON keys the client receives.
        /// </summary>
        private sealed class NameIdPair
        {
            public NameIdPair(int id, string name)
            {
                this.id = id;
                this.name = name;
            }

            public int id { get; }
            public string name { get; }
        }
        /// <summary>
        /// Carries the form state to and from the client as JSON. It also serves as the context for
        /// permission checks: its scope properties map onto the interface members, and every
        /// non-scope member returns null or a default token.
        /// </summary>
        private sealed class VariableJsonData : IBuildMasterContext, IVariableFunctionContext
        {
            public static VariableJsonData Get(Privobex.BuildMaster.Data.Tables.Variables data)
            {
                if (data == null)
                    return null;

                return new VariableJsonData(new BuildMasterVariable(data));
            }
            public static VariableJsonData FromPageArguments(CreateOrEditVariablePage page)
            {
                return new VariableJsonData
                {
                    environmentId = page.EnvironmentId,
                    roleId = page.ServerRoleId,
                    serverId = page.ServerId,
                    applicationGroupId = page.ApplicationGroupId,
                    applicationId = page.ApplicationId,
                    deployableId = page.DeployableId
                };
            }

            /// <summary>
            /// Needed for JSON deserialization on save and for FromPageArguments.
            /// </summary>
            public VariableJsonData()
            {
            }
            public VariableJsonData(BuildMasterVariable variable)
            {
                this.sensitive = variable.Sensitive;
                this.evaluateVariables = variable.EvaluateVariables;
                // The name is stored as the string form of the variable's Name.
                this.name = variable.Name.ToString();
                this.environmentId = variable.EnvironmentId;
                this.roleId = variable.ServerRoleId;
                this.serverId = variable.ServerId;
                this.applicationGroupId = variable.ApplicationGroupId;
                this.applicationId = variable.ApplicationId;
                this.deployableId = variable.DeployableId;
                // Sends the unprocessed value so the user edits the raw text, not an evaluated
                // result.
                this.value = variable.UnprocessedValue;
            }

            public bool sensitive { get; set; }
            public bool evaluateVariables { get; set; }
            public string type { get; set; }
            public string name { get; set; }
            public int? environmentId { get; set; }
            public int? roleId { get; set; }
            public int? serverId { get; set; }
            public int? applicationGroupId { get; set; }
            public int? applicationId { get; set; }
            public int? deployableId { get; set; }
            public string value { get; set; }

            int? IBuildMasterContext.ApplicationGroupId => this.applicationGroupId;
            int? IBuildMasterContext.ApplicationId => this.applicationId;
            public int? DeployableId => this.deployableId;
            int? IVariableFunctionContext.EnvironmentId => this.environmentId;
            int? IVariableFunctionContext.ServerId => this.serverId;
            int? IVariableFunctionContext.ServerRoleId => this.roleId;

            int? IVariableFunctionContext.ExecutionId => null;
            int? IBuildMasterContext.PromotionId => null;
            int? IVariableFunctionContext.ProjectId => null;
            CancellationToken IVariableFunctionContext.CancellationToken => default(CancellationToken);
            int? IBuildMasterContext.BuildId => null;
            int? IBuildMasterContext.ReleaseId => null;
            Rafts.RaftItemId IBuildMasterContext.PipelineId => null;
            string IBuildMasterContext.PipelineStageName => null;
        }
    }
}
