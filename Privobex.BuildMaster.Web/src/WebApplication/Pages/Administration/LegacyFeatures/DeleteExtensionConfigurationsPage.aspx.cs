/*
 * Shows a modal that asks the user to confirm deleting legacy extension configurations and needs
 * the ManageSystemSettings secured task. On postback, the confirm button deletes every
 * configuration returned by ExtensionConfiguration_GetConfigurations(null) within one data context
 * and transaction, then closes the modal. The second button closes the modal without touching
 * data.
 */
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.LegacyFeatures
{
    [CanonicalUrl("/administration/legacy/delete-extension-config")]
    [PageTitle("Delete Legacy Extension Configurations")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageSystemSettings)]
    [ModalPage]
    internal sealed class DeleteExtensionConfigurationsPage : BuildMasterSimplePage
    {
        public static string BuildUrl()
        {
            return HttpArgumentProvider.BuildUrl<DeleteExtensionConfigurationsPage>();
        }

        protected override void CreateChildControls()
        {
            this.MainContent.Add(
                InfoBox.Warning(
                    new P("Are you sure you want to delete legacy extension configurations? This may cause errors in legacy plans or legacy components.")),
                new ActionButtonContainer(
                    new PostBackButtonLink(
                        "Yes, Delete Legacy Configurations",
                        () =>
                        {
                            using (var context = new DB.Context())
                            {
                                // The deletes share this transaction, so they are committed
                                // together below; an exception from any delete skips
                                // CommitTransaction and the modal stays open.
                                context.BeginTransaction();
                                // ToList collects all the ids before the first delete runs, so the
                                // loop never enumerates query results while rows are being
                                // removed.
                                foreach (var id in context.ExtensionConfiguration_GetConfigurations(null).Select(c => c.ExtensionConfiguration_Id).ToList())
                                {
                                    context.ExtensionConfiguration_DeleteConfiguration(id);
                                }
                                context.CommitTransaction();
                                // The modal closes only after the commit has succeeded, still
                                // inside the using block.
                                this.CloseModalWindow();
                            }
                        }
                    ),
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
