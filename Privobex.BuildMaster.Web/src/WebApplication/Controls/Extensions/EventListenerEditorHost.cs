/*
 * Edits an event listener in one of two modes: as a stored listener record with application,
 * application-group and stage filters, or as a post-deployment event inside a pipeline stage. The
 * three Initialize overloads choose the mode: by listener ID loads the record and its filters, by
 * pipeline, stage and index loads the listener from the pipeline, and by type starts a new
 * listener with an optional pipeline. Whether pipelineId is set decides what CreateChildControls
 * shows and where SaveExtension writes. For email listeners, the address box is editable only with
 * the add/edit/remove permission; without it the box is read-only and its text is not copied into
 * the listener. The owner is resolved from the stored record, then the extension, then the current
 * user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.EventListeners;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Security;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.Controls.Extensions.Internal;
using Privobex.BuildMaster.Web.Security;
using Privobex.Data;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Extensibility.UserDirectories;
using System.ComponentModel;
using Tables = Privobex.BuildMaster.Data.Tables;
#pragma warning disable 1591

namespace Privobex.BuildMaster.Web.WebApplication.Controls.Extensions
{
    internal sealed class EventListenerEditorHost : ExtensionEditorHostBase<EventListenerBase>
    {
        private CheckBox chkActive;
        private ValidatingTextBox txtEmailAddresses;
        private TagTextBox txtApplications;
        private TagTextBox txtApplicationGroups;
        private TagTextBox txtStages;
        private Tables.EventListeners listener;
        /// <summary>
        /// These three filter lists are set only by the load-by-ID overload; when they are null,
        /// CreateChildControls preselects no tags.
        /// </summary>
        private IEnumerable<int> applicationIds;
        private IEnumerable<int> applicationGroupIds;
        private IEnumerable<string> stages;
        /// <summary>
        /// These fields are set only for pipeline mode. index stays null for a new pipeline
        /// listener and is passed through unchanged to the pipeline API.
        /// </summary>
        private int? pipelineId;
        private string stageName;
        private int? index;

        /// <summary>
        /// Lazy, so each query runs at most once per control instance and only when first read. The
        /// results fill the tag choices and also map selected names back to IDs on save.
        /// </summary>
        private Lazy<IEnumerable<Tables.Applications_Extended>> applications = new Lazy<IEnumerable<Tables.Applications_Extended>>(() => DB.Applications_GetApplications());
        private Lazy<IEnumerable<Tables.ApplicationGroups>> applicationGroups = new Lazy<IEnumerable<Tables.ApplicationGroups>>(() => DB.ApplicationGroups_GetApplicationGroups());
        /// <summary>
        /// Created at field initialization, so its Controls collection already exists whenever
        /// InstantiateExtensionEditor hands it to the editor; CreateChildControls adds the active
        /// checkbox to the same collection.
        /// </summary>
        private Div divAdditionalOptions = new Div();

        internal string OwnerUsername { get; private set; }

        protected override string FriendlyExtensionComponentName => "Event Listener";
        /// <summary>
        /// GetCustomAttribute returns null when the type has no DisplayNameAttribute, so this
        /// throws a NullReferenceException for such a type.
        /// </summary>
        public string ExtensionsName
        {
            get { return this.ExtensionType.GetCustomAttribute<DisplayNameAttribute>().DisplayName; }
        }

        #region Methods

        /// <summary>
        /// Single throws unless exactly one listener row comes back. The ID lists are copied with
        /// ToList so later reads do not re-enumerate the query result.
        /// </summary>
        public void Initialize(int eventListenerId)
        {
            var result = DB.EventListeners_GetEventListener(eventListenerId);

            this.listener = result.EventListeners.Single();
            this.applicationIds = result.EventListenerApplications.Select(a => a.Application_Id).ToList();
            this.applicationGroupIds = result.EventListenerApplicationGroups.Select(g => g.ApplicationGroup_Id).ToList();
            this.stages = result.EventListenerStages.Select(s => s.PipelineStage_Name).ToList();

            this.InitializeExisting(this.listener.EventListener_Configuration);

            this.OwnerUsername = this.listener.Owner_User_Name;
        }

        /// <summary>
        /// Validation runs in order: pipeline, then stage, then index, each with its own exception.
        /// The owner here is the current user, not a stored value.
        /// </summary>
        public void Initialize(int pipelineId, string stageName, int index)
        {
            this.pipelineId = pipelineId;
            this.stageName = stageName;
            this.index = index;
            var pipeline = Pipeline.CreateFromId(pipelineId);
            if (pipeline == null)
                throw new ArgumentException($"Pipeline (ID={ pipelineId }) not found.", nameof(pipelineId));

            var stage = pipeline.Stages.TryGetStage(stageName);
            if (stage == null)
                throw new InvalidOperationException($"Stage { stageName } does not exist in { pipeline.Name } pipeline.");

            if (index >= stage.PostDeploymentEventListeners.Count)
                throw new IndexOutOfRangeException($"Post-deployment event index { index } not found in { pipeline.Name } pipeline stage { stageName }.");

            var listener = stage.PostDeploymentEventListeners[index];

            this.InitializeExistingInstance(listener);

            this.OwnerUsername = WebUserContext.UserInfo.Name;
        }
        /// <summary>
        /// A null pipelineId gives a new stored-record listener, and index stays null.
        /// </summary>
        public void Initialize(Type eventListenerType, int? pipelineId, string stageName)
        {
            this.pipelineId = pipelineId;
            this.stageName = stageName;
            this.InitializeNew(eventListenerType);
        }

        #endregion

        #region UI Members

        protected override void CreateChildControls()
        {
            // The checkbox defaults to checked when no record is loaded. It is hidden in pipeline
            // mode, where SaveExtension never reads it.
            this.chkActive = new CheckBox { Text = "Event listener is active", Checked = (bool)(listener?.Active_Indicator ?? (YNIndicator)true), Visible = !this.pipelineId.HasValue };
            // The default text is the user's own address; the box stays read-only unless the
            // permission check below unlocks it.
            this.txtEmailAddresses = new ValidatingTextBox { DefaultText = WebUserContext.UserInfo.EmailAddress, ReadOnly = true };

            var emailListener = this.Extension as EmailEventListenerBase;
            // Existing addresses are shown one per line, and a null list shows nothing.
            if (emailListener != null)
                this.txtEmailAddresses.Text = string.Join(Environment.NewLine, emailListener.EmailAddresses ?? new string[0]);
            if (WebUserContext.CanPerformTask(BuildMasterSecuredTask.EventListeners_AddEditRemove))
            {
                this.txtEmailAddresses.TextMode = TextBoxMode.MultiLine;
                this.txtEmailAddresses.Rows = 3;
                this.txtEmailAddresses.ReadOnly = false;
            }

            this.txtApplications = new TagTextBox
            {
                DefaultText = "all applications",
                Tags = this.applications.Value.Select(a => a.Application_Name),
                AllowTagCreation = false
            };
            // Stored IDs are mapped to names for preselection; an ID with no matching application
            // simply selects nothing.
            if (this.applicationIds != null)
                this.txtApplications.SelectedTags.AddRange(this.applications.Value.Where(a => this.applicationIds.Contains(a.Application_Id)).Select(a => a.Application_Name));

            this.txtApplicationGroups = new TagTextBox
            {
                DefaultText = "all application groups",
                Tags = this.applicationGroups.Value.Select(a => a.ApplicationGroup_Name),
                AllowTagCreation = false
            };
            if (this.applicationGroupIds != null)
                this.txtApplicationGroups.SelectedTags.AddRange(this.applicationGroups.Value.Where(a => this.applicationGroupIds.Contains(a.ApplicationGroup_Id)).Select(a => a.ApplicationGroup_Name));

            // Stage names come from past executions. Unlike applications and groups, new tags are
            // allowed here, so an unseen stage name can be typed in.
            this.txtStages = new TagTextBox
            {
                DefaultText = "all stages",
                Tags = from s in DB.BuildExecutions_GetPipelineStageNames() select s.PipelineStage_Name,
                AllowTagCreation = true
            };
            if (this.stages != null)
                this.txtStages.SelectedTags.AddRange(this.stages);

            // put existing options and editor-created option tags in .innerhtml of additional options
            this.divAdditionalOptions.Controls.Add(new Div(this.chkActive));

            // onFlyController decides whether the three filters are shown. It is false in pipeline
            // mode and true for a new stored listener. For a loaded record it is true only when
            // both its build-step and workflow-step workflow IDs are null.
            bool onFlyController = false;
            if (!this.pipelineId.HasValue)
            {
                if (this.listener != null)
                    onFlyController = listener.BuildStep_Workflow_Id == null && listener.WorkflowStep_Workflow_Id == null;
                else
                    onFlyController = true;
            }

            // The warning appears only for email listener types when the user has no email address
            // and the address box stayed read-only.
            this.Controls.Add(
                new InfoBox(InfoBoxType.Warning, new P("Your account does not have an email address associated with it, and you do not have permission to create event listeners for emails other than your own"))
                {
                    Visible = this.ExtensionType.IsSubclassOf(typeof(EmailEventListenerBase)) && string.IsNullOrEmpty(this.txtEmailAddresses.DefaultText) && this.txtEmailAddresses.ReadOnly
                },
                new SlimFormField("Applications filter:", this.txtApplications)
                {
                    Visible = onFlyController
                },
                new SlimFormField("Application groups filter:", this.txtApplicationGroups)
                {
                    Visible = onFlyController
                },
                new SlimFormField("Pipeline stages filter:", this.txtStages)
                {
                    Visible = onFlyController
                },
                new SlimFormField("Email addresses:", this.txtEmailAddresses)
                {
                    HelpText = "Enter one email per line.",
                    Visible = this.ExtensionType.IsSubclassOf(typeof(EmailEventListenerBase))
                },
                this.ExtensionEditor,
                new SlimFormField("Additional options:", this.divAdditionalOptions),
                new ActionButtonContainer(this.SaveButton, new CloseModalButtonLink())
            );
        }

        /// <summary>
        /// Gives event listener editors the shared options div, so the options they add appear next
        /// to the active checkbox under "Additional options".
        /// </summary>
        protected override ExtensionEditorBase<EventListenerBase> InstantiateExtensionEditor()
        {
            var editor = base.InstantiateExtensionEditor();
            // set the additional options
            if (editor is EventListenerEditorBase eventEditor)
                eventEditor.AdditionalOptionControls = this.divAdditionalOptions.Controls;

            return editor;
        }

        protected override EventListenerBase CreateExtensionFromExtensionEditor()
        {
            var listener = base.CreateExtensionFromExtensionEditor();

            var emailListener = listener as EmailEventListenerBase;
            if (emailListener != null)
            {
                if (WebUserContext.CanPerformTask(BuildMasterSecuredTask.EventListeners_AddEditRemove))
                {
                    emailListener.EmailAddresses = (this.txtEmailAddresses.Text ?? "")
                        .Split(new[] { ',', ';', '\n' })
                        .Select(s => s.Trim())
                        .Where(s => !string.IsNullOrEmpty(s))
                        .ToArray();
                }
            }

            // Candidate owners are passed in precedence order: the loaded record's owner, the
            // built listener's own owner, then the current user.
            listener.OwnerUsername = AH.CoalesceString(this.listener?.Owner_User_Name, listener.OwnerUsername, WebUserContext.UserInfo.Name);

            return listener;
        }
        protected override void SaveExtension()
        {
            var ownerUser = AH.CoalesceString(this.listener?.Owner_User_Name, this.Extension?.OwnerUsername, WebUserContext.UserInfo.Name);
            // This throws a NullReferenceException if the listener type lacks a
            // DescriptionAttribute.
            var extensionName = this.ExtensionType.GetCustomAttribute<DescriptionAttribute>().Description;

            // In pipeline mode the listener is written into the stage's post-deployment events,
            // and the listener table is not touched.
            if (this.pipelineId.HasValue)
            {
                API.Pipelines.CreateOrUpdatePostDeploymentEvent(this.pipelineId.Value, this.stageName, this.Extension, this.index);
                return;
            }

            // Selected names are resolved back to IDs and comma-joined in the order of the lazy
            // lists; for example, "Web" (3) and "Api" (8) give "3,8", and no selection gives "".
            // Stage names are free text, so they are joined with "|||" and that separator is
            // passed as well. A null listener ID creates a new record, and a non-null one updates
            // it.
            DB.EventListeners_CreateOrUpdateEventListener(
                extensionName,
                Persistence.SerializeToPersistedObjectXml(this.Extension),
                ownerUser,
                (YNIndicator)this.chkActive.Checked,
                string.Join(",", this.Extension.GetEventTypes()),
                string.Join(",", this.applications.Value.Where(a => (txtApplications.SelectedTags.Contains(a.Application_Name))).Select(a => a.Application_Id)),
                string.Join(",", this.applicationGroups.Value.Where(g => (txtApplicationGroups.SelectedTags.Contains(g.ApplicationGroup_Name))).Select(g => g.ApplicationGroup_Id)),
                string.Join("|||", this.txtStages.SelectedTags),
                "|||",
                this.listener?.EventListener_Id
            );
        }

        /// <summary>
        /// When exactly one stage filter was loaded, that stage names the context; otherwise the
        /// pipeline stage name is used, which is null for a loaded record with zero or several
        /// stages.
        /// </summary>
        protected override ExtensionEditorContext CreateEditorContext()
        {
            string inputName = (this.stages?.Count() == 1) ? this.stages.First() : this.stageName;

            return new EventListenerEditorContext(pipelineId, inputName);
        }

        #endregion
    }
}
