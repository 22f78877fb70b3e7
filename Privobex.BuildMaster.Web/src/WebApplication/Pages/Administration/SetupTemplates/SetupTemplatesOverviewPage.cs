/*
 * Lists setup templates in a table sorted by name, with links that open the edit modal and a
 * delete button on each row. The ShowInactive query argument decides whether inactive templates
 * appear, and the show/hide buttons reload this page with that argument set. Creating a template
 * happens in the edit modal, and the table refreshes when it closes.
 */
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Security;
using Privobex.BuildMaster.SetupTemplates;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Data;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.Handlers;
using Privobex.Web.PageFree;
using System.Linq;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.SetupTemplates
{
    [CanonicalUrl("/administration/setup-templates")]
    [PageTitle("Setup Templates")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageSetupTemplates)]
    internal sealed class SetupTemplatesOverviewPage : BuildMasterSimplePage
    {
        /// <summary>
        /// Only true shows inactive templates; null and false both hide them.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public bool? ShowInactive { get; private set; }

        public static string BuildUrl(bool? ShowInactive = null) => HttpArgumentProvider.BuildUrl<SetupTemplatesOverviewPage>(Arg(nameof(ShowInactive), ShowInactive));

        protected override void CreateChildControls()
        {
            // Pairs each row with its parsed template. Parsing can fail and give null, in which
            // case the display name column falls back to the stored name.
            var templates = DB.SetupTemplates_GetSetupTemplates()
                .OrderBy(t => t.SetupTemplate_Name)
                .Select(t => new { Data = t, SetupTemplate = SetupTemplate.TryCreate(t) })
                .ToList();

            // Inactive rows, when shown, have their name struck through. Each name link opens the
            // edit modal for that id.
            var tblTemplates = new StyledTable(
                new StyledTableHeaderRow(
                    "Name",
                    "Display Name",
                    new StyledTableHeaderCell(" ") { Style = "width: 130px;" }
                ),
                from st in templates
                where this.ShowInactive == true || st.Data.Active_Indicator
                select new StyledTableRow(
                    new ModalHyperLink(EditSetupTemplatePage.BuildUrl(st.Data.SetupTemplate_Id), st.Data.SetupTemplate_Name) { Style = st.Data.Active_Indicator ? "" : "text-decoration: line-through;" },
                    st.SetupTemplate?.Title ?? st.Data.SetupTemplate_Name,
                    new ActionButtonContainer(
                        new SmallDeleteActionButton(ActionHandlerDirective.Create<int>(DeleteSetupTemplate, st.Data.SetupTemplate_Id))
                        {
                            ConfirmationMessage = "Are you sure you want to delete this setup template? This cannot be undone.",
                            RefreshOnClose = true
                        }
                    )
                ),
                new StyledTableRow(
                    new StyledTableCell("There are no setup templates configured in the system.") { ColumnSpan = 4 }
                ) { Visible = templates.Count == 0 }
            );

            // "Show Inactive" appears only when inactive rows are hidden and at least one template
            // is inactive. "Hide Inactive" appears only while they are shown.
            this.MainContent.Add(
                new SimpleAdministrationBanner(this.Title),
                new ContentContainer(
                    InfoBox.Info("Setup Templates provide a quick overview of important settings in an application and gives insight into ",
                        "whether it's properly configured. See our ", PrivobexDocsLink.SetupTemplates("Setup Templates Documentation"), " to learn more. ",
                        "You can configure the Setup Template on the Advanced Settings page in each application."
                    ),
                    tblTemplates,
                    new ActionButtonContainer(
                        new ButtonLink() { InnerText = "Show Inactive", Class = "button", Visible = this.ShowInactive != true && templates.Any(st => !st.Data.Active_Indicator), Href = BuildUrl(true) },
                        new ButtonLink() { InnerText = "Hide Inactive", Class = "button", Visible = this.ShowInactive == true, Href = BuildUrl(false) },
                        new OpenModalButtonLink(EditSetupTemplatePage.BuildUrl(), "Create Setup Template") { UpdateOnClose = tblTemplates }
                    )
                )
            );
        }

        /// <summary>
        /// Runs through an AJAX call from a row's delete button, which passes in that row's
        /// template id.
        /// </summary>
        [AjaxMethod]
        private static void DeleteSetupTemplate(int id) => DB.SetupTemplates_DeleteSetupTemplate(id);
    }
}
