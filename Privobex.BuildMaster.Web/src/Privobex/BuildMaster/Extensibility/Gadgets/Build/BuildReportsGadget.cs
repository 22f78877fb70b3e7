/*
 * Renders one styled table for each output of the build's current execution, each with the output
 * name as header, an inline iframe preview and a popup button opening the full report. The frame
 * source and its visibility depend on the output type and on whether the report handler has a
 * preview.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Handlers;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using StyledTable = Privobex.BuildMaster.Web.Controls.StyledTable;

namespace Privobex.BuildMaster.Extensibility.Gadgets.Build
{
    [GadgetProperties("Build Reports", "Details the promotions that have occurred.", GadgetScope.Build)]
    public sealed class BuildReportsGadget : GadgetBase
    {
        public override Control CreateFullSizeGadgetControl(GadgetContext context)
        {
            var build = StoredProcs.Builds_GetBuild(context.ApplicationId, context.ReleaseNumber, context.BuildNumber).ExecuteDataRow();
            var results = new PlaceHolder();

            // A database null yields a null int?, and execution 0 is then queried in its place.
            var executionId = build["Current_Execution_Id"] as int?;
            var outputs = StoredProcs.BuildOutputs_GetOutputs(executionId ?? 0).ExecuteDataTable();

            foreach (DataRow row in outputs.Rows)
            {
                // ApplicationId.Value throws if the context has no application.
                var frameSrc = BuildReportHandler.MakeUrl(context.ApplicationId.Value, (int)row["Execution_Id"], (int)row["Output_Sequence"]);

                var frame = new HtmlGenericControl("iframe");

                // Zipped HTML outputs load their preview URL in the frame, while other outputs
                // load the full report URL directly.
                if (((string)row["OutputType_Code"]) == BuildReportOutputTypes.ZippedHtml)
                    frame.Attributes["src"] = BuildReportHandler.MakePreviewUrl(context.ApplicationId.Value, (int)row["Execution_Id"], (int)row["Output_Sequence"]);
                else
                    frame.Attributes["src"] = frameSrc;

                frame.Attributes["style"] = "border: none;";
                frame.Attributes["width"] = "100%";

                // Without a preview the frame is hidden, but the table header and the full-report
                // button are still added.
                if (BuildReportHandler.HasPreview(context.ApplicationId.Value, (int)row["Execution_Id"], (int)row["Output_Sequence"]))
                    frame.Attributes["height"] = "100";
                else
                    frame.Visible = false;

                results.Controls.Add(
                    new StyledTable().AddHeaderRow().AddHeaderCell((string)row["Output_Name"]).AddRow().AddCell(frame).AddRow().AddCell(new PopupButtonLink() { InnerText = "View Full Report", Href = frameSrc })
                );
            }

            return results;
        }
    }
}
