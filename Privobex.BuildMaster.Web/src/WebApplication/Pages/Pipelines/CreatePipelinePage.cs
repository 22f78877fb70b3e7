/*
 * Shows a modal form for a new pipeline's name, description, color and, in some cases, its raft.
 * The name is checked against the naming rules and against existing pipelines in PipelineCache. On
 * Create, the page builds a Pipeline and a RaftItemId from the posted values and stores them as a
 * working pipeline through PipelineEditorPage.SaveWorkingPipeline. It then closes the modal and
 * sends the opener to that pipeline's overview page. The optional ApplicationId query argument
 * sets which application owns the pipeline, and it is also the application used for the
 * EditPipelines permission check.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Rafts;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.PageFree;
using Privobex.Web.HttpArgs;
using Privobex.BuildMaster.Web.Security;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Pipelines
{
    [ModalPage(MinimumWidth = 600, MinimumHeight = 400)]
    [CanonicalUrl("/pipelines/create")]
    [SecuredTaskRequired(BuildMasterSecuredTask.EditPipelines)]
    [PageTitle("Create Pipeline")]
    internal sealed class CreatePipelinePage : BuildMasterSimplePage, ISecuredByApplication
    {
        /// <summary>
        /// applicationId becomes the owner of the new pipeline, while navAppId is carried as
        /// AppIdInContext and is only passed on to the overview page URL after creation.
        /// </summary>
        public static string BuildUrl(ApplicationId applicationId, ApplicationId navAppId)
        {
            return HttpArgumentProvider.BuildUrl<CreatePipelinePage>(Arg("ApplicationId", applicationId), Arg("AppIdInContext", navAppId));
        }

        [IdQueryStringArgument(IsOptional = true)]
        public ApplicationId ApplicationId { get; set; }

        [IdQueryStringArgument(IsOptional = true)]
        public ApplicationId AppIdInContext { get; set; }

        /// <summary>
        /// Converts the query-string ApplicationId to the nullable int that ISecuredByApplication
        /// expects, so the EditPipelines check runs against that application.
        /// </summary>
        int? ISecuredByApplication.ApplicationId => (int?)this.ApplicationId;

        protected override void CreateChildControls()
        {
            // Each option's value is the raft id as text, which the Create handler parses back
            // into a RaftId.
            var ddlRafts = new Select(
                from r in DB.Rafts_GetRafts()
                select new Option(r.Raft_Name, r.Raft_Id.ToString())
            );

            var txtName = new SimpleInput
            {
                Required = true,
                ServerValidate = val => {
                    // The naming rules are checked first, and a failing result is returned
                    // unchanged so its own message is shown.
                    var nameValidationResult = CommonNameValidator.Pipeline(val);
                    if (!nameValidationResult.IsValid)
                        return nameValidationResult;

                    // Global pipelines are looked up under a "global::" prefix, so a typed name of
                    // "Deploy" is parsed and checked as "global::Deploy".
                    if (ApplicationId.IsGlobal)
                        val = "global::" + val;

                    // A null result means the name cannot form a valid pipeline id.
                    var pipelineId = RaftItemId.TryParse(RaftItemType.Pipeline, this.ApplicationId, val);
                    if (pipelineId == null)
                        return new ValidationResults(false, "invalid pipeline name");

                    // Duplicate check: an existing pipeline under the same id rejects the name,
                    // and the message uses the prefixed form, for example "global::Deploy already
                    // exists".
                    var existingPipeline = PipelineCache.GetPipeline(pipelineId);
                    if (existingPipeline.Exists)
                        return new ValidationResults(false, val + " already exists");

                    return true;
                }
            };
            var txtColor = new ColorPicker();
            var txtDescription = new ValidatingTextBox { TextMode = System.Web.UI.WebControls.TextBoxMode.MultiLine, Rows = 5 };

            var btnCreate = new Privobex.Web.Controls.ButtonLinks.PostBackButtonLink
            {
                InnerText = "Create Pipeline"
            };
            btnCreate.Click += (s, e) =>
            {
                var pipeline = new Pipeline
                {
                    Name = txtName.Value,
                    Color = txtColor.Color,
                    Description = txtDescription.Text
                };

                // If parsing the selected raft value gives null, the id falls back to
                // RaftId.DefaultRaftId, so a pipeline is always placed in some raft.
                var pipelineId = new RaftItemId(
                    new RaftId(AH.ParseInt(ddlRafts.SelectedValue) ?? RaftId.DefaultRaftId.Id),
                    this.ApplicationId,
                    RaftItemType.Pipeline,
                    pipeline.Name
                );

                // The pipeline is saved as a working copy keyed by pipelineId rather than written
                // straight to the raft.
                PipelineEditorPage.SaveWorkingPipeline(pipelineId, pipeline);

                // Passing AppIdInContext keeps the caller's navigation context on the overview
                // page.
                this.CloseModalWindow(PipelineOverviewPage.BuildUrl(pipelineId, AppIdInContext));
            };

            // The raft picker appears only for global pipelines when there is more than one raft;
            // with one raft, or under an application, it is hidden.
            this.MainContent.Add(
                new SlimFormField("Raft:", ddlRafts) { Visible = ddlRafts.Items.Count > 1 && this.ApplicationId.IsGlobal },
                new SlimFormField("Name:", txtName),
                new SlimFormField("Description:", txtDescription),
                new SlimFormField("Color:", txtColor),
                new ActionButtonContainer(
                    btnCreate,
                    new Privobex.Web.Controls.ButtonLinks.CloseModalButtonLink()
                )
            );
        }
    }
}
