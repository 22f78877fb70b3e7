/*
 * Renders two underlined tabs that link to the visual and JSON editors of one release template,
 * marking the tab named by the SelectedTab argument as selected.
 */
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.ReleaseTemplates
{
    internal sealed class EditReleaseTemplateTabs : SimpleVirtualCompositeControl
    {
        public EditReleaseTemplateTabs(SelectedTab selectedTab, int applicationId, int? releaseTemplateId)
        {
            this.Controls.Add(
                new UnderlinedTabs(
                    new Tab(
                        new A(EditReleaseTemplatePage.BuildUrl(applicationId, releaseTemplateId), "Visual Editor"),
                        selected: selectedTab == SelectedTab.Visual
                    ),
                    new Tab(
                        new A(EditReleaseTemplateJsonPage.BuildUrl(applicationId, releaseTemplateId), "JSON Editor"),
                        selected: selectedTab == SelectedTab.Json
                    )
                )
            );
        }
        public enum SelectedTab
        {
            Visual,
            Json
        }
        /// <summary>
        /// Output formatting is turned off only while the tabs are written. The writer's previous
        /// setting is then restored, so the surrounding markup keeps its own formatting.
        /// </summary>
        public override void WriteHtml(Privobex.Web.SlimHtmlTextWriter writer)
        {
            var cached = writer.DisableFormatting;
            writer.DisableFormatting = true;
            base.WriteHtml(writer);
            writer.DisableFormatting = cached;
        }
    }
}
