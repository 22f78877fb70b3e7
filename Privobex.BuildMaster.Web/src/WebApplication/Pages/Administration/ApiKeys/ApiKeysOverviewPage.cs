/*
 * Lists every stored API key with its description, a summary of the APIs it may call, and links to
 * edit it, delete it, or view its logs. Each key's XML configuration is deserialized once into an
 * ApiKey, and GetDescription uses that object to build the summary cell. Edit and delete open as
 * modals. The "Create API Key" button refreshes the table when its modal closes. The page sits
 * under the API key tabs with the API Keys tab selected.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.ApiKeys;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.ApiKeys
{
    [CanonicalUrl("/administration/api-keys")]
    [PageTitle("API Keys")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageApiKeys)]
    internal sealed class ApiKeysOverviewPage : BuildMasterSimplePage
    {
        public static string BuildUrl() => HttpArgumentProvider.BuildUrl<ApiKeysOverviewPage>();

        protected override void CreateChildControls()
        {
            var context = new BuildMaster.Data.DB.Context(false);

            // ToList runs the query once, so the rows and the empty check read the same
            // materialized list.
            var apiKeys = (
                from k in context.ApiKeys_GetApiKeys()
                select new
                {
                    Data = k,
                    Key = (ApiKey)Serialization.Persistence.DeserializeFromPersistedObjectXml(k.ApiKey_Configuration)
                }
            ).ToList();

            var table = new StyledTable(
                new StyledTableHeaderRow("Key", "Accessible APIs", new StyledTableHeaderCell(" ") { Style = "width: 130px;" }),
                from k in apiKeys
                select new StyledTableRow(
                    new Div(k.Data.ApiKey_Text,
                        new P(k.Data.ApiKey_Description ?? "") { Style = "font-size: 11px; margin: 0;" }
                    ),
                    GetDescription(k.Key),
                    new ActionButtonContainer(
                        new ModalHyperLink(EditApiKeyPage.BuildUrl(k.Data.ApiKey_Id), "edit"), " | ",
                        new ModalHyperLink(DeleteApiKeyPage.BuildUrl(k.Data.ApiKey_Id), "delete"), " | ",
                        new A(ApiKeyLogsPage.BuildUrl(k.Data.ApiKey_Id), "logs")
                    )
                ),
                new StyledTableRow(new StyledTableCell("No API keys exist") { ColumnSpan = 3 })
                {
                    // The "No API keys exist" row is only visible when the list is empty.
                    Visible = apiKeys.Count == 0
                }
            );

            this.MainContent.Add(
                new Controls.SimpleAdministrationBanner(this.Title),
                new Privobex.Web.Controls.Layout.ContentContainer(
                    new ApiKeysTabs(ApiKeysTabs.SelectedTab.ApiKeys),
                    InfoBox.Info(
                        "API keys are used to grant programmatic access to BuildMaster, and allows scripts, tools, and other integrations to automate and interact with the system. See our ",
                        PrivobexDocsLink.BuildMasterApiEndpoints("BuildMaster API Endpoints & Methods Documentation"),
                        " for more information."
                    ),
                    table,
                    new ActionButtonContainer(new OpenModalButtonLink(EditApiKeyPage.BuildUrl(), "Create API Key") { UpdateOnClose = table })
                )
            );
        }

        /// <summary>
        /// Summarizes what a key may reach. It returns "Unrestricted access" when every flag is on,
        /// "Key blocked from all access" when none of the listed APIs is granted, and otherwise a
        /// comma-separated list of names.
        /// </summary>
        private StyledTableCell GetDescription(ApiKey key)
        {
            // Reflection reads every public readable and writable bool property on the key,
            // including any added later, and checks that all are true. Non-bool properties such as
            // ImpersonateUser are ignored. If the type had no such bool properties, All would
            // return true and the key would show as unrestricted.
            if (key.GetType().GetProperties()
                .Where(p => p.CanRead && p.CanWrite && p.PropertyType == typeof(bool))
                .Select(p => (bool)p.GetValue(key))
                .All(t => t))
            {
                return new StyledTableCell(new InfoBlock("Unrestricted access") { BlockType = InfoBlockType.Info, Solid = false });
            }

            var apis = new List<string>(10);
            if (key.AllowNativeApi)
                apis.Add("Native API");
            // The two infrastructure flags merge into one entry. View on and update off gives
            // "Infrastructure API (view only)"; both on gives plain "Infrastructure API".
            if (key.CanViewInfrastructure && key.CanUpdateInfrastructure)
                apis.Add("Infrastructure API");
            else if (key.CanViewInfrastructure)
                apis.Add("Infrastructure API (view only)");
            else if (key.CanUpdateInfrastructure)
                apis.Add("Infrastructure API (update only)");
            if (key.AllowReleaseAndPackageDeploymentApi)
                apis.Add("Release & Build Deployment API");
            if (key.AllowVariablesManagementApi)
                apis.Add("Variables API");
            if (key.AllowCIBadgeApi)
                apis.Add("CI Badge API");
            
            // Reached only when at least one flag is off, so an empty list means every flag
            // checked here is off.
            if (apis.Count == 0)
                return new StyledTableCell(new InfoBlock("Key blocked from all access") { BlockType = InfoBlockType.Error, Solid = false });
            else
                return new StyledTableCell(string.Join(", ", apis));
        }
    }
}
