/*
 * A modal page where the user picks an application and environment as the scope for a credential,
 * then moves on to choosing its type. A permissions map keyed by application id fills both lists:
 * only applications with an entry appear, and only that application's permitted environments are
 * offered. Changing the application redirects back to this page with the new ApplicationId, which
 * is how the environment list gets rebuilt. ReturnUrl and CredentialAliasFilter are carried
 * unchanged through every redirect, including the final one to the credential type page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Data;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using Privobex.BuildMaster.Web.WebApplication.Pages.Credentials;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Credentials
{
    [ModalPage]
    [CanonicalUrl("/administration/credentials/select-scope")]
    [PageTitle("Select Resource Credential Scope")]
    internal sealed partial class SelectCredentialScopePage : BuildMasterSimplePage, IPrivilegesValidator
    {
        [QueryStringArgument(IsOptional = true)]
        public int? ApplicationId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string ReturnUrl { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string[] CredentialAliasFilter { get; set; }

        /// <summary>
        /// Each argument is keyed by the name of the matching query-string property, so the page
        /// can read it back on load.
        /// </summary>
        public static string BuildUrl(int? applicationId = null, string returnUrl = null, string[] credentialAliasFilter = null)
        {
            return HttpArgumentProvider.BuildUrl<SelectCredentialScopePage>(
                Arg("ApplicationId", applicationId),
                Arg("ReturnUrl", returnUrl),
                Arg("CredentialAliasFilter", credentialAliasFilter)
            );
        }

        protected override void CreateChildControls()
        {
            // The result is used as a map from application id to the collection of environment ids
            // the user may use for that application.
            var permissions = EditCredentialPage.GetApplicationEnvironmentPermissions();

            var apps = new DB.Context(false);

            // Each item shows the application name, uses its id as the value, and passes the
            // application group name as the fourth argument.
            var ddlApplications = new QueryStringArgumentSelectList(
                apps.Applications_GetApplications(null, YNIndicator.No)
                    .Where(a => permissions.ContainsKey(a.Application_Id))
                    .Select(a => new SelectListItem(a.Application_Name, a.Application_Id.ToString(), false, a.ApplicationGroup_Name)),
                this.ApplicationId.ToString()
            );
            // Changing the application reloads the page so the environment list is rebuilt.
            // int.Parse needs a numeric selected value here.
            ddlApplications.QueryStringArgumentChanged += (s, v) => this.RedirectAndCompleteRequest(BuildUrl(int.Parse(v.SelectedValue), this.ReturnUrl, CredentialAliasFilter));
            // With no ApplicationId, a null int? gives an empty string, so no application id is
            // selected.
            ddlApplications.SelectedValue = this.ApplicationId.ToString();

            // The "(any)" entry has an empty value and stays first. Permitted environments are
            // appended after it.
            var ddlEnvironments = new SelectList(new SelectListItem("(any)", string.Empty));
            // An id with no entry in permissions (e.g. a deactivated application) lists no
            // environments.
            permissions.TryGetValue(this.ApplicationId ?? 0, out var permittedEnvironmentIds);
            // The null check covers a failed TryGetValue, which leaves permittedEnvironmentIds
            // null. In that case only "(any)" remains.
            ddlEnvironments.Items.AddRange(new DB.Context(false).Environments_GetEnvironments().Where(e => permittedEnvironmentIds != null && permittedEnvironmentIds.Contains(e.Environment_Id)).Select(e => new SelectListItem(e.Environment_Name, e.Environment_Id.ToString(), false)));

            // Both selections are read when Continue is posted back, so the chosen environment is
            // kept even though it is not in the query string.
            var btnContinue = new PostBackButtonLink(
                "Continue",
                () => this.RedirectAndCompleteRequest(
                    SelectCredentialTypePage.BuildUrl(AH.ParseInt(ddlApplications.SelectedValue), AH.ParseInt(ddlEnvironments.SelectedValue), this.ReturnUrl, CredentialAliasFilter)
                )
            );

            this.MainContent.Add(
                new SlimFormField("Application:", ddlApplications),
                new SlimFormField("Environment:", ddlEnvironments),
                new ActionButtonContainer(
                    btnContinue,
                    new CloseModalButtonLink()
                )
            );
        }
        /// <summary>
        /// The interface is satisfied with no check. What the user can pick is limited by the
        /// permissions map used for both lists.
        /// </summary>
        public void ValidatePrivileges() { }
    }
}
