/*
 * Renders an administration page listing recent log messages, filtered by the Count, Category and
 * MinimumSeverity query-string arguments. CreateChildControls builds the filter drop-downs and
 * then the table, and places the same drop-down instances both in a SimpleFilter bound to the
 * table and in the banner. CreateTable reads the messages once per request and turns each one into
 * a row with a modal link to the entry and a per-row delete button. The two Ajax methods handle
 * deletes and carry a stricter secured task than the page itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Diagnostics;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.Common.WebApplication.Pages.Administration.ErrorLogs
{
    [PageTitle("Recent Errors")]
    [CanonicalUrl("/administration/error-log")]
    [SecuredTaskRequired(SecuredTasks.Administration_Read)]
    internal sealed class ErrorLogPage : SharedSimplePage
    {
        /// <summary>
        /// Defaults to 25, the value the empty-valued first option of the count drop-down stands
        /// for.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public int? Count { get; set; } = 25;
        [QueryStringArgument(IsOptional = true)]
        public string Category { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? MinimumSeverity { get; set; } = (int)MessageLevel.Warning;

        /// <summary>
        /// Needs Admin_ServerConfiguration on top of the page's Administration_Read, so read-only
        /// admins can view but not delete.
        /// </summary>
        [AjaxMethod]
        [SecuredTaskRequired(SecuredTasks.Admin_ServerConfiguration)]
        private static void DeleteLogMessage(int id)
        {
            DB.LogMessages_DeleteMessages(id);
        }

        [AjaxMethod]
        [SecuredTaskRequired(SecuredTasks.Admin_ServerConfiguration)]
        private static void DeleteAllMessages()
        {
            // Passes null instead of a message id, unlike DeleteLogMessage.
            DB.LogMessages_DeleteMessages(null);
        }

        private Element CreateTable()
        {
            var msgs = new DB.Context(false).LogMessages_GetMessages(
                top: this.Count,
                minimumLevel: this.MinimumSeverity,
                category: AH.NullIf<string>(this.Category, string.Empty)
            );

            var table = new StyledTable(new StyledTableHeaderRow("Message", "Category", "Date", ""))
            {
                ID = "tblEvents"
            };

            // Maps only these four levels; a message whose level is not among them makes the
            // indexer throw KeyNotFoundException while the table is built.
            Dictionary<int, InfoBlockType> map = new Dictionary<int, InfoBlockType>()
            {
                { (int)MessageLevel.Debug, InfoBlockType.Default },
                { (int)MessageLevel.Information, InfoBlockType.Note },
                { (int)MessageLevel.Warning, InfoBlockType.Warning },
                { (int)MessageLevel.Error, InfoBlockType.Error }
            };

            // A flag is used instead of counting msgs, so the result is enumerated only once.
            bool anyMessages = false;
            foreach (var log in msgs)
            {
                anyMessages = true;

                table.Rows.Add(
                    new StyledTableRow(
                        new InfoBlock(new ModalHyperLink(ViewErrorLogEntryPage.BuildUrl(log.LogMessage_Id), log.Message_Text) { Style="color:inherit;" }) { Solid = false, BlockType = map[log.Message_Level], Style = "max-width: 500px; white-space: nowrap; overflow:hidden; text-overflow: ellipsis;" },
                        AH.CoalesceString(log.Category_Name, "-"),
                        FormatUtcDateTime(log.Logged_Date),
                        new SmallDeleteActionButton(ActionHandlerDirective.Create(ErrorLogPage.DeleteLogMessage, log.LogMessage_Id)) { UpdateOnClose = table }
                    )
                );
            }

            if (!anyMessages)
            {
                // The placeholder cell spans 4 columns to match the four header cells, including
                // the blank delete column.
                table.Rows.Add(
                    new StyledTableRow(
                        new StyledTableCell("There are no errors to display.") { ColumnSpan = 4 }
                    )
                );
            }

            return table;
        }


        protected override void CreateChildControls()
        {
            // The "25" option has an empty value, so choosing it matches the default Count.
            var msgCountDropDown = new Select(
                new Option("25", ""),
                new Option("50"),
                new Option("100"),
                new Option("1000")
            );

            var categoryDropDown = new Select(
                new Option("all", "")
            );

            var logSeverityTypeDropDown = new Select(
                new Option("Debug", ((int)MessageLevel.Debug).ToString()),
                new Option("Information", ((int)MessageLevel.Information).ToString()),
                new Option("Warning", ""),
                new Option("Error", ((int)MessageLevel.Error).ToString())
            );

            var table = this.CreateTable();

            // Keys are the property names via nameof, so they stay in step with the query-string
            // argument names if a property is renamed.
            this.HeadContent.Add(
                new Privobex.Web.Controls.Layout.SimpleFilter(table)
                {
                    { nameof(this.Count), msgCountDropDown },
                    { nameof(this.Category), categoryDropDown },
                    { nameof(this.MinimumSeverity), logSeverityTypeDropDown }
                }
            );

            // The drop-downs added to the filter above are reused here, so the banner shows the
            // same controls the filter reads.
            this.MainContent.Add(
                new Banner(
                    new BannerSection(new Breadcrumb { { "Administration", AdminOverviewBuildUrl() } }, new H1(this.Title)),
                    new BannerSection("Count:", msgCountDropDown),
                    new BannerSection("Category:", categoryDropDown),
                    new BannerSection("Minimum Severity:", logSeverityTypeDropDown)
                ),
                new ContentContainer(
                   table,
                   new ActionButtonContainer(new ActionButtonLink(ActionHandlerDirective.Create(ErrorLogPage.DeleteAllMessages), "Delete All Messages") { UpdateOnClose = table }.AddClasses("button", "solid", "red"))
                )
            );
        }

        public static string BuildUrl() => HttpArgumentProvider.BuildUrl<ErrorLogPage>();
    }
}
