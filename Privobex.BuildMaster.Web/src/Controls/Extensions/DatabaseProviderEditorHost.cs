/*
 * Adds an environment choice to the editor for database change-script providers and stores that
 * choice when the extension is saved. CreateChildControls fills a dropdown with the application's
 * environments, keeping only those where the current user may promote releases. When an existing
 * provider is being edited, it preselects that provider's stored environment. It then places the
 * field just ahead of the extension editor. SaveExtension runs the base save first, then records
 * the provider, application and selected environment ids.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.DatabaseProviders;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Extensibility.FilePermissions;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Extensibility.RepositoryMappings;
using Privobex.BuildMaster.Extensibility.IssueSources;
using Privobex.BuildMaster.Extensibility.ReleaseSources;
using Privobex.BuildMaster.Extensibility.BuildProcessStartConditions;
using Privobex.BuildMaster.Extensibility.Tokens;
using Privobex.BuildMaster.Extensibility.Analytics;
using Privobex.Web.Controls;
#pragma warning disable 1591

namespace Privobex.BuildMaster.Web.Controls.Extensions
{
    public sealed class DatabaseProviderEditorHost : ProviderEditorHost
    {
        private DropDownList ddlEnvironment;
        private StyledRequiredFieldValidator vreq_ddlEnvironment;

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            // Stays null when ProviderId is zero or less, as for a new provider, so no environment
            // is preselected.
            Data.Tables.DatabaseChangeScriptProviders_Extended dbProvider = null;
            if (ProviderId > 0)
                dbProvider = StoredProcs.DatabaseChangeScripts_GetDatabaseProvider(ProviderId).Execute();

            StringBuilder restrictedEnvironments = new StringBuilder();

            // The blank first item is the "nothing chosen" entry, which the validator's empty
            // InitialValue rejects on submit.
            this.ddlEnvironment = new DropDownList { ID = "ddlEnvironment", Items = { string.Empty } };
            foreach (Data.Tables.Environments env in StoredProcs.Environments_GetEnvironments(ApplicationContext.ApplicationId).Execute())
            {
                // Environments where the user lacks PromoteRelease are left out of the list.
                if (!WebUserContext.CanPerformTask(SecuredTask.PromoteRelease, null, null, env.Environment_Id, null))
                {
                    if (restrictedEnvironments.Length == 0)
                        restrictedEnvironments.Append("Due to your security settings, the following environments may not be selected: ");
                    else
                        restrictedEnvironments.Append(", ");

                    restrictedEnvironments.Append(env.Environment_Name);
                }
                else
                {
                    this.ddlEnvironment.Items.Add(new ListItem(env.Environment_Name, env.Environment_Id.ToString()));
                }
            }

            if (dbProvider != null)
                this.ddlEnvironment.SelectedValue = dbProvider.Environment_Id.ToString();

            this.vreq_ddlEnvironment = new StyledRequiredFieldValidator
            {
                ID = "vreq_ddlEnvironment",
                InitialValue = string.Empty
            };

            // Inserting at the editor's own index pushes the editor down, so the environment field
            // renders before it.
            int index = this.Controls.IndexOf(this.ExtensionEditor);
            this.Controls.AddAt(index, new SlimFormField("Environment:", ddlEnvironment, vreq_ddlEnvironment));
        }

        protected override void SaveExtension()
        {
            base.SaveExtension();

            StoredProcs.DatabaseChangeScripts_AddDatabaseProvider(
                this.ProviderId,
                ApplicationContext.ApplicationId,
                int.Parse(this.ddlEnvironment.SelectedValue)
            ).Execute();
        }
    }
}
