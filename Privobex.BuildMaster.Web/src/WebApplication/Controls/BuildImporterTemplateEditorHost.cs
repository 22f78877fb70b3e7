/*
 * Hosts the editor for a build importer template on a pipeline or workflow page, and places three
 * shared inputs (extension configuration profile, server and deployable name) around the
 * extension's own editor. One of the Initialize overloads must run first: it records the pipeline
 * and starts either a new template or an existing one. CreateChildControls then builds the form,
 * but it shows only a warning when the extension's assembly declares a configurer that has no
 * saved configurations. The three Ensure methods each create their control once, so
 * CreateChildControls and CreateEditorContext can call them in either order. On save, the shared
 * inputs fill only the fields that the editor left empty, and the template goes to the workflow
 * when WorkflowId is set, or to the pipeline otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.BuildImporters;
using Privobex.BuildMaster.Extensibility.Configurers.Extension;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions.BuildImporters;
using Privobex.BuildMaster.Web.Controls.Extensions.Internal;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Extensions;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using ValidatingTextBox = Privobex.Web.Controls.ValidatingTextBox;
using InfoBox = Privobex.Web.Controls.InfoBox;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    internal sealed class BuildImporterTemplateEditorHost : ExtensionEditorHostBase<BuildImporterTemplateBase>
    {
        /// <summary>
        /// These three fields stay null until the matching Ensure method below creates them.
        /// </summary>
        private ActionServerPicker ddlServerPicker;
        private SelectList ddlExtensionConfigurer;
        private ValidatingTextBox txtDeployableName;

        /// <summary>
        /// This is read from the assembly of ExtensionType on first use, and Value is null when
        /// that assembly has no ExtensionConfigurerAttribute.
        /// </summary>
        private Lazy<ExtensionConfigurerAttribute> configurerAttribute;
        /// <summary>
        /// These are the saved configurations for the configurer type, fetched once and shared by
        /// CreateChildControls and the profile drop-down; the sequence is empty when there is no
        /// configurer attribute.
        /// </summary>
        private Lazy<IEnumerable<Data.Tables.ExtensionConfigurations>> extensionConfigurations;

        public BuildImporterTemplateEditorHost()
        {
            // The lambda runs only on the first access to Value, so ExtensionType does not have to
            // be known when the constructor runs.
            this.configurerAttribute = new Lazy<ExtensionConfigurerAttribute>(() => this.ExtensionType.Assembly.GetCustomAttribute<ExtensionConfigurerAttribute>());

            this.extensionConfigurations = new Lazy<IEnumerable<Data.Tables.ExtensionConfigurations>>(() =>
            {
                if (this.configurerAttribute.Value != null)
                {
                    // The lookup key is the type's full name plus its assembly's simple name with
                    // no version or culture, for example "Ns.MyConfigurer,MyExtension".
                    return DB.ExtensionConfiguration_GetConfigurations(configurerAttribute.Value.ExtensionConfigurerType.FullName + "," + configurerAttribute.Value.ExtensionConfigurerType.Assembly.GetName().Name);
                }
                else
                {
                    return Enumerable.Empty<Data.Tables.ExtensionConfigurations>();
                }
            });
        }

        protected override string FriendlyExtensionComponentName => "Build Importer Template";

        /// <summary>
        /// Each Initialize overload sets this value, and it is passed to the editor context and to
        /// SetBuildImporterTemplate.
        /// </summary>
        private int PipelineId { get; set; }
        /// <summary>
        /// Set when the template is a workflow's build step rather than a pipeline's; it is saved
        /// to the workflow then.
        /// </summary>
        internal int? WorkflowId { get; set; }

        /// <summary>
        /// This starts a new template of the given type. IsSubclassOf is false for
        /// BuildImporterTemplateBase itself, so passing that exact type also throws.
        /// </summary>
        internal void Initialize(int pipelineId, Type buildImporterTemplateType)
        {
            if (!buildImporterTemplateType.IsSubclassOf(typeof(BuildImporterTemplateBase)))
                throw new ArgumentException(buildImporterTemplateType.Name + " is not a BuildImporterTemplateBase.");

            this.PipelineId = pipelineId;

            base.InitializeNew(buildImporterTemplateType);
        }
        /// <summary>
        /// This loads the template from the first target in the stage that has one, and throws when
        /// no target has a template.
        /// </summary>
        internal void Initialize(int pipelineId, PipelineStage stage)
        {
            if (stage == null)
                throw new ArgumentNullException(nameof(stage));

            this.PipelineId = pipelineId;

            var pipelineTarget = stage.Targets.FirstOrDefault(t => t.BuildImporterTemplate != null);
            if (pipelineTarget == null)
                throw new InvalidOperationException("First stage does not have a valid pipeline stage target.");

            var buildImporter = pipelineTarget.BuildImporterTemplate;
            if (buildImporter == null)
                throw new InvalidOperationException("First stage target does not have a build importer template.");

            base.InitializeExistingInstance(buildImporter);
        }
        /// <summary>
        /// Sets up the editor from a template stored as persisted-object XML.
        /// </summary>
        internal void Initialize(int pipelineId, string templateXml)
        {
            this.PipelineId = pipelineId;

            base.InitializeExisting(templateXml);
        }
        protected override void CreateChildControls()
        {
            // Returning here leaves only the warning on the page, so neither the shared inputs,
            // the extension editor nor the Save button are added.
            if (this.configurerAttribute.Value != null && !this.extensionConfigurations.Value.Any())
            {
                var extensionName = this.ExtensionType.Assembly.GetName().Name;
                this.Controls.Add(
                    new InfoBox(
                        InfoBoxType.Warning,
                        new Div("You must ", new A("configure the ", extensionName, " extension") { Target = "_top", Href = ExtensionDetailsPage.BuildUrl(extensionName) }, " before creating a build importer.")
                    )
                );
                return;
            }

            this.EnsureExtensionConfigurerControl();
            this.EnsureServerPickerControl();
            this.EnsureDeployableNameControl();

            if (this.Extension != null)
            {
                // The saved values are restored so that an existing template opens with its own
                // profile, server and deployable name. A null ExtensionConfigurerId gives "",
                // which selects the "Extension Default" item.
                this.ddlExtensionConfigurer.SelectedValue = this.Extension.ExtensionConfigurerId.ToString();
                this.ddlServerPicker.ServerId = this.Extension.ServerId;
                this.txtDeployableName.Text = this.Extension.DeployableName;
            }

            var extEditor = (BuildImporterTemplateEditorBase)this.ExtensionEditor;
            // Items holds "Extension Default" plus one entry per saved profile, so more than 2
            // items means at least two profiles. With a single profile the picker stays hidden.
            var showExtensionConfigurerPicker = extEditor.DisplayExtensionConfigurerPicker && this.ddlExtensionConfigurer.Items.Count > 2;
            // A null AutoCompleteValues counts as zero, and the field is shown only when there is
            // more than one suggestion.
            var showDeployableName = (txtDeployableName.AutoCompleteValues?.Count() ?? 0) > 1;
            this.Controls.Add(
                new SlimFormField("Extension configuration:", ddlExtensionConfigurer) { Visible = showExtensionConfigurerPicker },
                new SlimFormField("Use server:", ddlServerPicker) { Visible = extEditor.DisplayServerPicker },
                new SlimFormField("Deployable name:", txtDeployableName) { Visible = showDeployableName },
                extEditor,
                new ActionButtonContainer(this.SaveButton, new Privobex.Web.Controls.ButtonLinks.CloseModalButtonLink())
            );
        }
        protected override void SaveExtension()
        {
            // For a workflow, the template is stored as persisted-object XML in the workflow's
            // build step instead of being attached to the pipeline.
            if (this.WorkflowId != null)
                StoredProcs.Workflows_SetBuildStep(this.WorkflowId, null, Privobex.Serialization.Persistence.SerializeToPersistedObjectXml(this.Extension)).Execute();
            else
                API.Pipelines.SetBuildImporterTemplate(this.PipelineId, this.Extension);
        }
        protected override ExtensionEditorContext CreateEditorContext()
        {
            // The controls are ensured here so that the context can be built whether or not
            // CreateChildControls has run yet.
            this.EnsureExtensionConfigurerControl();
            this.EnsureServerPickerControl();
            this.EnsureDeployableNameControl();

            // The server picker control itself is passed to the context, not just its selected Id.
            return new BuildImporterTemplateEditorContext(this.PipelineId, this.ddlServerPicker, AH.ParseInt(this.ddlExtensionConfigurer.SelectedValue), this.txtDeployableName.Text);
        }
        protected override BuildImporterTemplateBase CreateExtensionFromExtensionEditor()
        {
            // Values set by the editor take priority. The shared inputs only fill fields that the
            // editor left null or empty.
            var template = base.CreateExtensionFromExtensionEditor();
            if (!template.ServerId.HasValue)
                template.ServerId = this.ddlServerPicker.ServerId;
            if (String.IsNullOrEmpty(template.DeployableName))
                template.DeployableName = AH.NullIf(this.txtDeployableName.Text, "");
            if (!template.ExtensionConfigurerId.HasValue)
                template.ExtensionConfigurerId = AH.ParseInt(this.ddlExtensionConfigurer.SelectedValue);

            return template;
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // On postback, the selection is read straight from the posted form during Init, so
            // code that runs before postback data is loaded already sees the user's choice.
            if (this.Page.IsPostBack)
            {
                this.ddlExtensionConfigurer.SelectedValue = this.Context.Request.Form[this.ddlExtensionConfigurer.UniqueID];
            }
        }

        private void EnsureExtensionConfigurerControl()
        {
            if (this.ddlExtensionConfigurer != null)
                return;

            // AutoPostBack reloads the page when the profile changes. The first item has an empty
            // value, which stands for the extension default.
            this.ddlExtensionConfigurer = new SelectList
            {
                AutoPostBack = true,
                ID = nameof(this.ddlExtensionConfigurer),
                Items = { new SelectListItem("Extension Default", string.Empty) }
            };

            if (this.configurerAttribute.Value != null)
            {
                this.ddlExtensionConfigurer.Items.AddRange(
                    from c in this.extensionConfigurations.Value
                    select new SelectListItem(c.Profile_Name, c.ExtensionConfiguration_Id.ToString(), false, "Named Profile")
                );
            }
        }
        private void EnsureServerPickerControl()
        {
            if (this.ddlServerPicker != null)
                return;

            // Server Id 1 is the starting value until CreateChildControls copies in an existing
            // template's server.
            this.ddlServerPicker = new ActionServerPicker
            {
                ID = nameof(this.ddlServerPicker),
                ShowGroups = false,
                ServerId = 1
            };
        }
        private void EnsureDeployableNameControl()
        {
            if (this.txtDeployableName != null)
                return;

            this.txtDeployableName = new ValidatingTextBox
            {
                DefaultText = "no deployable",
            };
            // Like OnInit does for the profile list, this handler copies the posted text in by
            // UniqueID during Init on postback.
            this.txtDeployableName.Init += (s, e) =>
            {
                if (this.Page.IsPostBack)
                {
                    this.txtDeployableName.Text = this.Context.Request.Form[this.txtDeployableName.UniqueID];
                }
            };
        }
    }
}
