/*
 * Serves a modal page that edits an existing deployment plan action or creates a new action of a
 * given type inside a plan action group. The query string picks the mode: ActionSeq opens a stored
 * action, while ActionType alone starts a new one. During PreInit the arguments are validated and
 * the editor host control is added; during Init the group data is loaded and the host is
 * initialized with an ActionEditorContext; during Load the page title is taken from the editor's
 * extension type. A successful save closes the modal window.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Privobex.Agents;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.Actions;
using Privobex.BuildMaster.Extensibility.Providers.SourceControl;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.Controls.Extensions.Internal;
using Privobex.BuildMaster.Web.Security;
using Privobex.Documentation;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using InfoBox = Privobex.BuildMaster.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Plans
{
    [ModalPage(MinimumWidth = 640, MinimumHeight = 400)]
    [CanonicalUrl("/plans/edit-action")]
    [Tag("deployment-plans")]
    internal sealed class EditActionPage : PlanActionGroupPageBase
    {
        /// <summary>
        /// Created in CreateEditorControls during PreInit and initialized in OnInit; it stays null
        /// when the plan action group does not exist.
        /// </summary>
        private ActionEditorHost ctlActionEditorHost;

        /// <summary>
        /// Identifies a stored action in the group; when present, InitializeActionEditor edits that
        /// action and ignores ActionType.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public int? ActionSeq { get; set; }
        /// <summary>
        /// Must be a concrete subclass of ActionBase, as checked in ValidateInput.
        /// </summary>
        [QualifiedTypeQueryStringArgument(IsOptional = true)]
        public Type ActionType { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? ProviderId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? ServerId { get; set; }
        /// <summary>
        /// When this is non-empty, no server record is loaded into the editor context.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public string ServerVariableName { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? ScriptId { get; set; }

        /// <summary>
        /// Builds the URL for editing a stored action, identified by its group ID and sequence
        /// number.
        /// </summary>
        public static string BuildUrl(int planActionGroupId, int actionSeq, int? providerId = null, int? serverId = null, string serverVariableName = null)
        {
            return BuildBaseUrl<EditActionPage>(
                Arg(nameof(PlanActionGroupId), planActionGroupId),
                Arg(nameof(ActionSeq), actionSeq),
                Arg(nameof(ProviderId), providerId),
                Arg(nameof(ServerId), serverId),
                Arg(nameof(ServerVariableName), serverVariableName)
            );
        }

        /// <summary>
        /// Builds the URL for adding a new action of the given type to the group.
        /// </summary>
        public static string BuildUrl(int planActionGroupId, Type actionType, int? providerId = null, int? serverId = null, string serverVariableName = null, int? scriptId = null)
        {
            return BuildBaseUrl<EditActionPage>(
                Arg(nameof(PlanActionGroupId), planActionGroupId),
                Arg(nameof(ActionType), actionType),
                Arg(nameof(ProviderId), providerId),
                Arg(nameof(ServerId), serverId),
                Arg(nameof(ServerVariableName), serverVariableName),
                Arg(nameof(ScriptId), scriptId)
            );
        }

        /// <summary>
        /// The host control is added here so that it already exists when OnInit initializes it.
        /// ValidateInput throws instead of returning false, so any request that gets past it adds
        /// the editor.
        /// </summary>
        protected override void OnPreInit(EventArgs e)
        {
            base.OnPreInit(e);

            if (this.ValidateInput())
            {
                this.CreateEditorControls();
            }
        }

        /// <summary>
        /// Depends on ctlActionEditorHost having been created during PreInit.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            this.InitializeActionEditor();
        }

        /// <summary>
        /// Runs after OnInit, so the host's ExtensionType is already set when the title is read.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            this.SetTitles();
        }

        /// <summary>
        /// Left empty so the base implementation does not run; the page content comes from
        /// CreateEditorControls instead.
        /// </summary>
        protected override void CreateChildControls()
        {
        }

        /// <summary>
        /// Both viewing and managing plans must be allowed for the page's application and
        /// environment. If both are denied, the ViewPlan denial is the one reported.
        /// </summary>
        public override void ValidatePrivileges()
        {
            BuildMasterSecuredTask manageTask = BuildMasterSecuredTask.Plans_ManagePlans;

            bool canView = WebUserContext.CanPerformTask(BuildMasterSecuredTask.ViewPlan, null, this.ApplicationId, this.EnvironmentId);
            bool canManage = WebUserContext.CanPerformTask(manageTask, null, this.ApplicationId, this.EnvironmentId);

            if (canView && canManage) return;

            if (!canView)
            {
                throw new SecuredTaskDeniedException(BuildMasterSecuredTask.ViewPlan, WebUserContext.UserInfo.Name);
            }

            if (!canManage)
            {
                throw new SecuredTaskDeniedException(manageTask, WebUserContext.UserInfo.Name);
            }
        }

        private bool ValidateInput()
        {
            Type actionType = this.ActionType;
            // At least one of the two arguments is required. For example, a URL with neither
            // ActionSeq nor ActionType fails here.
            if (this.ActionSeq == null && actionType == null) throw new ArgumentException("actionSeq");

            if (actionType != null)
            {
                // IsSubclassOf is false for ActionBase itself, so ActionBase is rejected along
                // with abstract types.
                if (!actionType.IsSubclassOf(typeof(ActionBase)) || actionType.IsAbstract)
                    throw new ArgumentException("actionType");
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
            // When the group is missing, an error box is shown and no editor host is added.
            if (this.PlanActionGroup == null)
            {
                this.MainContent.Add(
                    new InfoBox(InfoBoxType.Error, new P("Plan Action Group (ID=" + this.PlanActionGroupId + ") does not exist."))
                );
                return;
            }

            this.ctlActionEditorHost = new ActionEditorHost
            {
                ID = "ctlActionEditorHost",
            };
            this.MainContent.Add(ctlActionEditorHost);
        }

        private void InitializeActionEditor()
        {
            var ds = DB.Plans_GetDeploymentPlanActionGroup(this.PlanActionGroupId);

            int? serverId = this.ServerId;
            int? providerId = this.ProviderId;
            string serverVariableName = this.ServerVariableName;

            if (this.ActionSeq != null)
            {
                var actionDetail = DB.Plans_GetAction(this.PlanActionGroup.ActionGroup_Id, this.ActionSeq);

                // Values from the query string take priority; the stored server ID and variable
                // name only fill the gaps.
                serverId = serverId ?? actionDetail.Server_Id;
                serverVariableName = Util.CoalesceStr(serverVariableName, actionDetail.Server_Variable_Name);
                // An explicit ServerId in the query string clears the variable name. For example,
                // ServerId=5 with a stored variable name gives a null name, so server 5 is loaded.
                if (this.ServerId != null)
                    serverVariableName = null;

                // The provider ID is taken from the stored configuration only when it deserializes
                // as a source-control provider-based action and no provider was given in the query
                // string.
                var providerBasedAction = Persistence.DeserializeFromPersistedObjectXml(actionDetail.Action_Configuration) as ProviderBasedAction<SourceControlProviderBase>;
                if (providerBasedAction != null)
                    providerId = providerId ?? providerBasedAction.ProviderId;
                    
                // The server row is loaded only when a server ID is known and the variable name is
                // empty; otherwise the context gets null.
                ctlActionEditorHost.Initialize(
                        actionDetail,
                        new ActionEditorContext(
                            ds.DeploymentPlanActionGroups_Extended.First(),
                            ds.ActionGroupActions_Extended,
                            serverId != null && string.IsNullOrEmpty(serverVariableName) 
                                ? DB.Servers_GetServer(serverId).Servers.FirstOrDefault() 
                                : null,
                            providerId,
                            serverVariableName,
                            ApplicationId,
                            EnvironmentId
                        )
                );
            }
            else
            {
                // A new action gets the query-string server, provider and variable name unchanged.
                ctlActionEditorHost.Initialize(
                    this.ActionType,
                    new ActionEditorContext(
                        ds.DeploymentPlanActionGroups_Extended.First(),
                        ds.ActionGroupActions_Extended,
                        serverId != null && string.IsNullOrEmpty(serverVariableName) 
                            ? DB.Servers_GetServer(serverId).Servers.FirstOrDefault() 
                            : null,
                        providerId,
                        serverVariableName,
                        ApplicationId,
                        EnvironmentId
                    )
                );
            }

            // Attached after initialization, so that any save closes the modal window.
            ctlActionEditorHost.ExtensionSaved += (s, e) => this.CloseModalWindow(false);
        }

        private void SetTitles()
        {
            // The title is the DisplayName declared on the action type that the editor hosts.
            var displayNameAttr = AhReflection.GetCustomAttribute<DisplayNameAttribute>(ctlActionEditorHost.ExtensionType);
            this.Title = displayNameAttr.DisplayName;
        }
    }
}
