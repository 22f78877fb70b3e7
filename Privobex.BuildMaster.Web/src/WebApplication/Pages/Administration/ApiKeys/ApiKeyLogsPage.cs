/*
 * Shows a table of recorded API requests, optionally filtered to one API key, for users allowed to
 * manage API keys. The query-string arguments pick the key and how many rows to fetch. Each row
 * links to a modal with that request's details. When there are no logs, a placeholder row is shown
 * instead. The table sits under the API key tabs with the Access Logs tab selected.
 */
using System.Linq;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.ApiKeys
{
    [CanonicalUrl("/administration/api-keys/access-logs")]
    [PageTitle("API Key Access Logs")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageApiKeys)]
    internal sealed class ApiKeyLogsPage : BuildMasterSimplePage
    {
        [QueryStringArgument(IsOptional = true)]
        public int? ApiKeyId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string Count { get; set; }

        /// <summary>
        /// A null id gives a link to the unfiltered log list; the API key tabs use it that way.
        /// </summary>
        public static string BuildUrl(int? apiKeyId = null) => HttpArgumentProvider.BuildUrl<ApiKeyLogsPage>(Arg(nameof(ApiKeyId), apiKeyId));

        protected override void CreateChildControls()
        {
            var apiKeyId = this.ApiKeyId;
            // A null ApiKey_Id asks for logs of every key.
            var logs = DB.ApiKeys_GetAccessLogs(
                ApiKey_Id: apiKeyId,
                Log_Count: this.Count == "all" ? (int?)null : this.Count.ParseInt() ?? 25
            );

            var table = new StyledTable(
                new StyledTableHeaderRow("Date", "API Key", "Request URL", "Response Code"),
                from log in logs
                select new StyledTableRow(
                    new ModalHyperLink(ApiKeyLogDetailsPage.BuildUrl(log.ApiKeyAccessLog_Id), WUtil.FormatUtcDateTime(log.Request_Date, DateTimeFormat.Short)),
                    log.ApiKey_Text,
                    log.Request_Url,
                    log.Response_StatusCode
                ),
                new StyledTableRow(new StyledTableCell("There are no API request logs.") { ColumnSpan = 5 })
                {
                    // The placeholder row is always built, but it only renders when the query
                    // returned no logs.
                    Visible = logs.Count == 0
                }
            );

            MainContent.Add(
                new BreadcrumbBanner()
                {
                    { "Administration", AdministrationOverviewPage.BuildUrl() },
                    { "API Keys", ApiKeysOverviewPage.BuildUrl() },
                    this.Title
                },
                new Privobex.Web.Controls.Layout.ContentContainer(
                    new ApiKeysTabs(ApiKeysTabs.SelectedTab.ApiKeyLogs),
                    table
                )
            );
        }
    }
}
