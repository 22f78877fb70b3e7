/*
 * Edits a release template through form controls rather than raw JSON. The stored XML
 * configuration fills the name, pipeline, default-deployable, deployables and three variable
 * editors. The deployment-variable editor also gets the sorted, distinct stage names of every
 * pipeline visible to this application. A client-side script shows the deployables picker only
 * while "Specify versions..." is selected. On save, a new ReleaseTemplate is assembled from the
 * controls, persisted as XML through create-or-update, and the browser goes to the templates
 * overview.
 */
using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Applications;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.Variables;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.ReleaseTemplates
{
    [PageFree.ApplicationCanonicalUrl("/release-templates/edit")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageReleaseTemplates)]
    internal sealed class EditReleaseTemplatePage : ApplicationSimplePageBase
    {
        /// <summary>
        /// The row is fetched on the first read of Value using the current ReleaseTemplateId, then
        /// cached for the rest of the request.
        /// </summary>
        private Lazy<Data.Tables.ReleaseTemplates> templateData;

        public EditReleaseTemplatePage()
        {
            this.templateData = new Lazy<Data.Tables.ReleaseTemplates>(() => DB.ReleaseTemplates_GetTemplate(this.ReleaseTemplateId));
        }

        public static string BuildUrl(int applicationId, int? releaseTemplateId = null)
        {
            return ApplicationSimplePageBase.BuildBaseUrl<EditReleaseTemplatePage>(applicationId, SimplePageBase.Arg("ReleaseTemplateId", releaseTemplateId));
        }

        /// <summary>
        /// When the template row exists, its application id overrides the base page's value;
        /// otherwise the base value is used.
        /// </summary>
        public override int ApplicationId => this.templateData.Value?.Application_Id ?? base.ApplicationId;

        [QueryStringArgument(IsOptional = true)]
        public int? ReleaseTemplateId { get; set; }

        protected override void CreateChildControls()
        {
            var template = this.templateData.Value != null
                ? (ReleaseTemplate)Persistence.DeserializeFromPersistedObjectXml(this.templateData.Value.ReleaseTemplate_Configuration)
                : null;

            // No row means create mode, so every control below starts empty or with its default.
            this.Title = $"{(template == null ? "Create" : "Edit")} Release Template";

            // 
            // Name
            //
            var txtName = new SimpleInput
            {
                Required = true,
                Value = template?.Name
            };

            //
            // Pipeline
            //
            var ddlPipeline = new PipelinePicker(this.ApplicationId, template?.Pipeline);

            // Takes pipelines that are shared (null Application_Id) or that belong to this
            // application, and flattens them into stage names. The names are deduplicated and
            // sorted. For example, stages Integration and Production in one pipeline plus
            // Production in another yield ["Integration", "Production"].
            var pipelines = DB.Pipelines_GetPipelines(null).Where(info => info.Application_Id == null || info.Application_Id == this.ApplicationId)
                .Select(info => new { info, pipeline = Pipeline.CreateFromTable(info) })
                .SelectMany(a => a.pipeline.Stages, (a, stage) => stage.Name)
                .Distinct()
                .OrderBy(s => s)
                .ToList();

            // Each item's value is the enum member name, which the save handler later parses back
            // with Enum.TryParse.
            var ddlDefaultDeployables = new SelectList(
                new SelectListItem("From previous release", DefaultDeployableOption.PreviousRelease.ToString()),
                new SelectListItem("From previous release with same template", DefaultDeployableOption.PreviousWithTemplate.ToString()),
                new SelectListItem("Specify versions...", DefaultDeployableOption.Specify.ToString())
            );

            // When creating, this is null, so the list keeps its own initial selection.
            ddlDefaultDeployables.SelectedValue = template?.DefaultDeployableOption.ToString();

            // The picker's CSS class is what the toggle script targets to show or hide it.
            var ctlReleaseDeployables = new ReleaseDeployablesPicker(this.ApplicationId, template);

            //
            // Variables
            //
            var ctlReleaseVariables = new TemplateVariableEditor(template?.ReleaseVariables, null);
            // Only the deployment-variable editor is given stage names; release and build
            // variables get null.
            var ctlBuildVariables = new TemplateVariableEditor(template?.BuildVariables, null);
            var ctlDeploymentVariables = new TemplateVariableEditor(template?.DeploymentVariables, pipelines);

            // 
            // Saving
            //
            var btnSave = new PostBackButtonLink("Save Release Template", () =>
            {
                // Each picked deployable's row is loaded, and First requires at least one row. A
                // deployable is named "Application::Deployable" when it references another
                // application, e.g. "Core::Lib"; otherwise it gets just its own name. The query is
                // deferred and runs at the ToList below.
                var deployables = ctlReleaseDeployables.GetReleaseDeployables().Select(d => new { d, depData = DB.Applications_GetDeployable(d.DeployableId).First() }).Select(a => new { a, isImported = a.d.ReferencedApplicationId != null && a.d.ReferencedApplicationId != this.ApplicationId })
                    .Select(a => new ReleaseDeployableTemplate { Name = a.isImported ? a.a.depData.Application_Name + "::" + a.a.depData.Deployable_Name : a.a.depData.Deployable_Name, ReferencedReleaseNumber = a.a.d.ReferencedReleaseNumber });

                // An empty or unrecognized selection falls back to PreviousRelease.
                if (!Enum.TryParse(ddlDefaultDeployables.SelectedValue, out DefaultDeployableOption defaultDeployableOption))
                    defaultDeployableOption = DefaultDeployableOption.PreviousRelease;

                // Pipeline is stored as the matching item's display text, not its value. It
                // becomes null when no item matches the selected value.
                var settings = new ReleaseTemplate
                {
                    Name = txtName.Value.Trim(),
                    Pipeline = ddlPipeline.Items.FirstOrDefault(i => i.Value == ddlPipeline.SelectedValue)?.Text,
                    Deployables = deployables.ToList(),
                    ReleaseVariables = ctlReleaseVariables.GetTemplateVariables().ToList(),
                    BuildVariables = ctlBuildVariables.GetTemplateVariables().ToList(),
                    DeploymentVariables = ctlDeploymentVariables.GetTemplateVariables().ToList(),
                    DefaultDeployableOption = defaultDeployableOption
                };

                // The returned id is not kept, because the page leaves for the overview instead of
                // reopening the template.
                DB.ReleaseTemplates_CreateOrUpdateTemplate(this.ApplicationId, settings.Name, Persistence.SerializeToPersistedObjectXml(settings), this.ReleaseTemplateId);
                // Goes to the release templates overview for this application once the save
                // completes.
                this.RedirectAndCompleteRequest(ReleaseTemplatesOverviewPage.BuildUrl(this.ApplicationId));
            });

            //
            // Add controls to container
            //
            this.MainContent.Add(
                new ApplicationNavigationBanner(
                    this.ApplicationId,
                    this.Title
                )
                {
                    { "Releases", Releases.ApplicationReleasesOverviewPage.BuildUrl(this.ApplicationId) },
                    { "Release Templates", ReleaseTemplatesOverviewPage.BuildUrl(this.ApplicationId) }
                },
                new ContentContainer(
                    new InfoBox("This is the ", new B("Default"), " release template. Editing it will change the default settings for all active and new releases ", "and renaming it to something other than \"Default\" will mean you will have to explicitly select a template.")
                    {
                        Visible = StringComparer.OrdinalIgnoreCase.Equals(template?.Name, "Default")
                    },
                    new EditReleaseTemplateTabs(EditReleaseTemplateTabs.SelectedTab.Visual, this.ApplicationId, this.ReleaseTemplateId),
                    new SlimFormField("Template name:", txtName),
                    new SlimFormField("Pipeline:", ddlPipeline),
                    new SlimFormField("Default deployables:",
                        new Div(ddlDefaultDeployables),
                        new Div(ctlReleaseDeployables),
                        new RenderJQueryDocReadyDelegator(w => w.Write($"$('#{ddlDefaultDeployables.ID}').change(function() {{var showReleaseDeployables = $(this).val() == '{DefaultDeployableOption.Specify}';$('.{ctlReleaseDeployables.Class}').toggle(showReleaseDeployables);}}).change();"))
                    ),
                    new SlimFormField("Release variables:", ctlReleaseVariables),
                    new SlimFormField("Build variables:", ctlBuildVariables),
                    new SlimFormField("Deployment variables:", ctlDeploymentVariables),
                    new ActionButtonContainer(btnSave)
                )
            );
        }
    }
}
