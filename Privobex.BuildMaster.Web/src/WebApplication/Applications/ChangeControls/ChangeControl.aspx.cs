/*
 * Shows one change control, chosen by the changeControlId query value, as a read-only page built
 * entirely in the Init handler. Init loads the record once to fill the details and description
 * tables, then loads its performances into a third table. It adds the edit link and delete action
 * only for users allowed to add, edit and delete change controls. The application id comes from a
 * second, lazy load of the same record, so it is queried only when something reads ApplicationId,
 * such as the breadcrumb and the recipe button. Delete runs as a separate delegate request that
 * checks authorization again before calling the stored procedure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.Recipes;
using Privobex.BuildMaster.Licensing;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;
using Privobex.Web.Controls;
using Privobex.Web.Handlers;
using Privobex.Data;
using InfoBox = Privobex.BuildMaster.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.ChangeControls
{
    [Tag("change-controls")]
    [ApplicationNavigationCategory(WebApplication.Controls.CoreLayout.PrimaryApplicationNavigationCategory.ConfigurationAndDatabases)]
    public class ChangeControl : HereticalPageBase
    {
        /// <summary>
        /// Deferred so the record is queried only when ApplicationId is first read; the value is
        /// then cached for this page instance.
        /// </summary>
        private readonly Lazy<int> getApplicationId;
        protected Breadcrumb ctlBreadcrumb;
        protected BuildMasterStyledTable tblChangeControlDetails;
        protected BuildMasterStyledTable tblChangeControlDescription;
        protected BuildMasterStyledTable tblChangeControlPerformances;
        protected InfoBox ctlDeleteBox;
        protected HtmlGenericControl ctlRecipes;

        public int ChangeControlId
        {
            // Read from the query string on every access rather than stored.
            get { return this.parseQueryStringId("changeControlId"); }
        }

        public ChangeControl()
        {
            // First() throws when the result has no row, so an unknown id fails here rather than
            // yielding a default application.
            getApplicationId = new Lazy<int>(
                () => DB.ChangeControls_GetChangeControl(this.ChangeControlId).ChangeControls_Extended.First().Application_Id
            );

            // All page content is built in Init, so the tables and controls exist early in the
            // page lifecycle.
            this.Init += new EventHandler(ChangeControl_Init);
        }

        protected override SecuredTask[] TasksPerformed
        {
            get
            {
                return new SecuredTask[] { BuildMasterTasks.ViewChangeControls };
            }
        }
        public override int ApplicationId
        {
            get { return this.getApplicationId.Value; }
        }

        private void ChangeControl_Init(object sender, EventArgs e)
        {
            // Without the change-control license feature the visitor is redirected to the
            // overview, and nothing below runs.
            if (LicensingInformation.Instance.ChangeControls != true)
	        {
                this.Response.Redirect("Overview.aspx");
                return;
	        }

            Data.Tables.ChangeControls_Extended row;
            var ds = DB.ChangeControls_GetChangeControl(this.ChangeControlId);
            {
                // Indexing [0] assumes the id matched a record; environment names come from a
                // second table in the same result set.
                row = ds.ChangeControls_Extended[0];
                var environmentNames = new List<string>(from d in ds.ChangeControlEnvironments_Extended
                                                        select d.Environment_Name);

                this.Title = string.Format("{0} Change Control - {1}", ApplicationContext.ApplicationName, row.ChangeControl_Name);

                this.tblChangeControlDetails
                    .AddRow().AddCell("Group").AddCell(row.Group_Name)
                    .AddRow().AddCell("Release").WidthLastCell(125).AddCell(new ReleaseNumber(row))
                    .AddRow().AddCell("Created").AddCell(WUtil.FormatUtcDateTime(row.CreatedOn_Date))
                    .AddRow().AddCell("Modified").AddCell(WUtil.FormatUtcDateTime(row.ModifiedOn_Date))
                    .AddRow().AddCell("Responsible " + (row.PrincipalType_Code == "U" ? "User" : "Group")).AddCell(row.Principal_Name)
                    .AddRow().AddCell("Status").AddCell(row.Active_Indicator ? "Active" : "Inactive")
                    .AddRow().AddCell("Environments").AddCell(string.Join(", ", environmentNames.ToArray()));
                if (WebUserContext.Current.IsAuthorizedForTask(BuildMasterTasks.AddEditDeleteChangeControls))
                {
                    this.tblChangeControlDetails.AddRow()
                        .AddCell(new HyperLinkButton
                        {
                            Text = "Edit Details",
                            NavigateUrl = "EditChangeControl.aspx?changeControlId=" + this.ChangeControlId
                        }
                    ).PadLastCell()
                    .ColSpanLastCell(this.tblChangeControlDetails.Rows[0].Cells[0].ColumnSpan);
                }

                this.tblChangeControlDescription.AddRow().AddCell(row.Description_Text);
            }

        
            // Each performance becomes one row, with a "-" placeholder in the fourth column.
            var performances = DB.ChangeControls_GetChangeControlPerformances(ApplicationContext.ApplicationId, this.ChangeControlId, null, YNIndicator.Yes, null, null);
            {
                foreach (var performance in performances)
                {
                    this.tblChangeControlPerformances.AddRow()
                            .AddCell(performance.Environment_Name)
                            .AddCell(performance.PerformedBy_User_Name)
                            .AddCell(WUtil.FormatUtcDateTime(performance.Performed_Date))
                            .AddCell("-")
                            .AddCell(performance.Notes_Text);
                }
                // A count of one means the table holds only its first row, so no performance was
                // added; the message then spans every cell of that first row.
                if (this.tblChangeControlPerformances.Rows.Count == 1)
                {
                    this.tblChangeControlPerformances.AddRow().AddCell("This change control has not been performed.").ColSpanLastCell(this.tblChangeControlPerformances.Rows[0].Cells.Count);
                }
            }

            if (WebUserContext.Current.IsAuthorizedForTask(BuildMasterTasks.AddEditDeleteChangeControls))
            {
                // Shown only to users authorized to delete.
                this.ctlDeleteBox.Visible = true;
                this.ctlDeleteBox.Add(
                    new LiteralControl("<div class=\"action-button-container\">"),
                    new HyperLinkButton
                    {
                        HyperLinkType = HyperLinkButton.HyperLinkTypes.Button,
                        NavigateUrl = WUtil.CreateDelegateWithArgs(
                            new ProcessRequestDelegate(delegate(HttpContext c)
                            {
                                // The delegate runs when its URL is requested, apart from this
                                // page render, so authorization is checked again there before
                                // deleting.
                                if (!WebUserContext.Current.IsAuthorizedForTask(BuildMasterTasks.AddEditDeleteChangeControls))
                                    throw new System.Security.SecurityException();
                                // The id comes from the delegate request's own query string,
                                // filled from the changeControlId argument below; int.Parse throws
                                // if it is missing or not a number.
                                StoredProcs.ChangeControls_DeleteChangeControl(int.Parse(c.Request.QueryString["changeControlId"])).ExecuteNonQuery();
                                WUtil.RedirectWithinApp("/ChangeControls/Overview.aspx");
                            }),
                            "changeControlId", this.ChangeControlId.ToString()
                        ),
                        Text = "Delete Change Control",
                        OnClientClick = "return confirm('Are you sure you want to delete this Change Control?');"
                    },
                    new LiteralControl("</div>")
                );               
            }

            // Reading ApplicationId here triggers the lazy record load; the last crumb gets an
            // empty URL because it is the current page.
            this.ctlBreadcrumb.Add(ApplicationContext.ApplicationName, ApplicationOverviewPage.BuildUrl(ApplicationId));
            this.ctlBreadcrumb.Add("Change Controls", "Overview.aspx");
            this.ctlBreadcrumb.Add(row.ChangeControl_Name, string.Empty);
    
            // The recipe picker carries both the change control id and its application id.
            this.ctlRecipes.Controls.Add(
                new RecipePickerButton(RecipeScopes.ChangeControlsTab)
                {
                    RecipePropertyInfo = new RecipePropertyInfo
                    {
                        ChangeControlId = this.ChangeControlId,
                        ApplicationId = this.ApplicationId
                    }
                }
            );
        }
    }
}
