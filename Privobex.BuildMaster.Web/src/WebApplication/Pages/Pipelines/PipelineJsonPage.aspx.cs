/*
 * Shows a pipeline as JSON in a code editor, which only users who can manage the pipeline may
 * edit. Managers see the working copy. If that copy fails to load, the raw working-file text is
 * shown with an error box and a revert action, and "Validate JSON" writes the edited text back to
 * the file and reloads the page. If the working copy loads, "Review Changes" parses the text,
 * saves it as the working pipeline and redirects to the save page, or shows the parse error. Other
 * users get the saved pipeline, read-only, with sensitive variable values replaced.
 */
using System;
using System.IO;
using System.Linq;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Infrastructure;
using Privobex.BuildMaster.Rafts;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Controls.Layout;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Pipelines
{
    [CanonicalUrl("/pipelines/edit-json")]
    [SecuredTaskRequired(BuildMasterSecuredTask.EditPipelines)]
    internal sealed class PipelineJsonPage : PipelineEditorPage
    {
        public static string BuildUrl(Privobex.BuildMaster.Rafts.RaftItemId pipelineId, Privobex.BuildMaster.ApplicationId context) => BuildMasterSimplePage.BuildUrlBase<Privobex.BuildMaster.Web.WebApplication.Pages.Pipelines.PipelineJsonPage>(context, SimplePageBase.Arg("PipelineId", pipelineId));

        protected override void CreateChildControls()
        {
            var pipelineInfo = this.RaftPipelineInfo;

            // A user who cannot manage the pipeline has nothing to view when it does not exist, so
            // they are sent back to the pipeline list.
            if (!pipelineInfo.Exists && !this.CanManage)
            {
                this.Context.Response.RedirectAndCompleteRequest(ListPipelinesPage.BuildUrl(this.ApplicationId, false));
                return;
            }

            pipelineInfo = this.RaftPipelineInfo;
            this.Title = pipelineInfo.ToAppRelativeId() + " Pipeline";

            pipelineInfo = this.RaftPipelineInfo;
            // This starts as the saved pipeline, and for managers it is replaced by the working
            // copy.
            Pipeline source = pipelineInfo.Pipeline;

            Exception workingError = null;
            string json;
            if (this.CanManage)
            {
                try
                {
                    // A working copy that cannot be loaded or serialized is recorded in
                    // workingError, so the page can show the error and the revert action.
                    source = this.GetWorkingPipeline();
                    json = source.ToJson();
                }
                catch(Exception ex)
                {
                    workingError = ex;

                    try
                    {
                        // Falls back to the raw working-file text so a manager can repair JSON
                        // that does not parse. If even that file cannot be read, the user is
                        // redirected to the list.
                        json = File.ReadAllText(GetWorkingFilePath(this.PipelineId));
                    }
                    catch
                    {
                        this.Context.Response.RedirectAndCompleteRequest(ListPipelinesPage.BuildUrl(this.ApplicationId, false));
                        return;
                    }

                }
            }
            else
            {
                // ToArray collects the keys first, because assigning into Variables while
                // enumerating its Where query would change the collection during enumeration. Each
                // sensitive value is replaced with a "__HIDDEN__" model before serializing.
                foreach (var key in source.Variables.Where(v => v.Value.Sensitive).Select(v => v.Key).ToArray())
                    source.Variables[key] = new VariableValueJsonModel("__HIDDEN__", true);

                foreach (var stage in source.Stages)
                {
                    // Stage-level variables get the same replacement as pipeline-level variables.
                    foreach (var key in stage.Variables.Where(v => v.Value.Sensitive).Select(v => v.Key).ToArray())
                        stage.Variables[key] = new VariableValueJsonModel("__HIDDEN__", true);
                }

                json = source.ToJson();
            }

            // Stays hidden until a Review Changes attempt throws, and then shows that exception's
            // message.
            var ctlJsonParsingError = InfoBox.Error(new H2("JSON Parsing Error:"));
            ctlJsonParsingError.Visible = false;

            var txtPipeline = new SimpleCodeEditor
            {
                Mode = "json",
                Text = json,
                Height = System.Web.UI.WebControls.Unit.Pixel(475),
                Width = System.Web.UI.WebControls.Unit.Pixel(950),
                ReadOnly = !this.CanManage
            };

            var btnValidateJson = new PostBackButtonLink(
                "Validate JSON",
                (s, e) =>
                {
                    // The text is saved unparsed, and reloading the same URL makes
                    // CreateChildControls try the working copy again. If it now parses, the normal
                    // view with Review Changes appears.
                    File.WriteAllText(GetWorkingFilePath(this.PipelineId), txtPipeline.Text);
                    this.Context.Response.Redirect(this.Context.Request.RawUrl);
                }
            );
            var btnReviewChanges = new PostBackButtonLink(
                "Review Changes",
                (s, e) =>
                {
                    try
                    {
                        // Any exception from parsing or saving skips the redirect, and its message
                        // is added to the error box instead.
                        var pipeline = Pipeline.CreateFromJson(this.PipelineId, txtPipeline.Text);

                        SaveWorkingPipeline(this.PipelineId, pipeline);

                        this.Context.Response.Redirect(SavePipelinePage.BuildUrl(this.PipelineId, this.ApplicationId));
                    }
                    catch (Exception ex)
                    {
                        ctlJsonParsingError.Controls.Add(new P(ex.Message));
                        ctlJsonParsingError.Visible = true;
                    }
                }
            );

            this.MainContent.Add(
                CreatePageBanner(this.ApplicationId, this.Title),
                new ContentContainer(
                    new UnderlinedTabs(
                        new Tab("Visual Editor", PipelineOverviewPage.BuildUrl(this.PipelineId, this.ApplicationId), false),
                        new Tab("JSON Editor", PipelineJsonPage.BuildUrl(this.PipelineId, this.ApplicationId), true)
                    ),
                    ctlJsonParsingError,
                    new InfoBox(
                        InfoBoxType.Error,
                        new H2("Error loading working pipeline"),
                        new P(workingError?.Message),
                        new ActionButtonContainer(
                            new ActionButtonLink
                            {
                                InnerText = "Revert working changes",
                                Class = "button solid grey",
                                ActionHandler = ActionHandlerDirective.Create<string>(DeleteWorkingFile, this.PipelineId.ToString()),
                                RefreshOnClose = true
                            }
                        )
                    )
                    {
                        // This box appears only after a failed working-copy load. Its button runs
                        // DeleteWorkingFile for this pipeline id and refreshes the page when it
                        // finishes.
                        Visible = workingError != null
                    },
                    txtPipeline,
                    new ActionButtonContainer(btnReviewChanges) { Visible = this.CanManage && workingError == null },
                    new ActionButtonContainer(btnValidateJson) { Visible = this.CanManage && workingError != null }
                )
            );
        }
    }
}
