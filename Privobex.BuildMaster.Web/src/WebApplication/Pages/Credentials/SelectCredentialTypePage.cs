/*
 * Shows a modal pick list of the resource credential types found among the registered credential
 * components, each entry linking to the credential editor for that type. The optional
 * ApplicationId, EnvironmentId and ReturnUrl query arguments are copied into every link. When
 * CredentialAliasFilter is given, it narrows the list to those script aliases, and the remaining
 * entries are sorted by title.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.Security;
using Privobex.Extensibility;
using Privobex.Extensibility.Credentials;
using Privobex.ExecutionEngine.Executer;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.Web.Render;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Credentials
{
    [ModalPage]
    [CanonicalUrl("/administration/credentials/select-type")]
    [PageTitle("Create Legacy Resource Credential Type")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ResourceCredentialsManage)]
    internal sealed class SelectCredentialTypePage : BuildMasterSimplePage, ISecuredByEnvironment, ISecuredByApplication
    {
        [QueryStringArgument(IsOptional = true)]
        public int? ApplicationId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? EnvironmentId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string ReturnUrl { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string[] CredentialAliasFilter { get; set; }

        /// <summary>
        /// Builds this page's URL by pairing each argument with the query property of the same
        /// name, so these strings must match the property names above.
        /// </summary>
        public static string BuildUrl(int? applicationId = null, int? environmentId = null, string returnUrl = null, string[] credentialAliasFilter = null)
        {
            return HttpArgumentProvider.BuildUrl<SelectCredentialTypePage>(
                Arg("ApplicationId", applicationId),
                Arg("EnvironmentId", environmentId),
                Arg("ReturnUrl", returnUrl),
                Arg("CredentialAliasFilter", credentialAliasFilter)
            );
        }

        protected override void CreateChildControls()
        {
            // Keeps only components whose type can be assigned to ResourceCredentials, so other
            // SecureCredentials subtypes never appear; each item also carries the type's script
            // alias for the filter below.
            var descriptors = from c in ExtensionsManager.GetComponentsByBaseClass<SecureCredentials>()
                              where typeof(ResourceCredentials).IsAssignableFrom(c.ComponentType)
                              select new
                              {
                                  // The application, environment and return URL travel with
                                  // the link.
                                  Url = EditCredentialPage.BuildUrl(type: c.ComponentType, applicationId: this.ApplicationId, environmentId: this.EnvironmentId, returnUrl: this.ReturnUrl),
                                  Title = c.Name,
                                  c.Description,
                                  Alias = c.ComponentType.GetCustomAttribute<ScriptAliasAttribute>().Alias
                              };
            // With no filter, every type is listed. Otherwise an alias must equal a filter entry
            // exactly, because Contains compares strings case-sensitively, so an empty filter
            // array shows nothing. Both queries are lazy and only run when the pick list
            // enumerates them.
            descriptors = from i in descriptors
                          where CredentialAliasFilter == null || CredentialAliasFilter.Contains(i.Alias)
                          orderby i.Title
                          select i;

            base.MainContent.Add(
                new PickList(descriptors.Select(i => new PickListItem(i.Url, i.Title, i.Description))),
                new ActionButtonContainer(new CloseModalButtonLink())
            );
        }
    }
}
