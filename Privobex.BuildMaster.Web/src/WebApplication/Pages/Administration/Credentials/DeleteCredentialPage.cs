/*
 * Modal confirmation page that permanently deletes one credential, identified by the CredentialId
 * query argument. It requires the task for managing resource credentials. The credential is loaded
 * lazily and at most once, then shared by the scope interfaces and CreateChildControls, so the
 * permission check is scoped to that credential's own application and environment. Clicking the
 * red button deletes the record and closes the modal.
 */
using System;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.Controls.Plans;
using Privobex.BuildMaster.Web.Security;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Credentials
{
    [ModalPage(MinimumWidth = 500)]
    [CanonicalUrl("/administration/credentials/delete")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageResourceCredentials)]
    internal sealed class DeleteCredentialPage : BuildMasterSimplePage, IScopedByEnvironment, IScopedByApplication
    {
        /// <summary>
        /// Lazy defers the lookup until CredentialId has been bound from the query string.
        /// </summary>
        private Lazy<Credentials_Extended> credential;
        [QueryStringArgument]
        public int CredentialId { get; set; }

        public static string BuildUrl(int credentialId)
        {
            return HttpArgumentProvider.BuildUrl<DeleteCredentialPage>(Arg("CredentialId", credentialId));
        }

        public DeleteCredentialPage()
        {
            this.credential = new Lazy<Credentials_Extended>(() => DB.Credentials_GetCredential(this.CredentialId));
        }

        /// <summary>
        /// If the id matches no credential, both scope properties return null.
        /// </summary>
        int? IScopedByEnvironment.EnvironmentId => this.credential.Value?.Environment_Id;
        int? IScopedByApplication.ApplicationId => this.credential.Value?.Application_Id;

        protected override void CreateChildControls()
        {
            var credential = this.credential.Value;
            // With an unknown id, the modal renders without a title change, warning or delete
            // button.
            if (credential == null)
                return;

            this.Title = "Delete " + credential.Credential_Name + " Credential";

            var deleteCredential = new PostBackButtonLink();
            deleteCredential.Classes.Add("red");
            deleteCredential.InnerText = "Delete Credential";
            deleteCredential.Click += (s, e) =>
            {
                // Deletes by the query-string id rather than by the loaded record, then closes the
                // modal, passing true.
                DB.Credentials_DeleteCredential(this.CredentialId);
                this.CloseModalWindow(true);
            };

            this.MainContent.Add(new ISimpleControl[]
            {
                InfoBox.Warning("Deleting credentials is permanent and will affect plans that reference them."),
                new ActionButtonContainer(deleteCredential, new CloseModalButtonLink())
            });
        }
    }
}
