/*
 * Adds a new action to a deployment plan action group, or edits an existing one, in a modal page.
 * The query string gives the group and either the sequence number of a stored action or the action
 * type to create. During PreInit, input validation may redirect to a provider or server picker;
 * otherwise the page builds its controls. OnInit then loads the action editor with the stored
 * action or the new type, plus a context of group, sibling actions, server, provider and variable
 * name. OnLoad names the page after the extension, and the lazily loaded plan record feeds the
 * environment, plan id and editability checks.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility.Actions;
using Privobex.BuildMaster.Extensibility.Providers;
using Privobex.BuildMaster.Extensibility.Providers.SourceControl;
using static Privobex.BuildMaster.Util;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.Controls.Extensions.Internal;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Icons;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using InfoBox = Privobex.BuildMaster.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Plans
{
    [Web.Security.SecuredTaskRequired(Web.Security.SecuredTask.PipelineManage)]
    [Tag("deployment-plans")]
    [ModalPage]
    [ApplicationCanonicalUrl("/plans/edit-action")]
    [ApplicationAlternateUrl("/Plans/EditAction.aspx")]
    internal sealed class EditActionModalPage
        : ApplicationPageBase, Web.Security.IScopedByEnvironment
    {
        [QueryStringArgument]
        public int PlanActionGroupId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? ActionSeq { get; set; }
        [QualifiedTypeQueryStringArgument(IsOptional = true)]
        public Type ActionType { get; set; }

        [QueryStringArgument(IsOptional = true)]
        public int? ProviderId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? ServerId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string ServerVariableName { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? ScriptId { get; set; }

        private Lazy<PlanActionGroups_Extended> plan;
        private HtmlGenericControl divSubH1;
        private InfoBox ctlActiveInfoBox;
        private ActionEditorHost ctlActionEditorHost;

        public EditActionModalPage()
        {
            // The plan row is fetched on the first read of Plan and reused for the rest of the
            // request; First throws if the group id matches no row.
            this.plan = new Lazy<PlanActionGroups_Extended>(() => StoredProcs.Plans_GetPlanActionGroup(this.PlanActionGroupId).Execute().PlanActionGroups_Extended.First());
        }

        public override Privobex.Web.ClientResources.ResourceVersion TargetClientResourceVersion
        {
            get { return Privobex.Web.ClientResources.PrivobexLibCR.Versions.jq171; }
        }
        /// <summary>
        /// Exposes the plan's environment to environment-scoped security, so reading it triggers
        /// the plan query.
        /// </summary>
        int? Web.Security.IScopedByEnvironment.EnvironmentId
        {
            get { return this.EnvironmentId; }
        }

        private int EnvironmentId
        {
            get { return this.Plan.Environment_Id; }
        }
        private int PlanId
        {
            get { return this.Plan.Plan_Id; }
        }
        private PlanActionGroups_Extended Plan
        {
            get { return this.plan.Value; }
        }

        /// <summary>
        /// Builds the URL for editing a stored action, identified by its sequence within the group.
        /// </summary>
        public static string BuildUrl(int applicationId, int planActionGroupId, int actionSeq, int? providerId = null, int? serverId = null, string serverVariableName = null)
        {
            return BuildBaseUrl<EditActionModalPage>(applicationId,
                Arg("PlanActionGroupId", planActionGroupId),
                Arg("ActionSeq", actionSeq),
                Arg("ProviderId", providerId),
                Arg("ServerId", serverId),
                Arg("ServerVariableName", serverVariableName)
            );
        }
        /// <summary>
        /// Builds the URL for adding a new action of the given type, with an optional provider,
        /// server or variable name chosen beforehand.
        /// </summary>
        public static string BuildUrl(int applicationId, int planActionGroupId, Type actionType, int? providerId = null, int? serverId = null, string serverVariableName = null, int? scriptId = null)
        {
            return BuildBaseUrl<EditActionModalPage>(applicationId,
                Arg("PlanActionGroupId", planActionGroupId),
                Arg("ActionType", actionType),
                Arg("ProviderId", providerId),
                Arg("ServerId", serverId),
                Arg("ServerVariableName", serverVariableName),
                Arg("ScriptId", scriptId)
            );
        }

        /// <summary>
        /// Controls are created this early so that they exist before OnInit initializes the editor
        /// host and OnLoad fills the subheading.
        /// </summary>
        protected override void OnPreInit(EventArgs e)
        {
            base.OnPreInit(e);

            if (this.ValidateInput())
                this.CreateEditorControls();
        }
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            this.InitializeActionEditor();
        }
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            this.SetTitles();
        }

        /// <summary>
        /// Requires either ActionSeq or ActionType; when only ActionSeq is given, the type checks
        /// and picker redirects are skipped.
        /// </summary>
        private bool ValidateInput()
        {
            var actionType = this.ActionType;
            int? actionSeq = this.ActionSeq;

            if (!actionSeq.HasValue && (actionType == null))
                throw new ArgumentException("actionSeq");
            
            if (actionType != null)
            {
                if (!actionType.IsSubclassOf(typeof(ActionBase)) || actionType.IsAbstract)
                    throw new ArgumentException("actionType");

                // A non-empty result means the type derives from ProviderBasedAction<T>. For
                // example, such a type with no ProviderId goes to SelectProvider.aspx, which
                // receives the current query string unchanged, so the original arguments come back
                // with the chosen provider.
                if (actionType.GetGenericArgumentsFromAncestor(typeof(ProviderBasedAction<>)).Length > 0)
                {
                    int? actionProvider = this.ProviderId;

                    if (!actionProvider.HasValue)
                    {
                        Response.Redirect("SelectProvider.aspx" + this.Request.Url.Query);
                        return false;
                    }
                }

                // Remote actions need a target, either a concrete ServerId or a
                // ServerVariableName; with neither, the user picks a server first.
                if (actionType.IsSubclassOf(typeof(RemoteActionBase)))
                {
                    int? actionServer = this.ServerId;
                    if (!actionServer.HasValue && string.IsNullOrEmpty(this.ServerVariableName))
                    {
                        // The server picker returns to whichever form the page was opened with,
                        // sequence for an edit or type for an add.
                        Response.Redirect(actionSeq.HasValue
                            ? SelectServerModalPage.BuildUrl(this.ApplicationId, this.PlanActionGroupId, this.ActionSeq.Value)
                            : SelectServerModalPage.BuildUrl(this.ApplicationId, this.PlanActionGroupId, this.ActionType));
                        return false;
                    }
                }
            }

            if (actionType != null)
            {
                if (!actionType.IsSubclassOf(typeof(ActionBase)) || actionType.IsAbstract)
                    throw new ArgumentException("actionType");
            }

            return true;
        }
        private void CreateEditorControls()
        {
            var plan = this.Plan;

            // The action can be edited only while the plan is not in use (indicator "N") and the
            // user may manage pipelines in the plan's environment. Otherwise the warning box shows
            // and the editor host is disabled.
            bool isEditable = plan.InUse_Indicator == "N" && Web.Security.WebUserContext.Current.IsAuthorizedForTask(Web.Security.SecuredTask.PipelineManage, plan.Environment_Id);

            var divH1Links = new HtmlGenericControl("div")
            {
                Controls =
                {
                    new LiteralControl("<span style=\"position:absolute;right:10px;\">"),
                    new LiteralControl("<a onclick=\"window.open('/Help/ReplacementText.aspx','','width=800,height=600,location=no,menubar=no,toolbar=no,resizable=yes,scrollbars=yes'); return false;\" href=\"/Help/ReplacementText.aspx\" target=\"_blank\">Action Form Help "),
                    new Image { ImageAlign = ImageAlign.AbsMiddle, ImageUrl = Privobex.Web.Controls.IconImage.GetIconImageUrl(PrivobexLibIcons.F3Silk.Help, Icons.IconDimensions.d16x16) },
                    new LiteralControl("</a></span>")
                }
            };
            // Relative positioning lets the absolutely positioned help link sit against this div's
            // right edge.
            divH1Links.Style.Add("position", "relative");
            divH1Links.Style.Add("margin-bottom", "10px");

            // Kept in a field so SetTitles can fill in the extension description during OnLoad.
            this.divSubH1 = new HtmlGenericControl("div") { ID = "divSubH1" };
            this.divSubH1.Attributes.Add("class", "subH1");

            this.ctlActiveInfoBox = new InfoBox
            {
                BoxType = InfoBox.InfoBoxTypes.Warning,
                Visible = !isEditable,
                Controls =
                {
                    new LiteralControl("<h2>Execution in Progress</h2>"),
                    new LiteralControl("<p>This action is used in a currently-executing build promotion and therefore may not be modified.</p>")
                }
            };

            this.ctlActionEditorHost = new ActionEditorHost
            {
                ID = "ctlActionEditorHost",
                Enabled = isEditable
            };

            // The controls render in this order: help link, subheading, warning, editor.
            this.MainContent.Add(divH1Links, this.divSubH1, this.ctlActiveInfoBox, this.ctlActionEditorHost);
        }
        private void InitializeActionEditor()
        {
            // Supplies the group row and its actions, which both branches pass into the editor
            // context.
            var result = DB.Plans_GetDeploymentPlanActionGroup(this.PlanActionGroupId);
            int? serverId = this.ServerId;
            int? actionSeq = this.ActionSeq;
            int? providerId = this.ProviderId;
            string serverVarName = this.ServerVariableName;

            if (actionSeq.HasValue)
            {
                var actionDetail = StoredProcs.Plans_GetAction(this.PlanId, actionSeq).Execute().FirstOrDefault();

                // Query-string values take precedence over the stored action's server id and
                // variable name.
                serverId ??= actionDetail.Server_Id;
                serverVarName = Util.CoalesceStr(serverVarName, actionDetail.Server_Variable_Name);
                // An explicit ServerId in the query string clears any variable name, so a chosen
                // server replaces a stored variable. Example: stored Server_Id 5 with a variable
                // name, query ServerId 7, gives serverId 7, no variable name, and server 7's row.
                if (this.ServerId != null)
                    serverVarName = null;

                // Only configurations that deserialize to a source-control provider-based action
                // supply a provider id; for anything else the cast yields null and providerId
                // stays as given.
                var action = Persistence.DeserializeFromPersistedObjectXml(actionDetail.Action_Configuration) as ProviderBasedAction<SourceControlProviderBase>;
                if (action != null)
                    providerId ??= action.ProviderId;

                // A server row is looked up only when a server id is known and no variable name is
                // set. Once a variable name is present, it wins and the server passed is null.
                this.ctlActionEditorHost.Initialize(
                    actionDetail,
                    new ActionEditorContext(
                        result.DeploymentPlanActionGroups_Extended.First(),
                        result.ActionGroupActions_Extended,
                        serverId.HasValue && string.IsNullOrEmpty(serverVarName) ? StoredProcs.Environments_GetServer(serverId).Execute().Servers.FirstOrDefault() : null,
                        providerId,
                        serverVarName,
                        this.ApplicationId,
                        this.EnvironmentId
                    )
                );
            }
            else
            {
                // A new action is created from the validated type, with the same context rules as
                // an edit except that nothing is taken from a stored action.
                this.ctlActionEditorHost.Initialize(
                    this.ActionType,
                    new ActionEditorContext(
                        result.DeploymentPlanActionGroups_Extended.First(),
                        result.ActionGroupActions_Extended,
                        serverId.HasValue && string.IsNullOrEmpty(serverVarName) ? StoredProcs.Environments_GetServer(serverId).Execute().Servers.FirstOrDefault() : null,
                        providerId,
                        serverVarName,
                        this.ApplicationId,
                        this.EnvironmentId
                    )
                );
            }

            // The modal closes once the editor reports that the action was saved.
            this.ctlActionEditorHost.ExtensionSaved += (s, e) =>
                {
                    this.CloseModalWindow(false);
                };
        }
        /// <summary>
        /// Relies on the editor host initialized in OnInit to report which extension type it is
        /// editing, and on divSubH1 created in PreInit.
        /// </summary>
        private void SetTitles()
        {
            var metadata = BuildMaster.Extensibility.ExtensionsManager.GetComponent(this.ctlActionEditorHost.ExtensionType);
            this.Title = metadata.Name;
            this.divSubH1.InnerText = metadata.Description;
        }
    }
}
