using System.Text;
using Privobex.BuildMaster.Data;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.ApiKeys
{
    /// <summary>
    /// One logged API request, opened from the access log list: when, with which key, the request and the
    /// response the API gave.
    /// </summary>
    [CanonicalUrl("/administration/api-keys/access-logs/log")]
    [ModalPage]
    [PageTitle("API Request Details")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageApiKeys)]
    internal sealed class ApiKeyLogDetailsPage : BuildMasterSimplePage
    {
        [QueryStringArgument]
        public int ApiKeyAccessLogId { get; set; }

        public static string BuildUrl(int apiKeyAccessLogId) => HttpArgumentProvider.BuildUrl<ApiKeyLogDetailsPage>(Arg(nameof(ApiKeyAccessLogId), apiKeyAccessLogId));

        protected override void CreateChildControls()
        {
            // A log purged meanwhile closes the dialog rather than showing an empty one.
            var log = DB.ApiKeys_GetAccessLog(this.ApiKeyAccessLogId);
            if (log == null)
            {
                this.CloseModalWindow();
                return;
            }

            this.MainContent.Add(
                new StyledTable(
                    new StyledTableRow(new B("Date:"), WUtil.FormatUtcDateTime(log.Request_Date, DateTimeFormat.DateAndTime)),
                    new StyledTableRow(new B("API key:"), log.ApiKey_Text ?? "(none)"),
                    new StyledTableRow(new B("Request:"), log.Request_Method + " " + log.Request_Url),
                    new StyledTableRow(new B("From:"), log.Request_Ip_Address),
                    new StyledTableRow(new B("Response code:"), log.Response_StatusCode)
                ),
                new H3("Request Body"),
                new Pre(Body(log.Request_Body)),
                new H3("Response Body"),
                new Pre(Body(log.Response_Body)),
                new ActionButtonContainer(new CloseModalButtonLink { InnerText = "Close" })
            );
        }

        private static string Body(byte[] body) => body == null || body.Length == 0 ? "(empty)" : Encoding.UTF8.GetString(body);
    }
}
