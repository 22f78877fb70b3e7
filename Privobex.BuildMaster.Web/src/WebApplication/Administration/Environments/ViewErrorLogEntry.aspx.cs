/*
 * Shows one logged error message as a two-column table of label and value, looked up by the GUID
 * in the logMessageGuid query string. Viewing it requires the ManageServerConfiguration task.
 */
using System;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.WebApplication.Administration.Environments
{
    [Tag("errors")]
    public sealed class ViewErrorLogEntry : LegacyPageBase
    {
        public ViewErrorLogEntry()
        {
            MasterPageFile = "~/Resources/MasterPages/Blank.master";
            Title = "Entry";
        }

        protected override ResourceVersion TargetClientScriptVersion => PrivobexLibCR.Versions.jq152;

        protected override SecuredTask[] TasksPerformed
        {
            get
            {
                // A new one-element array is returned on each read.
                return new SecuredTask[] { SecuredTask.ManageServerConfiguration };
            }
        }

        protected override void CreateChildControls()
        {
            // Base children are created first, so the spacer and table are added after them.
            base.CreateChildControls();

            // The width of 650 matches the column widths of 150 and 500 set at the end of the
            // chain.
            var tblNewSrv = new BuildMasterStyledTable { Width = 650 };

            tblNewSrv.AddHeaderRow();
            tblNewSrv.AddHeaderCell("Error Details");
            // The single header cell spans both the label and value columns.
            tblNewSrv.ColSpanLastCell(2);

            // A missing logMessageGuid makes new Guid(null) throw ArgumentNullException, and a
            // malformed value throws FormatException; the page has no fallback for either.
            var row = StoredProcs.LogMessages_GetMessage(new Guid(Request.QueryString["logMessageGuid"])).ExecuteDataRow();

            // Each value is shown with ToString, so a database null (DBNull) shows as an empty
            // cell.
            tblNewSrv.
                AddRow().
                    AddCell("Server Name").
                    AddCell(row["Server_Name"].ToString()).
                AddRow().
                    AddCell("Message Guid").
                    AddCell(row["LogMessage_Guid"].ToString()).
                AddRow().
                    AddCell("Logged Date").
                    AddCell(row["Logged_Date"].ToString()).
                AddRow().
                    AddCell("Severity").
                    AddCell(row["Severity_Level"].ToString()).
                AddRow().
                    AddCell("Exception Type").
                    AddCell(row["Exception_Type_Name"].ToString()).
                AddRow().
                    AddCell("Stack Trace").
                    AddCell(row["Exception_StackTrace_Text"].ToString()).
                AddRow().
                    AddCell("Message").
                    AddCell(row["Description_Text"].ToString()).
                SetCellWidths(
                150,
                500
                );

            // The empty h1 only adds vertical space above the table.
            this.MainContent.Add
            (
                new System.Web.UI.LiteralControl("<h1>&nbsp;</h1>"),
                tblNewSrv
            );
        }
    }
}
