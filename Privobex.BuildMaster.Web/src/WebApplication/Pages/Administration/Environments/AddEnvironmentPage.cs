/*
 * Modal form that creates an environment from a name and a parent environment picker, or brings
 * back an existing environment with that name. The name box's server-side check runs first, and
 * the button's click handler goes on only when the page is valid. It then either inserts a new
 * environment or undeletes the one found by name and updates its parent. Both paths clear the user
 * cache and redirect to that environment's servers page.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Infrastructure.Servers;
using Privobex.Data;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.PageFree;
using Privobex.Web.PageState;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web.Controls.ButtonLinks;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Environments
{
    [CanonicalUrl("/administration/environments/add-environment")]
    [PageTitle("Add Environment")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageEnvironments)]
    [ModalPage]
    internal sealed class AddEnvironmentPage : BuildMasterPage
    {
        public static string BuildUrl() => BuildMasterPage.BuildBaseUrl<AddEnvironmentPage>();

        protected override void CreateChildControls()
        {
            var txtEnvironmentName = new SimpleInput
            {
                Required = true,
                ServerValidate = value =>
                {
                    // Names are compared trimmed and case-insensitively, so " Prod " clashes with
                    // an existing "prod". Only a unique name reaches the shared environment-name
                    // format check.
                    if (DB.Environments_GetEnvironments().Any(e => string.Equals(e.Environment_Name.Trim(), value.Trim(), StringComparison.OrdinalIgnoreCase)))
                        return new Privobex.Web.ValidationResults(false, "Environments must have a unique name");
                    else
                        return CommonNameValidator.Environment(value);
                }
            };

            var ddlParentEnvironment = new EnvironmentPicker();

            var btnFinish = new PostBackButtonLink { InnerText = "Create Environment" };
            btnFinish.Click += delegate
            {
                // Stops here if any validator, including the name check above, failed.
                if (!this.IsValid)
                    return;

                // Looks the name up among the listed environments, case-insensitively but without
                // trimming. A match means the name already exists, and that environment is revived
                // instead of a duplicate being created.
                var data = DB.Environments_GetEnvironmentsAndServers((YNIndicator)Domains.YN.Yes, (YNIndicator)Domains.YN.Yes).Environments_Extended.FirstOrDefault(env => string.Equals(env.Environment_Name, txtEnvironmentName.Value, StringComparison.OrdinalIgnoreCase));
                if (data == null)
                {
                    // Value unwraps the nullable id returned for the new row, and that id is used
                    // for the redirect.
                    int environmentId = DB.Environments_CreateOrUpdateEnvironment(txtEnvironmentName.Value, null, ddlParentEnvironment.SelectedEnvironmentId, null, null).Value;
                    WebUserContext.InvalidateCache();
                    this.Response.Redirect(EnvironmentServersPage.BuildUrl(environmentId));
                }
                else
                {
                    DB.Environments_UndeleteEnvironment(data.Environment_Id);
                    // The parent is rewritten only when it differs. Passing a null name together
                    // with the existing id aims the update at that row.
                    if (data.Parent_Environment_Id != ddlParentEnvironment.SelectedEnvironmentId)
                    {
                        DB.Environments_CreateOrUpdateEnvironment(null, null, ddlParentEnvironment.SelectedEnvironmentId, null, data.Environment_Id);
                    }

                    WebUserContext.InvalidateCache();
                    this.Response.Redirect(EnvironmentServersPage.BuildUrl(data.Environment_Id));
                }
            };

            MainContent.Add(
                new SlimFormField("Environment name:", txtEnvironmentName),
                new ActionButtonContainer(btnFinish, new CloseModalButtonLink())
            );
        }
    }
}
