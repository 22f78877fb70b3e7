/*
 * Offers the credential types a user can create, optionally narrowed to those a given secure
 * resource type accepts. Legacy resource credentials are excluded from the list and reached
 * through a separate link. Private key credentials go to their own creation page, and all other
 * types go to the edit page with the application and return URL. When exactly one type qualifies,
 * the page redirects straight to it instead of showing the list.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.Layout;
using Privobex.Extensibility;
using Privobex.Extensibility.Credentials;
using Privobex.Extensibility.SecureResources;
using Privobex.Extensions.Credentials;
using Privobex.Security;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Credentials;

[ModalPage]
[CanonicalUrl("/secure-credentials/select-type")]
[PageTitle("Select Secure Credentials Type")]
[SecuredTaskRequired(BuildMasterSecuredTask.ManageSecureResources)]
internal sealed class SelectSecureCredentialsTypePage : BuildMasterSimplePage
{
    [IdQueryStringArgument(IsOptional = true)]
    public ApplicationId ApplicationId { get; set; }
    [QualifiedTypeQueryStringArgument(IsOptional = true)]
    public Type ResourceType { get; set; }
    [QueryStringArgument(IsOptional = true)]
    public string ReturnUrl { get; set; }

    public static string BuildUrl(ApplicationId applicationId, Type resourceType = null, string returnUrl = null) =>
        HttpArgumentProvider.BuildUrl<SelectSecureCredentialsTypePage>(Arg("ApplicationId", applicationId), Arg("ResourceType", resourceType), Arg("ReturnUrl", returnUrl));

    protected override void CreateChildControls()
    {
        // Each candidate excludes ResourceCredentials subclasses. When ResourceType is given, a
        // fresh resource instance is created per component. The candidate is kept only if one of
        // that instance's CompatibleCredentials types is assignable from it.
        var choices = ExtensionsManager.GetComponentsByBaseClass<SecureCredentials>()
            .Where(component => !typeof(ResourceCredentials).IsAssignableFrom(component.ComponentType))
            .Select(component => new
            {
                component,
                resource = this.ResourceType == null ? null : (SecureResource)Activator.CreateInstance(this.ResourceType)
            })
            .Where(a => a.resource == null || a.resource.CompatibleCredentials.Any(t => t.IsAssignableFrom(a.component.ComponentType)))
            .Select(a => new
            {
                a.component,
                url = a.component.ComponentType == typeof(PrivateKeyCredentials) ? CreatePrivateKeyPage.BuildUrl(this.ApplicationId) : EditSecureCredentialsPage.BuildUrl(a.component.ComponentType, this.ApplicationId, this.ReturnUrl)
            })
            .ToList();

        // A single match skips the picker; with zero matches the pick list is simply empty.
        if (choices.Count == 1)
        {
            this.Context.Response.Redirect(choices[0].url);
            return;
        }

        // Besides the pick list, a link to the legacy resource credential type page is always
        // offered.
        this.MainContent.Add(
            new PickList(choices.Select(c => new PickListItem(c.url, c.component.Name, c.component.Description))),
            new ActionButtonContainer(
                new LeftAlignedButtonContainer(new A(SelectCredentialTypePage.BuildUrl(this.ApplicationId), "Create Legacy Resource Credential...") { Class = "button grey" }),
                new Privobex.Web.Controls.ButtonLinks.CloseModalButtonLink()
            )
        );
    }
}
