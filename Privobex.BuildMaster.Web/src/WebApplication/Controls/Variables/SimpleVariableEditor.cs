/*
 * A web control that shows and edits legacy variable definitions for one scope, given by nullable
 * environment, server role, server, application group, application and deployable ids. At
 * initialization it loads the definitions for that scope. It hides itself when there are none;
 * otherwise it adds a Knockout container whose client script receives the scope, the initial
 * values, an edit flag and URLs for two AJAX handlers. GetVariables returns the scope's
 * definitions as JSON. UpdateVariables reads paired form fields, deletes definitions missing from
 * the form, creates or updates the rest and returns the new list. Both handlers rebuild the scope
 * from posted form fields through VariableContext and check manage permission first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.Security;
using Privobex.Data;
using static Privobex.PrivobexLib.Util;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;

namespace Privobex.BuildMaster.Web.WebApplication.Controls.Variables
{
    internal sealed class SimpleVariableEditor : Div
    {
        /// <summary>
        /// The query runs once, on the first read of HasVariables or during Initialize, so every
        /// scope property must be set before either happens; later changes to the ids are not seen.
        /// </summary>
        private Lazy<IList<VariableDefinitions_Extended>> getDefinitions;

        public bool ShowEditLink { get; set; } = true;
        public int? EnvironmentId { get; set; }
        public int? ServerRoledId { get; set; }
        public int? ServerId { get; set; }
        public int? ApplicationGroupId { get; set; }
        public int? ApplicationId { get; set; }
        public int? DeployableId { get; set; }
        public bool Compact { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Reading this runs the lazy database query if it has not run yet.
        /// </summary>
        public bool HasVariables => this.getDefinitions.Value.Count > 0;

        public SimpleVariableEditor()
        {
            // The lambda captures this, so the ids are read when the value is first requested, not
            // when the control is constructed.
            this.getDefinitions = new Lazy<IList<VariableDefinitions_Extended>>(() => DB.Variables_GetVariableDefinitions(this.EnvironmentId, this.ServerRoledId, this.ServerId, this.ApplicationGroupId, this.ApplicationId, this.DeployableId));
        }

        protected override void Initialize()
        {
            base.Initialize();

            var definitions = this.getDefinitions.Value;
            // An empty scope renders nothing and attaches no client script.
            if (definitions.Count == 0)
            {
                this.Visible = false;
                return;
            }

            // ShowEditLink set to false turns editing off even for users who may manage variables;
            // the permission check itself ignores the server role.
            var canEdit = this.ShowEditLink && CanEdit(this.ApplicationGroupId, this.ApplicationId, this.DeployableId, this.ServerId, this.EnvironmentId);

            // The handlers rebuild the scope from form fields named like the VariableContext
            // properties, so the client must post the context under those names with each request.
            this.Controls.Add(
                new KnockoutContainer(this.GetType())
                {
                    EntryPoint = "BmSimpleVariableEditor",
                    GetInputArguments = c => new
                    {
                        compact = this.Compact,
                        canEdit,
                        containerSelector = "#" + c.ClientID,
                        getRunName = DynamicHttpHandling.GetProcessRequestDelegateUrl(GetVariables),
                        setRunName = DynamicHttpHandling.GetProcessRequestDelegateUrl(UpdateVariables),
                        title = this.Title ?? "Legacy Variables",
                        context = new VariableContext
                        {
                            ApplicationGroupId = this.ApplicationGroupId,
                            ApplicationId =this.ApplicationId,
                            EnvironmentId = this.EnvironmentId,
                            ServerId = this.ServerId,
                            ServerRoleId = this.ServerRoledId,
                            DeployableId = this.DeployableId
                        },
                        values = definitions.Select(v => new
                        {
                            name = v.Variable_Name,
                            text = v.Value_Text,
                            sensitive = (bool)v.Sensitive_Indicator
                        })
                    }
                }
            );
        }

        [AjaxMethod]
        [WriteExceptionsAsText]
        [ForceManualTaskValidation]
        private static void GetVariables(HttpContext context)
        {
            var vc = VariableContext.Parse(context.Request);

            // Permission is checked again here against the posted scope, apart from the canEdit
            // flag computed when the page was built.
            Util.Variables.ValidateManagePermissions(vc);

            var definitions = DB.Variables_GetVariableDefinitions(vc.EnvironmentId, vc.ServerRoleId, vc.ServerId, vc.ApplicationGroupId, vc.ApplicationId, vc.DeployableId);

            context.Response.ContentType = "application/json";
            JavaScript.WriteJson(context.Response.Output, definitions.Select(v => new
            {
                name = v.Variable_Name,
                text = v.Value_Text,
                sensitive = (bool)v.Sensitive_Indicator
            }));
        }

        [AjaxMethod]
        [WriteExceptionsAsText]
        [ForceManualTaskValidation]
        private static void UpdateVariables(HttpContext context)
        {
            var vc = VariableContext.Parse(context.Request);

            Util.Variables.ValidateManagePermissions(vc);

            // Keys of four characters or fewer are dropped because they cannot hold a
            // four-character prefix plus a name; "val_" alone is exactly four. Duplicates that
            // differ only in case collapse to one key.
            var originalValues = context.Request.Form.Keys
                .Cast<string>()
                .Where(k => k.Length > 4)
                .Distinct(StringComparer.OrdinalIgnoreCase);

            // The prefix is matched case-sensitively, and the name is whatever follows it;
            // "val_Port" gives the name "Port".
            var valueMap = originalValues.Where(k => k.StartsWith("val_")).Select(k => new { Name = k.Substring(4), Value = context.Request.Form[k] });
            var passwordMap = originalValues.Where(k => k.StartsWith("pwd_")).Select(k => new { Name = k.Substring(4), Value = context.Request.Form[k] });

            // A name is kept only when both a val_ and a pwd_ field exist, matched
            // case-sensitively. For example, val_Port=80 with pwd_Port gives {Port, 80, pwd_Port's
            // value}, while val_Host without pwd_Host yields nothing, so an existing Host
            // definition is then deleted below.
            var vars = valueMap.Join(passwordMap, v => v.Name, p => p.Name, (v, p) => new { v.Name, v.Value, Password = p.Value })
                .ToList();

            // delete existing variables that are no longer in the form
            var existingDefinitions = DB.Variables_GetVariableDefinitions(
                vc.EnvironmentId,
                vc.ServerRoleId,
                vc.ServerId,
                vc.ApplicationGroupId,
                vc.ApplicationId,
                vc.DeployableId
            );

            // Names match ignoring case, so an existing "PORT" survives when the form posts
            // "Port".
            foreach (var d in existingDefinitions.Where(d => !vars.Any(v => string.Equals(v.Name, d.Variable_Name, StringComparison.OrdinalIgnoreCase))))
            {
                // Deletes happen before the upserts, so nothing in the form is removed after it is
                // written.
                DB.Variables_DeleteVariableDefinition(d.VariableDefinition_Id);
            }

            // then create or update from form
            foreach (var item in vars)
            {
                // The pwd_ field's text is converted explicitly to YNIndicator; the conversion
                // decides which strings are accepted.
                DB.Variables_CreateOrUpdateVariableDefinition(
                    item.Name,
                    vc.EnvironmentId,
                    vc.ServerRoleId,
                    vc.ServerId,
                    vc.ApplicationGroupId,
                    vc.ApplicationId,
                    vc.DeployableId,
                    value: item.Value,
                    sensitive: (YNIndicator)item.Password
                );
            }

            // The list is queried again so the response shows the result of both the deletes and
            // the upserts, not the state before them.
            existingDefinitions = DB.Variables_GetVariableDefinitions(
                vc.EnvironmentId,
                vc.ServerRoleId,
                vc.ServerId,
                vc.ApplicationGroupId,
                vc.ApplicationId,
                vc.DeployableId
            );

            context.Response.ContentType = "application/json";
            JavaScript.WriteJson(context.Response.Output, existingDefinitions.Select(v => new
            {
                name = v.Variable_Name,
                text = v.Value_Text,
                sensitive = (bool)v.Sensitive_Indicator
            }));
        }

        /// <summary>
        /// Only application group, application, deployable, environment and server are filled in;
        /// every other context slot, the server role included, is null.
        /// </summary>
        private static bool CanEdit(int? applicationGroupId, int? applicationId, int? deployableId, int? serverId, int? environmentId)
        {
            return Util.Variables.UserCanManage(
                new SimpleBuildMasterContext(
                    applicationGroupId,
                    applicationId,
                    null,
                    null,
                    deployableId,
                    null,
                    environmentId,
                    serverId,
                    null,
                    null
                )
            );
        }

        /// <summary>
        /// Gives the six scope ids to both context interfaces; build, release, promotion, execution
        /// and project are always null, and the cancellation token is the default one.
        /// </summary>
        private sealed class VariableContext : IGenericBuildMasterContext, Privobex.Extensibility.VariableFunctions.IVariableFunctionContext
        {
            public int? ApplicationGroupId { get; set; }
            public int? ApplicationId { get; set; }
            public int? DeployableId { get; set; }
            public int? EnvironmentId { get; set; }
            public int? ServerId { get; set; }
            public int? ServerRoleId { get; set; }
            string IGenericBuildMasterContext.BuildNumber => null;
            int? Privobex.Extensibility.VariableFunctions.IVariableFunctionContext.ExecutionId => null;
            int? IGenericBuildMasterContext.PromotionId => null;
            string IGenericBuildMasterContext.ReleaseNumber => null;
            int? Privobex.Extensibility.VariableFunctions.IVariableFunctionContext.ProjectId => null;
            System.Threading.CancellationToken Privobex.Extensibility.VariableFunctions.IVariableFunctionContext.CancellationToken => default;

            public static VariableContext Parse(HttpRequest request)
            {
                var form = request.Form;
                // Each id is read from the form field of the same name, which must agree with what
                // the client script posts.
                return new VariableContext { ApplicationGroupId = AH.ParseInt(form["ApplicationGroupId"]), ApplicationId = AH.ParseInt(form["ApplicationId"]), DeployableId = AH.ParseInt(form["DeployableId"]), EnvironmentId = AH.ParseInt(form["EnvironmentId"]), ServerId = AH.ParseInt(form["ServerId"]), ServerRoleId = AH.ParseInt(form["ServerRoleId"]) };
            }
        }
    }
}
