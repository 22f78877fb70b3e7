/*
 * Shows recent log messages in a table that can be filtered by count, category and minimum
 * severity. The filters are bound to optional query string arguments. Each row links to a modal
 * detail page and has its own delete button, and a button below the table deletes every message.
 * Both delete actions are Ajax methods, and each requires a different secured task from the one
 * needed to view the page. After either delete, the table is refreshed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.ErrorLogs;
using Privobex.Diagnostics;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.Web.ViewModels;
using Privobex.Security;

namespace Privobex.BuildMaster.WebApplication.Pages.Administration.ErrorLogs
{
    [PageTitle("Diagnostic Center")]
    [CanonicalUrl("/administration/logs")]
    [AlternateUrl("/administration/error-log", CopyQueryString = true, RedirectType = RedirectType.Permanent)]
    [SecuredTaskRequired(BuildMasterSecuredTask.DiagnosticsErrorLogViewEvents)]
    internal sealed class ErrorLogPage : Web.WebApplication.Pages.BuildMasterSimplePage
    {
        public static string BuildUrl()
        {
            return HttpArgumentProvider.BuildUrl<ErrorLogPage>();
        }

        /// <summary>
        /// The default count of 25 applies when the query string gives no value.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public int? Count { get; set; } = 25;
        /// <summary>
        /// The default is the larger of the configured minimum log level and Warning. For example,
        /// if the configured level is Debug, the page still starts at Warning.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public int? MinimumSeverity { get; set; } = Math.Max(BuildMasterConfig.Diagnostics.MinimumLogLevel, (int) MessageLevel.Warning);
        [QueryStringArgument(IsOptional = true)]
        public string Category { get; set; }

        protected override void CreateChildControls()
        {
            // The "25" entry has an empty value rather than "25" as its value.
            var countOptions = new Select(
                new Option("25", string.Empty),
                new Option("50"),
                new Option("100"),
                new Option("1000")
            )
            {
                SelectedValue = this.Count?.ToString()
            };

            // The "all" entry has an empty value, which turns off category filtering. A category
            // with a null name is shown as "(none)", and that text is also its value, which the
            // query below maps back to an empty category.
            var categoryOptions = new Select(new[] { new Option("all", string.Empty) }.Concat(from c in DB.LogMessages_GetCategories() select new Option(AH.CoalesceString(c.Category_Name, "(none)")))) { SelectedValue = this.Category };
            // A level is hidden when the configured minimum log level is above it. For example,
            // with a configured level of Warning, only Warning and Error can be picked.
            var minSeverityOptions = new Select(
                new Option("Debug", ((int)MessageLevel.Debug).ToString()) { Visible = BuildMasterConfig.Diagnostics.MinimumLogLevel <= (int)MessageLevel.Debug },
                new Option("Information", ((int)MessageLevel.Information).ToString()) { Visible = BuildMasterConfig.Diagnostics.MinimumLogLevel <= (int)MessageLevel.Information },
                new Option("Warning", ((int)MessageLevel.Warning).ToString()) { Visible = BuildMasterConfig.Diagnostics.MinimumLogLevel <= (int)MessageLevel.Warning },
                new Option("Error", ((int)MessageLevel.Error).ToString()) { Visible = BuildMasterConfig.Diagnostics.MinimumLogLevel <= (int)MessageLevel.Error }
            )
            {
                SelectedValue = this.MinimumSeverity?.ToString(),
            };
            var table = this.CreateTable();

            // The same select instances are registered with the filter and placed in the banner.
            // The filter keys equal the query string argument names.
            var filter = new SimpleFilter(table);
            filter.Add("Count", countOptions);
            filter.Add("Category", categoryOptions);
            filter.Add("MinimumSeverity", minSeverityOptions);
            this.HeadContent.Add(filter);

            // The delete-all button has UpdateOnClose set to the table, so the list is rebuilt
            // after the messages are removed.
            this.MainContent.Add(
            new Banner(
                new BannerSection(
                    new Breadcrumb()
                    {
                        { "Administration", AdministrationOverviewPage.BuildUrl() }
                    },
                    new H1(this.Title)
                ),
                new BannerSection("Count:", countOptions),
                new BannerSection("Category:", categoryOptions),
                new BannerSection("Minimum Severity:", minSeverityOptions)
            ),
            new ContentContainer(
                new UnderlinedTabs(
                    new Tab("Log Messages", BuildUrl(), true),
                    new Tab("Customer Experience & Improvement", CeipPage.BuildUrl())
                ),
                table,
                new ActionButtonContainer(
                    new ActionButtonLink(ActionHandlerDirective.Create(DeleteAllMessages), "Delete All Messages")
                    {
                        UpdateOnClose = table,
                        Classes = { "button", "solid", "red" }
                    }
                )
            ));
        }

        private Element CreateTable()
        {
            var table = new StyledTable(
                new StyledTableHeaderRow("Message", "Category", "Date", "")
            )
            {
                ID = "tblEvents"
            };

            // Only these four levels have entries. A message whose level is outside them has no
            // key, so the lookup in the row below throws KeyNotFoundException.
            var levelNameMapping = new Dictionary<int, InfoBlockType>
            {
                {(int)MessageLevel.Debug, InfoBlockType.Debug},
                {(int)MessageLevel.Information, InfoBlockType.Success},
                {(int)MessageLevel.Warning, InfoBlockType.Warning},
                {(int)MessageLevel.Error, InfoBlockType.Error}
            };

            // This flag records whether the query returned any rows, so that a placeholder row can
            // be added when it returned none.
            var anyEntries = false;
            // The category argument has three cases. Null or empty passes null, which means no
            // filter. "(none)" passes an empty string, which selects messages without a category.
            // Any other text passes the name as it is.
            foreach (var msg in new DB.Context(false).LogMessages_GetMessages(this.Count, this.MinimumSeverity, string.IsNullOrEmpty(this.Category) ? null : this.Category == "(none)" ? string.Empty : this.Category, null, null, null))
            {
                anyEntries = true;

                // Long message text is cut off with an ellipsis by the inline style. A null
                // category is shown as "-". The row's delete button refreshes the table when it
                // closes.
                table.Rows.Add(
                    new StyledTableRow(
                        new InfoBlock(
                            new ModalHyperLink(ViewErrorLogEntryPage.BuildUrl(msg.LogMessage_Id), msg.Message_Text) { Style = "color:inherit;" }
                        )
                        {
                            Solid = false,
                            BlockType = levelNameMapping[msg.Message_Level],
                            Style = "max-width: 500px; white-space: nowrap; overflow:hidden; text-overflow: ellipsis;",
                        },
                        AH.CoalesceString(msg.Category_Name, "-"),
                        WUtil.FormatUtcDateTime(msg.Logged_Date),
                        new SmallDeleteActionButton(
                            ActionHandlerDirective.Create<int>(DeleteLogMessage, msg.LogMessage_Id)
                        )
                        {
                            UpdateOnClose = table
                        }
                    )
                );
            }

            // The placeholder cell spans all four header columns.
            if (!anyEntries)
            {
                table.Rows.Add(new StyledTableRow(new StyledTableCell("There are no errors to display.")
                {
                    ColumnSpan = 4
                }));
            }

            return table;
        }

        [AjaxMethod]
        [SecuredTaskRequired(Web.Security.SecuredTask.ManageServerConfiguration)]
        private static void DeleteLogMessage(int id) => DB.LogMessages_DeleteMessages(id);

        [AjaxMethod]
        [SecuredTaskRequired(Web.Security.SecuredTask.ManageServerConfiguration)]
        private static void DeleteAllMessages() => DB.LogMessages_DeleteMessages();
    }
}
