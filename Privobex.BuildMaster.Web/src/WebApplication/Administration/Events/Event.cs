/*
 * Shows a pop-up with the details of one event occurrence, selected by the EventOccurenceId query
 * string argument. CreateChildControls loads a data set with two named tables from one stored
 * procedure. The first row of the occurrence table fills a summary table and the page title, and
 * each detail row becomes a name/value row in a second table. BuildUrl builds the link that the
 * events list uses to open this page.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Data;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
namespace Privobex.BuildMaster.Web.WebApplication.Administration.Events
{
    [CanonicalUrl("/administration/events/event")]
    [AlternateUrl("/Administration/Events/Event.aspx", RedirectType = RedirectType.TemporaryRedirect)]
    [Tag("events")]
    [Tag("audit")]
    internal sealed class Event : LegacyPopUpPageBase
    {
        public Event()
        {
            this.MasterPageFile = "~/Resources/MasterPages/Blank.master";
            this.Title = "Event Details";
        }

        /// <summary>
        /// Viewing event details requires the application settings management task.
        /// </summary>
        protected override SecuredTask[] TasksPerformed
        {
            get { return new[] { SecuredTask.ApplicationSettings_Manage }; }
        }

        public static string BuildUrl(int EventOccurenceId)
        {
            return BuildBaseUrl<Event>(PageBase.Arg("EventOccurenceId", EventOccurenceId));
        }

        /// <summary>
        /// This is filled from the query string parameter of the same name that BuildUrl writes.
        /// </summary>
        [QueryStringArgument]
        private int EventOccurenceId { get; set; }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            var table = new BuildMasterStyledTable();
            table.AddHeaderRow().AddHeaderCell("Event Details")
                .ColSpanLastCell(2);

            var tableData = new BuildMasterStyledTable();
            tableData.AddHeaderRow().AddHeaderCell("Event Data")
                .ColSpanLastCell(2);

            // The table names, given in order, label the procedure's result sets so that the
            // lookups below can find them by name.
            var ds = StoredProcs.Events_GetEventOccurence(EventOccurenceId)
                .ExecuteDataSet("EventOccurences_Extended", "EventOccurenceDetails");
            var eventRow = ds.Tables["EventOccurences_Extended"].Rows[0];
            var eventData = ds.Tables["EventOccurenceDetails"];
            // This replaces the constructor's title with the occurrence date and event code.
            Title = string.Format("Event {0} ({1})", eventRow["Occurence_Date"], eventRow["Event_Code"]);

            table.AddRow().AddCell("Event").AddCell(string.Format("{0} ({1})", eventRow["Event_Description"], eventRow["Event_Code"]))
                .AddRow().AddCell("Date").AddCell(WUtil.FormatUtcDateTime(eventRow["Occurence_Date"] as DateTime?, DateTimeFormat.Full))
                .AddRow().AddCell("User").AddCell(eventRow["User_Name"].ToString())
                .AddRow().AddCell("Application").AddCell(Util.CoalesceStr(eventRow["Application_Name"].ToString(), "none"));
            foreach (DataRow row in eventData.Rows)
            {
                tableData.AddRow().AddCell(row["Detail_Name"].ToString()).AddCell(row["Detail_Value"].ToString());
            }
            // A count of one means only the header row exists, so no details came back; a
            // placeholder row spanning both columns is added instead.
            if (tableData.Rows.Count == 1)
            {
                tableData.AddRow().AddCell("This event contains no additional data.").PadLastCell()
                    .LastCell.ColumnSpan = 2;
            }
            else
            {
                // Row 1 is the first data row after the header; its cell widths of 150 and 500 set
                // the name and value column widths.
                tableData.Rows[1].Cells[0].Width = 150;
                tableData.Rows[1].Cells[1].Width = 500;
            }

            MainContent.Add(
                table,
                tableData,
                new ActionButtonContainer(
                    new CloseModalButtonLink { InnerText = "Close" }
                )
            );
        }
    }
}
