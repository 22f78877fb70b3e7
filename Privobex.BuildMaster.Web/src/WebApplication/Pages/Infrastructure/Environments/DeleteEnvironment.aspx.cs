/*
 * Shows a modal page that deletes or purges one environment, picked by the EnvironmentId and
 * optional Purge query arguments. The page reads the environment only to build its title; the real
 * work happens in the button's postback handler. That handler calls the database delete with a
 * purge flag, then closes the modal and sends the parent to the environment overview. If the call
 * throws, the modal stays open and shows the exception message in a hidden error box.
 */
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Security;
using Privobex.Data;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using System;
using System.Linq;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Infrastructure.Environments
{
    [ModalPage]
    [CanonicalUrl("/administration/environments/delete-environment")]
    [Privobex.Security.SecuredTaskRequired(Privobex.Security.BuildMasterSecuredTask.EnvironmentEdit)]
    internal sealed class DeleteEnvironmentPage : BuildMasterSimplePage, Privobex.BuildMaster.Web.Security.ISecuredByEnvironment
    {
        [QueryStringArgument]
        public int EnvironmentId { get; set; }

        [QueryStringArgument(IsOptional = true)]
        public bool Purge { get; set; }

        /// <summary>
        /// Hands the page's environment to the environment-based security interface, which expects
        /// a nullable ID.
        /// </summary>
        int? ISecuredByEnvironment.EnvironmentId => this.EnvironmentId;

        public static string BuildUrl(int environmentId, bool purge = false)
        {
            // Purge is always written to the URL; for example, BuildUrl(4) carries Purge=false and
            // BuildUrl(4, true) carries Purge=true.
            return HttpArgumentProvider.BuildUrl<DeleteEnvironmentPage>(
                Arg(nameof(EnvironmentId), environmentId),
                Arg(nameof(Purge), purge)
            );
        }

        protected override void CreateChildControls()
        {
            // First() throws when no row comes back, so an unknown ID fails here before any
            // controls are built.
            var environment = DB.Environments_GetEnvironment(this.EnvironmentId).Environments_Extended.First();

            this.Title = "Delete " + environment.Environment_Name + " Environment";

            var ctlError = new InfoBox
            {
                BoxType = InfoBoxType.Error,
                Visible = false
            };

            // The button text and the info box shown below both follow the same Purge flag, so the
            // label always matches the warning.
            var ctlDeleteButton = new PostBackButtonLink { InnerText = this.Purge ? "Purge Environment" : "Delete Environment" };
            ctlDeleteButton.Classes.Add("button");
            ctlDeleteButton.Classes.Add("solid");
            ctlDeleteButton.Classes.Add(this.Purge ? "red" : string.Empty);

            ctlDeleteButton.Click += (s, e) =>
            {
                try
                {
                    // The purge choice reaches the database as a YNIndicator.
                    DB.Environments_DeleteEnvironment(this.EnvironmentId, this.Purge ? YNIndicator.Yes : YNIndicator.No);
                    this.CloseModalWindow(EnvironmentOverviewPage.BuildUrl());
                }
                catch (Exception ex)
                {
                    // The error box is created hidden and stays in the control tree, so a failed
                    // postback only has to fill it and make it visible.
                    ctlError.Controls.Add(new P("The environment could not be deleted: " + ex.Message));
                    ctlError.Visible = true;
                }
            };

            this.MainContent.Add(
                ctlError,
                new InfoBox(InfoBoxType.Information, new P("Deleting an environment is not permanent.")) { Visible = !this.Purge },
                new InfoBox(InfoBoxType.Warning, new P("Purging an environment is permanent.")) { Visible = this.Purge },
                new ActionButtonContainer(ctlDeleteButton, new CloseModalButtonLink())
            );
        }
    }
}
