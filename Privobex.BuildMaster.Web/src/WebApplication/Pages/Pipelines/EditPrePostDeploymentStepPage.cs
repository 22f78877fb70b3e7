/*
 * Builds a modal page that creates or edits one pre- or post-deployment step on a named stage of
 * the pipeline being edited. The query string picks the stage, whether the pre or the post list is
 * used, and an optional index, where an absent index means a new step. GetStep parses any existing
 * step into a PrePostScript, and its concrete type chooses the selected action and fills only the
 * matching inputs. On save the selected action decides which step type is built from its inputs;
 * that step is converted to pre or post form, replaces the entry at Index or is appended, and the
 * pipeline is saved before the modal closes.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Rafts;
using Privobex.BuildMaster.Web.Security;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using SimpleHtml = Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Pipelines
{
    [ModalPage(MinimumWidth = 650, MinimumHeight = 450)]
    [CanonicalUrl("/pipelines/stage-tep")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManagePipelines)]
    internal sealed class EditPrePostDeploymentStepPage : PipelineEditorPage
    {
        /// <summary>
        /// Leaving index null gives a create-mode URL; with an index the page opens the step at
        /// that position in the list that pre selects.
        /// </summary>
        public static string BuildUrl(RaftItemId pipelineId, string stageName, bool pre, int? index = null)
        {
            return HttpArgumentProvider.BuildUrl<EditPrePostDeploymentStepPage>(
                Arg("PipelineId", pipelineId),
                Arg("Stage", stageName),
                Arg("Pre", pre),
                Arg("Index", index)
            );
        }

        [QueryStringArgument]
        public string Stage { get; set; }
        [QueryStringArgument]
        public bool Pre { get; set; }
        /// <summary>
        /// When absent a new step is appended on save; when present the step at this position is
        /// loaded and later overwritten.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public int? Index { get; set; }

        protected override void CreateChildControls()
        {
            // With no working pipeline there is nothing to edit, so the modal closes before any
            // control is built.
            if (this.WorkingPipeline == null)
            {
                this.CloseModalWindow();
                return;
            }

            // For example, Index 2 with Pre false gives "Edit Post-Deployment Step", and a null
            // Index with Pre true gives "Create Pre-Deployment Step".
            this.Title = (this.Index == null ? "Create" : "Edit") + (this.Pre ? " Pre" : " Post") + "-Deployment Step";

            var stage = this.WorkingPipeline.Stages.TryGetStage(this.Stage);
            // An unknown stage name also closes the modal instead of failing later when the step
            // lists are read.
            if (stage == null)
            {
                this.CloseModalWindow();
                return;
            }
            // runOnFail is null for pre steps and in create mode, so the checkbox below falls back
            // to unchecked.
            var (prePostStep, runOnFail) = GetStep(stage, this.Pre, this.Index);

            // Each item's value is the ID of the div that holds its inputs, and both the jQuery
            // handler and the save lambda compare against these exact strings.
            var ddlAction = new SelectList(
                new SelectListItem("Send an email...", "divEmail"),
                new SelectListItem("Set stage variable...", "divVariable"),
                new SelectListItem("Execute PowerShell...", "divPowerShell"),
                new SelectListItem("Execute custom OtterScript...", "divOtterScript")
            ) { IsIdRequired = true, ID = "ddlAction" };

            // In create mode prePostStep is null, and any type other than variable, PowerShell or
            // OtterScript also lands on the email section.
            ddlAction.SelectedValue = prePostStep is SetVariableStep ? "divVariable" : prePostStep is PsExecStep ? "divPowerShell" : prePostStep is CustomOtterScriptStep ? "divOtterScript" : "divEmail";

            // The as casts leave every input empty unless the loaded step has the matching type,
            // so at most one section starts filled.
            var txtVariableName = new SimpleInput { Value = (prePostStep as SetVariableStep)?.Name };
            var txtVariableValue = new SimpleInput { Value = (prePostStep as SetVariableStep)?.Value };

            var txtTo = new SimpleInput { Value = (prePostStep as SendEmailStep)?.To };
            var txtSubject = new SimpleInput { Value = (prePostStep as SendEmailStep)?.Subject };
            var txtBody = new ValidatingTextBox
            {
                Text = (prePostStep as SendEmailStep)?.Body,
                TextMode = System.Web.UI.WebControls.TextBoxMode.MultiLine,
                Rows = 5
            };

            var txtPowerShell = new SimpleCodeEditor
            {
                ID = "txtPowerShell",
                Mode = "powershell",
                Width = 400,
                Height = 400,
                ShowLineNumbers = true,
                Text = (prePostStep as PsExecStep)?.PsScript
            };

            var txtOtterScript = new ValidatingTextBox
            {
                ID = "txtOtterScript",
                TextMode = System.Web.UI.WebControls.TextBoxMode.MultiLine,
                Rows = 10,
                Text = (prePostStep as CustomOtterScriptStep)?.OtterScript
            };

            // Only post-deployment steps use this flag, and its field is hidden when Pre is true.
            var chkRunOnFailure = new SimpleCheckBox { Text = "Run on failure", Checked = runOnFail ?? false };

            // The lambda captures stage and the input controls, and it reads their posted values
            // only when Save is clicked.
            var btnSave = new PostBackButtonLink("Save", () =>
            {
                PrePostScript script;
                // A value other than the first three names falls through to the OtterScript
                // branch.
                if (ddlAction.SelectedValue == "divEmail")
                {
                    script = new SendEmailStep(txtTo.Value, txtSubject.Value, txtBody.Text);
                }
                else if (ddlAction.SelectedValue == "divVariable")
                {
                    script = new SetVariableStep(txtVariableName.Value, txtVariableValue.Value);
                }
                else if (ddlAction.SelectedValue == "divPowerShell")
                {
                    script = new PsExecStep(txtPowerShell.Text);
                }
                else
                {
                    script = new CustomOtterScriptStep(txtOtterScript.Text);
                }

                // The pre conversion takes no run-on-failure flag, so the checkbox state is passed
                // only for post steps.
                if (Pre)
                {
                    var step = script.ToPreDeploymentStep();
                    // With an index the step replaces the old entry in place and keeps its
                    // position; without one it goes to the end of the list.
                    if (this.Index.HasValue)
                        stage.PreDeploymentSteps[this.Index.Value] = step;
                    else
                        stage.PreDeploymentSteps.Add(step);
                }
                else
                {
                    var step = script.ToPostDeploymentStep(chkRunOnFailure.Checked);
                    if (this.Index.HasValue)
                        stage.PostDeploymentSteps[this.Index.Value] = step;
                    else
                        stage.PostDeploymentSteps.Add(step);
                }

                this.SaveWorkingPipelineAndClose();
            });

            // Controls render in the order they are added; the document-ready script hides every
            // .section div and shows the one named by the dropdown, and the trailing .change()
            // applies this once on load.
            this.MainContent.Add(
                new SlimFormField("Action:", ddlAction),
                new SimpleHtml.Div
                {
                    ID = "divEmail",
                    Class = "section",
                    Children =
                    {
                        new SlimFormField("To:", txtTo),
                        new SlimFormField("Subject:", txtSubject),
                        new SlimFormField("Body:", txtBody)
                    }
                },
                new SimpleHtml.Div
                {
                    ID = "divVariable",
                    Class = "section",
                    Children =
                    {
                        new SlimFormField("Name:", txtVariableName),
                        new SlimFormField("Value:", txtVariableValue)
                    }
                },
                new SimpleHtml.Div
                {
                    ID = "divPowerShell",
                    Class = "section",
                    Children =
                    {
                        new SlimFormField("Script:", txtPowerShell)
                    }
                },
                new SimpleHtml.Div
                {
                    ID = "divOtterScript",
                    Class = "section",
                    Children =
                    {
                        new SlimFormField("Script:", txtOtterScript)
                    }
                },
                new RenderJQueryDocReadyDelegator(w => w.Write(@"
$('#ddlAction').change(function(){
    
    var val = $(this).val();
    $('.section').hide();
    $('#' + val).show();

    // resize the ace editor if it's been shown
    editor.resize();

}).change();
")),
                new SlimFormField("Options:", chkRunOnFailure)
                {
                    HelpText = "When checked, this post-deployment step will only be run if the execution has an error status, or if the pre-deployment steps failed.",
                    Visible = !Pre
                },
                new ActionButtonContainer(
                            btnSave,
                            new CloseModalButtonLink()
                        )
            );
        }

        /// <summary>
        /// Returns (null, null) when there is no index so create mode starts blank; pre entries are
        /// parsed directly, while post entries hold a Script plus a RunOnFail flag that is returned
        /// alongside it.
        /// </summary>
        private static (PrePostScript step, bool? runOnFail) GetStep(PipelineStage stage, bool pre, int? index = null)
        {
            if (!index.HasValue)
                return (null, null);

            if (pre)
            {
                return (PrePostScript.Parse(stage.PreDeploymentSteps[index.Value]), null);
            }
            else
            {
                var item = stage.PostDeploymentSteps[index.Value];
                return (PrePostScript.Parse(item.Script), item.RunOnFail);
            }
        }
    }
}
