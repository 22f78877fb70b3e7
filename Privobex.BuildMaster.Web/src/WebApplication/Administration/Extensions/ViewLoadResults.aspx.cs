/*
 * Renders a read-only table with one row for each extension that ExtensionsManager reports,
 * showing a success or failure icon, the file name, and either the load exception messages or a
 * note that loading succeeded. Overview links here from its load-error warning, and this page
 * declares the same administration task.
 */
using System.Linq;
using System.Web;
using System.Web.UI;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.WebApplication.Administration.Extensions
{
    [Tag("extensibility")]
    internal sealed class ViewLoadResults : LegacyPageBase
    {
        public ViewLoadResults()
        {
            this.Title = "Extension Load Results";
            this.MasterPageFile = "~/Resources/MasterPages/Blank.master";
        }

        protected override Privobex.Web.ClientResources.ResourceVersion TargetClientScriptVersion => Privobex.Web.ClientResources.PrivobexLibCR.Versions.jq161;
        protected override SecuredTask[] TasksPerformed => new[] { SecuredTask.BuildMasterAdmin };

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            var table = new BuildMasterStyledTable();
            
            // Every row has two cells (status with file name, then details), so the header spans
            // two columns.
            table.AddHeaderRow().AddHeaderCell("Load Results").ColSpanLastCell(2);

            foreach (var ext in ExtensionsManager.GetExtensions())
            {
                var row = table.AddRow();

                // Shows only the file-name part of whichever path CoalesceStr returns from the
                // extension path and the load result's assembly path.
                row.AddCell(
                    new StatusImg { Status = ext.LoadResult.Loaded ? StatusType.Success : StatusType.Failed },
                    new LiteralControl("&nbsp;"),
                    new HtmlEncodedLiteral(System.IO.Path.GetFileName(Privobex.BuildMaster.Util.CoalesceStr(ext.Path, ext.LoadResult.AssemblyPath)))
                );

                // A failed load lists each exception message HTML-encoded on its own bulleted
                // line. A failure with no exception list gets an empty cell, so every row still
                // has two cells.
                if (!ext.LoadResult.Loaded && ext.LoadResult.LoadExceptions != null)
                {
                    table.AddCell(
                        new LiteralControl(string.Join("<br />", ext.LoadResult.LoadExceptions.Select(e => "&bull; " + HttpUtility.HtmlEncode(e.Message)).ToArray()))
                    );
                }
                else if (ext.LoadResult.Loaded)
                {
                    table.AddCell(
                        new LiteralControl("<em>No load errors.</em>")
                    );
                }
                else
                {
                    table.AddCell();
                }
            }

            this.MainContent.Add(
                new PageHeading()
                {
                    Title = this.Title,
                    Description = "This page displays the load results of all currently installed BuildMaster Extensions."
                },
                table
            );
        }
    }
}
