/*
 * Shows a modal confirmation for deleting one database connection and deletes it when the user
 * confirms. The connection is loaded from ProviderId. Its application and environment drive two
 * privilege checks before any control is built. The delete button then removes the connection and
 * closes the modal.
 */
using System;
using System.Linq;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Security;
using Privobex.Web.HttpArgs;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Databases
{
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageApplications)]
    [ModalPage]
    [CanonicalUrl("/databases/delete-provider")]
    internal sealed class DeleteDatabaseProviderPage : BuildMasterSimplePage, Web.Security.IPrivilegesValidator
    {
        [QueryStringArgument]
        public int ProviderId
        {
            get;
            set;
        }

        public static string BuildUrl(int providerId)
        {
            return HttpArgumentProvider.BuildUrl<DeleteDatabaseProviderPage>(Arg(nameof(ProviderId), providerId));
        }

        protected override void CreateChildControls()
        {
            var provider = DB.DatabaseConnections_GetConnection(this.ProviderId);
            // An id that names no connection stops the page before any privilege check runs or any
            // control is created.
            if (provider == null)
                throw new ArgumentException("Invalid connection ID.");

            // The page requires both: permission to manage the connection's application, and
            // permission to deploy to that application in the connection's environment.
            UserContext.Current.ValidatePrivileges(BuildMasterSecuredTask.ManageApplications, provider.Application_Id);
            UserContext.Current.ValidatePrivileges(BuildMasterSecuredTask.DeployApplication, provider.Application_Id, provider.Environment_Id);

            this.Title = "Delete " + provider.DatabaseConnection_Name;

            var btnDelete = new PostBackButtonLink(
                "Delete Database Connection",
                () =>
                {
                    // Deletes by the query-string id rather than the loaded row, then closes the
                    // modal without a follow-up URL.
                    DB.DatabaseConnections_DeleteConnection(this.ProviderId);
                    this.CloseModalWindow();
                }
            );

            this.MainContent.Add(
                InfoBox.Warning(
                    new P("Deleting a database from BuildMaster will remove the execution history stored within BuildMaster, but it will not delete the execution history stored within the database itself."),
                    new P("Are you sure you want to delete this database? This cannot be undone.")
                ),
                new ActionButtonContainer(
                    btnDelete,
                    new CloseModalButtonLink()
                )
            );
        }

        /// <summary>
        /// This member adds no checks of its own. The checks that need the connection's application
        /// and environment are made in CreateChildControls after the connection is loaded.
        /// </summary>
        void Web.Security.IPrivilegesValidator.ValidatePrivileges()
        {
        }
    }
}
