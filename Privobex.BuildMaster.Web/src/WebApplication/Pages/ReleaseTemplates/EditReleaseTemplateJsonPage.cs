/*
 * Page for editing a release template as raw JSON. It loads the template from its raft and
 * redirects to the overview if the template isn't valid. Otherwise it shows the template as
 * indented JSON in a code editor. Saving parses the editor text, rejects JSON that is malformed or
 * null, forces the name to match the item id, writes the template back under the same id and goes
 * to the regular edit page. The security check uses the template id's application, while the
 * banner and the redirect after saving use the separate ApplicationId property.
 */
using System;
using Privobex.BuildMaster.Rafts;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls.Layout;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Licensing;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.PageFree;
using Newtonsoft.Json;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.ReleaseTemplates
{
    [SecuredTaskRequired(BuildMasterSecuredTask.EditApplications)]
    [CanonicalUrl("/release-templates/edit-json")]
    [AllowGlobalAccess]
    internal sealed class EditReleaseTemplateJsonPage : BuildMasterSimplePage, ISecuredByApplication, IApplicationHandler
    {
        [RaftItemIdQueryStringArgument(ItemType = RaftItemType.ReleaseTemplate)]
        public RaftItemId ReleaseTemplateId { get; set; }

        /// <summary>
        /// Has no query-string attribute, unlike ReleaseTemplateId. It feeds the banner, the tabs
        /// and the redirect after saving, while the overview links and the security check use
        /// ReleaseTemplateId.ApplicationId.
        /// </summary>
        public ApplicationId ApplicationId { get; set; }

        int? ISecuredByApplication.ApplicationId => this.ReleaseTemplateId.ApplicationId;

        public static string BuildUrl(ApplicationId applicationId, RaftItemId releaseTemplateId)
        {
            // BuildUrlBase takes the application separately from the template id, so the URL
            // carries both.
            return BuildUrlBase<EditReleaseTemplateJsonPage>(applicationId, Arg("ReleaseTemplateId", releaseTemplateId));
        }

        protected override void CreateChildControls()
        {
            var getResult = Privobex.BuildMaster.Applications.ReleaseTemplate.LoadFromRaft(this.ReleaseTemplateId);
            // An invalid or missing template redirects to the overview, and the return stops the
            // page from building the editor.
            if (!getResult.Valid)
            {
                Context.Response.Redirect(ReleaseTemplatesOverviewPage.BuildUrl(ReleaseTemplateId.ApplicationId, false));
                return;
            }
            var releaseTemplate = getResult.ReleaseTemplate;

            this.Title = "Edit Release Template";

            // Indented so the text is easy to edit; the save at 436 writes compact JSON instead.
            var templateString = JsonConvert.SerializeObject(releaseTemplate, Formatting.Indented);

            var ctlJsonEditor = new SimpleCodeEditor(){
                Text = templateString,
                Mode = "json",
                Width = System.Web.UI.WebControls.Unit.Percentage(100),
                Height = 400
            };
            // Starts hidden and is shown only when the JSON entered fails to parse.
            var ctlError = new System.Web.UI.WebControls.Label { Visible = false };
            var saveButtonLink = new PostBackButtonLink(
                "Save Release Template",
                () => {
                    Privobex.BuildMaster.Applications.ReleaseTemplate settings;
                    try
                    {
                        // Malformed text throws JsonException, while text such as the JSON literal
                        // null yields null. The catch maps both cases to null, so they get the
                        // same error message.
                        settings = JsonConvert.DeserializeObject<Privobex.BuildMaster.Applications.ReleaseTemplate>(ctlJsonEditor.Text);
                    }
                    catch (JsonException)
                    {
                        settings = null;
                    }
                    if (settings == null)
                    {
                        ctlError.Text = "The JSON is not a valid release template.";
                        ctlError.Visible = true;
                        // Returning here skips the write and the redirect, so the page renders
                        // again with the error label visible.
                        return;
                    }
                    // For example, if the JSON says "Name": "Other" for the item "Standard", the
                    // template is saved as "Standard". The stored name therefore always matches
                    // the item key.
                    settings.Name = ReleaseTemplateId.ItemName; // name is determined by id

                    // Overwrites the same raft item the page loaded, using the id from the query
                    // string.
                    RaftItems.WriteItem(ReleaseTemplateId, JsonConvert.SerializeObject(settings));

                    this.Context.Response.Redirect(EditReleaseTemplatePage.BuildUrl(this.ApplicationId, ReleaseTemplateId));
                }
            );

            // The banner links back to the template overview for the template id's application.
            this.MainContent.Add(
                new BuildMasterBanner(
                    this.ApplicationId,
                    this.Title
                ) { { "Release Templates", ReleaseTemplatesOverviewPage.BuildUrl(ReleaseTemplateId.ApplicationId, false) } },
                new ContentContainer(
                    new EditReleaseTemplateTabs(EditReleaseTemplateTabs.SelectedTab.Json, ReleaseTemplateId, this.ApplicationId),
                    ctlError,
                    ctlJsonEditor,
                    new ActionButtonContainer(
                        saveButtonLink
                    )
                )
            );
        }
    }
}
