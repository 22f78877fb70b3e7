/*
 * Edits the automated checks on one stage's gate in the working pipeline supplied by
 * PipelineEditorPage. The stage is found by the StageName query argument, and the page closes at
 * once if either the stage or the working pipeline is missing. The current AutomatedChecks fill a
 * tests dropdown, an issue-mode dropdown, a statuses box and a variables box. On Save, the gate's
 * AutomatedChecks is replaced by a new object built only from these controls, and the page then
 * saves the working pipeline and closes. A small client-side script shows the statuses box only
 * when the third issue mode is chosen.
 */
using System;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Rafts;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Pipelines
{
    [ModalPage(MinimumWidth = 650, MinimumHeight = 450)]
    [CanonicalUrl("/pipelines/edit-automated-checks")]
    [PageTitle("Edit Automated Checks")]
    [SecuredTaskRequired(BuildMasterSecuredTask.EditPipelines)]
    internal sealed class EditAutomatedChecksPage : PipelineEditorPage
    {
        /// <summary>
        /// The pipeline id picks the working pipeline, and stageName picks the stage whose gate is
        /// edited.
        /// </summary>
        public static string BuildUrl(RaftItemId pipelineId, string stageName)
        {
            return HttpArgumentProvider.BuildUrl<EditAutomatedChecksPage>(Arg("PipelineId", pipelineId), Arg("StageName", stageName));
        }

        [QueryStringArgument]
        public string StageName { get; set; }

        protected override void CreateChildControls()
        {
            // The null-conditional lookup turns both a missing working pipeline and an unknown
            // stage name into null, which closes the modal without rendering the form.
            var stage = this.WorkingPipeline?.Stages.TryGetStage(this.StageName);
            if (stage == null)
            {
                this.CloseModalWindow();
                return;
            }

            var gate = stage.Gate;
            var checks = gate.AutomatedChecks;

            // Option values are the enum names from ToString, so Enum.Parse on save maps them back
            // to UnitTestRequirements. Preselecting checks.Tests shows the gate's current setting.
            var ddlTests = new SelectList(
                new SelectListItem("Unit tests not required to enter this stage", UnitTestRequirements.NotRequired.ToString()),
                new SelectListItem("All unit tests must strictly pass to enter this stage", UnitTestRequirements.AllPassing.ToString()),
                new SelectListItem("No unit tests must fail (allows inconclusive)", UnitTestRequirements.AllPassingOrInclusive.ToString())
            )
            {
                SelectedValue = checks.Tests.ToString()
            };

            // "0", "1" and "2" are codes used only on this page; the save handler turns them into
            // the Closed flag and the Statuses list.
            var ddlIssues = new SelectList(
                new SelectListItem("No issue status restrictions to enter this stage", "0"),
                new SelectListItem("All issues must be closed to enter this stage", "1"),
                new SelectListItem("All open issues must be in one of the following statuses...", "2")
            );
          

            // Statuses take priority over Closed. For example, Closed set to true with Statuses
            // ["Resolved"] shows "2". When neither is set, no value is assigned here.
            if (checks.Issues.Statuses.Count > 0)
            {
                ddlIssues.SelectedValue = "2";
            }
            else if (checks.Issues.Closed)
            {
                ddlIssues.SelectedValue = "1";
            }

            // Statuses appear one per line, so the save handler's split on '\r' and '\n' with
            // RemoveEmptyEntries reads them back the same way and drops any blank lines.
            var txtIssueStatuses = new ValidatingTextBox
            {
                TextMode = System.Web.UI.WebControls.TextBoxMode.MultiLine,
                Rows = 5,
                Text = string.Join(Environment.NewLine, checks.Issues.Statuses)
            };
            // Variable requirements are kept as raw text; this page does not parse the key/value
            // lines.
            var txtVariables = new ValidatingTextBox
            {
                TextMode = System.Web.UI.WebControls.TextBoxMode.MultiLine,
                Rows = 6,
                Text = checks.Variables
            };

            var btnSave = new Privobex.Web.Controls.ButtonLinks.PostBackButtonLink
            {
                InnerText = "Save"
            };
            btnSave.Click += (s, e) =>
            {
                // The stage is looked up again by StageName when Save is clicked. A new
                // AutomatedChecks replaces the gate's object as a whole, so any member not set
                // below takes the new object's default.
                var g = this.WorkingPipeline.Stages.TryGetStage(StageName).Gate;
                // Option "2" is not stored directly; it is inferred from a non-empty Statuses
                // list. Statuses are kept only when "2" is chosen, as the hidden box still posts
                // its text under "0" or "1".
                g.AutomatedChecks = new AutomatedChecks
                {
                    Issues = new Privobex.BuildMaster.Pipelines.Issues
                    {
                        Closed = ddlIssues.SelectedValue == "1",
                        Statuses = ddlIssues.SelectedValue == "2" ? txtIssueStatuses.Text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries) : null
                    },
                    Tests = (UnitTestRequirements)Enum.Parse(typeof(UnitTestRequirements), ddlTests.SelectedValue),
                    Variables = txtVariables.Text
                };

                // Persists the changed working pipeline through the base page and closes the
                // modal.
                this.SaveWorkingPipelineAndClose();
            };

            // The document-ready script attaches a change handler to the issues dropdown by its
            // ClientID. The handler shows the ".statuses" div only for "2", and calling .change()
            // right away makes the initial visibility match the preselected value. "Custom
            // Requirements" opens SelectPromotionRequirementPage for the same pipeline and stage.
            this.MainContent.Add(
                new SlimFormField(
                    "Tests:",
                    ddlTests
                ),
                new SlimFormField(
                    "Issues:",
                    ddlIssues,
                    new Div(
                        new LiteralHtml("<br/>Enter issue statuses separated by newlines:<br/>"),
                        txtIssueStatuses
                    )
                    {
                        Class = "statuses"
                    },
                    new RenderJQueryDocReadyDelegator(
                        w => w.Write("$('#" + ddlIssues.ClientID + "').change(function(){ if ($(this).val() == '2') { $('.statuses').show() } else { $('.statuses').hide() } }).change()")
                    )
                ),
                new SlimFormField(
                    "Variables:",
                    txtVariables
                )
                {
                    HelpText = new LiteralHtml("Variable requirements should be entered as key/value pairs separated by newlines, for example:<br/><br/><pre>$Branch=master\r\n$OterVar=other value</pre>")
                },
                new ActionButtonContainer(
                    new LeftAlignedButtonContainer(
                        new Privobex.Web.Controls.ButtonLinks.ButtonLink(
                            SelectPromotionRequirementPage.BuildUrl(this.PipelineId, stage.Name),
                            "Custom Requirements"
                        )
                        {
                            Class = "button solid grey"
                        }
                    ),
                    btnSave,
                    new Privobex.Web.Controls.ButtonLinks.CloseModalButtonLink() 
                )
            );
        }
    }
}
