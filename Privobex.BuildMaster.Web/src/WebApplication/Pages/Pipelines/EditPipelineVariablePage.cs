/*
 * Creates or edits one variable, either on the pipeline itself or on one of its stages, depending
 * on StageName. When VariableName matches an entry in that collection, the form starts from its
 * value and sensitive flag; otherwise it starts blank and saving adds a new entry. On save,
 * RemoveVariablePrefix strips a leading sigil from the typed name. The old key is dropped if the
 * name changed, the entry is written under the new name, and SaveWorkingPipelineAndClose is
 * called.
 */
using System.Collections.Generic;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Infrastructure;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Rafts;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.Security;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Pipelines
{
    [ModalPage(Width = 600, Height = 500)]
    [CanonicalUrl("/pipelines/variable")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManagePipelines)]
    internal sealed class EditPipelineVariablePage : PipelineEditorPage
    {
        public static string BuildUrl(RaftItemId pipelineId, string variableName = null, string stageName = null)
        {
            return HttpArgumentProvider.BuildUrl<EditPipelineVariablePage>(
                Arg("PipelineId", pipelineId),
                Arg("VariableName", variableName),
                Arg("StageName", stageName)
            );
        }

        [QueryStringArgument(IsOptional = true)]
        public string StageName { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string VariableName { get; set; }

        protected override void CreateChildControls()
        {
            if (this.WorkingPipeline == null)
            {
                this.CloseModalWindow();
                return;
            }

            // An empty StageName selects the pipeline's own variables; any other value goes
            // through TryGetStage, and a stage that does not exist closes the modal.
            var variables = string.IsNullOrEmpty(this.StageName) ? this.WorkingPipeline.Variables : this.WorkingPipeline.Stages.TryGetStage(this.StageName)?.Variables;
            if (variables == null)
            {
                this.CloseModalWindow();
                return;
            }
            // The ?? keeps a null VariableName away from ContainsKey; exists then decides both the
            // title and whether a rename must remove an old key.
            var exists = variables.ContainsKey(this.VariableName ?? "");
            var model = exists ? variables[this.VariableName] : (VariableValueJsonModel?)null;
            // For example, VariableName "Port" on stage "Test" gives "Edit Port Pipeline Test
            // Variable".
            this.Title = model.HasValue ? "Edit " + this.VariableName + " Pipeline " + this.StageName +" Variable" : "Create Pipeline "+this.StageName +" Variable";

            var currentValue = model?.Value ?? "";

            var txtName = new SimpleInput
            {
                Value = this.VariableName,
                Required = true
            };

            var txtValue = new ValidatingTextBox
            {
                TextMode = TextBoxMode.MultiLine,
                Rows = 3,
                Text = currentValue,
            };
            var chkSensitive = new SimpleCheckBox
            {
                Text = "Obscure the value of this variable from casual viewing",
                Checked = model.HasValue ? model.Value.Sensitive : false
            };
            var saveButton = new PostBackButtonLink("Save Variable", () =>
            {
                // Renames are detected after the sigil is stripped, so typing "$Port" for an
                // existing "Port" keeps the same key.
                var name = RemoveVariablePrefix(txtName.Value, txtValue.Text);
                // The comparison is ordinal and case-sensitive, so "port" for "Port" removes
                // "Port" and adds "port".
                if (exists && !string.Equals(this.VariableName, name))
                    variables.Remove(this.VariableName);

                // The indexer overwrites any entry that already has the new name.
                variables[name] = new VariableValueJsonModel(txtValue.Text, chkSensitive.Checked);

                this.SaveWorkingPipelineAndClose();
            });
            
            base.MainContent.Add(
                new SlimFormField("Name:", txtName),
                new SlimFormField("Value:", txtValue),
                new SlimFormField("Sensitive:", chkSensitive),
                new ActionButtonContainer(
                    saveButton,
                    new CloseModalButtonLink()
                )
            );
        }

        private static string RemoveVariablePrefix(string name, string value)
        {
            bool hasExplicitPrefix = value?.StartsWith("@(") == true ? name?.StartsWith("@") == true : value?.StartsWith("%(") == true ? name?.StartsWith("%") == true : name?.StartsWith("$") == true;
            return name?.Substring(hasExplicitPrefix ? 1 : 0);
        }
    }
}
