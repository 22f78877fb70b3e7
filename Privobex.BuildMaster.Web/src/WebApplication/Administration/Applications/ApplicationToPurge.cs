/*
 * A modal page that lists every application returned by Applications_GetApplications(null) and
 * links each one to the PurgeApplication page, passing its id in the query string. The page only
 * lets the user pick an application; nothing is deleted here. Access requires the
 * DeleteApplication task, and the license check is switched off for this page.
 */
using System;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Applications.Applications;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;

namespace Privobex.BuildMaster.Web.WebApplication.Administration.Applications
{
    [Tag("applications")]
    internal sealed class ApplicationToPurge : LegacyPopUpPageBase
    {
        protected override ResourceVersion TargetClientScriptVersion
        {
            get { return PrivobexLibCR.Versions.jq152; }
        }

        /// <summary>
        /// Only users allowed the DeleteApplication task may use this picker, because every link
        /// leads to a permanent delete.
        /// </summary>
        protected override SecuredTask[] TasksPerformed
        {
            get
            {
                return new SecuredTask[] { SecuredTask.DeleteApplication };
            }
        }
        public override bool PerformLicenseCheck
        {
            get { return false; }
        }

        public ApplicationToPurge()
        {
            this.Title = "Purge Application";
            this.MasterPageFile = "~/Resources/MasterPages/Modal.master";
            // The framed-dialog script is added on Load, not in the constructor, so it is
            // registered once the page is running and has its script version settled.
            this.Load += (s, e) => this.IncludeScript(PrivobexLibCR.inedojq.inedojq_frameddialog);
        }

        protected override void CreateChildControls()
        {
            this.MainContent.Add(new PageHeading() { Description = "Select an application to purge. All build/release history, schedules, configuration files, change scripts, events, and permissions associated with this application will be permanently and irrevocably deleted!"});

            // Each item is titled "group: name", and "(ungrouped)" stands in when
            // ApplicationGroup_Name is null. For example, application "Web" in group "Core" shows
            // as "Core: Web". Clicking an item navigates to PurgeApplication with applicationId
            // set to that application's id.
            this.MainContent.Add(
                new ItemPickList<Applications_Extended>()
                    {
                        ItemCollectionSource = StoredProcs.Applications_GetApplications(null).Execute(),
                        GetItemTitle = a => String.Format("{0}: {1}", a.ApplicationGroup_Name ?? "(ungrouped)", a.Application_Name),
                        GetItemNavigateUrl = a => WUtil.RoutedUrl<PurgeApplication>("applicationId=" + a.Application_Id)
                    },
                new ActionButtonContainer(new CloseModalButtonLink())
            );
        }
    }
}
