/*
 * Lists the value renderers configured for one application as a table, shown beside a variable
 * summary for that application under the settings tabs with Variables selected. Renderers are
 * fetched, filtered to the page's application and sorted by variable name. Each row links by the
 * renderer's id to a modal edit page and to a delete page. An empty result gets a single
 * placeholder row instead. The page's ApplicationId property, exposed through IApplicationHandler,
 * drives the filter, the links and the summary.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Variables;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.PageFree;
using StyledTable = Privobex.Web.Controls.StyledTable;
using ModalHyperLink = Privobex.Web.Controls.ModalHyperLink;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Settings
{
    [CanonicalUrl("/settings/variables")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageVariables)]
    [PageTitle("Variables")]
    internal sealed class ApplicationVariablesPage : BuildMasterSimplePage, IApplicationHandler
    {
        public ApplicationId ApplicationId { get; set; }

        public static string BuildUrl(int applicationId) => BuildUrlBase<ApplicationVariablesPage>(applicationId);

        protected override async Task CreateChildControlsAsync()
        {
            // All renderers are loaded and then filtered in memory by casting each row's
            // Application_Id to ApplicationId; ToList lets the count check below reuse the result
            // without enumerating again.
            var renderers = (await new Data.DB.Context(false).VariableValueRenderers_GetVariableValueRenderersAsync())
                .Where(r => (ApplicationId)r.Application_Id == this.ApplicationId)
                .OrderBy(m => m.Variable_Name)
                .ToList();
            // The third header cell is left blank; it heads the column that holds each row's
            // delete button.
            var rendererList = new StyledTable(new StyledTableHeaderRow("Variable", "Render Text", new StyledTableHeaderCell()));
            foreach (var r in renderers)
            {
                rendererList.Rows.Add(new StyledTableRow(
                    new ModalHyperLink(r.Variable_Name) { Href = EditVariableValueRendererPage.BuildUrl(r.VariableValueRenderer_Id, applicationId: this.ApplicationId) },
                    GetRenderText(r),
                    new ActionButtonContainer(
                        new SmallDeleteButton { Href = DeleteVariableValueRendererPage.BuildUrl(r.VariableValueRenderer_Id) }
                    )
                ));
            }
            // ColumnSpan 3 stretches the placeholder across the Variable, Render Text and action
            // columns.
            if (renderers.Count == 0)
            {
                rendererList.Rows.Add(
                    new StyledTableRow(
                        new StyledTableCell("There are no value renderers configured for this application.") { ColumnSpan = 3 }
                    )
                );
            }

            // A renderer scoped to this application is handed, together with the application id,
            // to the summary control.
            var renderer = BuildMaster.Variables.VariableValueRenderers.CreateForApplication(this.ApplicationId);

            this.MainContent.Add(
                new ApplicationNavigationBanner(this.ApplicationId, this.Title),
                new ContentContainer(
                    new ApplicationSettingsTabs(ApplicationSettingsTabs.SelectedTab.Variables, this.ApplicationId),
                    new Div(await VariableSummary62.CreateAsync(this.ApplicationId, renderer)),
                    rendererList
                )
            );
        }

        /// <summary>
        /// Render text is placed in a pre block with the code-wrap class, wrapped in a div.
        /// </summary>
        private static object GetRenderText(VariableValueRenderers_Extended v) => new Div(new Pre(v.Render_Text) { Class = "code-wrap" });
    }
}
