/*
 * Builds the modal form for creating or editing an automated build trigger. It combines common
 * fields (pipeline filter, name, variables, release filter, active flag) with the info box and
 * fields a derived class supplies. CreateChildControls creates the controls and wires the save
 * button. On click, the derived SaveAutomatedBuild runs, then each prompted variable is stored
 * against the returned schedule id, and the modal closes only when that id is non-null.
 * EnsureBuildImporter adds a build importer editor for the chosen pipeline once per page instance,
 * and GetBuildImporterXml reads from that editor. InitializeExisting writes into the controls, so
 * it needs CreateChildControls to have run first.
 */
using System;
using System.Linq;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Extensibility.BuildImporters;
using Privobex.BuildMaster.Extensibility.Variables;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Web.WebApplication.Controls.Extensions;
using Privobex.BuildMaster.Web.WebApplication.Controls.Variables;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Tables = Privobex.BuildMaster.Data.Tables;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds
{
    /// <summary>
    /// Base class for pages that provide UI for adding and editing automated builds.
    /// </summary>
    internal abstract class AutomatedBuildPageBase : ApplicationPageBase
    {
        /// <summary>
        /// These are assigned in CreateChildControls and are null before it runs.
        /// ctlBuildImporterEditorHost can stay null for good when no pipeline is chosen or the
        /// pipeline has no importer template.
        /// </summary>
        protected InfoBox ctlError;
        protected ValidatingTextBox txtName;
        protected CheckBox chkActive;
        protected VariablesPrompt ctlVariables;
        protected DropDownList ddlReleaseFilter;
        protected DropDownList ddlReleasePipelines;
        protected ValidatingTextBox txtReleaseNumber;
        protected PostBackButtonLink btnSave;
        protected BuildImporterEditorHost ctlBuildImporterEditorHost;

        /// <summary>
        /// Gets the nature of the schedule.
        /// </summary>
        protected abstract string ScheduleType { get; }
        /// <summary>
        /// Gets the form fields that must be included in addition to common fields.
        /// </summary>
        protected abstract SlimFormField[] ScheduleFields { get; }
        /// <summary>
        /// Gets the InfoBox control.
        /// </summary>
        protected abstract InfoBox GetInfoBox { get; }
        /// <summary>
        /// Save the automated build configurations in the UI.
        /// </summary>
        protected abstract int? SaveAutomatedBuild();

        /// <summary>
        /// Gets the Schedule_Id for use in editing an existing schedule.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public int? ScheduleId { get; set; }
        /// <summary>
        /// Gets or sets the Pipeline_Id for use in adding a new schedule for a specific pipeline.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public int? PipelineId { get; set; }

        /// <summary>
        /// Gets a value indicating whether the current action is editing an automated build.
        /// </summary>
        protected bool IsEditing => this.ScheduleId != null;

        /// <summary>
        /// Initializes the page for editing an existing schedule.
        /// </summary>
        /// <param name="schedule">Configuration information for existing schedule.</param>
        protected void InitializeExisting(Tables.BuildSchedules_Extended schedule)
        {
            if (schedule == null) throw new ArgumentNullException("schedule");

            this.txtName.Text = schedule.Schedule_Name;
            this.chkActive.Checked = schedule.Active_Indicator;
            // The stored code must match one of the four filter item values added in
            // CreateChildControls.
            this.ddlReleaseFilter.SelectedValue = schedule.ReleaseFilter_ReleaseType_Code;
            this.txtReleaseNumber.Text = schedule.ReleaseFilter_Release_Number;
            // When PipelineId comes from the query string, that pipeline item was already
            // preselected while building the list, so the stored pipeline is applied only when no
            // query value was given.
            if (!this.PipelineId.HasValue)
                this.ddlReleasePipelines.SelectedValue = schedule.ReleaseFilter_Pipeline_Id.ToString();
        }
        /// <summary>
        /// Gets the build importer XML from the build importer editor host.
        /// </summary>
        protected string GetBuildImporterXml()
        {
            // The host is ensured first, so it exists whenever the effective pipeline has an
            // importer template. Null is returned for "(any pipeline)" (id 0), a null id, or a
            // pipeline without a template.
            this.EnsureBuildImporter();
            return this.ctlBuildImporterEditorHost == null ? null : Privobex.Serialization.Persistence.SerializeToPersistedObjectXml(this.ctlBuildImporterEditorHost.CreateImporterFromEditor());
        }
        /// <summary>
        /// Displays an error message with string formating.
        /// </summary>
        /// <param name="messageFormat">The message format, like String.Format().</param>
        /// <param name="formatArgs">Format args.</param>
        protected void WriteError(string messageFormat, params object[] formatArgs)
        {
            // The message goes through string.Format, so literal braces must be doubled. Repeated
            // calls append further messages to the same box.
            this.ctlError.Controls.Add(new LiteralHtml(string.Format(messageFormat, formatArgs), true));
            // The box starts hidden with view state off, so a message shows only on the request
            // that wrote it.
            this.ctlError.Visible = true;
        }

        protected override void CreateChildControls()
        {
            // The title switches between the Edit and Create New wording based on whether
            // ScheduleId was given, and inserts the derived ScheduleType.
            this.Title = $"{(this.IsEditing ? "Edit" : "Create New ")} {this.ScheduleType} Build Trigger";

            this.ctlError = new InfoBox { BoxType = InfoBoxType.Error, Visible = false, EnableViewState = false };
            this.txtName = new ValidatingTextBox { MaxLength = 100, Required = true };
            // Only "S" reveals the release number box, through the script added further down.
            this.ddlReleaseFilter = new DropDownList
            {
                ID = "ddlReleaseFilter",
                Items =
                {
                    new ListItem("All Active Releases", "A"),
                    new ListItem("Newest Active Release", "N"),
                    new ListItem("Oldest Active Release", "O"),
                    new ListItem("Specific Release...", "S")
                }
            };
            // AutoPostBack makes a pipeline change post back, so EnsureBuildImporter can use the
            // new selection. The value "0" means any pipeline and yields no importer editor.
            this.ddlReleasePipelines = new DropDownList
            {
                AutoPostBack = true,
                Items = { new ListItem("(any pipeline)", "0") }
            };
            // Suggestions are the release numbers of this application's active releases.
            this.txtReleaseNumber = new ValidatingTextBox
            {
                AutoCompleteValues = DB.Releases_GetReleasesSlim(this.ApplicationId, ReleaseStatus.Active).Select(r => r.Release_Number)
            };

            // Lists global pipelines (null Application_Id) and this application's own. Sort key 0
            // puts application pipelines before global ones, and each group is sorted by name. An
            // item is preselected only when its id equals PipelineId; with no PipelineId nothing
            // matches and "(any pipeline)" stays first.
            foreach (var p in DB.Pipelines_GetPipelines().Where(p => p.Application_Id == null || p.Application_Id == this.ApplicationId).OrderBy(p => p.Application_Id != null ? 0 : 1).ThenBy(p => p.Pipeline_Name).Select(p =>
            {
                // Global pipelines are labelled with a "GLOBAL::" prefix to tell them apart from
                // same-named application pipelines.
                var item = new ListItem((p.Application_Id == null ? "GLOBAL::" : "") + p.Pipeline_Name, p.Pipeline_Id.ToString());
                item.Selected = p.Pipeline_Id == this.PipelineId;
                return item;
            }))
            {
                this.ddlReleasePipelines.Items.Add(p);
            }

            this.chkActive = new CheckBox { Checked = true, Text = "This build trigger will execute" };
            // Prompts for the build variables of the application's default release template. The
            // name "Default" is used when the configuration or its name is null, and an empty list
            // is used when no template is loaded.
            this.ctlVariables = new VariablesPrompt(global::Privobex.BuildMaster.Applications.ReleaseTemplate.LoadFromRaft((global::Privobex.BuildMaster.ApplicationId)this.ApplicationId, global::Privobex.BuildMaster.Applications.ApplicationConfiguration.TryCreate((global::Privobex.BuildMaster.ApplicationId)this.ApplicationId)?.DefaultReleaseTemplateName ?? "Default").ReleaseTemplate?.BuildVariables ?? new System.Collections.Generic.List<global::Privobex.BuildMaster.Applications.TemplateVariable>(), new Privobex.Extensibility.ListVariableSources.ValueEnumerationContext(this.ApplicationId));

            // The order of Add calls is the order on screen. The schedule fields, variables,
            // release filter, importer editor, active flag and buttons follow below.
            this.MainContent.Add(
                this.GetInfoBox,
                this.ctlError,
                new SlimFormField("Pipeline filter:", this.ddlReleasePipelines),
                new SlimFormField("Name:", this.txtName)
            );

            this.btnSave = new PostBackButtonLink { InnerText = "Save Build Trigger" };
            this.btnSave.Click += (s, e) =>
            {
                // A null id means the derived save failed. Variables are then skipped and the
                // modal stays open.
                var scheduleId = this.SaveAutomatedBuild();

                if (scheduleId != null)
                {
                    // This is a left outer join. Each prompted variable is paired with a
                    // build-scope declaration of the same name, or gets a null DeclarationId when
                    // none exists.
                    var variables = (from v in this.ctlVariables.Variables
                                     join d in DB.Variables_GetVariableDeclarations(VariableScope.Build, this.ApplicationId, null, null) on v.Key equals d.Variable_Name into dv
                                     from d in dv.DefaultIfEmpty()
                                     select new
                                     {
                                         DeclarationId = d?.VariableDeclaration_Id,
                                         Name = v.Key,
                                         Value = v.Value
                                     }).ToList();

                    foreach (var v in variables)
                    {
                        // A missing declaration is created as a free-text build variable for this
                        // application, and its returned id is used instead.
                        var declId = v.DeclarationId ??
                            DB.Variables_CreateOrUpdateVariableDeclaration(null, v.Name, VariableScope.Build, this.ApplicationId, null, null, false, Privobex.Serialization.Persistence.SerializeToPersistedObjectXml(new FreeTextVariable()), string.Empty, false);

                        // Each value is stored against the saved schedule under its declaration
                        // id.
                        DB.BuildSchedules_SetVariableDefinition(scheduleId, declId, v.Value);
                    }
                }
                if (scheduleId != null) this.CloseModalWindow();
            };

            // The derived class's fields go after Name and before Variables.
            foreach (var c in this.ScheduleFields)
                this.MainContent.Add(c);

            // The script shows the Div whose literal id is txtReleaseNumber only while "S" is
            // selected. The trailing .change() applies that state on page load.
            this.MainContent.Add(
                new SlimFormField("Variables:", this.ctlVariables),
                new SlimFormField(
                    "Release filter:",
                    this.ddlReleaseFilter,
                    new Div(this.txtReleaseNumber) { ID = "txtReleaseNumber" },
                    new RenderJQueryDocReadyDelegator(w => w.Write("$('#" + this.ddlReleaseFilter.ClientID + "').change(function(){ $('#txtReleaseNumber').toggle($(this).val() == 'S'); }).change();"))
                )
            );

            // This is called here so the importer editor, if created, is placed before the Active
            // field.
            this.EnsureBuildImporter();
            this.MainContent.Add(
                new SlimFormField("Active:", this.chkActive),
                new ActionButtonContainer(
                    this.btnSave,
                    new CloseModalButtonLink()
                )
            );
        }
        /// <summary>
        /// A query-string PipelineId takes precedence over the dropdown's selected value. Nothing
        /// happens when the id is null or 0, or when the host already exists, so repeat calls are
        /// harmless.
        /// </summary>
        protected void EnsureBuildImporter()
        {
            var pipelineId = this.PipelineId ?? AH.ParseInt(this.ddlReleasePipelines.SelectedValue);
            if (pipelineId != null && pipelineId != 0 && this.ctlBuildImporterEditorHost == null)
            {
                var pipeline = DB.Pipelines_GetPipeline(pipelineId);
                // A missing pipeline row or a pipeline without an importer template leaves
                // pipelineImporter null, and no editor is added.
                BuildImporterTemplateBase pipelineImporter = (pipeline != null ? Pipeline.CreateFromTable(pipeline) : null)?.GetBuildImporterTemplate();
                if (pipelineImporter != null)
                {
                    this.ctlBuildImporterEditorHost = new BuildImporterEditorHost();
                    this.ctlBuildImporterEditorHost.Initialize(pipelineImporter, this.ApplicationId);
                    // The editor is appended wherever MainContent currently ends, so its position
                    // depends on when this first succeeds.
                    this.MainContent.Add(this.ctlBuildImporterEditorHost);
                }
            }
        }
    }
}
