/*
 * Renders an editor for variable definitions that belong to one scope, made of environment, server
 * role, server, application group, application and deployable ids. The definitions are loaded
 * once, lazily. If there are none, the control hides itself. Otherwise it adds a Knockout
 * container that receives the first list, the scope, an edit flag and the URLs of two AJAX
 * handlers. Both handlers read the scope back from posted form fields, check manage permissions
 * and reply with the stored definitions as JSON. The scope properties must be set before
 * HasVariables or Initialize first runs, because the lazy query captures their values at that
 * moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Web.Security;
using static Privobex.PrivobexLib.Util;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using static Privobex.BuildMaster.Util;
using Legacy = Privobex.BuildMaster.Data;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    internal sealed class SimpleVariableEditor : Div
    {
        /// <summary>
        /// Shared by HasVariables and Initialize so the database is queried only once per control
        /// instance. Scope changes made after the first Value access are not seen.
        /// </summary>
        private Lazy<IList<VariableDefinitions_Extended>> getDefinitions;

        public bool ShowEditLink { get; set; } = true;
        

        public SimpleVariableEditor()
        {
            // The query takes its ids in the order environment, server role, server, application
            // group, application, deployable, which differs from the order of CanEdit's
            // parameters.
            this.getDefinitions = new Lazy<IList<VariableDefinitions_Extended>>(() => Legacy.DB.Variables_GetVariableDefinitions(this.EnvironmentId, this.ServerRoledId, this.ServerId, this.ApplicationGroupId, this.ApplicationId, this.DeployableId));
        }

        public int? EnvironmentId { get; set; }
        public int? ServerRoledId { get; set; }
        public int? ServerId { get; set; }
        public int? ApplicationGroupId { get; set; }
        public int? ApplicationId { get; set; }
        public int? DeployableId { get; set; }

        public bool Compact { get; set; }
        public string Title { get; set; }

        public bool HasVariables
        {
            // Reading this triggers the lazy query if it has not run yet.
            get { return this.getDefinitions.Value.Count > 0; }
        }

        protected override void Initialize()
        {
            base.Initialize();

            var defs = this.getDefinitions.Value;
            if (defs.Count == 0)
            {
                // With no definitions, no container is added at all, so nothing is rendered for
                // this scope.
                this.Visible = false;
                return;
            }

            // The && short-circuits, so the permission check only runs when ShowEditLink is true.
            // When ShowEditLink is false, editing is off whatever the user's rights.
            bool canEdit = this.ShowEditLink && CanEdit(this.ApplicationGroupId, this.ApplicationId, this.DeployableId, this.ServerId, this.EnvironmentId);

            // BaseUrl is the container's client id prefixed with "#", for example
            // "#ctl00_main_c1".
            var container = new KnockoutContainer(this.GetType())
            {
                EntryPoint = "BmSimpleVariableEditor",
                GetInputArguments = c => new
                {
                    Compact = this.Compact,
                    CanEdit = canEdit,
                    BaseUrl = "#" + c.ClientID,
                    GetVariablesAction = DynamicHttpHandling.GetProcessRequestDelegateUrl(GetVariables),
                    UpdateVariablesAction = DynamicHttpHandling.GetProcessRequestDelegateUrl(UpdateVariables),
                    Title = this.Title ?? "Legacy Variables",
                    Context = new VariableContext
                    {
                        ApplicationGroupId = this.ApplicationGroupId,
                        ApplicationId = this.ApplicationId,
                        EnvironmentId = this.EnvironmentId,
                        ServerId = this.ServerId,
                        ServerRoleId = this.ServerRoledId,
                        DeployableId = this.DeployableId
                    },
                    Variables = from v in defs
                                select new
                                {
                                    // This Name/Value/IsSensitive shape is the same one both AJAX
                                    // handlers write, so the client handles the first list and
                                    // later replies alike.
                                    Name = v.Variable_Name,
                                    Value = v.Value_Text,
                                    IsSensitive = (bool)v.Sensitive_Indicator
                                }
                }
            };
            this.Controls.Add(container);
        }

        [AjaxMethod]
        [WriteExceptionsAsText]
        [ForceManualTaskValidation]
        private static void GetVariables(HttpContext context)
        {
            // The scope comes only from the posted form, using the field names that
            // VariableContext.Parse reads.
            var ctx = VariableContext.Parse(context.Request);

            // Runs before any database access, so a request without manage rights reads nothing.
            Variables.ValidateManagePermissions(ctx);

            var defs = Legacy.DB.Variables_GetVariableDefinitions(ctx.EnvironmentId, ctx.ServerRoleId, ctx.ServerId, ctx.ApplicationGroupId, ctx.ApplicationId, ctx.DeployableId);

            context.Response.ContentType = "application/json";
            JavaScript.WriteJson(context.Response.Output,
                from v in defs
                select new
                {
                    Name = v.Variable_Name,
                    Value = v.Value_Text,
                    IsSensitive = (bool)v.Sensitive_Indicator
                });
        }
        [AjaxMethod]
        [WriteExceptionsAsText]
        [ForceManualTaskValidation]
        private static void UpdateVariables(HttpContext context)
        {
            // Scope and permission handling matches GetVariables.
            var ctx = VariableContext.Parse(context.Request);

            Variables.ValidateManagePermissions(ctx);

            // Only keys longer than four characters count, so a prefix alone such as "val_" is
            // skipped. Distinct is case-insensitive, so keys differing only in case count once.
            var keys = (from k in context.Request.Form.Keys.Cast<string>()
                        where k.Length > 4
                        select k).Distinct(StringComparer.OrdinalIgnoreCase);

            // For example, the form field val_Host=srv1 gives name "Host" and value "srv1".
            var vals =
                from k in keys.Where(k => k.StartsWith("val_"))
                select new { name = k.Substring(4), value = context.Request.Form[k] };
            var pwds =
                from k in keys.Where(k => k.StartsWith("pwd_"))
                select new { name = k.Substring(4), value = context.Request.Form[k] };

            // The inner join keeps only names posted with both a val_ and a pwd_ field. A val_
            // field with no matching pwd_ is dropped here and so is treated as absent. The pwd_
            // value becomes the sensitivity flag.
            var vars = from v in vals
                       join p in pwds on v.name equals p.name
                       select new { v.name, v.value, sensitive = p.value };

            var existing = Legacy.DB.Variables_GetVariableDefinitions(ctx.EnvironmentId, ctx.ServerRoleId, ctx.ServerId, ctx.ApplicationGroupId, ctx.ApplicationId, ctx.DeployableId);
            // Any stored definition whose name matches no posted variable, ignoring case, is
            // deleted. Posting an empty set therefore removes every definition at this scope.
            var toDelete = from d in existing
                           where !vars.Any(v => string.Equals(v.name, d.Variable_Name, StringComparison.OrdinalIgnoreCase))
                           select d;
            foreach (var d in toDelete)
                Legacy.DB.Variables_DeleteVariableDefinition(d.VariableDefinition_Id);

            foreach (var v in vars)
            {
                // Each posted variable is created or updated at this scope. The pwd_ string is
                // converted to the indicator by an explicit cast.
                Legacy.DB.Variables_CreateOrUpdateVariableDefinition(
                    v.name,
                    ctx.EnvironmentId,
                    ctx.ServerRoleId,
                    ctx.ServerId,
                    ctx.ApplicationGroupId,
                    ctx.ApplicationId,
                    ctx.DeployableId,
                    null,
                    null,
                    null,
                    null,
                    v.value,
                    (Privobex.Data.YNIndicator)v.sensitive
                );
            }

            // The definitions are re-read after all writes, so the reply shows what was actually
            // stored, in the same shape as GetVariables.
            var newdefs = Legacy.DB.Variables_GetVariableDefinitions(ctx.EnvironmentId, ctx.ServerRoleId, ctx.ServerId, ctx.ApplicationGroupId, ctx.ApplicationId, ctx.DeployableId);
            context.Response.ContentType = "application/json";
            JavaScript.WriteJson(context.Response.Output,
                from v in newdefs
                select new
                {
                    Name = v.Variable_Name,
                    Value = v.Value_Text,
                    IsSensitive = (bool)v.Sensitive_Indicator
                });
        }

        private static bool CanEdit(int? applicationGroupId, int? applicationId, int? deployableId, int? serverId, int? environmentId)
        {
            // Only the scope ids are supplied; every other slot of the context is null.
            return Variables.UserCanManage(new SimpleBuildMasterContext(applicationGroupId, applicationId, null, null, deployableId, null, environmentId, serverId, null, null));
        }

        /// <summary>
        /// Carries only the six scope ids. Build, release, execution and promotion are always null,
        /// so permission checks against it see scope alone.
        /// </summary>
        private sealed class VariableContext : IGenericBuildMasterContext
        {
            public int? ApplicationGroupId { get; set; }
            public int? ApplicationId { get; set; }
            public int? DeployableId { get; set; }
            public int? EnvironmentId { get; set; }
            public int? ServerId { get; set; }
            public int? ServerRoleId { get; set; }

            string IGenericBuildMasterContext.BuildNumber
            {
                get { return null; }
            }
            int? IGenericBuildMasterContext.ExecutionId
            {
                get { return null; }
            }
            int? IGenericBuildMasterContext.PromotionId
            {
                get { return null; }
            }
            string IGenericBuildMasterContext.ReleaseNumber
            {
                get { return null; }
            }

            /// <summary>
            /// Reads six form fields named exactly like the properties and parses each with
            /// AH.ParseInt.
            /// </summary>
            public static VariableContext Parse(HttpRequest request)
            {
                var form = request.Form;
                return new VariableContext
                  {
                      ApplicationGroupId = AH.ParseInt(form["ApplicationGroupId"]),
                      ApplicationId = AH.ParseInt(form["ApplicationId"]),
                      DeployableId = AH.ParseInt(form["DeployableId"]),
                      EnvironmentId = AH.ParseInt(form["EnvironmentId"]),
                      ServerId = AH.ParseInt(form["ServerId"]),
                      ServerRoleId = AH.ParseInt(form["ServerRoleId"]),
                  };
            }
        }
    }
}
