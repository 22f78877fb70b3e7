/*
 * Shows the text log of one retention policy purge run in a modal window. CreateChildControls
 * loads the purge history entry for the id in the query string. It decodes the stored log bytes as
 * UTF-8 and renders the text HTML-encoded with line breaks, followed by a close button.
 */
using System;
using System.Text;
using System.Web;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Data;
using Privobex.Documentation;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Retention
{
    [ModalPage(Width = 800, Height = 650), PageTitle("Retention Policy Purge Logs"), CanonicalUrl("/administration/retention/view-logs")]
    [SecuredTaskRequired(BuildMasterSecuredTask.Admin_ConfigureBuildMaster)]
    [Tag("configuration")]
    internal sealed class ViewRetentionPolicyPurgeLogPage : BuildMasterPage
    {
        [QueryStringArgument]
        public int RetentionPoliciesPurgeHistoryEntryId { get; set; }

        public static string BuildUrl(int retentionPoliciesPurgeHistoryEntryId)
        {
            return BuildBaseUrl<ViewRetentionPolicyPurgeLogPage>(Arg("RetentionPoliciesPurgeHistoryEntryId", retentionPoliciesPurgeHistoryEntryId));
        }

        protected override void CreateChildControls()
        {
            RetentionPoliciesPurgeHistory purgeHistory = DB.RetentionPolicies_GetPurgeLog(this.RetentionPoliciesPurgeHistoryEntryId);
            // An unknown id stops the page with an error instead of showing an empty log.
            if (purgeHistory == null)
            {
                throw new InvalidOperationException("The specified log item does not exist.");
            }

            string buildLog = string.Empty;
            // A null log body shows as an empty log rather than causing a failure.
            if (purgeHistory.LogText_Bytes != null)
            {
                buildLog = Encoding.UTF8.GetString(purgeHistory.LogText_Bytes);
            }

            // Encoding runs before the replace, so log text cannot add markup while the inserted
            // break tags stay intact. Only "\r\n" pairs become breaks, and a lone "\n" is left as
            // is. For example, "a<b\r\nc" becomes "a&lt;b<br />c".
            this.MainContent.Add(
                new Div
                {
                    InnerHtml = HttpUtility.HtmlEncode(buildLog).Replace("\r\n", "<br />")
                },
                new ActionButtonContainer(
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
