/*
 * Lists the variables attached directly to one build as a bulleted list inside a one-row styled
 * table. Each item shows the name prefixed with "$", an equals sign, and the value. When the
 * sensitive indicator converts to true, the value is replaced by "XXXXXX", so the real text never
 * reaches the page.
 */
using System.Linq;
using System.Web;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility.Gadgets;
using Privobex.BuildMaster.Web.Controls;
using Privobex.Data;
using Privobex.Web.Controls;
using SimpleHtml = Privobex.Web.Controls.SimpleHtml;
using StyledTable = Privobex.BuildMaster.Web.Controls.StyledTable;

namespace Privobex.BuildMaster.Extensibility.Gadgets.Build
{
    [GadgetProperties("Build Variables", "Displays variables in a build.", GadgetScope.Build)]
    public sealed class BuildVariablesGadget : GadgetBase
    {
        public override Control CreateFullSizeGadgetControl(GadgetContext context)
        {
            // Only variables scoped to the build itself are listed; values inherited from release
            // or application scope are filtered out.
            var list = new SimpleHtml.Ul(
                    DB.Variables_GetVariableValues(null, null, null, null, context.ApplicationId, null, context.ReleaseNumber, context.BuildNumber, null, null).Where(v => v.Scope_Code == VariableScope.Build).ToList().Select(v =>
                        new SimpleHtml.Li(
                            new SimpleHtml.Span("$" + v.Variable_Name) { Class = "name" },
                            "=",
                            (bool)(YNIndicator)v.Sensitive_Indicator ? "XXXXXX" : v.Value_Text
                        )
                    )
                )
                {
                    // The CSS class goes on the list element, not on the surrounding table.
                    Class = "variables-list"
                };

            // There is a header row, then a single row whose only cell holds the whole list, even
            // when no variables match.
            return new StyledTable().AddHeaderRow().AddHeaderCell("Build Variables").AddRow().AddCell(list);
        }
    }
}
