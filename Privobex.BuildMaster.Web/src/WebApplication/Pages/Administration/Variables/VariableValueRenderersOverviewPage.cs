/*
 * Renders the variable value renderers administration page, the second tab beside the system
 * variables list. It builds search, scope and count controls and binds them to the query arguments
 * through a SimpleFilter. It then awaits the full list of renderers and filters it in memory by
 * name and by System, App or Any scope. The list is sorted by name, capped and materialised, and
 * each renderer becomes a table row. Each row links to the renderer editor, shows its application,
 * group or System scope and its render text, and links to a separate delete page.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Variables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Variables;
using Privobex.BuildMaster.Web.WebApplication.Properties;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.Web.Resources;

using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.Web.Controls.InfoBox;
using ModalHyperLink = Privobex.Web.Controls.ModalHyperLink;
using StyledTable = Privobex.Web.Controls.StyledTable;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Variables
{
    /// <summary>
    /// Requires the same ManageExtensions secured task as the system variables page.
    /// </summary>
    [CanonicalUrl("/administration/variables/value-renderers")]
    [PageTitle("Variable Value Renderers")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageExtensions)]
    internal sealed class VariableValueRenderersOverviewPage : BuildMasterSimplePage
    {
        [QueryStringArgument(IsOptional = true)]
        public string Count { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string SearchTerm { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string Scope { get; set; }

        public static string BuildUrl()
        {
            return HttpArgumentProvider.BuildUrl<VariableValueRenderersOverviewPage>();
        }

        /// <summary>
        /// The renderer list is awaited and the table filled before the page frame is added to the
        /// main content.
        /// </summary>
        protected override async Task CreateChildControlsAsync()
        {
            // The scopes dictionary is built but never read on this page.
            var scopes = Enum.GetValues(typeof(BuildMasterVariableScope))
                .Cast<BuildMasterVariableScope>()
                .ToDictionary(t => t.ToString(), t => t.ToString());

            // The empty value stands for System scope, so a missing Scope query argument shows
            // system-level renderers by default.
            var ddlBuildMasterVariableScope = new Select(
                new Option("System", ""),
                new Option("Any", "any"),
                new Option("Application/Group", "App")
            );

            // The numeric options use their numbers as Count values; "all" parses to null and
            // leaves the list uncapped.
            var ddlCount = new Select(
                from n in new[] { 25, 50, 100, 250, 500, 1000 }
                select new Option(n.ToString()),
                new Option("all", "all")
            );
            var ctlSearch = new SimpleInput();

            // The empty fourth header cell sits over the delete button column.
            var tblRenderers = new StyledTable(
                new StyledTableHeaderRow("Variable", "Scope", "Render Text", new StyledTableHeaderCell())
            );

            // The keys match the query-argument property names, tying each control to its
            // argument.
            var filter = new SimpleFilter(tblRenderers)
            {
                { "Count", ddlCount },
                { "Scope", ddlBuildMasterVariableScope },
                { "SearchTerm", ctlSearch },
            };
            this.HeadContent.Add(filter);
            
            // A missing, "all" or non-numeric Count yields null, which the Take below turns into
            // no limit.
            int? count = AH.ParseInt(this.Count);

            // ToList materialises the filtered list once, so the later empty check reads Count
            // without running the filter again. A renderer with only ApplicationGroup_Id set is
            // hidden under System and shown under App.
            var records = (await new DB.Context(false).VariableValueRenderers_GetVariableValueRenderersAsync())
                .Where(v =>
                {
                    // Search is a case-insensitive substring match on the variable name and is
                    // applied before the scope test, so it narrows every scope, "Any" included.
                    if (!string.IsNullOrEmpty(this.SearchTerm) && v.Variable_Name.IndexOf(this.SearchTerm, StringComparison.OrdinalIgnoreCase) < 0)
                        return false;
                    // "any" is matched case-insensitively but "App" only exactly; any other
                    // unrecognised Scope value falls through and shows everything.
                    if (string.Equals(this.Scope, "any", StringComparison.OrdinalIgnoreCase))
                        return true;
                    else if (string.IsNullOrEmpty(this.Scope))
                        return !(v.ApplicationGroup_Id ?? v.Application_Id).HasValue;
                    else if (this.Scope == "App")
                        return (v.Application_Id ?? v.ApplicationGroup_Id).HasValue;
                    else return true;
                })
                .OrderBy(m => m.Variable_Name)
                .Take(count ?? int.MaxValue)
                .ToList();

            foreach (var r in records)
            {
                // The scope column prefers the application name over the group name and falls back
                // to "System" when both are null. Deletion goes through a link to a separate
                // delete page rather than an Ajax handler.
                tblRenderers.Rows.Add(
                    new StyledTableRow(
                        new ModalHyperLink(r.Variable_Name) { Href = EditVariableValueRendererPage.BuildUrl(variableValueRendererId: r.VariableValueRenderer_Id) },
                        r.Application_Name ?? r.ApplicationGroup_Name ?? "System",
                        GetRenderText(r),
                        new ActionButtonContainer(new SmallDeleteButton { Href = DeleteVariableValueRendererPage.BuildUrl(r.VariableValueRenderer_Id) })
                    )
                );
            }

            // The empty message appears whenever the filters leave no rows, not only when no
            // renderers exist.
            if (records.Count == 0)
                tblRenderers.Rows.Add(new StyledTableRow(new StyledTableCell("There are no value renderers configured.") { ColumnSpan = 3 }));

            // Here the Value Renderers tab carries the selected flag, and the Variables tab links
            // back to the system variables page.
            this.MainContent.Add(new SimpleAdministrationBanner("Variable Value Renderers", new[] {
                        new BannerSection("Search:", new Div(ctlSearch){ Class = "search-container" }),
                        new BannerSection("Scope:", ddlBuildMasterVariableScope),
                        new BannerSection("Count:", ddlCount)
                    }),
                new ContentContainer(
                    new UnderlinedTabs(
                        new Tab("Variables", SystemVariablesOverviewPage.BuildUrl()),
                        new Tab("Value Renderers", BuildUrl(), true)
                    ),
                    new InfoBox(new P("Variable value renderers are used to control or modify how a specific variable's value is rendered on an overview page. Visit our ", new A("Value Renderers documentation") { Href = "https://docs.example/administration/value-renderers" }, " for more information and use-cases. ")),
                    tblRenderers,
                    new ActionButtonContainer(
                        new OpenModalButtonLink(EditVariableValueRendererPage.BuildUrl(), "Create Value Renderer")
                    )
                )
            );
        }

        /// <summary>
        /// Wraps the render text in a pre block so whitespace is kept while the code-wrap class
        /// lets long lines wrap.
        /// </summary>
        private static object GetRenderText(VariableValueRenderers_Extended v)
        {
            return new Div(new Pre(v.Render_Text) { Class = "code-wrap" });
        }
    }
}
