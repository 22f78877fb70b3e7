/*
 * Serves a pop-up that permanently deletes one provider named by the providerId query argument.
 * CreateChildControls loads the provider row to build the title and throws if it is missing. The
 * delete button asks for browser confirmation, then deletes the provider on postback and closes
 * the window.
 */
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using System;
using System.Web.UI.WebControls;
using InfoBox = Privobex.BuildMaster.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.Web.WebApplication.Administration.Providers
{
    [Tag("source-control")]
    [Tag("issue-tracking")]
    public sealed class DeleteProvider : LegacyPopUpPageBase
    {

        /// <summary>
        /// Only users allowed the source control and issue tracking management task may delete
        /// providers.
        /// </summary>
        protected override SecuredTask[] TasksPerformed
        {
            get
            {
                return new[] 
                {
                    SecuredTasks.Admin_SCMIT_Manage
                };
            }
        }

        /// <summary>
        /// Parsed from the query string on each access, so the row lookup and the delete handler
        /// use the same id.
        /// </summary>
        private int ProviderId
        {
            get { return this.parseQueryStringId("providerId", true); }
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            var providerRow = StoredProcs.Providers_GetProvider(this.ProviderId).ExecuteDataRow();

            // An unknown id stops the page with an exception rather than rendering a delete button
            // for a missing provider.
            if (providerRow == null) throw new InvalidOperationException("provider not found.");

            ProviderTypes.GetName(providerRow["ProviderType_Code"].ToString());

            // For a provider named "Main", the title reads "Delete Main " plus the name for its
            // type code plus " Provider".
            Title = "Delete " + providerRow["Provider_Name"] + " " + ProviderTypes.GetName(providerRow["ProviderType_Code"].ToString()) + " Provider";

            // The confirm call returns false when the user cancels, which stops the postback and
            // so the delete.
            var btnDelete = new Button
            {
                CssClass = "button",
                Text = "Delete Provider",
                OnClientClick = "return confirm('Are you sure you want to permanently delete this provider?');"
            };
            // Deletes on postback and then closes the window, passing true.
            btnDelete.Click += (s, e) =>
            {
                StoredProcs.Providers_DeleteProvider(this.ProviderId).ExecuteNonQuery();
                CloseWindow(true);
            };

            this.MainContent.Add(
                new InfoBox(InfoBox.InfoBoxTypes.Warning,
                    new P("Deleting a provider is a permanent action and may result in build failures.")
                ),
                new ActionButtonContainer(
                    btnDelete,
                    new Privobex.Web.Controls.ButtonLinks.CloseModalButtonLink()
                )
            );
        }


        /// <summary>
        /// License checking is switched off for this page.
        /// </summary>
        public override bool PerformLicenseCheck
        {
            get
            {
                return false;
            }
        }

    }
}
