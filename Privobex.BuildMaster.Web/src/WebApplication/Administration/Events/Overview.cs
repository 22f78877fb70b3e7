/*
 * Lists recorded BuildMaster events in a table, filtered by application and limited to a selected
 * count. CreateChildControls builds the filter drop-downs first, because their current selections
 * feed the stored procedure call. It then adds one row per returned occurrence, whose date cell
 * opens the Event details pop-up. The breadcrumb, filter and table are added to the main content
 * in that order.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration;
using Privobex.Data;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.PageFree;
namespace Privobex.BuildMaster.Web.WebApplication.Administration.Events
{
    [CanonicalUrl("/administration/events")]
    [AlternateUrl("/Administration/Events/Overview.aspx", RedirectType = RedirectType.TemporaryRedirect)]
    [Tag("events")]
    [Tag("audit")]
    internal sealed class Overview : LegacyPageBase
    {
        public Overview()
        {
            this.MasterPageFile = "~/Resources/MasterPages/Blank.master";
            this.Title = "BuildMaster Events";
        }

        protected override SecuredTask[] TasksPerformed
        {
            get { return new[] { SecuredTask.ApplicationSettings_Manage }; }
        }

        public static string BuildUrl()
        {
            return BuildBaseUrl<Overview>();
        }

        protected override void CreateChildControls()
        {
            var table = new BuildMasterStyledTable();
            table.AddHeaderRow().AddHeaderCell("Date").AddHeaderCell("Event")
                .AddHeaderCell("Application").AddHeaderCell("User");

            var filter = new SlimFilter();
            var appGroup = new SlimFilterApplicationDropDown(filter);
            var countGroup = new SlimFilterCountDropDown(filter);
            filter.Controls.Add(
                new H3("BuildMaster Events Filter:"),
                new Span("Count:"), countGroup,
                new Span("Application:"), appGroup
                );

            // This runs with the drop-downs' selected application id and count, so changing either
            // filter changes which occurrences are returned.
            var data = StoredProcs.Events_GetEventOccurences(appGroup.SelectedApplicationId, countGroup.Count).Execute();

            foreach (var row in data)
            {
                // The date cell is a modal link built from this occurrence's id, so clicking it
                // opens the Event page in a pop-up.
                table.AddRow()
                    .AddCell(
                        new ModalHyperLink
                        {
                            Text = WUtil.FormatUtcDateTime(row.Occurence_Date, DateTimeFormat.Full),
                            NavigateUrl = Event.BuildUrl(row.EventOccurence_Id)
                        }
                    )
                    .AddCell(new HtmlEncodedLiteral(row.Event_Description ?? ""))
                    .AddCell(new HtmlEncodedLiteral(row.Application_Name ?? ""))
                    .AddCell(new HtmlEncodedLiteral(row.User_Name ?? ""));
            }

            MainContent.Add(
                new Breadcrumb { { "Admin", AdminOverviewPage.BuildUrl() }, { "BuildMaster Events", string.Empty } },
                filter,
                table
            );
        }
    }
}
