/*
 * Builds a reference page listing the stored procedures reachable through the native API. It loads
 * one row per procedure from the database, drops rows flagged internal, and keeps only those whose
 * name has an entry in ApiMethodInfo.Methods. The parameters of that entry's reflected method fill
 * the input column. Each kept procedure adds two table rows: a heading row with an anchor, bold
 * name and description, then a row showing inputs and output shape. The table goes into the main
 * content below a banner, the reference tabs and an info box.
 */
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Reference;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Extensibility.SecureResources;
using Privobex.BuildMaster.Web.WebApplication.SimpleHandlers.Api;
using Privobex.BuildMaster.Data;
using Privobex.Data;

namespace Privobex.BuildMaster.Web.WebApplication.Pages
{
    [CanonicalUrl("/reference/api")]
    internal sealed class ApiReferencePage : BuildMasterSimplePage
    {
        /// <summary>
        /// Builds this page's URL from its page type through HttpArgumentProvider.
        /// </summary>
        public static string BuildUrl() => HttpArgumentProvider.BuildUrl<ApiReferencePage>();

        protected override void CreateChildControls()
        {
            // The first header is blank because the heading row for each procedure spans all three
            // columns and the detail row leaves its first cell empty.
            var table = new StyledTable(new StyledTableHeaderRow { "", "Input", "Output" });

            // one result/record per stored procedure
            var rows = new BuildMaster_GetStoredProcInfo().ExecuteDataTable().Rows.Cast<DataRow>()
                .Where(dr => !(bool)dr["Internal_Indicator"]); // an indicator is a boolean on PostgreSQL

            foreach (var row in rows)
            {
                // The name must match an API method exactly; when there is no match, the ?. yields
                // null and the procedure is skipped, so the page lists only procedures that have a
                // callable method.
                MethodInfo methodInfo = ApiMethodInfo.Methods.GetValueOrDefault(row["StoredProc_Name"].ToString())?.Method;
                if (methodInfo == null)
                    continue;

                // Nullable parameter types are unwrapped, so an int? parameter is listed as Int32.
                // The CSV columns are split with empty pieces dropped, so an empty column gives an
                // empty array rather than one blank name.
                var procedure = new
                {
                    StoredProc_Name = row["StoredProc_Name"].ToString(),
                    ReturnType_Name = row["ReturnType_Name"].ToString(),
                    InputParameters = methodInfo.GetParameters().Select(arg => new { arg.Name, Type = Nullable.GetUnderlyingType(arg.ParameterType) ?? arg.ParameterType }),
                    DataTableNames = row["DataTableNames_Csv"].ToString().Split(',').Where(s => !string.IsNullOrEmpty(s)).ToArray(),
                    OutputPropertyNames = row["OutputPropertyNames_Csv"].ToString().Split(',').Where(s => !string.IsNullOrEmpty(s)).ToArray(),
                    Description_Text = row["Description_Text"].ToString(),
                    ReturnTypeDescription_Text = row["Description_Text"].ToString()
                };

                // add anchor so you can link straight to each specific stored procedure
                table.Rows.Add(
                    new StyledTableRow(
                        new StyledTableCell(
                            new LiteralHtml($"<a name=\"{procedure.StoredProc_Name}\"></a>"),
                            new B(procedure.StoredProc_Name),
                            new LiteralHtml("<br />" + procedure.Description_Text)
                        )
                        {
                            ColumnSpan = 3
                        }
                    )
                );
                // Inputs are joined with line breaks, or show "none" when the method takes no
                // parameters. For outputs, property names take priority, then the return type
                // picks the text. For example, "DataSet" with DataTableNames_Csv "A,B" shows
                // "DataSet (A, B)", while DataRow and DataTable show only the first table name, or
                // empty parentheses when there is none.
                table.Rows.Add(
                    new StyledTableRow(
                        " ",
                        new StyledTableCell(
                            new LiteralHtml(string.Join("<br />", procedure.InputParameters.Select(p => $"{p.Name} ({p.Type.Name})").DefaultIfEmpty("<em>none</em>").ToArray()))
                        ),
                        new StyledTableCell(
                            new LiteralHtml(
                                procedure.OutputPropertyNames.Length > 0 ?
                                string.Join("<br />", procedure.OutputPropertyNames)
                                : procedure.ReturnType_Name == "DataRow" ?
                                    "DataRow (" + procedure.DataTableNames.FirstOrDefault() + ")"
                                    : procedure.ReturnType_Name == "DataTable" ?
                                        "DataTable (" + procedure.DataTableNames.FirstOrDefault() + ")"
                                        : procedure.ReturnType_Name == "DataSet" ?
                                            "DataSet (" + string.Join(", ", procedure.DataTableNames) + ")"
                                            : "<em>none</em>"
                            )
                        )
                    )
                );
            }

            // Renders the banner, the API tab of the reference tabs, the info text and then the
            // table, in that order.
            this.MainContent.Add(
                new ReferenceBanner("BuildMaster API Reference"),
                new ContentContainer(
                    new ReferenceTabs(ReferenceTabs.SelectedTab.Api),
                    InfoBox.Info(
                        "The BuildMaster Native API is a lower-level API that effectively wraps the BuildMaster data layer, and this page contains auto-generated ",
                        "API methods. You should use other API endpoints when possible, as they are much easier to use and will likely not change from version-to-version. ",
                        "See our ", PrivobexDocsLink.BuildMasterApiEndpoints("BuildMaster API Endpoints & Methods Documentation"), " to learn more."
                    ),
                    table
                )
            );
        }

        /// <summary>
        /// Nested database context that runs the __BuildMaster_GetStoredProcInfo procedure and
        /// hands back its rows.
        /// </summary>
        private sealed class BuildMaster_GetStoredProcInfo : BuildMasterDatabaseContext
        {
            public DataTable ExecuteDataTable()
            {
                var dataTable = new DataTable();
                // DataTable.Load takes its columns from the reader's schema, so the column names
                // used above must match what the procedure returns.
                dataTable.Load(base.Execute("__BuildMaster_GetStoredProcInfo").Reader);
                return dataTable;
            }
        }
    }
}
