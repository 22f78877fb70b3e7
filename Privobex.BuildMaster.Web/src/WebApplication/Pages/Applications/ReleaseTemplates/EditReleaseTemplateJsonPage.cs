/*
 * Shows a stored release template as indented JSON in a code editor and writes the edited JSON
 * back. The template row is loaded lazily by ReleaseTemplateId, and its persisted XML
 * configuration is turned into a ReleaseTemplate and then serialized to JSON for the editor. On
 * save, the editor text is parsed back into a ReleaseTemplate, stored again as persisted XML
 * through create-or-update, and the browser is sent back to this page for the resulting id.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Applications;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Newtonsoft.Json;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.ReleaseTemplates
{
    [PageFree.ApplicationCanonicalUrl("/release-templates/edit-json")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageReleaseTemplates)]
    internal sealed class EditReleaseTemplateJsonPage : ApplicationSimplePageBase
    {
        /// <summary>
        /// The lookup runs on the first read of Value, not in the constructor, so it uses whatever
        /// ReleaseTemplateId holds at that moment. The row, or null, is then cached for both
        /// ApplicationId and CreateChildControls.
        /// </summary>
        private Lazy<Data.Tables.ReleaseTemplates> templateData;

        public EditReleaseTemplateJsonPage()
        {
            this.templateData = new Lazy<Data.Tables.ReleaseTemplates>(() => DB.ReleaseTemplates_GetTemplate(this.ReleaseTemplateId));
        }

        public static string BuildUrl(int applicationId, int? releaseTemplateId = null)
        {
            return BuildBaseUrl<EditReleaseTemplateJsonPage>(applicationId, SimplePageBase.Arg("ReleaseTemplateId", releaseTemplateId));
        }

        /// <summary>
        /// When a template row exists, its own application id takes precedence over the one the
        /// base page resolves. With no id or no matching row, the base value is used.
        /// </summary>
        public override int ApplicationId => this.templateData.Value?.Application_Id ?? base.ApplicationId;
        [QueryStringArgument(IsOptional = true)]
        public int? ReleaseTemplateId { get; set; }

        protected override void CreateChildControls()
        {
            var template = this.templateData.Value != null
                ? (ReleaseTemplate)Persistence.DeserializeFromPersistedObjectXml(this.templateData.Value.ReleaseTemplate_Configuration)
                : null;

            // A null template means no row was found, so the page acts as a create form with an
            // empty editor.
            this.Title = (template == null ? "Create" : "Edit") + " Release Template";

            // 
            // Saving
            //
            var ctlJsonEditor = new SimpleCodeEditor
            {
                Text = template != null ? JsonConvert.SerializeObject(template, Formatting.Indented) : string.Empty,
                Mode = "json",
                Width = Unit.Percentage(100),
                Height = 400
            };

            var btnSave = new PostBackButtonLink("Save Release Template", () =>
            {
                // The whole editor text is parsed as one ReleaseTemplate, and its Name becomes the
                // stored template name.
                var settings = JsonConvert.DeserializeObject<ReleaseTemplate>(ctlJsonEditor.Text);

                // The id returned by create-or-update is kept. That way a newly created template
                // is reopened by its new id on the redirect instead of as another blank create.
                this.ReleaseTemplateId = DB.ReleaseTemplates_CreateOrUpdateTemplate(this.ApplicationId, settings.Name, Persistence.SerializeToPersistedObjectXml(settings), this.ReleaseTemplateId);
                // The redirect reloads this same JSON page, so the saved content is read back from
                // the database.
                this.Context.Response.Redirect(BuildUrl(this.ApplicationId, this.ReleaseTemplateId));
            });

            //
            // Add controls to container
            //
            this.MainContent.Add(
                new ApplicationNavigationBanner(
                    this.ApplicationId,
                    this.Title
                )
                {
                    { "Releases", Releases.ApplicationReleasesOverviewPage.BuildUrl(this.ApplicationId) },
                    { "Release Templates", ReleaseTemplatesOverviewPage.BuildUrl(this.ApplicationId) }
                },
                new ContentContainer(
                    new EditReleaseTemplateTabs(
                        EditReleaseTemplateTabs.SelectedTab.Json,
                        this.ApplicationId,
                        this.ReleaseTemplateId
                    ),
                    ctlJsonEditor,
                    new ActionButtonContainer(btnSave)
                )
            );
        }
    }
}
