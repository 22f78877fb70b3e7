/*
 * Builds one application's change-control list. It fetches the records, adds one row per record
 * with a link to the details page and an edit button, then adds an optional row that opens the
 * edit modal in create mode. The table is placed under a warning box. A single edit-rights check
 * drives both the row buttons and the add row.
 */
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Plugins;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Data;
using Privobex.Documentation;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.BuildMaster.Web.Controls.InfoBox;
using StyledTable = Privobex.Web.Controls.StyledTable;
using SimpleHtml = Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.ChangeControls
{
    /// <summary>
    /// Lists only change controls fetched with the active flag set to Yes, with a deprecation
    /// warning above the table.
    /// </summary>
    [PageTitle("Change Controls Overview")]
    [ApplicationCanonicalUrl("/change-controls/overview")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ReadChangeControls)]
    internal sealed class ChangeControlsOverviewPage : ApplicationSimplePageBase
    {
        /// <summary>
        /// Only the application id goes into the URL, so this page has no filters, paging or record
        /// arguments.
        /// </summary>
        public static string BuildUrl(int applicationId) => BuildBaseUrl<ChangeControlsOverviewPage>(applicationId);

        protected override void CreateChildControls()
        {
            var changeControls = Data.DB.ChangeControls_GetChangeControls(this.ApplicationId, null, YNIndicator.Yes, null);
            // Computed once and reused for every row's edit button and for the add row.
            var canEdit = WebUserContext.CanPerformTask(BuildMasterSecuredTask.EditChangeControls, applicationId: this.ApplicationId);

            // Each data row below supplies exactly four cells in the header's order. The blank
            // fourth header heads the column of edit buttons.
            var table = new StyledTable(new StyledTableHeaderRow("Name", "Release", "Responsible Principal", ""));

            // The rows come out in the order the query returns them; nothing here sorts them.
            foreach (var c in changeControls.ChangeControls_Extended)
            {
                // The name link passes this page's application id, and the details page rejects a
                // record owned by another application. The edit button is still built without edit
                // rights and is only hidden through Visible.
                table.Rows.Add(
                    new StyledTableRow(
                        new SimpleHtml.A(ChangeControlDetailsPage.BuildUrl(this.ApplicationId, c.ChangeControl_Id), c.ChangeControl_Name),
                        c.Release_Name,
                        c.Principal_Name,
                        new ActionButtonContainer(
                            new SmallEditButton
                            {
                                Href = EditChangeControlPage.BuildUrl(this.ApplicationId, c.ChangeControl_Id),
                                Visible = canEdit
                            }
                        )
                    )
                );
            }

            // The empty message goes in before the add row, so with edit rights an empty table
            // shows both.
            if (changeControls.ChangeControls_Extended.Count == 0)
                table.AddEmptyMessage("There are no change controls for this application.");

            // The add row is appended after the data rows and any empty message, so it is the last
            // row. ColSpanLastCell relies on that position.
            if (canEdit)
            {
                // Leaving out the change control id opens EditChangeControlPage with no record,
                // which makes it a blank create form.
                table.Rows.Add(
                    new StyledTableRow(
                        new ActionButtonContainer(
                            new OpenModalButtonLink()
                            {
                                Href = EditChangeControlPage.BuildUrl(this.ApplicationId),
                                InnerText = "Add Change Control"
                            }
                        )
                    )
                );

                // The add row has a single cell; spanning four columns matches the header's Name,
                // Release, Responsible Principal and actions.
                table.ColSpanLastCell(4);
            }

            // The banner comes first, then the content container with the warning box above the
            // table.
            this.MainContent.Add(
                new ApplicationNavigationBanner(this.ApplicationId, "Change Controls"),
                new ContentContainer(
                    new InfoBox(
                        new SimpleHtml.P("As of BuildMaster v6.0, change controls are deprecated in favor of Issues, Notes, or Otter."),
                        new SimpleHtml.P("Please see ", new SimpleHtml.A("https://support.example/kb/1144", "KB#1144 Legacy Features"), " for more information.")
                    ) { BoxType = InfoBoxType.Warning },
                    table
                )
            );
        }
    }
}
