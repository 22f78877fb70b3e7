/*
 * A modal administration page that renames one environment, identified by an id bound from the
 * query string. When the controls are built, the page loads that environment and fills a required
 * name field with its current name. On postback, the field's server check rejects names already
 * used by another environment, then applies the common environment-name rules. The Rename button
 * saves only when the page is valid and then closes the modal.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Administration;
using Privobex.BuildMaster.Web.Security;
using Privobex.Documentation;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Environments
{
    [CanonicalUrl("/administration/environments/rename-environment")]
    [Tag("environments")]
    [ModalPage]
    [SecuredTaskRequired(BuildMasterSecuredTask.Environments_Manage)]
    internal sealed class RenameEnvironmentPage : BuildMasterPage, IScopedByEnvironment
    {
        [QueryStringArgument]
        public int EnvironmentId { get; set; }
        /// <summary>
        /// Exposes the bound id, as a nullable value, to code that reads the page's environment
        /// scope.
        /// </summary>
        int? IScopedByEnvironment.EnvironmentId => this.EnvironmentId;

        public static string BuildUrl(int environmentId)
        {
            // Emits the id under the same argument name that the query-string binding of
            // EnvironmentId reads back.
            return HttpArgumentProvider.BuildUrl<RenameEnvironmentPage>(Arg("EnvironmentId", environmentId));
        }

        protected override void CreateChildControls()
        {
            // First() throws when no row matches the id, so an unknown id fails here before any
            // controls exist.
            var environment = DB.Environments_GetEnvironment(this.EnvironmentId).Environments_Extended.First();

            this.Title = "Rename " + environment.Environment_Name + " Environment";

            var txtEnvironmentName = new SimpleInput
            {
                Required = true,
                Value = environment.Environment_Name,
                ServerValidate = value =>
                {
                    // The comparison trims and ignores case, so " prod " clashes with an existing
                    // "Prod". Leaving out the environment's own id lets its current name pass
                    // unchanged.
                    if (DB.Environments_GetEnvironments().Any(e => string.Equals(e.Environment_Name.Trim(), value.Trim(), StringComparison.OrdinalIgnoreCase) && e.Environment_Id != environment?.Environment_Id))
                        return new ValidationResults(false, "Environments must have a unique name");

                    return CommonNameValidator.Environment(value);
                }
            };

            var renameButton = new PostBackButtonLink
            {
                InnerText = "Rename"
            };
            renameButton.Click += (s, e) =>
            {
                // If validation fails, nothing is saved and the modal stays open.
                if (!this.IsValid)
                    return;

                int? environmentId = this.EnvironmentId;
                // Sends the new name with the environment's current parent and its id.
                DB.Environments_CreateOrUpdateEnvironment(txtEnvironmentName.Value, null, environment.Parent_Environment_Id, null, environmentId);

                this.CloseModalWindow(true);
            };

            this.MainContent.Add(
                InfoBox.Warning(new B("Renaming an environment may break pipelines. "), "Pipeline targets reference environments by name, so renaming an environment without editing your pipelines may cause errors."),
                new SlimFormField("Environment name:", txtEnvironmentName),
                new ActionButtonContainer(
                    renameButton,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
