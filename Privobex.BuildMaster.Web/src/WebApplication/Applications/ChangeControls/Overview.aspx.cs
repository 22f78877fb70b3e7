/*
 * Lists an application's change controls with release, modification date and principal, filtered
 * by release, active state and count. Init configures the licensing control with the table, the
 * filters and the add link. It shows either the list or a no-release notice, restricts the add
 * link to users who may create change controls, and fills the release filter and breadcrumb. Load
 * then queries change controls with the selected filter values and adds one linked row for each.
 */
using System;
using System.Linq;

using Privobex.BuildMaster.Data;
using Privobex.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;
using Privobex.Web.Controls;
using InfoBox = Privobex.BuildMaster.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.ChangeControls
{
    [Tag("change-controls")]
    [ApplicationNavigationCategory(WebApplication.Controls.CoreLayout.PrimaryApplicationNavigationCategory.ConfigurationAndDatabases)]
    public class Overview : HereticalPageBase
    {
        protected Controls.Breadcrumb ctlBreadcrumb;
        protected UpgradeOverview ctlLicensing;
        protected InfoBox ctlNoRelease;
        protected System.Web.UI.WebControls.PlaceHolder ctlChangeControls;
        protected HyperLinkButton lnkAddChangeControl;
        protected FilterString ctlFilter;
        protected ListSnippet ctlFilter_Count;
        protected ListSnippet ctlFilter_Active;
        protected ListSnippet ctlFilter_Rel;
        protected BuildMasterStyledTable tblChangeControls;

        public Overview()
        {
            this.Init += this.Overview_Init;
            this.Load += this.Overview_Load;

            this.Title = ApplicationContext.ApplicationName + " Change Controls";
        }

        protected override SecuredTask[] TasksPerformed { get { return new SecuredTask[] { SecuredTask.ChangeControlView }; } }

        private void Overview_Init(object sender, EventArgs e)
        {
            this.ctlLicensing.PlusFeatureCode = UpgradeCodes.ChangeControls;
            this.ctlLicensing.ControlsToHide.Add(this.tblChangeControls);
            this.ctlLicensing.ControlsToHide.Add(this.ctlFilter);
            this.ctlLicensing.ControlsToHide.Add(this.lnkAddChangeControl);

            // Only existence matters here: any row at all switches the page from the no-release
            // notice to the change control list.
            bool hasRelease = StoredProcs.Releases_GetReleases(this.ApplicationId, null, null, 1).Execute().Any();

            this.ctlNoRelease.Visible = !hasRelease;
            this.ctlChangeControls.Visible = hasRelease;

            // ANDs with the current visibility, so a link already hidden stays hidden even for
            // users allowed to create change controls.
            this.lnkAddChangeControl.Visible = this.lnkAddChangeControl.Visible && WebUserContext.CanPerformTask(SecuredTask.ChangeControlCreate, null, this.ApplicationId);

            foreach (System.Data.DataRow r in StoredProcs.Releases_GetReleases(this.ApplicationId).ExecuteDataTable().Rows)
            {
                // Active releases start selected, matching the release filter on the History page.
                this.ctlFilter_Rel.Items.Add(
                    new ListSnippetItem
                    {
                        Text = "Release " + r["Release_Name"],
                        Value = r["Release_Number"].ToString(),
                        Selected = ReleaseStatus.Active.Equals(r["ReleaseStatus_Name"])
                    }
                );
            }

            ctlBreadcrumb.Add(ApplicationContext.ApplicationName, ApplicationOverviewPage.BuildUrl(this.ApplicationId));
            ctlBreadcrumb.Add("Change Controls", string.Empty);
        }

        private void Overview_Load(object sender, EventArgs e)
        {
            // An empty release value becomes null, and the active value goes through
            // YNIndicator.TryParse; a count that does not parse gives int.MaxValue, so the whole
            // result is listed.
            foreach (var r in DB.ChangeControls_GetChangeControls(
                this.ApplicationId,
                Util.NullIf(ctlFilter_Rel.SelectedItem.Value, string.Empty),
                YNIndicator.TryParse(ctlFilter_Active.SelectedItem.Value),
                null
            ).ChangeControls_Extended.Take(Util.Int.ParseN(ctlFilter_Count.SelectedItem.Value) ?? int.MaxValue))
            {
                // With HideIfUnauthorized false, the link is not hidden from users lacking
                // ChangeControlCreate. Each link points to the detail page by change control id.
                SecuredLink ccName = new SecuredLink
                {
                    Tasks = new [] { SecuredTask.ChangeControlCreate },
                    HideIfUnauthorized = false,
                    Text = r.ChangeControl_Name,
                    NavigateUrl = "ChangeControl.aspx?changeControlId=" + r.ChangeControl_Id
                };

                // The fifth column is filled with a space rather than left without content.
                this.tblChangeControls.AddRow()
                    .AddCell(ccName)
                    .AddCell(new Controls.ReleaseNumber(r))
                    .AddCell(WUtil.FormatUtcDateTime(r.ModifiedOn_Date))
                    .AddCell(r.Principal_Name)
                    .AddCell(" ");

                // Only with the active filter at "Y" does each name get a status icon inserted
                // before it: success for active, not applicable otherwise.
                if (ctlFilter_Active.SelectedItem.Value == "Y")
                {
                    CUtil.AddBefore(ccName, new StatusImg { Status = r.Active_Indicator ? StatusType.Success : StatusType.NotApplicable }, new System.Web.UI.LiteralControl(" "));
                }

            }

            // One row left means the loop added none after the first row; the message spans as
            // many columns as that row has cells.
            if (this.tblChangeControls.Rows.Count == 1)
            {
                this.tblChangeControls.AddRow().AddCell("There are no change controls matching the selected filters.").ColSpanLastCell(this.tblChangeControls.Rows[0].Cells.Count);
            }
        }
    }
}
