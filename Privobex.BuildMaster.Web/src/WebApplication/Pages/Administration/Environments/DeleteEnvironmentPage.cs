/*
 * Modal confirmation for deleting one environment, named by its id in the query string. The page
 * loads the environment to build its title. The button's handler then calls the delete; on success
 * it closes the modal and opens the environments overview. On any exception it keeps the modal
 * open and shows the message in an error box that starts hidden.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Web.Security;
using Privobex.Security;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.Web.Controls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Environments.Servers;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.ButtonLinks;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Environments
{
    [CanonicalUrl("/administration/environments/delete-environment")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageEnvironments)]
    [ModalPage]
    internal sealed class DeleteEnvironmentPage : BuildMasterPage, ISecuredByEnvironment
    {
        [QueryStringArgumentAttribute]
        public int EnvironmentId { get; set; }

        int? ISecuredByEnvironment.EnvironmentId => EnvironmentId;

        public static string BuildUrl(int environmentId) => BuildUrl<DeleteEnvironmentPage>(Arg("EnvironmentId", environmentId));

        protected override void CreateChildControls()
        {
            var info = DB.Environments_GetEnvironment(this.EnvironmentId);
            // First throws when the id matches no row, so an unknown id fails while the page is
            // being built.
            var environment = info.Environments_Extended.First();
            this.Title = "Delete " + environment.Environment_Name + " Environment";

            var ctlError = new InfoBox(InfoBoxType.Error) { Visible = false };

            var btnOk = new PostBackButtonLink { InnerText = "Delete Environment" };
            btnOk.Click += delegate
            {
                try
                {
                    DB.Environments_DeleteEnvironment(this.EnvironmentId);
                    this.CloseModalWindow(EnvironmentOverviewPage.BuildUrl());
                }
                catch (Exception ex)
                {
                    // The exception message goes into the hidden box, which is then made visible,
                    // so the modal stays open and shows why the delete failed.
                    ctlError.Controls.Add(new P("The environment could not be deleted: " + ex.Message));
                    ctlError.Visible = true;
                }
            };

            MainContent.Add(
                ctlError,
                new InfoBox(InfoBoxType.Information, new P("Deleting an environment is not permanent.")),
                new ActionButtonContainer(btnOk, new CloseModalButtonLink())
            );
        }
    }
}
