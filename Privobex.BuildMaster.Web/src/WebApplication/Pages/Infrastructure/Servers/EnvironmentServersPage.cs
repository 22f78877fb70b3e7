/*
 * Renders a modal page, limited to users allowed to edit environments, for choosing which servers
 * belong to the environment named by the EnvironmentId query-string argument. CreateChildControls
 * loads that environment and shows a multi-server selector built from the servers returned with
 * it. A Save button posts back, writes the selected server IDs for that environment and closes the
 * modal window.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Data;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Infrastructure.Servers
{
    /// <summary>
    /// The old URL redirects permanently with the query string copied, so EnvironmentId still
    /// reaches the page.
    /// </summary>
    [CanonicalUrl("/administration/environments/environment-servers")]
    [AlternateUrl("/administration/environments/environmentservers", CopyQueryString = true, RedirectType = RedirectType.MovedPermanently)]
    [SecuredTaskRequired(BuildMasterSecuredTask.EnvironmentEdit)]
    [ModalPage]
    internal sealed class EnvironmentServersPage : BuildMasterSimplePage
    {
        [QueryStringArgument]
        public int EnvironmentId { get; set; }

        public static string BuildUrl(int environmentId)
        {
            return HttpArgumentProvider.BuildUrl<EnvironmentServersPage>(Arg("EnvironmentId", environmentId));
        }

        protected override void CreateChildControls()
        {
            DB.Servers_GetServers(YNIndicator.Yes);

            var results = DB.Environments_GetEnvironment(this.EnvironmentId);
            var environment = results.Environments_Extended.FirstOrDefault();
            // An unknown or missing ID stops the page with an exception instead of showing an
            // empty form.
            if (environment == null)
                throw new InvalidOperationException("Specified environment was not found.");

            this.Title = "Edit Servers in " + environment.Environment_Name;

            // The selector is built from the servers returned with the environment query.
            var txtServersInEnvironment = new MultipleServerSelector(results.Servers, true);

            var btnSave = new PostBackButtonLink
            {
                InnerText = "Save"
            };
            btnSave.Click += (s, e) =>
            {
                var serverIds = txtServersInEnvironment.SelectedServerIdsCsv;

                // Only the selected server IDs and the environment ID are supplied; the other
                // arguments are passed as null.
                DB.Environments_CreateOrUpdateEnvironment(
                    null,
                    serverIds,
                    null,
                    null,
                    this.EnvironmentId
                );

                // The cache is cleared after the write, before the modal closes.
                WebUserContext.InvalidateCache();
                this.CloseModalWindow();
            };

            this.MainContent.Add(
                new SlimFormField("Servers in environment:", txtServersInEnvironment),
                new ActionButtonContainer(
                    btnSave,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
