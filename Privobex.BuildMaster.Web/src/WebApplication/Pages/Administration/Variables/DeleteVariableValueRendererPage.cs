/*
 * Shows a modal confirmation for deleting the value renderer named by the VariableValueRendererId
 * query string argument. Both the privilege check and the page body get that record through one
 * LazyAsync field. ValidatePrivileges lets holders of Variables_Render_Manage through; everyone
 * else needs the application-scoped task for the renderer's application. The page shows a warning
 * and a button whose postback deletes the record and closes the modal.
 */
using System.Threading.Tasks;
using static Privobex.BuildMaster.Data.DB;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Security;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Variables
{
    [ModalPage(MinimumHeight = 300)]
    [PageTitle("Delete Variable Value Renderer")]
    [CanonicalUrl("/administration/variables/value-renderers/delete")]
    internal sealed class DeleteVariableValueRendererPage : BuildMasterSimplePage, IPrivilegesValidator
    {
        /// <summary>
        /// Holds a synchronous factory, used by ValidatePrivileges through Value, and an
        /// asynchronous one, awaited while building controls through ValueAsync; both look up the
        /// record by VariableValueRendererId.
        /// </summary>
        private readonly LazyAsync<VariableValueRenderers_Extended> getRenderer;

        public DeleteVariableValueRendererPage()
        {
            getRenderer = new LazyAsync<VariableValueRenderers_Extended>(
                () => new Context().VariableValueRenderers_GetVariableValueRenderer(this.VariableValueRendererId),
                () => new Context().VariableValueRenderers_GetVariableValueRendererAsync(this.VariableValueRendererId)
            );
        }

        public void ValidatePrivileges()
        {
            // user with this privilege can do everything
            if (WebUserContext.CanPerformTask(BuildMasterSecuredTask.Variables_Render_Manage))
                return;

            // When no renderer has this id, branch is null, so the scoped check is made with a
            // null applicationId.
            var branch = this.getRenderer.Value;
            WebUserContext.ValidatePrivileges(
                BuildMasterSecuredTask.Variables_Render_Manage_ApplicationVariables,
                applicationId: branch?.Application_Id
            );
        }

        [QueryStringArgument]
        public int VariableValueRendererId { get; set; }

        public static string BuildUrl(int variableValueRendererId)
        {
            return HttpArgumentProvider.BuildUrl<DeleteVariableValueRendererPage>(
                Arg(nameof(VariableValueRendererId), variableValueRendererId)
            );
        }

        protected override async Task CreateChildControlsAsync()
        {
            var renderer = await this.getRenderer.ValueAsync;

            // An unknown id leaves the modal with no warning and no buttons.
            if (renderer == null)
                return;

            this.Title = "Delete " + renderer.Variable_Name + " Value Renderer";

            this.MainContent.Add(
                InfoBox.Warning(
                    new P("Are you sure you want to delete the ", new B(renderer.Variable_Name), " value renderer? This will restore its display on overview pages to the text of the variable's value.")
                ),
                new ActionButtonContainer(
                    new PostBackButtonLink
                    {
                        InnerText = "Delete Value Renderer",
                        Class = "button solid red",
                        ClickAsync = async () =>
                        {
                            // Deletes by the query string id rather than by the loaded record's
                            // key, then closes the modal.
                            await new Context().VariableValueRenderers_DeleteVariableValueRendererAsync(this.VariableValueRendererId);
                            this.CloseModalWindow();
                        }
                    },
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
