/*
 * Modal form that creates a release template. It lists the rafts in a drop-down, takes a name, and
 * on postback writes a JSON ReleaseTemplate that holds only that name under the application and
 * chosen raft, then closes the modal. Access needs the EditApplications task and is checked
 * against the ApplicationId from the query string.
 */
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Rafts;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls.Layout;
using Privobex.ExecutionEngine;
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
    [ModalPage]
    [CanonicalUrl("/release-templates/create")]
    [PageTitle("Create Release Template")]
    internal sealed class CreateReleaseTemplatePage : BuildMasterSimplePage, ISecuredByApplication
    {
        [IdQueryStringArgument(IsOptional = true)]
        public ApplicationId ApplicationId { get; set; }

        /// <summary>
        /// Exposes the query-string application for the ISecuredByApplication check.
        /// </summary>
        int? ISecuredByApplication.ApplicationId => (int?)this.ApplicationId;

        public static string BuildUrl(ApplicationId applicationId)
        {
            return BuildHttpArgsUrl<CreateReleaseTemplatePage>(Arg("ApplicationId", applicationId));
        }

        protected override void CreateChildControls()
        {
            // Each option's value is the raft id as text, and the create action parses it back to
            // an int.
            var ddlRafts = new Select(DB.Rafts_GetRafts().Select(r => new Option(r.Raft_Name, r.Raft_Id.ToString())));
            var txtName = new SimpleInput
            {
                Required = true,
                ServerValidate = CommonNameValidator.ReleaseTemplate
            };

            var createButtonLink = new PostBackButtonLink(
                this.Title,
                () =>
                {
                    // If the selected value doesn't parse as an int, the default raft id is used.
                    var raftId = new RaftId(ddlRafts.SelectedValue.AsNullableInt() ?? RaftId.DefaultRaftId.Id);
                    // The item key combines raft, application, item type and the typed name, so
                    // the name doubles as the template's identity.
                    var itemId = new RaftItemId(raftId, this.ApplicationId, RaftItemType.ReleaseTemplate, txtName.Value);

                    // Stores indented JSON in which only Name is set; every other template setting
                    // keeps its default.
                    RaftItems.WriteItem(
                        itemId,
                        JsonConvert.SerializeObject(
                            new Privobex.BuildMaster.Applications.ReleaseTemplate
                            {
                                Name = txtName.Value
                            },
                            Formatting.Indented
                        )
                    );

                    this.CloseModalWindow(true);
                }
            );

            // The raft picker is shown only when there is more than one raft and the application
            // is global. Otherwise it stays hidden, but its selected value is still read on
            // create.
            this.MainContent.Add(
                new SlimFormField("Raft:", ddlRafts) { Visible = ddlRafts.Items.Count > 1 && this.ApplicationId.IsGlobal },
                new SlimFormField("Name:", txtName),
                new ActionButtonContainer(
                    createButtonLink,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
