/*
 * Shows every stored field of a secure credential in clear text, for users allowed to view
 * credentials in the credential's application and environment. It loads the database row and
 * deserializes the configuration XML into its credential type. It then builds a name/value list
 * from the credential name, the type's display name and each persistent property, and renders that
 * list as a table. Its buttons lead back to the edit page or close the modal.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Security;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Extensibility.Credentials;
using Privobex.ExecutionEngine;
using Privobex.IO;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Html;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using StyledTable = Privobex.Web.Controls.StyledTable;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Credentials
{
    [ModalPage, PageTitle("View Secure Credential")]
    [CanonicalUrl("/secure-credentials/view")]
    [SecuredTaskRequired(BuildMasterSecuredTask.CredentialsCreateEdit)]
    internal sealed class ViewSecureCredentialsPage : BuildMasterSimplePage, IPrivilegesValidator
    {
        [QueryStringArgument]
        public int CredentialId { get; set; }

        /// <summary>
        /// Used by the edit page's "Show Secret Fields..." button.
        /// </summary>
        public static string BuildUrl(int credentialId)
        {
            return BuildUrlBase<ViewSecureCredentialsPage>(Arg("CredentialId", credentialId));
        }

        protected override void CreateChildControls()
        {
            var cred =DB.Credentials_GetCredential(this.CredentialId);
            // Besides the page-level CredentialsCreateEdit requirement, the viewer must hold
            // CredentialsView for the stored credential's own application and environment.
            if (cred == null || !UserContext.Current.CanPerformTask(BuildMasterSecuredTask.CredentialsView, applicationId: cred.Application_Id, environmentId: cred.Environment_Id))
            {
                this.CloseModalWindow(true);
                return;
            }

            // The stored XML decides the concrete credential type whose properties are listed
            // below.
            var instance = (SecureCredentials)Persistence.DeserializeFromPersistedObjectXml(cred.Configuration_Xml);

            var rows = new List<(string name, string value)>();
            rows.Add(("Credential name", cred.Credential_Name));
            rows.Add(("Credential type", instance.GetType().GetCustomAttribute<DisplayNameAttribute>()?.DisplayName));
            foreach (var prop in instance.GetType().GetPersistentProperties(false))
            {
                var rawValue = prop.GetValue(instance);
                // Null becomes an empty string, a SecureString is unprotected to plain text, a
                // byte array is decoded as UTF-8 (bytes 0x68 0x69 give "hi"), and anything else
                // uses ToString.
                var value = rawValue == null
                    ? String.Empty
                    : rawValue is SecureString sec
                        ? AH.Unprotect(sec)
                        : rawValue is byte[] bytes
                            ? PrivobexLib.UTF8Encoding.GetString(bytes)
                            : rawValue.ToString();

                // The property's display name is preferred, with its code name as a fallback.
                var name = prop.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName ?? prop.Name;
                rows.Add((name, value));
            }

            // The rows appear in the order they were added: name, type, then the properties in
            // enumeration order.
            this.MainContent.Add(
                new StyledTable(
                    from fld in rows
                    select new SlimFormField(fld.name + ":", fld.value)
                ),
                new ActionButtonContainer(
                    new LeftAlignedButtonContainer { Children = { new ButtonLink(EditSecureCredentialsPage.BuildUrl(this.CredentialId), "Edit Credential") } },
                    new CloseModalButtonLink()
                )
            );
        }

        void IPrivilegesValidator.ValidatePrivileges()
        {
        }
    }
}
