/*
 * Shows a modal form with a raft list and a required, validated name. On postback the button
 * writes a text template raft item with empty content, keyed by the chosen raft, the query-string
 * application and the name, then closes the modal. The optional ApplicationId is used both in the
 * new item's id and in the application permission check.
 */
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.TextTemplates
{
    /// <summary>
    /// Modal page that creates an empty text template in a chosen raft; requires the
    /// ConfigureApplications task.
    /// </summary>
    [CanonicalUrl("/text-templates/create")]
    [ModalPage]
    [SecuredTaskRequired(BuildMasterSecuredTask.ConfigureApplications)]
    [PageTitle("Create Text Template")]
    internal sealed class CreateTextTemplatePage : BuildMasterSimplePage, ISecuredByApplication
    {
        [IdQueryStringArgument(IsOptional = true)]
        public ApplicationId ApplicationId { get; set; }
        /// <summary>
        /// Exposes the optional query-string application so the permission check runs against it.
        /// </summary>
        int? ISecuredByApplication.ApplicationId => this.ApplicationId;

        public static string BuildUrl(ApplicationId applicationId) => HttpArgumentProvider.BuildUrl<CreateTextTemplatePage>(
            Arg(nameof(ApplicationId), applicationId)
        );

        protected override void CreateChildControls()
        {
            // Lists every raft, using its numeric id as the option value so it can be parsed back
            // on postback.
            var ddlRafts = new Select(
                from r in DB.Rafts_GetRafts()
                select new Option(r.Raft_Name, r.Raft_Id.ToString())
            );

            var txtName = new SimpleInput
            {
                Required = true,
                ServerValidate = CommonNameValidator.TextTemplate
            };

            // The button label reuses the page title.
            var btnCreate = new PostBackButtonLink(
                this.Title,
                () =>
                {
                    // If the selected value does not parse to an int, the item goes to the default
                    // raft. The empty string is the new template's initial content.
                    Privobex.BuildMaster.Rafts.RaftItems.WriteItem(
                        new Privobex.BuildMaster.Rafts.RaftItemId(
                            new Privobex.BuildMaster.Rafts.RaftId(AH.ParseInt(ddlRafts.SelectedValue) ?? Privobex.BuildMaster.Rafts.RaftId.DefaultRaftId.Id),
                            this.ApplicationId,
                            Privobex.Extensibility.RaftRepositories.RaftItemType.TextTemplate,
                            txtName.Value
                        ),
                        string.Empty
                    );
                    // Closes without a result argument, unlike the purge pages, which pass true.
                    this.CloseModalWindow();
                });

            // The raft choice is shown only when there is more than one raft and the application
            // id is global; otherwise the field stays hidden.
            this.MainContent.Add(
                new SlimFormField("Raft:", ddlRafts) { Visible = ddlRafts.Items.Count > 1 && this.ApplicationId.IsGlobal },
                new SlimFormField("Name:", txtName),
                new ActionButtonContainer(
                    btnCreate,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
