/*
 * Shows a modal page that lists the privileges a chosen user holds for a chosen application and
 * environment. The server renders only the pickers and an empty container. A client script started
 * on document ready receives their client IDs, the directory ID and the URL of GetPrivileges,
 * which it can call to fill the container. GetPrivileges looks the user up in the directory given
 * by its ID and returns the privilege names, sorted.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.Extensibility.UserDirectories;
using Privobex.BuildMaster.Web.Security;
using Privobex.Data;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

using PrincipalPicker = Privobex.BuildMaster.Web.Controls.PrincipalPicker;
using PrincipalPickerFilter = Privobex.BuildMaster.Web.Controls.PrincipalPickerFilter;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Security
{
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageUsers)]
    [PageTitle("View Effective Privileges")]
    [ModalPage(MinimumWidth = 640, MinimumHeight = 480)]
    [CanonicalUrl("/administration/security/privileges/view-effective")]
    internal sealed class EffectivePrivilegesPage : BuildMasterSimplePage
    {
        [QueryStringArgument]
        public int DirectoryId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string UserName { get; set; }

        /// <summary>
        /// DirectoryId is always sent; a null userName leaves the user picker with nothing
        /// selected.
        /// </summary>
        public static string BuildUrl(int directoryId, string userName = null)
        {
            return HttpArgumentProvider.BuildUrl<EffectivePrivilegesPage>(Arg("DirectoryId", directoryId), Arg("UserName", userName));
        }

        protected override void IncludePageClientResources()
        {
            base.IncludePageClientResources();

            // The side-by-side script and style sheet are added on top of the base page's
            // resources.
            this.IncludeClientResource(this.GetSideBySideJavaScriptResource());
            this.IncludeClientResource(this.GetSideBySideStyleSheetResource());
        }
        protected override void CreateChildControls()
        {
            var ctlUser = new PrincipalPicker
            {
                ID = "ctlUser",
                PrincipalTypeFilter = PrincipalPickerFilter.User,
                AllowMultiple = false,
                SelectedPrincipal = this.UserName
            };
            this.MainContent.Add(new SlimFormField("User:", ctlUser));

            SelectList ddlApplication = null;
            SelectList ddlEnvironment = null;
            SelectList ddlFeed = null;

            // Applications are listed by name with their ID as the value, while the environments
            // below keep the order the database returns.
            ddlApplication = new SelectList(ApplicationCache.GetApplications().OrderBy(a => a.Application_Name).Select(a => new SelectListItem(a.Application_Name, a.Application_Id.ToString()))) { ID = "ddlApplication" };
            this.MainContent.Add(new SlimFormField("Application:", ddlApplication));

            ddlEnvironment = new SelectList { ID = "ddlEnvironment" };
            ddlEnvironment.Items.AddRange(
                DB.Environments_GetEnvironments().Select(e => new SelectListItem(e.Environment_Name, e.Environment_Id.ToString()))
            );
            this.MainContent.Add(new SlimFormField("Environment:", ddlEnvironment));

            var ctlContainer = new Div { ID = "ctlContainer", Style = "margin-top: 10px;" };

            this.MainContent.Add(
                ctlContainer,
                new ActionButtonContainer(new CloseModalButtonLink
                {
                    InnerText = "Close"
                })
            );

            this.HeadContent.Add(
                new RenderJQueryDocReadyDelegator(w =>
                {
                    // Writes a call of the form EffectivePrivilegesPage.Init({...}); with the
                    // settings object as JSON, run once the document is ready.
                    w.Write("EffectivePrivilegesPage.Init(");
                    PrivobexLib.Util.JavaScript.WriteJson(w, new
                    {
                        loadUrl = Ajax.GetUrl(new Func<int, string, int?, int?, int?, object>(GetPrivileges)),
                        ctlUser = ctlUser.ClientID,
                        ctlApplication = ddlApplication?.ClientID,
                        ctlEnvironment = ddlEnvironment?.ClientID,
                        ctlFeed = ddlFeed?.ClientID,
                        directoryId = this.DirectoryId,
                        ctlContainer = ctlContainer.ClientID
                    });
                    w.Write(");");
                })
            );
        }

        [AjaxMethod]
        private static object GetPrivileges(int directoryId, string userName, int? applicationId, int? environmentId, int? feedId)
        {
            var checker = new TaskChecker();
            // The directory is chosen by ID; a user name it does not know ends the call with a
            // null result rather than an empty list.
            var user = Factory.CreateUserDirectory(directoryId).TryGetUser(userName);
            if (user == null)
                return null;

            // A missing application or environment ID becomes 0 before the lookup; each privilege
            // becomes its ToString text, so the result is a sequence of strings in the default
            // string order.
            return checker.GetEffectivePrivileges(user, applicationId ?? 0, environmentId ?? 0, null)
                .Select(t => new
                {
                    task = t,
                    name = t.ToString()
                })
                .OrderBy(t => t.name)
                .Select(t => t.name);
        }
    }
}
