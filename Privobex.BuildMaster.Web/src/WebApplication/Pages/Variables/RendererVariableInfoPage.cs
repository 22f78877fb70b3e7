using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Variables;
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
    /// Shows a variable that no variable defines but that a value renderer names, so it is added to
    /// builds or releases automatically.
    /// </summary>
    [CanonicalUrl("/variables/renderer-info")]
    [ModalPage]
    [Tag("variables")]
    [PageTitle("Rendered Variable")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageVariables)]
    internal sealed class RendererVariableInfoPage : BuildMasterSimplePage
    {
        [QueryStringArgument]
        public int VariableValueRendererId { get; set; }

        public static string BuildUrl(int variableValueRendererId)
        {
            return BuildUrlBase<RendererVariableInfoPage>(Arg(nameof(VariableValueRendererId), variableValueRendererId));
        }

        protected override void CreateChildControls()
        {
            var renderer = new DB.Context(false).VariableValueRenderers_GetVariableValueRenderer(this.VariableValueRendererId);
            if (renderer == null)
                throw new System.InvalidOperationException("The specified variable value renderer was not found.");

            this.Title = renderer.Variable_Name;
            this.MainContent.Add(
                new P("This variable is not defined on the variables page; its value renderer adds it automatically to builds or releases."),
                new SlimFormField("Name:", renderer.Variable_Name),
                new SlimFormField("Scope:", renderer.Application_Name ?? renderer.ApplicationGroup_Name ?? "System"),
                new SlimFormField("Render text:", new Pre(renderer.Render_Text) { Class = "code-wrap" }),
                new ActionButtonContainer(
                    new ButtonLink(EditVariableValueRendererPage.BuildUrl(renderer.VariableValueRenderer_Id, applicationId: renderer.Application_Id), "Edit Value Renderer"),
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
