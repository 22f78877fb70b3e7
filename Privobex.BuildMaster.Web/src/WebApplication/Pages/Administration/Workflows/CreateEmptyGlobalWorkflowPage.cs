/*
 * Modal form that creates a new workflow from a name and a local-edit option, makes it global,
 * then closes the modal and sends the browser to that workflow's edit page. The controls are built
 * and the click handler is wired in the same pass, so the handler runs on the postback that the
 * create button triggers.
 */
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.PageFree;
using Tables = Privobex.BuildMaster.Data.Tables;

using ValidatingTextBox = Privobex.Web.Controls.ValidatingTextBox;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Workflows
{
    [ModalPage]
    [PageTitle("Create Empty Workflow")]
    [CanonicalUrl("/administration/workflows/empty")]
    [SecuredTaskRequired(SecuredTask.Workflows_Create)]
    [Tag("workflows")]
    internal sealed class CreateEmptyGlobalWorkflowPage : BuildMasterPage
    {
        internal static string BuildUrl()
        {
            return BuildBaseUrl<CreateEmptyGlobalWorkflowPage>();
        }

        protected override void CreateChildControls()
        {
            var txtNewName = new ValidatingTextBox() { Required = true };
            var btnCreate = new PostBackButtonLink() { InnerText = "Create Empty Workflow" };
            var chkAllowLocalEdit = new CheckBox() { Text = "Allow this workflow to be edited from within any application that uses it" };

            this.MainContent.Add(
                new SlimFormField("New workflow name:", txtNewName),
                new SlimFormField("Options:", chkAllowLocalEdit),
                new ActionButtonContainer(
                    btnCreate,
                    new CloseModalButtonLink()
                )
            );

            btnCreate.Click += (s, e) =>
            {
                // The checkbox state is converted to a YNIndicator and then to a string for the
                // last argument, while all other flags are fixed. The procedure returns a nullable
                // id, which is read with .Value below.
                var newId = Data.StoredProcs.Workflows_CreateOrUpdateWorkflow(null, null, txtNewName.Text, Privobex.Data.YNIndicator.Yes, Privobex.Data.YNIndicator.No, Privobex.Data.YNIndicator.Yes, Privobex.Data.YNIndicator.No, Privobex.Data.YNIndicator.No, null, null, (string)(Privobex.Data.YNIndicator)chkAllowLocalEdit.Checked).Execute();
                // This step must follow the creation because it needs the id that the previous
                // call returned.
                Data.StoredProcs.Workflows_MakeGlobal(newId).Execute();
                CloseModalWindow(EditWorkflowPage.BuildUrl(newId.Value));
            };
        }
    }
}
