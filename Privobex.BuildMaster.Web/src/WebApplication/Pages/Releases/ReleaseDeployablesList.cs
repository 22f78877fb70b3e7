/*
 * Renders a release's deployables through a Knockout container. On the server, the control only
 * gathers input arguments, including a data URL bound to GetReleaseDeployables. That AJAX method
 * checks the view privilege for the application and works out a manage link only for users who may
 * edit. It then returns the application's deployables that match the release number, sorted for
 * display.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration;
using Privobex.BuildMaster.Web.Security;
using Privobex.Data;
using Privobex.Documentation;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using System.Web.UI;
using static Privobex.BuildMaster.Data.DB;
using Privobex.BuildMaster.Data;
using Privobex.Security;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Releases
{
    internal sealed class ReleaseDeployablesList : Div
    {
        public ReleaseDeployablesList()
        {
            this.IsIdRequired = false;
        }

        public int ApplicationId { get; set; }
        public string ReleaseNumber { get; set; }
        /// <summary>
        /// Optional; when it is unset, the null-conditional sends a null releaseNumberControlId.
        /// </summary>
        public Control ReleaseNumberControl { get; set; }
        public bool ShowManageLink { get; set; }
        public string ReturnUrl { get; set; }

        protected override void Initialize()
        {
            // GetInputArguments is a lambda capturing this, so the property values are read
            // whenever it is invoked, not when Initialize runs.
            this.Controls.Add(new KnockoutContainer(this.GetType())
            {
                GetInputArguments = c => new
                {
                    releaseListUrl = DynamicHttpHandling.GetJavascriptDataUrl(new Func<int,string,string,object>(GetReleaseDeployables)),
                    applicationId = this.ApplicationId,
                    releaseNumber = this.ReleaseNumber,
                    releaseNumberControlId = this.ReleaseNumberControl?.ClientID,
                    showManageLink = this.ShowManageLink,
                    returnUrl = this.ReturnUrl
                }
            });
        }

        [Privobex.Web.Handlers.AjaxMethod]
        private static object GetReleaseDeployables(int applicationId, string releaseNumber, string returnUrl = null)
        {
            // The release is loaded before the privilege check, and only its Release_Id is used,
            // to build the manage URL.
            var release = DB.Releases_GetReleaseSlim(applicationId, releaseNumber);

            WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.DeployableList_View, applicationId: applicationId);

            // Users without DeployableList_Edit get a null manageUrl, while those with it get a
            // link carrying the returnUrl.
            var manageUrl = WebUserContext.CanPerformTask(BuildMasterSecuredTask.DeployableList_Edit, applicationId: applicationId)
                ? EditReleaseDeployablesPage.BuildUrl(release.Release_Id, returnUrl)
                : null;

            // The deployables are fetched for the whole application (null second argument) and
            // filtered in memory, ignoring case, so "REL-a" matches "rel-a". Ties on
            // Deployable_Name are ordered by Referenced_Application_Name. The query is deferred
            // until enumerated.
            var deployables = DB.Releases_GetReleaseDeployables(applicationId, null)
                .Where(d => string.Equals(d.Release_Number, releaseNumber, StringComparison.OrdinalIgnoreCase))
                .OrderBy(d => d.Deployable_Name)
                .ThenBy(d => d.Referenced_Application_Name)
                .Select(d => new
                {
                    name = d.Deployable_Name,
                    inclusionType = d.InclusionType_Code,
                    referencedAppName = d.Referenced_Application_Name,
                    referencedReleaseName = d.Referenced_Release_Name
                });

            return new
            {
                manageUrl,
                deployables
            };
        }
    }
}
