/*
 * Renders a release's template name as a small inline control, or nothing at all. The constructor
 * returns early, adding no child, when the release or its template name is null or the user lacks
 * Application_View on the release's application. Otherwise it looks up the template by application
 * id and name. A missing template yields a warning block, and a found one yields an edit link for
 * users with ReleaseTemplate_Edit or plain text for everyone else.
 */
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.ReleaseTemplates;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    internal sealed class ReleaseTemplateBlock : SimpleVirtualCompositeControl
    {
        public ReleaseTemplateBlock(Releases_Slim r)
        {
            if (r?.ReleaseTemplate_Name == null)
                return;

            if (!BuildMaster.Web.Security.WebUserContext.CanPerformTask(Privobex.Security.BuildMasterSecuredTask.Application_View, applicationId: r.Application_Id))
                return;

            var template = DB.ReleaseTemplates_GetTemplateByName(r.Application_Id, r.ReleaseTemplate_Name);

            if (template == null)
            {
                // The warning still shows the stored name, even though no template by that name
                // was found for the application.
                var block = new InfoBlock(r.ReleaseTemplate_Name) { BlockType = InfoBlockType.Warning };
                block.Attributes.Add("title", "");
                this.Controls.Add(block);
            }
            else if (BuildMaster.Web.Security.WebUserContext.CanPerformTask(Privobex.Security.BuildMasterSecuredTask.ReleaseTemplate_Edit, applicationId: r.Application_Id))
            {
                this.Controls.Add(
                    new A(
                        EditReleaseTemplatePage.BuildUrl(r.Application_Id, template.ReleaseTemplate_Id),
                        r.ReleaseTemplate_Name
                    )
                );
            }
            else
            {
                this.Controls.Add(new Span(r.ReleaseTemplate_Name));
            }
        }
    }
}
