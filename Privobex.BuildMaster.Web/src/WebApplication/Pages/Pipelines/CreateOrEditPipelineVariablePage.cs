/*
 * Modal page that creates or edits one variable, either on the pipeline itself or on one named
 * stage. The query string carries the pipeline id, an optional variable name and an optional stage
 * name. When the name already exists in the selected variable set, the form is filled from that
 * entry and the page runs in edit mode. Saving strips one leading sigil from the typed name,
 * deletes the old entry if an edit renamed it, writes the variable through the pipelines API and
 * closes the modal.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Pipelines;
using Privobex.Web.Controls;
using Privobex.BuildMaster.Infrastructure;
using Privobex.BuildMaster.Web.WebApplication.Pages.Pipelines;
using Privobex.Documentation;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.Security;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Extensions;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Pipelines;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Pipelines
{
    [ModalPage(Width = 600, Height = 500)]
    [Tag("variables")]
    [CanonicalUrl("/pipelines/edit-variable")]
    [SecuredTaskRequired(BuildMasterSecuredTask.PipelinesManage)]
    internal sealed class CreateOrEditPipelineVariablePage : PipelinePage
    {
        /// <summary>
        /// Leaving out variableName opens the page in create mode, because an absent name never
        /// matches an existing key. Leaving out stageName targets pipeline-level variables.
        /// </summary>
        public static string BuildUrl(int pipelineId, string variableName = null, string stageName = null)
        {
            return HttpArgumentProvider.BuildUrl<CreateOrEditPipelineVariablePage>(
                Arg(nameof(PipelineId), pipelineId),
                Arg(nameof(VariableName), variableName),
                Arg(nameof(StageName), stageName)
                );
        }

        [QueryStringArgument(IsOptional = true)]
        public string StageName { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string VariableName { get; set; }

        protected override void CreateChildControls()
        {
            var pipelineData = this.PipelineData;
            var pipeline = this.Pipeline;

            // A null or empty StageName selects the pipeline's own variables. Any other value
            // selects the variables of the stage found by TryGetStage.
            var variables = string.IsNullOrEmpty(this.StageName) ? pipeline.Variables : pipeline.Stages.TryGetStage(this.StageName).Variables;

            // The null guard keeps ContainsKey from receiving null when no name was given. Only a
            // name that already exists in the selected set gives edit mode.
            var isEdit = variables.ContainsKey(this.VariableName ?? "");
            VariableValueJsonModel? variable = isEdit ? variables[VariableName] : (VariableValueJsonModel?)null;

            this.Title = variable != null ? $"Edit {this.VariableName} Pipeline {this.StageName} Variable" : $"Create Pipeline {this.StageName} Variable";

            // In create mode the value box starts empty, and the sensitive box below starts
            // unchecked.
            string value = variable?.Value ?? "";

            var txtName = new SimpleInput
            {
                Value = this.VariableName,
                Required = true
            };

            var txtValue = new ValidatingTextBox
            {
                TextMode = System.Web.UI.WebControls.TextBoxMode.MultiLine,
                Rows = 3,
                Text = value
            };

            var chkSensitive = new SimpleCheckBox
            {
                Text = "Obscure the value of this variable from casual viewing",
                Checked = variable?.Sensitive ?? false
            };

            var btnSave = new PostBackButtonLink(
                "Save Variable",
                () =>
                {
                    // The sigil is judged against the value as typed, so the same name can be
                    // stored with or without its first character depending on the value.
                    string nameWithoutPrefix = RemoveVariablePrefix(txtName.Value, txtValue.Text);
                    // isEdit and VariableName were fixed when the form was built. Renaming an
                    // existing variable therefore deletes the old key before the new one is
                    // written, so the old entry does not remain beside it. string.Equals is
                    // ordinal and case-sensitive, so a change of letter case alone also counts as
                    // a rename.
                    if (isEdit && !string.Equals(this.VariableName, nameWithoutPrefix))
                    {
                        API.Pipelines.DeleteVariable(PipelineId, this.VariableName, this.StageName);
                    }
                    API.Pipelines.CreateOrUpdateVariable(this.PipelineId, nameWithoutPrefix, new VariableValueJsonModel(txtValue.Text, chkSensitive.Checked), this.StageName);
                    this.CloseModalWindow();
                }
            );

            this.MainContent.Add(
                new SlimFormField("Name:", txtName),
                new SlimFormField("Value:", txtValue),
                new SlimFormField("Sensitive:", chkSensitive),
                new ActionButtonContainer
                {
                    btnSave,
                    new CloseModalButtonLink()
                }
            );
        }

        private static string RemoveVariablePrefix(string name, string value)
        {
            bool doRemoveFirst = false;
            if (value?.StartsWith("@(") == true)
            {
                doRemoveFirst = name?.StartsWith("@") ?? false;
            }
            else if (value?.StartsWith("%(") == true)
            {
                doRemoveFirst = name?.StartsWith("%") ?? false;
            }
            else
            {
                doRemoveFirst = name?.StartsWith("$") ?? false;
            }

            return name?.Substring(doRemoveFirst ? 1 : 0);
        }
    }
}
