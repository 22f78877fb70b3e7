/*
 * Lists the credential types a user can create as a pick list, where each entry links to the page
 * that creates that type. Ordinary types link to EditCredentialPage and carry the application,
 * environment and return URL along. PrivateKeyCredentials is left out of that set and added as its
 * own entry that links to CreatePrivateKeyPage. The optional alias filter then narrows the list,
 * and entries are sorted by title.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Web.UI;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Web.Security;
using Privobex.ExecutionEngine;
using Privobex.Extensibility;
using Privobex.Extensibility.Credentials;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Credentials
{
    [CanonicalUrl("/administration/credentials/select-type")]
    [ModalPage]
    [PageTitle("Select Credential Type")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ConfigureCredentials)]
    internal sealed class SelectCredentialTypePage : BuildMasterSimplePage, IScopedByApplication, IScopedByEnvironment
    {
        [QueryStringArgument(IsOptional = true)]
        public int? ApplicationId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? EnvironmentId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string ReturnUrl { get; set; }
        /// <summary>
        /// When null every type is listed; otherwise only types whose script alias is in the array,
        /// such as the username/password alias passed by EditContainerSourcePage.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public string[] CredentialAliasFilter { get; set; }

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
            // Reads each type's ScriptAliasAttribute alias so the alias filter below can match it.
            var i = ExtensionsManager.GetComponentsByBaseClass<ResourceCredentials>()
                .Where(c => c.ComponentType != typeof(PrivateKeyCredentials))
                .Select(c => new
                {
                    Url = EditCredentialPage.BuildUrl(null, c.ComponentType, this.ApplicationId, this.EnvironmentId, this.ReturnUrl),
                    Title = c.Name,
                    Description = c.Description,
                    Alias = c.ComponentType.GetCustomAttribute<ScriptAliasAttribute>().Alias
                });
            // Concat compiles because the private key object has the same property names, types
            // and order, so both share one anonymous type. Its URL is built from null only, so
            // application, environment and return URL are not passed to it. The filter and sort
            // run after the concat, so they apply to this entry too.
            i = i.Concat(new[]
            {
                new
                {
                    Url = CreatePrivateKeyPage.BuildUrl(null),
                    Title = typeof(PrivateKeyCredentials).GetCustomAttribute<DisplayNameAttribute>().DisplayName,
                    Description = typeof(PrivateKeyCredentials).GetCustomAttribute<DescriptionAttribute>().Description,
                    Alias = typeof(PrivateKeyCredentials).GetCustomAttribute<ScriptAliasAttribute>().Alias
                }
            }).Where(i2 => this.CredentialAliasFilter == null || this.CredentialAliasFilter.Contains(i2.Alias)).OrderBy(i2 => i2.Title);

            // Each remaining item becomes a pick-list entry that navigates to its URL, shown with
            // its title and description.
            this.MainContent.Add(
                new PickList(
                    from item in i
                    select new PickListItem(item.Url, item.Title, item.Description)
                ),
                new ActionButtonContainer(new CloseModalButtonLink())
            );
        }
    }
}
