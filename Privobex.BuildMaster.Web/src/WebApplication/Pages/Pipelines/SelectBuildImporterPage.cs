/*
 * Renders a modal in which the user chooses a build importer for one pipeline. It loads the
 * pipeline to find its first stage, checks whether that stage has targets without an importer
 * template, and then shows tabs, a deprecation warning, a pick list and a Cancel button. The pick
 * list holds every build importer component found by the extensions manager, and each entry links
 * to EditBuildImporterPage for this pipeline and that component type, so the actual assignment
 * happens on that page.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Extensibility.BuildImporters;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Rafts;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Pipelines.PropertyEditors;
using Privobex.Extensibility;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using InfoBox = Privobex.Web.Controls.InfoBox;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Pipelines
{
    [ModalPage(MinimumWidth = 700, MinimumHeight = 400)]
    [CanonicalUrl("/pipelines/select-build-importer")]
    [PageTitle("Select Build Importer")]
    internal sealed class SelectBuildImporterPage : BuildMasterSimplePage
    {
        /// <summary>
        /// The ID goes into the PipelineId query argument, which the property below is bound from
        /// when the modal opens.
        /// </summary>
        public static string BuildUrl(int pipelineId) => HttpArgumentProvider.BuildUrl<SelectBuildImporterPage>(Arg("PipelineId", pipelineId));
        [QueryStringArgument]
        public int PipelineId { get; set; }

        protected override void CreateChildControls()
        {
            // Importers attach to the first stage, so a pipeline with no stages cannot take one
            // and the page throws.
            var firstStage = Pipeline.CreateFromId(this.PipelineId).Stages.FirstOrDefault();
            if (firstStage == null)
                throw new InvalidOperationException("No stages.");

            // Only targets without an importer template count, because those are the ones that
            // assigning an importer removes.
            bool hasTargets = firstStage.Targets.Any(t => t.BuildImporterTemplate == null);

            // Every loaded build importer extension is listed, each linking to its own editor for
            // this pipeline.
            var importers = Privobex.BuildMaster.Extensibility.ExtensionsManager.GetComponentsByBaseClass<BuildImporterBase>();

            // The "is var row" pattern names the pipeline row so that its application ID and name
            // can form the raft item ID for the Stage Details link. The second warning paragraph
            // is hidden when hasTargets is false, so a first stage with no importer-free targets
            // shows only the deprecation notice.
            this.MainContent.Add(
                new UnderlinedTabs(
                    new Tab("Stage Details", EditStagePage.BuildUrl(Data.DB.Pipelines_GetPipeline(this.PipelineId) is var row ? RaftItemId.Parse(RaftItemType.Pipeline, row.Application_Id, row.Pipeline_Name) : null, null)),
                    new Tab("Build Import", BuildUrl(this.PipelineId), true)
                ),
                InfoBox.Warning(
                    new P("Build Importers have been deprecated in favor of Dynamic List variables in Release Templates."),
                    new P("Assigning a build importer to this pipeline will remove the existing targets in the first stage.") { Visible = hasTargets }
                ),
                new PickList(
                    (from p in importers
                     select new PickListItem(
                         EditBuildImporterPage.BuildUrl(this.PipelineId, p.ComponentType),
                         p.Name,
                         p.Description
                     )
                    )
                ),
                new ActionButtonContainer(new CloseModalButtonLink { InnerText = "Cancel" })
            );
        }
    }
}
