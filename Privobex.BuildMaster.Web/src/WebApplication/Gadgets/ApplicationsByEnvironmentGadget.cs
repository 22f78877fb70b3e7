/*
 * Builds a dashboard grid showing, for each application group, the release and build of each
 * active application last deployed to each environment. One stored procedure supplies
 * environments, and another supplies applications plus their latest deployed releases. A LINQ
 * query groups the active, viewable applications and works out each group's environment columns,
 * and one table per group is then built from it. Each grid cell is an EnvironmentTile built from
 * one latest-release row, while inactive applications are listed in a separate table revealed by a
 * client-side script.
 */
using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility.Gadgets;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using StyledTable = Privobex.BuildMaster.Web.Controls.StyledTable;

namespace Privobex.BuildMaster.Web.WebApplication.Gadgets
{
    [GadgetProperties("Applications by Environment", "Displays a grid of all applications and environments.", GadgetScope.FullSize)]
    public sealed class ApplicationsByEnvironmentGadget : GadgetBase
    {
        public override Control CreateFullSizeGadgetControl(GadgetContext context)
        {
            var environments = StoredProcs
                .Environments_GetEnvironments()
                .Execute();

            var data = StoredProcs
                .Dashboards_GetApplications(null, context.ApplicationGroupId)
                .Execute();

            // Only active applications the current user may view are grouped. The key combines id
            // and name, and a null group id becomes 0, so ungrouped applications share one key and
            // match deployment rows whose group id is also null.
            var groupedApplications = from a in data.Applications_Extended
                                      where (bool)a.Active_Indicator
                                      where WebUserContext.CanPerformTask(SecuredTask.ApplicationView, a.ApplicationGroup_Id, a.Application_Id)
                                      group a by new { GroupId = a.ApplicationGroup_Id ?? 0, GroupName = a.ApplicationGroup_Name } into g
                                      join e in data.Applications_LatestDeployedReleases on g.Key.GroupId equals e.ApplicationGroup_Id ?? 0 into e
                                      orderby g.Key.GroupName
                                      select new
                                      {
                                          g.Key.GroupId,
                                          g.Key.GroupName,
                                          Environments = (from n in e.Select(x => x.Environment_Id).Distinct()
                                                          join en in environments on n equals en.Environment_Id
                                                          orderby en.Display_Sequence
                                                          select en).ToList(),
                                          Applications = from a in g
                                                         join n in data.Applications_LatestDeployedReleases on a.Application_Id equals n.Application_Id into n
                                                         select new
                                                         {
                                                             Application = a,
                                                             ApplicationEnvironments = n
                                                         }
                                      };

            var div = new Div { Class = "all-applications" };
            foreach (var group in groupedApplications)
            {
                var table = new StyledTable();
                // A null group name is shown as (ungrouped); the header then gets one cell per
                // group environment, in the same order the row cells use.
                table.AddHeaderRow().AddHeaderCell(group.GroupName ?? "(ungrouped)");
                foreach (var e in group.Environments)
                    table.AddHeaderCell(e.Environment_Name);

                foreach (var a in group.Applications)
                {
                    table.AddRow().AddCell(new A { InnerText = a.Application.Application_Name, Href = ApplicationOverviewPage.BuildUrl(a.Application.Application_Id) });
                    // For each group environment this takes the first matching release row of this
                    // application, or null when there is none, so every row has one cell per
                    // header column; with three columns and rows only for the first and third, the
                    // cells are tile, dash, tile.
                    var statuses = from e in @group.Environments
                                   join r in a.ApplicationEnvironments on e.Environment_Id equals r.Environment_Id into matches
                                   orderby e.Display_Sequence
                                   select matches.FirstOrDefault();
                    foreach (var n in statuses)
                        table.AddCell(new EnvironmentTile(n));
                }

                div.Controls.Add(table);
            }

            // Inactive applications come from the full list, without the permission filter used
            // for the grid.
            var inactiveApplications = (from a in data.Applications_Extended where !(bool)a.Active_Indicator select a).ToArray();
            if (inactiveApplications.Length > 0)
            {
                // The script shows every element with the de-activated class and hides the div
                // holding the clicked link, so the table added below is revealed on demand.
                var show = new Div(new A("Show inactive applications...") { Href = "#", Class = "show-inactive" }) { Class = "show-inactive-container white-box padded-box" };

                div.Controls.Add(new Control[] { 
                    show,
                    new RenderJQueryDocReadyDelegator(w => w.Write("$('.show-inactive').click(function(){ $('.de-activated').show(); $(this).parent('div').hide();});"))
                });

                var inactive = (from a in data.Applications_Extended where !(bool)a.Active_Indicator select a);
                var inactiveDiv = new Div();
                var inactiveControl = new StyledTable();
                inactiveControl.CssClass += " de-activated";
                inactiveControl.AddHeaderRow().AddHeaderCell("Deactivated Applications");
                bool first = true;
                // Names are joined with comma separators; the flag skips the separator before the
                // first name only.
                foreach (var a in inactive)
                {
                    if (first)
                        first = false;
                    else
                        inactiveDiv.Controls.Add(new LiteralControl(", "));

                    Control link;
                    // Inactive applications the user cannot view still appear, but as plain text
                    // rather than a link.
                    if (WebUserContext.CanPerformTask(SecuredTask.ApplicationView, a.ApplicationGroup_Id, a.Application_Id))
                        link = new A(a.Application_Name) { Href = ApplicationOverviewPage.BuildUrl(a.Application_Id) };
                    else
                        link = new Span(a.Application_Name);
                    inactiveDiv.Controls.Add(link);
                }

                inactiveControl.AddRow().AddCell(inactiveDiv);

                div.Controls.Add(inactiveControl);
            }

            return div;
        }

        /// <summary>
        /// Shows one environment cell: a dash when there is no deployed release, otherwise a status
        /// image, the release number, a build link and a link to the last execution.
        /// </summary>
        private sealed class EnvironmentTile : Control
        {
            private Applications_LatestDeployedReleases status;

            /// <summary>
            /// Leaves status null, so the tile renders as a dash.
            /// </summary>
            public EnvironmentTile()
            {
            }

            public EnvironmentTile(Applications_LatestDeployedReleases status)
            {
                this.status = status;
            }

            protected override void CreateChildControls()
            {
                // A row with no release number counts as not deployed, the same as having no row
                // at all.
                if (this.status == null || string.IsNullOrEmpty(this.status.Release_Number))
                {
                    Controls.Add(new LiteralControl("-"));
                    return;
                }

                var execStatus = StatusImg.FromExecutionStatus(this.status.ExecutionStatus_Name);
                // The status image and the execution link are hidden when there is no execution
                // start date, while the release and build parts still show.
                execStatus.Visible = this.status.ExecutionStart_Date != null;
                this.Controls.Add(
                    execStatus,
                    new ReleaseNumber(this.status),
                    new LiteralControl(" - "),
                    new Web.Controls.SecuredLink
                    {
                        Text = "Bld " + this.status.Build_Number,
                        NavigateUrl = Pages.Applications.Builds.BuildOverviewPage.BuildUrl(this.status.Application_Id, this.status.Build_Id.GetValueOrDefault()),
                        Tasks = new[] { SecuredTask.BuildView },
                        ApplicationId = this.status.Application_Id
                    },
                    new LiteralControl("<br />"),
                    new Web.Controls.SecuredLink
                    {
                        Text = FormatTime(this.status.ExecutionStart_Date),
                        Title = string.Format("Last executed on: {0}", WUtil.FormatUtcDateTime(this.status.ExecutionStart_Date)),
                        NavigateUrl = Pages.Executions.ExecutionDetailsPage.BuildUrl(this.status.Execution_Id.Value),
                        Tasks = new[] { SecuredTask.ExecutionView },
                        ApplicationId = this.status.Application_Id,
                        EnvironmentId = this.status.Environment_Id ?? 0,
                        Visible = this.status.ExecutionStart_Date != null
                    }
                );
            }

            protected override void Render(HtmlTextWriter writer)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "environment-tile");
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
                // The children built in CreateChildControls are wrapped in a div carrying the
                // environment-tile class.
                this.RenderChildren(writer);
                writer.RenderEndTag();
            }

            /// <summary>
            /// Converts to local time and keeps only the short date; null gives an empty string,
            /// which the tile uses when it hides the execution link.
            /// </summary>
            private static string FormatTime(DateTime? time)
            {
                if (time == null)
                    return string.Empty;
                else
                    return time.Value.ToLocalTime().ToShortDateString();
            }
        }
    }
}
