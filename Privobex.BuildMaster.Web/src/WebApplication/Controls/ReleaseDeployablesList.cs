/*
 * Shows the deployables included in one release of an application. Initialize adds a Knockout
 * container whose input arguments carry this control's settings and a data URL bound to
 * GetReleaseDeployables. That method checks that the user may view the application, then returns
 * the deployables of the requested release, sorted, together with an edit link that is set only
 * for users who may manage them.
 */
using System;
using System.Linq;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Releases;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    internal sealed class ReleaseDeployablesList : Div
    {
        public ReleaseDeployablesList()
        {
            this.IsIdRequired = false;
        }

        public int ApplicationId { get; set; }
        public string ReleaseNumber { get; set; }
        public Control ReleaseNumberControl { get; set; }
        public bool ShowManageLink { get; set; }
        public string ReturnUrl { get; set; }

        protected override void Initialize()
        {
            // The container only serializes settings; the list data itself is fetched later
            // through getItemsHandlerUrl.
            this.Controls.Add(
                new KnockoutContainer(this.GetType())
                {
                    GetInputArguments = c =>
                    new
                    {
                        getItemsHandlerUrl = DynamicHttpHandling.GetJavascriptDataUrl(new Func<int, string, string, object>(GetReleaseDeployables)),
                        applicationId = this.ApplicationId,
                        releaseNumber = this.ReleaseNumber,
                        releaseNumberClientId = this.ReleaseNumberControl?.ClientID,
                        showManageLink = this.ShowManageLink,
                        returnUrl = this.ReturnUrl
                    }
                }
            );
        }

        [AjaxMethod]
        private static object GetReleaseDeployables(int applicationId, string releaseNumber, string returnUrl = null)
        {
            WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.View_Application_Details, applicationId: applicationId);
            return new
            {
                manageLink = WebUserContext.CanPerformTask(BuildMasterSecuredTask.Manage_Release_Deployables, applicationId: applicationId)
                    ? EditReleaseDeployablesPage.BuildUrl(applicationId, releaseNumber, returnUrl)
                    : null,
                deployables = DB.Releases_GetReleaseDeployables(applicationId)
                    .Where(d => string.Equals(d.Release_Number, releaseNumber, StringComparison.OrdinalIgnoreCase))
                    .OrderBy(d => d.Deployable_Name)
                    .ThenBy(d => d.Referenced_Application_Name)
                    .Select(
                        d => new
                        {
                            deployableName = d.Deployable_Name,
                            inclusionCode = d.InclusionType_Code,
                            refApplication = d.Referenced_Application_Name,
                            refRelease = d.Referenced_Release_Name
                        }
                    )
            };
        }
    }
}
