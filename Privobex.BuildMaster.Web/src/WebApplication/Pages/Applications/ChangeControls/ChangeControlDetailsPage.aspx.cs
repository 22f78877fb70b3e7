/*
 * Renders a read-only detail view of one change control inside an application, and offers deletion
 * through an AJAX handler. CreateChildControls loads the change control, its environments and its
 * performance history. It throws when no record is found or when the record belongs to another
 * application. Otherwise it builds a navigation banner, a details table, the description, a
 * performance table and a delete button. The delete link carries the change control id as a query
 * argument to DeleteChangeControl. That method reloads the record, checks privileges against the
 * record's own application, deletes it and redirects to the overview.
 */
using System;
using System.Linq;
using System.Security;
using System.Web;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.DB.Outputs;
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
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.Web.Handlers;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using ModalHyperLink = Privobex.Web.Controls.ModalHyperLink;
using StyledTable = Privobex.Web.Controls.StyledTable;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.ChangeControls
{
    /// <summary>
    /// Opening the page only needs ReadChangeControls; edit rights are checked separately to decide
    /// whether the edit and delete controls show.
    /// </summary>
    [ApplicationCanonicalUrl("/change-controls/details")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ReadChangeControls)]
    internal sealed class ChangeControlDetailsPage : ApplicationSimplePageBase
    {
        /// <summary>
        /// Bound from the query string under the property's name; BuildUrl writes it using nameof,
        /// so a rename keeps both sides in step.
        /// </summary>
        [QueryStringArgument]
        public int ChangeControlId { get; set; }

        public static string BuildUrl(int applicationId, int? changeControlId = null) => BuildBaseUrl<ChangeControlDetailsPage>(applicationId, Arg(nameof(ChangeControlId), changeControlId));

        protected override void CreateChildControls()
        {
            var data = DB.ChangeControls_GetChangeControl(this.ChangeControlId);
            var cc = data.ChangeControls_Extended.FirstOrDefault();
            // Loaded for the page's application and this id; the result drives both the
            // empty-table message and the history rows below.
            var performances = DB.ChangeControls_GetChangeControlPerformances(this.ApplicationId, this.ChangeControlId, null, YNIndicator.No, null, null);
            if (cc == null)
                throw new InvalidOperationException("Change control not found.");
            // The id comes from the query string, so it could name a change control of another
            // application; throwing stops it from being shown under this application's context and
            // permissions.
            if (cc.Application_Id != this.ApplicationId)
                throw new SecurityException("Cannot view change control in the context of this application.");
            var app = DB.Applications_GetApplication(this.ApplicationId);

            this.Title = app.Application_Name + " Change Control - " + cc.ChangeControl_Name;

            var performanceTable = new StyledTable(new StyledTableHeaderRow("Environment", "Performed", "Notes"));
            performanceTable.WidthLastCell(500);

            // With no performances the table shows one message row, and the loop below then adds
            // nothing.
            if (!performances.Any())
                performanceTable.AddEmptyMessage("This change control has not been performed.");

            foreach (var p in performances)
            {
                // One row per performance: the environment name, then who performed it and when as
                // one friendly string, then the notes.
                performanceTable.Rows.Add(
                    new StyledTableRow(
                        p.Environment_Name,
                        WUtil.FormatFriendlyUserActionTime(p.PerformedBy_User_Name, p.Performed_Date),
                        p.Notes_Text
                    )
                );
            }

            // The edit link and the delete container are built in every case but hidden through
            // Visible when the user lacks EditChangeControls in this application. A
            // PrincipalType_Code of "U" labels the row "Responsible User" and any other code
            // labels it "Responsible Group". GetValueOrDefault turns a null Release_Id into 0 for
            // the release link. Environment names are joined with ", ". The delete link's onclick
            // returns the confirm result, so choosing cancel stops the navigation.
            this.MainContent.Add(
                new ApplicationNavigationBanner(this.ApplicationId, cc.ChangeControl_Name)
                {
                    { "Change Controls", ChangeControlsOverviewPage.BuildUrl(this.ApplicationId) }
                },
                new ContentContainer(
                    new TitledContainer(
                        new TitledContainerHeading(
                            "Change Control Details",
                            new ActionButtonContainer(
                                new ModalHyperLink
                                {
                                    InnerText = "edit",
                                    Href = EditChangeControlPage.BuildUrl(this.ApplicationId, cc.ChangeControl_Id),
                                    Visible = WebUserContext.CanPerformTask(BuildMasterSecuredTask.EditChangeControls, applicationId: this.ApplicationId)
                                }
                            )
                        ),
                        new StyledTable(
                            new StyledTableRow("Group", cc.Group_Name),
                            new StyledTableRow("Release", new SecuredLink() { Text = cc.Release_Name, Tasks = new[] { BuildMasterSecuredTask.ReadChangeControls }, NavigateUrl = Pages.Releases.ReleaseOverviewPage.BuildUrl(cc.Application_Id, cc.Release_Id.GetValueOrDefault()) }),
                            new StyledTableRow("Created", WUtil.FormatFriendlyUserActionTime(cc.CreatedBy_User_Name, cc.CreatedOn_Date)),
                            new StyledTableRow("Modified", WUtil.FormatFriendlyUserActionTime(cc.ModifiedBy_User_Name, cc.ModifiedOn_Date)),
                            new StyledTableRow("Responsible " + (cc.PrincipalType_Code == "U" ? "User" : "Group"), cc.Principal_Name),
                            new StyledTableRow("Status", (bool)cc.Active_Indicator ? "Active" : "Inactive"),
                            new StyledTableRow("Environments", string.Join(", ", data.ChangeControlEnvironments_Extended.Select(e => e.Environment_Name)))
                        )
                    ),
                    new TitledContainer("Description", new P(cc.Description_Text)),
                    new TitledContainer("Performance History", performanceTable),
                    new ActionButtonContainer(
                        new ButtonLink()
                        {
                            InnerText = "Delete Change Control",
                            Href = WUtil.CreateDelegateWithArgs(DeleteChangeControl, new[] { "changeControlId", this.ChangeControlId.ToString() }),
                            Attributes = { ["onclick"] = "return confirm('Deleting a change control is permanent, and will remove all traces of its performance. Are you sure you want to delete this Change Control?');" },
                            Class = "button solid red"
                        }
                    )
                    { Visible = WebUserContext.CanPerformTask(BuildMasterSecuredTask.EditChangeControls, applicationId: this.ApplicationId) }
                )
            );
        }

        /// <summary>
        /// Static AJAX endpoint reached through the delete link. Under ForceManualTaskValidation
        /// the method checks privileges itself, once the change control's application is known.
        /// </summary>
        [AjaxMethod]
        [ForceManualTaskValidation]
        private static void DeleteChangeControl(HttpContext context)
        {
            // The id is read from the changeControlId query value that CreateDelegateWithArgs
            // placed on the link; the application is then taken from the stored record, not from
            // the request.
            var cc = DB.ChangeControls_GetChangeControl(AH.ParseInt(context.Request.QueryString["changeControlId"])).ChangeControls_Extended.FirstOrDefault();
            if (cc == null)
                throw new InvalidOperationException("Change control does not exist.");

            // Runs before the delete, so a user without EditChangeControls in the record's
            // application fails before any data changes.
            WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.EditChangeControls, applicationId: cc.Application_Id);

            DB.ChangeControls_DeleteChangeControl(cc.ChangeControl_Id);

            // Goes to the overview of the deleted record's application, because this details page
            // can no longer load the record.
            context.Response.Redirect(ChangeControlsOverviewPage.BuildUrl(cc.Application_Id));
        }
    }
}
