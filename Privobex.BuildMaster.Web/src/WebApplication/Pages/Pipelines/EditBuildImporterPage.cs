/*
 * Modal page that creates or edits the build importer template of a pipeline. When a build
 * importer type is passed, the template type is read from that type's
 * BuildImporterTemplateAttribute and the editor host is initialized in edit mode. Otherwise the
 * host is initialized from the pipeline's first stage to create a template. The title names the
 * assembly of the extension type the host reports, and a successful save closes the modal.
 */
using System;
using System.Linq;
using static Privobex.BuildMaster.Data.DB;
using Privobex.BuildMaster.Extensibility.BuildImporters;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Pipelines
{
    [ModalPage(MinimumWidth = 650, MinimumHeight = 550)]
    [CanonicalUrl("/pipelines/edit-build-importer-template")]
    [SecuredTaskRequired(BuildMasterSecuredTask.PipelinesManage)]
    internal sealed class EditBuildImporterPage : BuildMasterPage
    {
        public static string BuildUrl(int pipelineId, Type type = null)
        {
            return HttpArgumentProvider.BuildUrl<EditBuildImporterPage>(
                Arg(nameof(PipelineId), pipelineId), 
                Arg(nameof(BuildImporterType), type));
        }

        [QueryStringArgument]
        public int PipelineId { get; set; }

        [QualifiedTypeQueryStringArgument(IsOptional = true)]
        public Type BuildImporterType { get; set; }

        protected override void CreateChildControls()
        {
            // The stage check runs before the mode is chosen. A pipeline with no stages therefore
            // throws in edit mode too, even though only the create branch uses the stage.
            var stage = Pipeline.CreateFromId(PipelineId)
                .Stages
                .FirstOrDefault();

            if (stage == null)
                throw new InvalidOperationException("No stages.");

            var templateHost = new BuildImporterTemplateEditorHost();

            if (this.BuildImporterType != null)
            {
                // The edit path only reads the attribute's TemplateType; the pipeline's stage is
                // not passed to the host here.
                var templateType = this.BuildImporterType.GetCustomAttribute<BuildImporterTemplateAttribute>().TemplateType;
                templateHost.Initialize(this.PipelineId, templateType);
                this.Title = "Edit ";
            }
            else
            {
                templateHost.Initialize(this.PipelineId, stage);
                this.Title = "Create ";
            }

            // ExtensionType is read only after either Initialize call, so Initialize must stay
            // ahead of this line.
            this.Title += templateHost.ExtensionType.Assembly.GetName().Name + " Build Importer Template";

            templateHost.ExtensionSaved += (s, e) => this.CloseModalWindow();

            this.MainContent.Add(templateHost);
        }
    }
}
