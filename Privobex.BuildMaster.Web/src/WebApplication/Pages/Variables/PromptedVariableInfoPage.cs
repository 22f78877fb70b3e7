using System.Linq;
using Privobex.BuildMaster.Rafts;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.BuildMaster.Web.WebApplication.Pages.ReleaseTemplates;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Variables
{
    /// <summary>
    /// Shows a variable that a release template prompts for but that no variable defines.
    /// </summary>
    [CanonicalUrl("/variables/prompted-info")]
    [ModalPage]
    [Tag("variables")]
    [PageTitle("Prompted Variable")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageVariables)]
    internal sealed class PromptedVariableInfoPage : BuildMasterSimplePage, ISecuredByApplication, IApplicationHandler
    {
        [RaftItemIdQueryStringArgument]
        public RaftItemId ReleaseTemplateId { get; set; }
        [QueryStringArgument]
        public string PrefixedVariableName { get; set; }
        public ApplicationId ApplicationId { get; set; }

        int? ISecuredByApplication.ApplicationId => this.ReleaseTemplateId.ApplicationId;

        public static string BuildUrl(ApplicationId applicationId, RaftItemId releaseTemplateId, string prefixedVariableName)
        {
            return BuildUrlBase<PromptedVariableInfoPage>(applicationId, Arg(nameof(ReleaseTemplateId), releaseTemplateId), Arg(nameof(PrefixedVariableName), prefixedVariableName));
        }

        protected override void CreateChildControls()
        {
            var templateLoad = Privobex.BuildMaster.Applications.ReleaseTemplate.LoadFromRaft(this.ReleaseTemplateId);
            var template = templateLoad.ReleaseTemplate;
            // Template variables may be named without the "$" the summary adds.
            var variable = template?.DeploymentVariables.Concat(template.BuildVariables).Concat(template.ReleaseVariables)
                .FirstOrDefault(v => v.Name == this.PrefixedVariableName || "$" + v.Name == this.PrefixedVariableName);

            this.Title = this.PrefixedVariableName;
            this.MainContent.Add(
                new P(
                    "This variable is prompted by the ",
                    new A(EditReleaseTemplatePage.BuildUrl(this.ApplicationId, this.ReleaseTemplateId), templateLoad.Name),
                    " release template, but it is not defined on the variables page."
                ),
                new SlimFormField("Name:", this.PrefixedVariableName),
                new SlimFormField("Description:", variable?.Description ?? ""),
                new SlimFormField("Initial value:", variable?.InitialValue ?? ""),
                new SlimFormField("Required:", variable?.Required == true ? "yes" : "no"),
                new ActionButtonContainer(new CloseModalButtonLink())
            );
        }
    }
}
