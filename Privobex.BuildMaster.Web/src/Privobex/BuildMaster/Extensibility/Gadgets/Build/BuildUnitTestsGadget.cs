/*
 * Renders a build gadget as a table with one row per unit test group: a status icon, a link to
 * that group's results for its execution, and a passed-of-total count. The table is hidden when no
 * group results are returned.
 */
using System;
using System.Linq;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.Providers.UnitTests;
using Privobex.BuildMaster.Web.Controls;
using Privobex.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Executions;

namespace Privobex.BuildMaster.Extensibility.Gadgets.Build
{
    [GadgetProperties("Unit Test Results", "Displays unit tests from the most recent execution.", GadgetScope.Builds)]
    public sealed class BuildUnitTestsGadget : GadgetBase
    {
        public override Control CreateFullSizeGadgetControl(GadgetContext context)
        {
            var table = new StyledTable();
            table.AddHeaderRow().AddHeaderCell("Unit Test Results");

            // Groups are looked up by the context's application, release and build number.
            foreach (var item in StoredProcs.BuildTestResults_GetTestGroupResultsForBuild(context.ApplicationId, context.ReleaseNumber, context.BuildNumber).Execute())
            {
                var row = table.AddRow();
                // The icon is Normal only when passed equals total, so 8 of 10 passed shows
                // Warning.
                row.AddCell(
                    new StatusImg() { Status = ( item.Total_Tests == item.Passed_Tests ) ? StatusType.Normal : StatusType.Warning },
                    new LiteralControl(" "),
                    new SecuredLink() { NavigateUrl = TestResultsPage.BuildUrl( item.Execution_Id, item.Group_Name ), Text = item.Group_Name },
                    new HtmlEncodedLiteral( string.Format( " ({0} of {1} tests passed)", item.Passed_Tests, item.Total_Tests ) )
                );
            }

            // The header row counts, so more than one row means at least one group.
            table.Visible = table.Rows.Count > 1;
            return table;
        }
    }
}
