/*
 * Sends the user to the right place for an application's active releases. With none it redirects
 * to the create-release page, with exactly one it redirects to that release's page, and with
 * several it shows a heading and one link per release. Each link text is the release number,
 * followed by the name when one is set.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages;
using Privobex.Data;
using Privobex.Web.ClientResources;
using Privobex.BuildMaster.Web.Controls.Extensions;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.Releases
{
    [ApplicationNavigationCategory(WebApplication.Controls.CoreLayout.PrimaryApplicationNavigationCategory.Builds)]
    public sealed class Overview : ReleasePageBase
    {
        protected override ResourceVersion TargetClientScriptVersion { get { return PrivobexLibCR.Versions.jq161; } }
        protected override SecuredTask[] TasksPerformed { get{ return new SecuredTask[] { SecuredTask.Release_Execute_ReleaseOverview }; } }
        
        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            var activeReleases = StoredProcs.Releases_GetReleases(ApplicationId, Data.Domains.ReleaseStatus.Active, null)
                .Execute();

            if (activeReleases.FirstOrDefault() == null)
            {
                // The return keeps the rest of the method from building controls if the redirect
                // comes back.
                Response.Redirect(Pages.Applications.Releases.CreateOrEditReleasePage.BuildUrl(ApplicationId));
                return;
            }
            // Reached only when at least one release exists, so exactly one means there is nothing
            // to choose between.
            if (activeReleases.Count() == 1)
            {
                Response.Redirect("Release.aspx?releaseNumber=" + activeReleases.First().Release_Number);
                return;
            }

            this.MainContent.Add(
                new PageHeading
                {
                    Title = this.Title,
                    Description = "This application has multiple active releases."
                }
            );

            HtmlGenericControl cntrlContainer;

            foreach (var release in activeReleases)
            {
                cntrlContainer = new System.Web.UI.HtmlControls.HtmlGenericControl("div");
                cntrlContainer.Controls.Add(new HyperLink
                {
                    Text = System.Web.HttpUtility.HtmlEncode(FormatReleaseName(release.Release_Number, release.Release_Name)),
                    NavigateUrl = "Release.aspx?releaseNumber=" + release.Release_Number
                });
                this.MainContent.Add(cntrlContainer);
            }
        }

        /// <summary>
        /// Number "1.2" with name "Spring" gives "1.2 - Spring"; a null or empty name gives just
        /// "1.2".
        /// </summary>
        private static string FormatReleaseName(string releaseNumber, string releaseName)
        {
            if (string.IsNullOrEmpty(releaseName))
                return releaseNumber;

            return string.Format("{0} - {1}", releaseNumber, releaseName);
        }
    }

}
