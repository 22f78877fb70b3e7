/*
 * Lists event occurrences for administrators, filtered by an optional application and an optional
 * row count taken from the query string. Two selects feed a SimpleFilter bound to the events table
 * under the keys ApplicationId and Count. The matching properties drive the data query. Each row's
 * date opens the occurrence in the modal details page, and the same selects are shown again in the
 * banner.
 */
using System.Linq;
using System.Web.UI.WebControls;
using Privobex.Agents;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.DB;
using Privobex.BuildMaster.Web.WebApplication.Controls.Layout;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.BuildMaster.Web.Security;
using Privobex.Security;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Events
{
    [PageTitle("BuildMaster Events")]
    [CanonicalUrl("/administration/events")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageSystemSettings)]
    internal sealed class EventsOverviewPage : BuildMasterSimplePage
    {
        [QueryStringArgument(IsOptional = true)]
        public string Count { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? ApplicationId { get; set; }

        protected override void CreateChildControls()
        {
            var tblEvents = new StyledTable(new StyledTableHeaderRow("Date", "Event", "Application", "User")) 
            { 
                ID = "tblEvents"
            };

            // Six fixed counts plus "all". The value "all" matches the exact string the query
            // below checks for.
            var selCount = new Select(
                new[] { 25, 50, 100, 250, 500, 1000 }.Select(n => new Option(n.ToString())),
                new Option("all", "all")
            );

            // "any" carries an empty value. The other options are only those applications whose
            // event log the current user is allowed to view.
            var selApp = new Select(
                new Option("any", ""),
                ApplicationCache.GetApplications(false)
                    .Where(a => WebUserContext.CanPerformTask(BuildMasterSecuredTask.ViewApplicationEventLog, applicationId: a.Application_Id))
                    .Select(a => new Option(a.Application_Name, a.Application_Id.ToString())
                )
            );

            var ctlFilter = new SimpleFilter(tblEvents);
            // The keys given to the filter are the same names as the ApplicationId and Count
            // properties.
            ctlFilter.Add("ApplicationId", selApp);
            ctlFilter.Add("Count", selCount);

            var events = Events_GetEventOccurrences(
                ApplicationId,
                Count == "all" ? (int?)null : (AH.ParseInt(Count) ?? 25),
                null
            );

            foreach (var x in events)
            {
                tblEvents.Rows.Add(
                    new StyledTableRow(
                        new ModalHyperLink
                        {
                            InnerText = WUtil.FormatUtcDateTime(x.Occurence_Date),
                            Href = EventDetailsPage.BuildUrl(x.EventOccurence_Id)
                        },
                        x.Event_Description ?? "",
                        x.Application_Name ?? "-",
                        x.User_Name ?? ""
                    )
                );
            }

            this.HeadContent.Add(ctlFilter);

            this.MainContent.Add(
                new BuildMasterBanner(
                    "BuildMaster Events", 
                    new BannerSection("Count:", selCount),
                    new BannerSection("Application:", selApp)
                )
                {
                    { "Admin", AdministrationOverviewPage.BuildUrl() }
                },
                new ContentContainer(tblEvents)
            );
        }

        public static string BuildUrl()
        {
            return HttpArgumentProvider.BuildUrl<EventsOverviewPage>();
        }
    }
}
