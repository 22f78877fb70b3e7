/*
 * Builds a two-column table describing one build, looked up from the application, release and
 * build numbers in the gadget context. The rows show who created the build and when, and the
 * status with its icon. A rejected build also shows who rejected it, when, and the rejection
 * notes. Further rows hold a release link, the workflow name, and any variable definitions. Each
 * call runs two stored procedures: one for the build row and one for the variable definitions.
 */
using System.Linq;
using System.Web;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Extensibility.Gadgets;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages;
using static Privobex.PrivobexLib;
using Privobex.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Releases;

namespace Privobex.BuildMaster.Extensibility.Gadgets.Build
{
    /// <summary>
    /// Registers the display name and description, and limits the gadget to build scope.
    /// </summary>
    [GadgetProperties("Build Details", "Displays details about a build in a table.", GadgetScope.Build)]
    public sealed class BuildDetailsGadget : GadgetBase
    {
        public override Control CreateFullSizeGadgetControl(GadgetContext context)
        {
            // First() throws if the stored procedure returns no row, so the context must name an
            // existing build.
            var build = StoredProcs.Builds_GetBuild(context.ApplicationId, context.ReleaseNumber, context.BuildNumber).Execute().First();
            var table = new StyledTable();
            // The header cell spans both columns so that it sits over the label and value columns.
            table.AddHeaderRow().AddHeaderCell("Build Details").ColSpanLastCell(2);

            // The user name and the formatted UTC creation date are joined into one string, which
            // is HTML-encoded as a whole.
            table.AddRow().AddCell("Created by").AddCell(
                new HtmlEncodedLiteral(string.Format("{0} on {1}", build.CreatedBy_User_Name, WUtil.FormatUtcDateTime(build.CreatedOn_Date)))
            );

            // Only Active, Deployed and Rejected map to their own icon; every other status name
            // shows as Waiting.
            table.AddRow().AddCell("Status").AddCell(
                new StatusImg { Status = build.BuildStatus_Name.Switch<string, StatusType>()
                      .Case(BuildStatus.Active, StatusType.InProgress)
                      .Case(BuildStatus.Deployed, StatusType.Success)
                      .Case(BuildStatus.Rejected, StatusType.Failed)
                      .Default(StatusType.Waiting)
                      .End()
                },
                new HtmlEncodedLiteral(" " + build.BuildStatus_Name),
                new LiteralControl
                {
                    Visible = build.BuildStatus_Name == BuildStatus.Rejected,
                    Text = string.Format(" by {0} on {1}<br /><em>{2}</em>", HttpUtility.HtmlEncode(build.RejectedBy_User_Name), HttpUtility.HtmlEncode(WUtil.FormatUtcDateTime(build.Rejected_Date)), HttpUtility.HtmlEncode(build.Rejection_Notes ?? string.Empty))
                }
            );

            // The link carries the application id and the Releases_View task along with its URL,
            // and shows the release number as its text.
            table.AddRow().AddCell("Release").AddCell(
                new SecuredLink
                {
                    NavigateUrl = ReleaseOverviewPage.BuildUrl(build.Application_Id, build.Release_Number),
                    Text = build.Release_Number,
                    ApplicationId = build.Application_Id,
                    Tasks = new[] { SecuredTask.Releases_View }
                }
            );

            // The workflow name is HTML-encoded, like the other text taken from the build row.
            table.AddRow().AddCell("Workflow").AddCell(
                new HtmlEncodedLiteral(build.Workflow_Name)
            );

            // Variable rows are added only when definitions exist; each one is appended to the
            // cell of the last row as "name = value".
            var variables = StoredProcs.Variables_GetVariableDefinitions(null, null, null, context.ApplicationId, null, context.ReleaseNumber, context.BuildNumber, null).Execute();
            if (variables.Any())
            {
                // The empty value cell is created first so that the following AddContents calls
                // have a cell to fill.
                table.AddRow().AddCell("Variables").AddCell("");
                foreach (var variable in variables)
                {
                    // For example, variables A=1 and B=2 produce "A = 1<br />B = 2<br />" in that
                    // single cell, including a trailing break.
                    table.AddContents(
                        new HtmlEncodedLiteral(string.Format("{0} = {1}", variable.Variable_Name, variable.Value_Text)),
                        new LiteralControl("<br />")
                    );
                }
            }

            // The styled table itself is the gadget's full-size control.
            return table;
        }
    }
}
