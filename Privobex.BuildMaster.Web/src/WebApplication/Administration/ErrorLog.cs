/*
 * Renders the administration error log page: a filter lets the user pick how many entries to show,
 * and the chosen count is passed to a stored procedure whose rows become a three-column table of
 * date, server and details. Users allowed to delete error logs also get a row with a link that
 * runs a delegate to delete all messages and then redirect. That redirect target goes through
 * GetLocalReturnUrl, which falls back to this page's own URL. Viewing the page requires the
 * ViewErrorLog task.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Security;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Layout;
using Privobex.BuildMaster.Web.Security;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Handlers;
using Privobex.Web.PageFree;
using Privobex.Web.PageFree.Responses;

namespace Privobex.BuildMaster.Web.WebApplication.Administration
{
    [CanonicalUrl("/administration/error-log"), Tag("audit"), AlternateUrl("/Administration/ErrorLog.aspx", RedirectType = RedirectType.Temporary)]
    internal sealed class ErrorLog : LegacyPageBase
    {
        public ErrorLog()
        {
            this.Title = "BuildMaster Error Log";
            this.MasterPageFile = "~/Resources/MasterPages/Blank.master";
        }

        /// <summary>
        /// Pins the client script version this legacy page is built against.
        /// </summary>
        protected override Privobex.Web.ClientResources.ResourceVersion TargetClientScriptVersion
        {
            get { return Privobex.Web.ClientResources.PrivobexLibCR.Versions.jq161; }
        }
        /// <summary>
        /// The base page checks these tasks, so only users with ViewErrorLog can open the page.
        /// </summary>
        protected override SecuredTask[] TasksPerformed
        {
            get { return new SecuredTask[] { SecuredTasks.ViewErrorLog }; }
        }

        public static string BuildUrl()
        {
            return LegacyPageBase.BuildBaseUrl<ErrorLog>();
        }
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            // Each Count option's Value is parsed as the take count below; the "all" option
            // carries "0".
            var filterForm = new FilterString {
                ID = "ctlFilter",
                Snippets = { 
                    new TextSnippet { Text = "Show" },
                    new ListSnippet {
                        Name = "Count",
                        Items = { 
                            new ListSnippetItem { Text = "last 50", Value = "50" },
                            new ListSnippetItem { Text = "last 100", Value = "100" },
                            new ListSnippetItem { Text = "last 1000", Value = "1000", DisplaySeparator = true },
                            new ListSnippetItem { Text = "all", Value = "0" },
                        }
                    },
                    new TextSnippet { Text = "error log entries" }
                }
            };

            var table = new BuildMasterStyledTable()
                .AddHeaderRow()
                    .AddHeaderCell("Date")
                    .AddHeaderCell("Server")
                    .AddHeaderCell("Details");

            // The filter's current selection decides how many rows are fetched, so the filter must
            // be built before the query runs.
            int? takeCount = Util.Int.ParseN(((ListSnippet)filterForm["Count"]).SelectedItem.Value);

            // loggedAfter is null, so rows are limited only by takeCount.
            foreach (DataRow row in StoredProcs.LogMessages_GetMessages(takeCount: takeCount, loggedAfter: null).ExecuteDataTable().Rows)
            {
                table.AddRow()
                    .AddCell(
                        new HyperLink {
                            Text = WUtil.FormatUtcDateTime(row["Logged_Date"] as DateTime?),
                            NavigateUrl = WUtil.RoutedUrl<Web.WebApplication.Administration.Environments.ViewErrorLogEntry>("logMessageGuid=" + row["LogMessage_Guid"])
                        }
                    )
                    .AddCell(
                        new StatusImage {
                            Status = StatusImage.Statuses.Error,
                            AlternateText = "Error"
                        },
                        new LiteralControl("&nbsp;"),
                        new SecuredLink {
                            Text = row["Server_Name"].ToString(),
                            NavigateUrl = "Environments/Server.aspx?serverId=" + row["Server_Id"].ToString(),
                            Tasks = new SecuredTask[] { SecuredTasks.ManageServers_Inventory },
                            Enabled = !Convert.IsDBNull(row["Server_Id"]) && !1.Equals(row["Server_Id"])
                        }
                    )
                    .AddCell(
                        new LiteralControl {
                            Text = ErrorLog.WrapEventLogText((string)row["Description_Text"])
                        }
                    );

                // Cell index 2 is the Details column; these styles apply only to the row just
                // added.
                table.LastRow.Cells[2].Style[HtmlTextWriterStyle.FontSize] = "90%";
                table.LastRow.Cells[2].Style[HtmlTextWriterStyle.Overflow] = "hidden";
            }

            if (WebUserContext.Current.IsAuthorizedForTask(SecuredTasks.DeleteErrorLogs))
            {
                table.AddRow()
                    .AddCell(
                        new HyperLinkButton {
                            NavigateUrl = WUtil.CreateDelegate((ProcessRequestDelegate)((ctx) => {
                                if (!WebUserContext.Current.IsAuthorizedForTask(SecuredTasks.DeleteErrorLogs))
                                    throw new SecurityException();
                                StoredProcs.LogMessages_DeleteMessages().ExecuteNonQuery();
                                // The returnUrl query value is filtered before redirecting; see
                                // GetLocalReturnUrl.
                                ctx.Response.Redirect(ErrorLog.GetLocalReturnUrl(ctx.Request.QueryString["returnUrl"]));
                            })),
                            Text = "Clear All Log Entries",
                            HyperLinkType = default(HyperLinkButton.HyperLinkTypes)
                        }
                    )
                    .PadLastCell()
                    .ColSpanLastCell(3);
            }

            this.MainContent.Add(
                new PageHeading {
                    Title = this.Title,
                    Description = "This page allows you to review and delete error messages logged by BuildMaster."
                },
                filterForm,
                table
            );
        }
        /// <summary>
        /// Deletes all log messages, then redirects to the filtered return URL, as the inline
        /// delegate above does.
        /// </summary>
        [SecuredTaskRequired(SecuredTasks.DeleteErrorLogs)]
        private static void ClearErrorLog(HttpContext context)
        {
            StoredProcs.LogMessages_DeleteMessages().ExecuteNonQuery();
            context.Response.Redirect(ErrorLog.GetLocalReturnUrl(context.Request.QueryString["returnUrl"]));
        }
        private static string GetLocalReturnUrl(string returnUrl)
        {
            Uri uri;
            if (string.IsNullOrEmpty(returnUrl)
                || returnUrl.Any(c => char.IsControl(c))
                || returnUrl.StartsWith("//") || returnUrl.StartsWith("/\\") || returnUrl.StartsWith("\\")
                || !Uri.TryCreate(returnUrl, UriKind.Relative, out uri))
                return ErrorLog.BuildUrl();

            return returnUrl;
        }
        /// <summary>
        /// Shortens a log description for the table: CR characters are removed, only the first four
        /// lines are kept, and each line is HTML-encoded. The joined text is cut to 250 characters
        /// and newlines become &lt;br /&gt;. For example "a\r\nb&lt;c" becomes "a&lt;br
        /// /&gt;b&amp;lt;c".
        /// </summary>
        private static string WrapEventLogText(string text)
        {
            text = text.Replace("\r", string.Empty);

            var lines = text.Split('\n');
            var htmlEncodedLines = lines.Select(s => HttpUtility.HtmlEncode(s)).ToList();

            if (htmlEncodedLines.Count > 4)
                htmlEncodedLines.RemoveRange(4, htmlEncodedLines.Count - 4);

            text = string.Join("\n", htmlEncodedLines.ToArray());

            // The length limit applies after encoding, so entities and the joining newlines count
            // toward the 250 characters.
            if (text.Length > 250)
                text = text.Substring(0, 250);

            return text.Replace("\n", "<br />");
        }
    }
}
