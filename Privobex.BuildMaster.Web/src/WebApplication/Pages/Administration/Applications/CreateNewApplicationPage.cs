/*
 * Builds the administration page for starting a new application. It shows fixed boxes for the
 * standard, tutorial, empty and duplicate paths, then one box for each wizard recipe found among
 * extension components. Each box is a CreateApplicationLinkBox that either navigates to its link
 * or, when flagged as modal, opens that link in a framed dialog. Wizard components pass through
 * FilterNewApplicationComponents and get their picture from GetImageUrl. GetImageUrl's choice of a
 * remote logo depends on the gallery probe run at the start of CreateChildControls.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Privobex.BuildMaster.Configuration;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.Recipes;
using Privobex.Extensibility;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Extensions;
using Privobex.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Applications
{
    [PageTitle("Create New Application")]
    [CanonicalUrl("/administration/applications/create")]
    [SecuredTaskRequired(SecuredTask.ManageServerConfiguration)]
    [Tag("configuration")]
    internal sealed class CreateNewApplicationPage : BuildMasterPage
    {
        /// <summary>
        /// Returns this page's address as built by PageBase from the page type, with no arguments
        /// added.
        /// </summary>
        public static string BuildUrl() { return PageBase.BuildBaseUrl<CreateNewApplicationPage>(); }

        /// <summary>
        /// Builds a clickable box from the image URL, title and description handed to the base
        /// constructor. The title is reused as the image's alt text.
        /// </summary>
        private class CreateApplicationLinkBox : A
        {
            public CreateApplicationLinkBox(string imageUrl, string title, string description, string navigateUrl, bool displayAsModal = false)
                : base(new Img { Src = imageUrl, Alt = title }, new H2(title), new Div(description))
            {
                this.Class = "create-app-link-box white-box padded-box";

                this.Href = navigateUrl;

                // Modal boxes keep their plain Href as well, so the target address stays in the
                // markup and is what the click handler passes to the dialog.
                if (displayAsModal)
                {
                    // The dialog script and the onclick are attached at PreRender, after
                    // construction, so the client resource is requested only for boxes that
                    // actually reach rendering.
                    this.PreRender += (s, e) =>
                        {
                            this.IncludeClientResourceInPage(PrivobexLibCR.inedojq.inedojq_frameddialog);
                            // The handler opens this.href in a resizable 600 by 400 dialog and
                            // returns false, which cancels the browser's default navigation for
                            // that click.
                            this.Attributes["onclick"] = "$.inedojq_frameddialog(this.href,{ resizable: true, height:400, width:600 });return false;";
                        };
                }
            }
        }

        protected override void CreateChildControls()
        {
            // Probes the extension gallery once. Any failure, whatever its cause, or a gallery
            // offering no extensions (one not asked), leaves this false, and wizard icons then
            // fall back to local images.
            bool internetAccessible = false;

            try
            {
                // The asynchronous gallery call is waited on synchronously here, so page
                // construction pauses until the gallery answers or fails.
                var availableExtensions = ExtensionDownloader.Gallery.GetAvailableUpdatesAsync(true, false, null).GetAwaiter().GetResult();
                internetAccessible = availableExtensions.Extensions.Count > 0;
            }
            catch
            { 
            }

            WebUserContext.InvalidateCache();

            // Controls are added in display order: the breadcrumb, the standard box, the More
            // Options row, a clearing div, then the wizard row and a final clearing div.
            this.MainContent.Add(
                new Breadcrumb
                {
                    { "Admin", AdministrationOverviewPage.BuildUrl() },
                    { "Create New Application", String.Empty }
                },
                new Div(
                    new CreateApplicationLinkBox(
                        "/Resources/Images/Layout/CreateNewApplication/standard.png",
                        "Standard Application",
                        "Create a standard application within BuildMaster. This option will automatically create a setup release, a workflow based on the system's environment ordering, and a generic deployment plan based on the application's deployables.",
                        ExecuteNewApplicationRecipePage.BuildUrl(typeof(StandardApplicationRecipe))
                    )
                ),
                new H1("More Options"),
                new Div(
                    new CreateApplicationLinkBox(
                        "/Resources/Images/Layout/CreateNewApplication/tutorial.png",
                        "Tutorial Application",
                        "New to BuildMaster? Looking for ways to implement certain deployment processes?",
                        Pages.Recipes.SelectRecipePage.BuildUrl(4096, null, "Create Tutorial Application", "Select an example application to create. You can always delete it later."),
                        true
                    ),
                    new CreateApplicationLinkBox(
                        "/Resources/Images/Layout/CreateNewApplication/blank.png",
                        "Empty Application",
                        "Create an application with no deployables, no default workflows, no deployment plans, and no setup release.",
                        ExecuteNewApplicationRecipePage.BuildUrl(typeof(EmptyApplicationRecipe))
                    ),
                    new CreateApplicationLinkBox(
                        "/Resources/Images/Layout/CreateNewApplication/clone.png",
                        "Duplicate Existing",
                        "Use an existing application as a template for a new one.",
                        Pages.Applications.CloneApplicationPage.BuildUrl(),
                        true
                    )
                )
                {
                    // The div after each three-links container uses clear:both, so content that
                    // follows starts below any floated boxes in it.
                    Class = "three-links"
                },
                new Div
                {
                    Style = "clear:both;"
                },
                new H1("Wizard Applications"),
                new Div(
                    from c in ExtensionsManager.GetComponentsByBaseClass<RecipeBase>()
                    where FilterNewApplicationComponents(c)
                    where c.ImplementedInterfaces.Contains(typeof(IApplicationCreatingRecipe)) || c.ComponentTypeName == "Privobex.BuildMasterExtensions.WindowsSdk.Recipes.ExtensionApplicationRecipe"
                    select new CreateApplicationLinkBox(
                        GetImageUrl(c, internetAccessible),
                        c.Name,
                        c.Description,
                        c.IsInstalled
                            ? (c.ComponentTypeName == "Privobex.BuildMasterExtensions.WindowsSdk.Recipes.ExtensionApplicationRecipe")
                                ? Pages.Recipes.ExecuteRecipePage.BuildUrl(c.ComponentType, null)
                                : ExecuteNewApplicationRecipePage.BuildUrl(c.ComponentType)
                            : Privobex.Common.WebApplication.Pages.Administration.Extensions.InstallExtensionsPage.BuildUrl(c.ExtensionName),
                        !c.IsInstalled
                    )
                )
                {
                    // Each wizard component gets a link chosen as follows. An installed
                    // ExtensionApplicationRecipe goes to ExecuteRecipePage, and any other
                    // installed recipe goes to ExecuteNewApplicationRecipePage. An uninstalled one
                    // goes to InstallExtensionsPage for its extension and opens as a modal,
                    // because displayAsModal is !IsInstalled. Matching that type name also admits
                    // a component that does not implement IApplicationCreatingRecipe.
                    Class = "three-links"
                },
                new Div
                {
                    Style = "clear:both;"
                }
            );
        }

        /// <summary>
        /// Returns false for components from the three listed extension assemblies and for the two
        /// recipe types that already have fixed boxes above. Example: a component whose
        /// ExtensionAssemblyName is "Tutorials" is dropped, while one from any other assembly
        /// passes unless its type is EmptyApplicationRecipe or StandardApplicationRecipe. Name
        /// matching uses default string equality, so it is exact and case-sensitive.
        /// </summary>
        private static bool FilterNewApplicationComponents(ExtensionComponent c)
        {
            string[] omittedExtensions = 
			{
				"DotNetRecipes",
				"Tutorials",
				"TFS2012"
			};
            var standardRecipeTypes = new[]
            { 
                typeof(EmptyApplicationRecipe),
                typeof(StandardApplicationRecipe),
            };

            return (!omittedExtensions.Contains(c.ExtensionAssemblyName) && !standardRecipeTypes.Contains(c.ComponentType));
        }

        /// <summary>
        /// Picks a picture URL in order of precedence: fixed local images for the two named type
        /// names, then a non-empty IconUrl on the component's extension, then the gallery logo when
        /// the probe succeeded, and otherwise blank.png. Example: a component with no Extension and
        /// internetAccessible true yields CoreExConfig.IntegrationUrl followed directly by its
        /// ExtensionLogoRelativeUrl, with no separator added.
        /// </summary>
        private static string GetImageUrl(ExtensionComponent c, bool internetAccessible)
        {
            if (c.ComponentTypeName == "Privobex.BuildMasterExtensions.WindowsSdk.Recipes.ExtensionApplicationRecipe")
            {
                return "/resources/images/layout/createnewapplication/buildmaster.png";
            }
            // The bare ComponentTypeName is compared, so only a type name exactly equal to this
            // string matches.
            if (c.ComponentTypeName == "SimpleWebsiteRecipe")
            {
                return "/resources/images/layout/createnewapplication/blank.png";
            }
            
            if (c.Extension != null && !string.IsNullOrEmpty(c.Extension.IconUrl))
            {
                return c.Extension.IconUrl;
            }
            else if (internetAccessible)
            {
                return CoreExConfig.IntegrationUrl + c.ExtensionLogoRelativeUrl;
            }
            else
            {
                return "/resources/images/layout/createnewapplication/blank.png";
            }
        }
    }
}
