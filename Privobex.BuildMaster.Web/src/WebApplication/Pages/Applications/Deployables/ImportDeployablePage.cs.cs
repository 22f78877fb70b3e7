/*
 * Lets a user import a deployable that belongs to another application into the current
 * application. The list holds every deployable outside the current application, sorted and grouped
 * by application name. On click, the selected id is parsed; if it parses, the import is recorded
 * and the modal closes, otherwise nothing happens.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Deployables
{
    [ModalPage]
    [PageTitle("Import Deployable")]
    [ApplicationCanonicalUrl("/deployables/import")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageDeployables)]
    internal sealed class ImportDeployablePage : ApplicationSimplePageBase
    {
        public static string BuildUrl(int applicationId)
        {
            return BuildBaseUrl<ImportDeployablePage>(applicationId);
        }
        protected override void CreateChildControls()
        {
            // The where clause drops deployables already owned by the current application, so only
            // other applications' deployables can be picked.
            var ddlDeployables = new SelectList(
                from d in DB.Applications_GetDeployables(null)
                where d.Application_Id != this.ApplicationId
                orderby d.Application_Name, d.Deployable_Name
                select new SelectListItem($"{d.Deployable_Name} (from {d.Application_Name})", d.Deployable_Id.ToString(), @group: d.Application_Name)
            );

            // The button text is passed as the first argument and the click action is given as a
            // lambda.
            var importButton = new PostBackButtonLink("Import Deployable", () =>
            {
                int? deployableId = AH.ParseInt(ddlDeployables.SelectedValue);

                // A null id means nothing usable was selected, so the click does nothing and the
                // modal stays open.
                if (deployableId != null)
                {
                    DB.Applications_AddImportedDeployable(deployableId, this.ApplicationId);
                    // Closes only after the import call returns, using the overload that takes a
                    // true argument.
                    this.CloseModalWindow(true);
                }
            });

            this.MainContent.Add(
                new SlimFormField("Deployable to import:", ddlDeployables),

                new ActionButtonContainer(
                    importButton,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
