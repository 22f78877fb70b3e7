/*
 * Renders an application-scoped dashboard gadget as a two-column table of the most recent audit
 * log events for the current application. The persisted EventsCount setting both labels the
 * heading and limits the stored-procedure query, and each returned event becomes one row.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Web.UI.WebControls;
using Privobex.Extensibility;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Controls.BoundControls;
using IG = Privobex.BuildMaster.Extensibility.Gadgets;
using Privobex.Serialization;
using System.Web.UI;

namespace Privobex.BuildMaster.Extensibility.Gadgets.Application
{
    [GadgetProperties("Recent Activity", "Lists the latest BuildMaster audit log events.", IG.GadgetScope.Application)]
    public sealed class RecentActivityGadget : GadgetBase
    {
        [DisplayName("Events Count")]
        [Description("The number of events to display.")]
        [Persistent]
        public int EventsCount { get; set; }

        /// <summary>
        /// Each row pairs the bold event description and the HTML-encoded user name with a link to
        /// that event's details page, shown as the local short date; when Occurence_Date is null
        /// the link text is null.
        /// </summary>
        public override Control CreateFullSizeGadgetControl(GadgetContext context)
        {
            var table = new BuildMasterStyledTable();

            table.AddHeadings(string.Format("Latest {0} BuildMaster Events", this.EventsCount)).ColSpanLastCell(2);
            
            var events = StoredProcs.Events_GetEventOccurences(context.ApplicationId, this.EventsCount).Execute();
            
            foreach (var evt in events)
            {
                table.AddRow()
                    .AddCell(new Element("strong", evt.Event_Description), new LiteralControl(" by " + System.Web.HttpUtility.HtmlEncode(evt.User_Name)))
                    .AddCell(new SecuredModalHyperLink { InnerText = evt.Occurence_Date?.ToLocalTime().ToShortDateString(), Href = Web.WebApplication.Pages.Administration.Events.EventDetailsPage.BuildUrl(evt.EventOccurence_Id), Tasks = new[] { (Privobex.Security.BuildMasterSecuredTask)SecuredTask.AuditLogView } });
            }

            // The table keeps its heading when there are no events, so a message row stands in for
            // the missing event rows.
            if (!events.Any()) table.AddEmptyMessage("No events have occurred for this application.");

            return table;
        }
    }
}
