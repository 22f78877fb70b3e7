/*
 * Lists when and by whom change controls were performed for the current application. Init
 * redirects away when change controls are not licensed, fills the release and environment filters
 * from the database and sets the breadcrumb. Load then reads the selected filter values and
 * fetches the matching change controls and their performances. It writes one table row per
 * performance. The filters are filled in Init, ahead of Load, which reads their selected items.
 */
using System;
using System.Linq;

using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Licensing;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.Security;
using Privobex.Data;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.ChangeControls
{
    [Tag("change-controls")]
    public class History : HereticalPageBase
    {
        protected Controls.Breadcrumb ctlBreadcrumb;
        protected FilterString ctlFilter;
        protected ListSnippet ctlFilter_Count;
        protected ListSnippet ctlFilter_Active;
        protected ListSnippet ctlFilter_Rel;
        protected ListSnippet ctlFilter_Env;
        protected BuildMasterStyledTable tblChangeControlPerformances;

        public History()
        {
            this.Init += this.History_Init;
            this.Load += this.History_Load;
            this.Title = ApplicationContext.ApplicationName + " Change Control Performance History";
        }

        protected override SecuredTask[] TasksPerformed { get { return new SecuredTask[] { SecuredTask.ChangeControlView }; } }

        private void History_Init(object sender, EventArgs e)
        {
            // Any value other than true sends the user to the change control overview instead of
            // building the page.
            if (LicensingInformation.Instance.ChangeControls != true)
            {
                this.Response.Redirect("Overview.aspx");
                return;
            }

            foreach (System.Data.DataRow r in StoredProcs.Releases_GetReleases(this.ApplicationId).ExecuteDataTable().Rows)
            {
                // Active releases start selected, so the default view covers whichever release is
                // active.
                this.ctlFilter_Rel.Items.Add(
                    new ListSnippetItem
                    {
                        Text = "Release " + r["Release_Name"],
                        Value = r["Release_Number"].ToString(),
                        Selected = Privobex.BuildMaster.Data.Domains.ReleaseStatus.Active.Equals(r["ReleaseStatus_Name"])
                    }
                );
            }

            foreach (System.Data.DataRow r in StoredProcs.Environments_GetEnvironments(ApplicationContext.ApplicationId).ExecuteDataTable().Rows)
            {
                // The environment id is cast to int and then turned into a string for the item
                // value; Load parses it back with Util.Int.ParseN.
                this.ctlFilter_Env.Items.Add(
                    new ListSnippetItem((string)r["Environment_Name"], ((int)r["Environment_Id"]).ToString())
                );
            }

            ctlBreadcrumb.Add(ApplicationContext.ApplicationName, Web.WebApplication.Pages.Applications.ApplicationOverviewPage.BuildUrl(this.ApplicationId));
            ctlBreadcrumb.Add("Change Controls", "Overview.aspx");
            ctlBreadcrumb.Add("Performance History", string.Empty);
        }

        private void History_Load(object sender, EventArgs e)
        {
            // Change controls that match the release and active filters, keyed by id; an empty
            // release value becomes null before the call.
            var changeControls = DB.ChangeControls_GetChangeControls(ApplicationContext.ApplicationId, Util.NullIf(ctlFilter_Rel.SelectedItem.Value, string.Empty), YNIndicator.TryParse(ctlFilter_Active.SelectedItem.Value), null).ChangeControls_Extended.ToDictionary(c => c.ChangeControl_Id);
            // Performances are kept only if their change control passed those filters, then capped
            // at the chosen count; a count that does not parse gives int.MaxValue, so every match
            // is kept.
            foreach (var p in DB.ChangeControls_GetChangeControlPerformances(
                ApplicationContext.ApplicationId,
                null,
                Util.Int.ParseN(ctlFilter_Env.SelectedItem.Value),
                YNIndicator.No,
                Util.NullIf(ctlFilter_Rel.SelectedItem.Value, string.Empty),
                null
            ).Where(p => changeControls.ContainsKey(p.ChangeControl_Id)).Take(Util.Int.ParseN(ctlFilter_Count.SelectedItem.Value) ?? int.MaxValue))
            {
                // Always present thanks to the Where filter above; it supplies the release name
                // and the active flag.
                var r = changeControls[p.ChangeControl_Id];

                var changeControlName = new System.Web.UI.LiteralControl(p.ChangeControl_Name);

                this.tblChangeControlPerformances.AddRow()
                    .AddCell(changeControlName)
                    .AddCell(r.Release_Name)
                    .AddCell(p.Environment_Name)
                    .AddCell(p.PerformedBy_User_Name)
                    .AddCell(WUtil.FormatUtcDateTime(p.Performed_Date));

                // Status icons appear only when the active filter value is "Y": success for
                // active, not applicable otherwise.
                if (ctlFilter_Active.SelectedItem.Value == "Y")
                {
                    CUtil.AddBefore(changeControlName, new StatusImg { Status = r.Active_Indicator ? StatusType.Success : StatusType.NotApplicable }, new System.Web.UI.LiteralControl(" "));
                }
            }

            // A count of one means the loop added nothing beyond the first row; the message then
            // spans as many columns as that row has cells.
            if (this.tblChangeControlPerformances.Rows.Count == 1)
            {
                this.tblChangeControlPerformances.AddRow().AddCell("No change controls have been performed.").ColSpanLastCell(this.tblChangeControlPerformances.Rows[0].Cells.Count);
            }
        }
    }
}
