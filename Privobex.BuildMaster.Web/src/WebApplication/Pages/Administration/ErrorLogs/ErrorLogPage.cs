/*
 * Shows the most recent log messages as a filterable table and lets an administrator delete single
 * messages or all of them. The Count, MinimumSeverity and Category query-string properties are
 * read by CreateTable when it asks the database for rows. CreateChildControls builds the table
 * first because the filter and the delete buttons both need a reference to it. The two Ajax delete
 * methods run as separate requests, so each repeats the page's security requirement.
 */
using System.Collections.Generic;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Security;
using Privobex.Diagnostics;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Handlers;
using Privobex.Web.PageFree;
using Privobex.Web.HttpArgs;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using SimpleHtml = Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.ErrorLogs
{
    [PageTitle("Recent Errors")]
    [CanonicalUrl("/administration/error-log")]
    [SecuredTaskRequired(SecuredTask.ManageServerConfiguration)]
    internal sealed class ErrorLogPage : BuildMasterSimplePage
    {
        public static string BuildUrl()
        {
            return HttpArgumentProvider.BuildUrl<ErrorLogPage>();
        }

        /// <summary>
        /// Gets or sets a value indicating the number of errors/warnings to display.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public int? Count { get; set; } = 25;
        /// <summary>
        /// Gets or sets a value indicating the minimum message level to show.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public int? MinimumSeverity { get; set; } = (int)MessageLevel.Warning;
        /// <summary>
        /// Gets or sets the category to show.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public string Category { get; set; }

        private Element CreateTable()
        {
            // The table is created before its rows because each row's delete button sets
            // UpdateOnClose to this same instance.
            var tblEvents = new StyledTable(new StyledTableHeaderRow("Message", "Category", "Date", ""))
            {
                ID = "tblEvents"
            };
            // Maps the stored numeric message level to a display style; a Message_Level must be
            // one of these four keys, since the dictionary indexer throws for any other value.
            var blockTypes = new Dictionary<int, InfoBlockType>()
            {
                { 0, InfoBlockType.Debug },
                { 10, InfoBlockType.Information },
                { 20, InfoBlockType.Warning },
                { 30, InfoBlockType.Error },
            };

            // NullIf(string.Empty) means the empty value of the "all" category option is not
            // passed to the query as an empty string; each message links to its detail page by
            // LogMessage_Id and shows a dash when it has no category.
            List<StyledTableRow> rows = DB.LogMessages_GetMessages(Count, MinimumSeverity, Category.NullIf(string.Empty))
                .Select(m => new StyledTableRow(
                    new InfoBlock(new ModalHyperLink(ViewErrorLogEntryPage.BuildUrl(m.LogMessage_Id), m.Message_Text) { Style = "color:inherit;" }) { Solid = false, BlockType = blockTypes[m.Message_Level], Style = "max-width: 500px; white-space: nowrap; overflow:hidden; text-overflow: ellipsis;" },
                    m.Category_Name ?? "-",
                    m.Logged_Date?.ToLocalTime().ToString(),
                    new SmallDeleteActionButton(ActionHandlerDirective.Create<int>(DeleteLogMessage, m.LogMessage_Id)) { UpdateOnClose = tblEvents }
                ) )
                .ToList();

            // A placeholder row spans all four header columns so an empty result still renders as
            // a full-width message.
            if (rows.Count == 0)
                rows.Add(new StyledTableRow(new StyledTableCell("There are no errors to display.") { ColumnSpan = 4 }));

            tblEvents.Rows.AddRange(rows);
            return tblEvents;
        }

        protected override void CreateChildControls()
        {
            // Option values left empty let the filter drop that argument, so the page's property
            // defaults apply instead of an explicit value.
            var ddlCount = new SimpleHtml.Select(
                new SimpleHtml.Option("25", ""),
                new SimpleHtml.Option("50"),
                new SimpleHtml.Option("100"),
                new SimpleHtml.Option("1000")
            );
            var ddlCategory = new SimpleHtml.Select(
                new SimpleHtml.Option("all", "")
            );
            var ddlMinSeverity = new SimpleHtml.Select(
                new SimpleHtml.Option("Debug", ((int)MessageLevel.Debug).ToString()),
                new SimpleHtml.Option("Information", ((int)MessageLevel.Information).ToString()),
                new SimpleHtml.Option("Warning", ""),
                new SimpleHtml.Option("Error", ((int)MessageLevel.Error).ToString())
            );

            var table = CreateTable();

            // The filter keys match the query-string property names, so a dropdown change maps
            // onto Count, Category and MinimumSeverity.
            this.HeadContent.Add(
                new SimpleFilter(table) { { "Count", ddlCount }, { "Category", ddlCategory }, { "MinimumSeverity", ddlMinSeverity } }
            );

            this.MainContent.Add(
                new Banner(
                    new BannerSection(new Breadcrumb() { {"Administration", AdministrationOverviewPage.BuildUrl() } }, new SimpleHtml.H1(this.Title)),
                    new BannerSection("Count:", ddlCount),
                    new BannerSection("Category:", ddlCategory),
                    new BannerSection("Minimum Severity:", ddlMinSeverity)
                ),
                new ContentContainer(
                    table,
                    new ActionButtonContainer(
                        new ActionButtonLink(ActionHandlerDirective.Create(DeleteAllMessages), "Delete All Messages") { UpdateOnClose = table, Class = "button solid red" }
                    )
                )
            );
        }

        [AjaxMethod]
        [SecuredTaskRequired(SecuredTask.ManageServerConfiguration)]
        private static void DeleteLogMessage(int id)
        {
            // Deletes just the one message whose id came from the row's delete button.
            DB.LogMessages_DeleteMessages(id);
        }
        [AjaxMethod]
        [SecuredTaskRequired(SecuredTask.ManageServerConfiguration)]
        private static void DeleteAllMessages()
        {
            // Passing null instead of an id is how this page asks the data layer to delete every
            // message.
            DB.LogMessages_DeleteMessages(null);
        }
    }
}
