/*
 * Modal confirmation for deleting one release template, guarded by the ManageReleaseTemplates
 * task. When the id matches no template, the modal simply closes. Otherwise it shows a warning
 * that names the template, plus a red delete button. That button's postback deletes the template
 * and closes the modal with true.
 */
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.DB.Outputs;
using Privobex.BuildMaster.Web.Controls.Plugins;
using Privobex.Documentation;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.ReleaseTemplates
{
    [Privobex.Web.PageFree.ModalPage]
    [CanonicalUrl("/release-templates/delete")]
    [PageTitle("Delete Release Template")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageReleaseTemplates)]
    internal sealed class DeleteReleaseTemplatePage : BuildMasterSimplePage
    {
        /// <summary>
        /// The URL carries only the template id, with no application id, unlike the
        /// application-scoped pages.
        /// </summary>
        public static string BuildUrl(int releaseTemplateId) => HttpArgumentProvider.BuildUrl<DeleteReleaseTemplatePage>(Arg(nameof(ReleaseTemplateId), releaseTemplateId));

        [QueryStringArgument]
        public int ReleaseTemplateId { get; set; }

        protected override void CreateChildControls()
        {
            var template = DB.ReleaseTemplates_GetTemplate(this.ReleaseTemplateId);

            // With no template the modal closes without the true argument and no controls are
            // built.
            if (template == null)
            {
                this.CloseModalWindow();
                return;
            }

            // The callback runs on postback and deletes by the query-string id, not through the
            // template object loaded above.
            var btnDelete = new PostBackButtonLink("Delete Release Template", () =>
            {
                DB.ReleaseTemplates_DeleteTemplate(this.ReleaseTemplateId);
                this.CloseModalWindow(true);
            })
            { Class = "button solid red" };

            this.MainContent.Add(
                InfoBox.Warning(
                    new P("Are you sure you want to delete the \"", template.ReleaseTemplate_Name, "\" release template? This cannot be undone.")
                ),
                new ActionButtonContainer(
                    btnDelete,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
