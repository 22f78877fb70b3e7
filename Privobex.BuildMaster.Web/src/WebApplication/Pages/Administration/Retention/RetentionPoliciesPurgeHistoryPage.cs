/*
 * Lists every recorded retention-policy purge run in a table for administrators, showing the
 * policy name, UTC start time, run duration and a preview of its log. Each run's log bytes are
 * decoded as UTF-8 and split into lines. Logs of up to three lines are shown whole, while longer
 * ones show the first three plus a modal link to the full-log page for that history entry.
 * FormatTimeSpan turns the start-to-end span into compact text.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.Controls;
using Privobex.Documentation;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.PageFree;

using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using ModalHyperLink = Privobex.Web.Controls.ModalHyperLink;
using StyledTable = Privobex.BuildMaster.Web.Controls.StyledTable;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Retention
{
    [Tag(Tags.Configuration)]
    [CanonicalUrl("/administration/retention/purge-history")]
    [PageTitle("Retention Policies Purge History")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageAdministration)]
    internal sealed class RetentionPoliciesPurgeHistoryPage : BuildMasterPage
    {
        public static string BuildUrl() => BuildBaseUrl<RetentionPoliciesPurgeHistoryPage>();

        protected override void CreateChildControls()
        {
            var retentionPolicies = DB.RetentionPolicies_GetPurgeHistory();

            var table = new StyledTable();
            table.AddHeadings("Policy Name", "Start Date", "Duration", "Logs");
            foreach (var retentionPolicy in retentionPolicies)
            {
                // Null log bytes are treated as an empty log, and blank lines are dropped, so the
                // three-line cutoff counts only lines with text.
                var purgeLogSplit = Encoding.UTF8.GetString(retentionPolicy.LogText_Bytes ?? new byte[0]).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                // The start-date cell is given a width of 135.
                table.AddRow().AddCell(retentionPolicy.Original_RetentionPolicy_Name).AddCell(WUtil.FormatUtcDateTime(retentionPolicy.Start_Date)).WidthLastCell(135);

                // A run with no end date gets "-" instead of a duration.
                if (retentionPolicy.End_Date != null)
                    table.AddCell(FormatTimeSpan(retentionPolicy.End_Date.Value.Subtract(retentionPolicy.Start_Date)));
                else
                    table.AddCell("-");
                
                if (purgeLogSplit.Length <= 3)
                {
                    table.AddCell(string.Join("\r\n", purgeLogSplit));
                }
                else
                {
                    // Lines are HTML-encoded here because the preview is set as inner HTML, joined
                    // with line breaks and followed by an ellipsis.
                    var value = string.Join("<br />", purgeLogSplit.Take(3).Select(r => HttpUtility.HtmlEncode(r))) + "...";
                    table.AddCell(
                        new Div { InnerHtml = value },
                        new ActionButtonContainer(
                            new ModalHyperLink
                            {
                                InnerText = "[view full log]",
                                Href = ViewRetentionPolicyPurgeLogPage.BuildUrl(retentionPolicy.RetentionPoliciesPurgeHistoryEntry_Id)
                            }
                        )
                    );
                }
            }

            // Checked after the loop so the empty message appears only when there is no purge
            // history at all.
            if (!retentionPolicies.Any())
                table.AddEmptyMessage("No retention policies have been executed in the system.");

            MainContent.Add(
                new SHIM__Breadcrumb { { "Admin", AdministrationOverviewPage.BuildUrl() }, { "Retention Policies", RetentionPoliciesOverviewPage.BuildUrl() }, { "Purge History", string.Empty } }.ToBanner(),
                new ContentContainer(table)
            );
        }

        /// <summary>
        /// Picks a unit by size. Under 60 seconds it gives two significant digits, so 4.37 s
        /// becomes "4.4s". Under 60 minutes, 125 s becomes "2min 5s". Otherwise 3725 s becomes "1h
        /// 2min", with the hours truncated and the seconds dropped.
        /// </summary>
        private static string FormatTimeSpan(TimeSpan time)
        {
            var seconds = time.TotalSeconds;
            if (seconds < 60) return seconds.ToString("G2") + "s";

            var minutes = time.TotalMinutes;
            if (minutes < 60) return $"{(int)minutes}min {time.Seconds}s";

            return $"{(int)time.TotalHours}h {time.Minutes}min";
        }
    }
}
