/*
 * Shows a pipeline as JSON in a code editor, next to a tab that links back to the visual editor.
 * Opening the page requires ReleasesManageAndRunPipelines. Editing requires PipelinesManage for
 * the pipeline's application. Without that right, sensitive variable values are masked, the editor
 * is read-only and the save button is hidden. Saving parses the edited text, validates it against
 * the pipeline and its application, and then either lists the errors or stores the pipeline. The
 * outcome is shown in one of two info boxes.
 */
using System.Linq;
using System.Web.UI;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.DeploymentPlans;
using Privobex.Documentation;
using Privobex.Web.Controls;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.Security;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using System;
using Privobex.BuildMaster.Infrastructure;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Pipelines;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Pipelines
{
    [CanonicalUrl("/pipelines/edit-json")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ReleasesManageAndRunPipelines)]
    internal sealed class EditPipelineJsonPage : PipelinePage
    {
        public static string BuildUrl(int pipelineId)
        {
            return HttpArgumentProvider.BuildUrl<EditPipelineJsonPage>(Arg(nameof(PipelineId), pipelineId));
        }

        protected override void CreateChildControls()
        {
            var pipelineData = this.PipelineData;

            var pipeline = this.Pipeline;

            // The permission is checked against the pipeline's application id. The banner code
            // further down treats a null id as a pipeline not tied to any application.
            var hasEditPermission = WebUserContext.CanPerformTask(
                task: BuildMasterSecuredTask.PipelinesManage,
                applicationId: this.PipelineData.Application_Id
            );

            // Masking rewrites the in-memory Pipeline before ToJson runs, so real sensitive values
            // never reach the editor text. ToArray copies the keys first, because assigning into
            // the dictionary while enumerating it would break the enumeration.
            if (!hasEditPermission)
            {
                // replace sensitive variables
                foreach (var key in pipeline.Variables.Where(v => v.Value.Sensitive).Select(v => v.Key).ToArray())
                {
                    // The placeholder keeps sensitive set to true, so the masked entries still
                    // show up as sensitive in the JSON.
                    pipeline.Variables[key] = new VariableValueJsonModel("__HIDDEN__", sensitive: true);
                }
                foreach (var stage in pipeline.Stages)
                {
                    foreach (var key in stage.Variables.Where(v => v.Value.Sensitive).Select(v => v.Key).ToArray())
                    {
                        stage.Variables[key] = new VariableValueJsonModel("__HIDDEN__", sensitive: true);
                    }
                }
            }

            this.Title = $"{PipelineData.Pipeline_Name} Pipeline";

            var txtPipeline = new SimpleCodeEditor
            {
                Mode = "json",
                Text = pipeline.ToJson(),
                Height = System.Web.UI.WebControls.Unit.Pixel(475),
                Width = System.Web.UI.WebControls.Unit.Pixel(950),
                ReadOnly = !hasEditPermission
            };

            // Both info boxes start hidden; only the save handler makes one of them visible during
            // a postback.
            var ctlError = InfoBox.Error(
                new SimpleHtml.P("Pipeline validation failed:")
            );
            ctlError.Visible = false;
            var ctlSuccess = InfoBox.Success(
                new SimpleHtml.P("Pipeline changes saved.")
            );
            ctlSuccess.Visible = false;

            var btnSave = new PostBackButtonLink(
                "Save Pipeline",
                (s, e) =>
                {
                    try
                    {
                        // Malformed JSON throws here, and the catch below shows the exception
                        // message in the error box.
                        var newPipeline = Pipeline.CreateFromJson(txtPipeline.Text);
                        var result = API.Pipelines.ValidatePipeline(newPipeline, this.PipelineId, pipelineData.Application_Id);

                        if (!result.Valid)
                        {
                            // The error list and the not-saved note are appended below the fixed
                            // "validation failed" paragraph.
                            ctlError.Controls.Add(
                                new SimpleHtml.Ul(
                                    result.Errors.Select(x => new SimpleHtml.Li(x))
                                ),
                                new SimpleHtml.P(string.Format("Pipeline changes were not saved."))
                            );
                            ctlError.Visible = true;
                        }
                        else
                        {
                            // The pipeline is stored only after validation passes. When validation
                            // fails, nothing is written.
                            API.Pipelines.UpdatePipeline(newPipeline, this.PipelineId);
                            ctlSuccess.Visible = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        ctlError.Controls.Add(new SimpleHtml.P(ex.Message));
                        ctlError.Visible = true;
                    }
                }
            );

            // A pipeline with no application gets a breadcrumb to the global pipelines overview. A
            // pipeline with an application gets that application's navigation banner, linking to
            // its pipelines list.
            base.MainContent.Add(
                pipelineData.Application_Id == null ? (ISimpleControl)(new BreadcrumbBanner { { "Pipelines", PipelinesOverviewPage.BuildUrl() }, this.Title }) : new ApplicationNavigationBanner(pipelineData.Application_Id.Value, this.Title)
                {
                    { "Pipelines", ApplicationPipelinesOverviewPage.BuildUrl(pipelineData.Application_Id.Value) }
                },
                new ContentContainer(
                    new UnderlinedTabs
                    {
                        new Tab("Visual Editor", PipelineDetailsPage.BuildUrl(this.PipelineId)),
                        new Tab("JSON Editor", BuildUrl(this.PipelineId), selected: true),
                    },
                    ctlSuccess,
                    ctlError,
                    txtPipeline,
                    new ActionButtonContainer(btnSave)
                    {
                        Visible = hasEditPermission
                    }
                )
            );
        }
    }
}
