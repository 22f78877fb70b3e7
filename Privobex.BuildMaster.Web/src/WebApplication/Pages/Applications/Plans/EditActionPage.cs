/*
 * Serves a modal page for editing one action in a deployment plan's action group, either an
 * existing action picked by its sequence number or a new action of a given type. The page
 * lifecycle drives it in order: pre-init checks the query arguments and builds the info box and
 * editor host, init loads the group and action data into that host, and load sets the title from
 * the host's extension type. Edit access depends on whether the group is flagged as in use and on
 * the user's rights for its environment. A successful save closes the modal window.
 */
using System;
using System.Linq;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.Actions;
using Privobex.BuildMaster.Extensibility.Providers.SourceControl;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web.Controls;
using Privobex.Web.PageFree;
using Privobex.Web.HttpArgs;
using Privobex.BuildMaster.Web.ActionTemplates;
using Privobex.Web.ClientResources;
using Privobex.BuildMaster.Web.Controls.PageTemplates;
using Privobex.BuildMaster.Web.WebApplication.Pages.Help;
using InfoBox = Privobex.BuildMaster.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Plans
{
    [CanonicalUrl("/plans/edit-action")]
    [SecuredTaskRequired(SecuredTask.AddRemoveEditActionTemplates)]
    [Tag("deployment-plans")]
    [ModalPage(MinimumWidth = 640, MinimumHeight = 400)]
    internal sealed class EditActionPage : CanonicalPageBase, IScopedByApplication, IScopedByEnvironment
    {
        /// <summary>
        /// Lazily loaded action group row; ApplicationId, EnvironmentId and PlanId all read through
        /// it.
        /// </summary>
        private Lazy<Data.Tables.PlanActionGroups_Extended> plan;
        private InfoBox ctlActiveInfoBox;
        private ActionEditorHost ctlActionEditorHost;

        public EditActionPage()
        {
            // The stored procedure runs only when Plan is first read, not at construction, and the
            // first row of the result is taken.
            this.plan = new Lazy<Data.Tables.PlanActionGroups_Extended>(() => Data.StoredProcs.Plans_GetPlanActionGroup(this.PlanActionGroupId).Execute().PlanActionGroups_Extended.First());
        }

        public override ResourceVersion TargetClientResourceVersion => PrivobexLibCR.Versions.jq171;

        int? IScopedByApplication.ApplicationId => this.ApplicationId;
        int? IScopedByEnvironment.EnvironmentId => this.EnvironmentId;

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

        private int ApplicationId => this.Plan.Application_Id;
        private int EnvironmentId => this.Plan.Environment_Id;
        private int PlanId => this.Plan.Plan_Id;
        private Data.Tables.PlanActionGroups_Extended Plan => this.plan.Value;

        /// <summary>
        /// Builds the URL for editing an existing action identified by its sequence in the group;
        /// optional arguments are passed through as given, including nulls.
        /// </summary>
        public static string BuildUrl(int planActionGroupId, int actionSeq, int? providerId = null, int? serverId = null, string serverVariableName = null)
        {
            return BuildBaseUrl<EditActionPage>(new[]
            {
                Arg("PlanActionGroupId", planActionGroupId),
                Arg("ActionSeq", actionSeq),
                Arg("ProviderId", providerId),
                Arg("ServerId", serverId),
                Arg("ServerVariableName", serverVariableName)
            });
        }

        /// <summary>
        /// Builds the URL for creating a new action of the given type, with an optional script id
        /// that the sequence-based overload lacks.
        /// </summary>
        public static string BuildUrl(int planActionGroupId, Type actionType, int? providerId = null, int? serverId = null, string serverVariableName = null, int? scriptId = null)
        {
            return BuildBaseUrl<EditActionPage>(new[]
            {
                Arg("PlanActionGroupId", planActionGroupId),
                Arg("ActionType", actionType),
                Arg("ProviderId", providerId),
                Arg("ServerId", serverId),
                Arg("ServerVariableName", serverVariableName),
                Arg("ScriptId", scriptId)
            });
        }

        protected override void OnPreInit(EventArgs e)
        {
            base.OnPreInit(e);

            // ValidateInput either returns true or throws, so the editor controls are created
            // whenever the arguments pass.
            if (this.ValidateInput())
                this.CreateEditorControls();
        }
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // Runs after OnPreInit, so ctlActionEditorHost already exists here.
            this.InitializeActionEditor();
        }
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            this.SetTitles();
        }

        private bool ValidateInput()
        {
            var actionType = this.ActionType;

            // At least one of ActionSeq or ActionType must be supplied; with both present, the
            // sequence branch in InitializeActionEditor wins.
            if (this.ActionSeq == null && actionType == null)
                throw new ArgumentException("actionSeq");

            // A supplied type must be a concrete subclass of ActionBase.
            if (actionType != null && (!actionType.IsSubclassOf(typeof(ActionBase)) || actionType.IsAbstract))
                throw new ArgumentException("actionType");

            return true;
        }
        public override string GetHelpUrl()
        {
            return ActionHelpPage.BuildUrl(this.ctlActionEditorHost.ExtensionType, ApplicationId);
        }

        private void CreateEditorControls()
        {
            var plan = this.Plan;

            // Editing requires the group's in-use flag to be "N" and the user to hold the
            // action-template task for the group's environment; otherwise the attention box is
            // shown and the editor is disabled.
            var canEdit = plan.InUse_Indicator == "N" && WebUserContext.Current.IsAuthorizedForTask(SecuredTask.AddRemoveEditActionTemplates, plan.Environment_Id);
            this.ctlActiveInfoBox = new InfoBox
            {
                BoxType = InfoBox.InfoBoxTypes.Attention,
                Visible = !canEdit,
                Controls = 
                {
                    new LiteralControl("<h2>Execution in Progress</h2>"),
                    new LiteralControl("<p>This action is used in a currently-executing build promotion and therefore may not be modified.</p>")
                }
            };

            this.ctlActionEditorHost = new ActionEditorHost { ID = "ctlActionEditorHost", Enabled = canEdit };

            this.MainContent.Add(this.ctlActiveInfoBox, this.ctlActionEditorHost);
        }
        private void InitializeActionEditor()
        {
            var data = Data.StoredProcs.Plans_GetPlanActionGroup(this.PlanActionGroupId).Execute();

            int? serverId = this.ServerId;
            string serverVariableName = this.ServerVariableName;

            // An existing action is edited when a sequence is given; otherwise a new action of
            // ActionType is started.
            if (this.ActionSeq != null)
            {
                var action = Data.StoredProcs.Plans_GetAction(this.PlanId, ActionSeq).Execute().FirstOrDefault();

                // Values from the query string take precedence, and the stored action supplies the
                // defaults.
                serverId = serverId ?? action.Server_Id;
                serverVariableName = Util.CoalesceStr(serverVariableName, action.Server_Variable_Name);

                // An explicit ServerId in the query clears the variable name, so a concrete server
                // is used. For example, ServerId=5 yields serverId 5 with no variable name, and
                // server 5 is then looked up.
                if (this.ServerId != null)
                    serverVariableName = null;

                // Only configurations that deserialize as a source-control provider-based action
                // contribute a provider id; any other type yields null from the cast, leaving the
                // query value unchanged.
                var providerAction = Util.Persistence.DeserializeFromPersistedObjectXml(action.Action_Configuration) as ProviderBasedAction<SourceControlProviderBase>;
                int? providerId = this.ProviderId;
                if (providerAction != null)
                    providerId = providerId ?? providerAction.ProviderId;

                this.ctlActionEditorHost.Initialize(
                    action, 
                    new Controls.Extensions.Internal.ActionEditorContext(
                        data.PlanActionGroups_Extended.First(),
                        data.PlanActions_Extended, 
                        (serverId.HasValue && string.IsNullOrEmpty(serverVariableName)) ? Data.StoredProcs.Environments_GetServer(serverId, 0).Execute().Servers.FirstOrDefault() : null, 
                        providerId,
                        serverVariableName
                    )
                );

            }
            else
            {
                this.ctlActionEditorHost.Initialize(
                    this.ActionType, 
                    new Controls.Extensions.Internal.ActionEditorContext(
                        data.PlanActionGroups_Extended.First(),
                        data.PlanActions_Extended, 
                        (serverId.HasValue && string.IsNullOrEmpty(serverVariableName)) ? Data.StoredProcs.Environments_GetServer(serverId, 0).Execute().Servers.FirstOrDefault() : null, 
                        this.ProviderId, 
                        serverVariableName
                    )
                );
            }

            // Closes the modal window once the host reports a successful save.
            this.ctlActionEditorHost.ExtensionSaved += (s, e) => this.CloseModalWindow(false);
        }

        private void SetTitles()
        {
            // Depends on InitializeActionEditor having set the host's extension type during
            // OnInit; the title comes from that type's ActionProperties name.
            var props = Util.Reflection.GetCustomAttribute<ActionPropertiesAttribute>(this.ctlActionEditorHost.ExtensionType);

            this.Title = props.Name;
        }
    }
}
