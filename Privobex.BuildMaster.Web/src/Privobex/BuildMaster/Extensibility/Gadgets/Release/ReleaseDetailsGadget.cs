/*
 * Draws a two-column details table for one release. It loads the release row and throws when none
 * exists. It then fills rows for creator, name, target date, status and workflow, and adds an edit
 * button for active releases when the user may manage releases.
 */
using System;
using System.Web;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Releases;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Extensibility.Gadgets.Release
{
    [GadgetProperties("Release Details", "Displays the details of the release in an application.", GadgetScope.Release)]
    public sealed class ReleaseDetailsGadget : GadgetBase
    {
        public ReleaseDetailsGadget()
        {
        }

        public override Control CreateFullSizeGadgetControl(GadgetContext context)
        {
            var ds = StoredProcs.Releases_GetRelease(context.ApplicationId, context.ReleaseNumber).ExecuteDataSet("Releases_Extended", "Deployables_Extended");
            // Yields null both when the Releases_Extended table is absent and when it has no rows;
            // only the first row is used.
            var releaseRow = ds.Tables["Releases_Extended"] == null ? null : ds.Tables["Releases_Extended"].Rows.Count == 0 ? null : ds.Tables["Releases_Extended"].Rows[0];

            StoredProcs.Applications_GetImportedDeployables(context.ApplicationId).ExecuteDataTable();

            if (releaseRow == null) throw new InvalidOperationException("Release not found");

            var table = new StyledTable()
                .AddHeaderRow()
                    .AddHeaderCell("Release Details")
                    .ColSpanLastCell(2);

            // The created date is formatted twice from the same value, as short date and then
            // short time, and the whole string is HTML-encoded.
            table.AddRow().AddCell("Created by").AddCell(new HtmlEncodedLiteral(string.Format("{0} on {1:d} {1:t}", releaseRow["CreatedBy_User_Name"], releaseRow["CreatedOn_Date"])));
            // The name is encoded before the fallback is applied, so the em markup of "Not named"
            // reaches the page as HTML while the name itself stays escaped; a database null
            // becomes an empty string through ToString.
            table.AddRow().AddCell("Release Name").AddCell(new LiteralControl(Util.CoalesceStr(HttpUtility.HtmlEncode(releaseRow["Release_Name"].ToString()), "<em>Not named</em>")));
            // Formatting a DBNull target date with {0:d} produces an empty string, the case the
            // "Not set" fallback covers.
            table.AddRow().AddCell("Target Date").AddCell(new LiteralControl(Util.CoalesceStr(String.Format("{0:d}", releaseRow["Target_Date"]), "<em>Not set</em>")));
            // Active maps to the Active icon, Deployed to Success, Cancelled to Failure, and any
            // other status name to Stopped; the line with who cancelled, when and why is visible
            // only for cancelled releases, with each value encoded.
            table.AddRow().AddCell("Status").AddCell(
                    new StatusImg
                    {
                        Status = Privobex.PrivobexLib.Util.Switch<string, StatusType>((string)releaseRow["ReleaseStatus_Name"])
                            .Case(ReleaseStatus.Active, StatusType.Active)
                            .Case(ReleaseStatus.Deployed, StatusType.Success)
                            .Case(ReleaseStatus.Cancelled, StatusType.Failure)
                            .Default(StatusType.Stopped)
                            .End()
                    },
                    new LiteralControl(" " + releaseRow["ReleaseStatus_Name"].ToString()),
                    new LiteralControl()
                    {
                        Visible = releaseRow["ReleaseStatus_Name"].Equals(ReleaseStatus.Cancelled),
                        Text = String.Format(" by {0} on {1}<br /><em>{2}</em>", HttpUtility.HtmlEncode(releaseRow["CancelledBy_User_Name"].ToString()), HttpUtility.HtmlEncode(releaseRow["CancelledOn_Date"].ToString()), HttpUtility.HtmlEncode(releaseRow["CancelledReason_Text"].ToString()))
                    }
                );

            table.AddRow().AddCell("Workflow").AddCell(releaseRow["Workflow_Name"].ToString());

            // Editing is offered only while the release is active; the button row is padded and
            // spans both columns.
            if (releaseRow["ReleaseStatus_Name"].Equals(ReleaseStatus.Active) && WebUserContext.CanPerformTask(SecuredTask.Release_Manage))
            {
                table
                    .AddRow().AddCell(
                        new OpenModalButtonLink()
                        {
                            InnerText = "Edit Details",
                            Href = CreateOrEditReleasePage.BuildUrl(context.ApplicationId.Value, releaseRow["Release_Number"].ToString())
                        }
                    )
                    .PadLastCell()
                    .ColSpanLastCell(2);
            }

            return table;
        }
    }
}
