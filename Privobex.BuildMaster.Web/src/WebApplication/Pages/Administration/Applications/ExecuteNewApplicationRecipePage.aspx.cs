/*
 * Runs a recipe that creates a new application, named by the RecipeType query argument. The
 * BuildUrl overloads encode the type as "FullName,AssemblyName" and can add preset property
 * values. CreateChildControls resolves that name, rejects types that are not
 * IApplicationCreatingRecipe, and hands the type and the deserialized properties to a
 * RecipeEditorHost. Once the host saves the recipe, the page redirects to a destination chosen
 * from the saved extension.
 */
using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Extensibility.Recipes;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.Controls.Extensions.Internal;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Web.PageFree;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Applications
{
    [CanonicalUrl("/administration/applications/create/recipe")]
    [SecuredTaskRequired(SecuredTask.ManageApplications)]
    [PageTitle("Create New Application from Recipe")]
    [Privobex.BuildMaster.Tag("configuration"), Privobex.BuildMaster.Tag("applications")]
    internal sealed class ExecuteNewApplicationRecipePage : BuildMasterPage
    {
        public static string BuildUrl(Type RecipeType)
        {
            // For a type Foo.Bar in assembly Foo this yields "Foo.Bar,Foo", a form that
            // Type.GetType accepts.
            return BuildUrl(RecipeType.FullName + "," + RecipeType.Assembly.GetName().Name);
        }
        public static string BuildUrl(string RecipeTypeName)
        {
            return BuildBaseUrl<ExecuteNewApplicationRecipePage>(
                Arg("RecipeType", RecipeTypeName)
            );
        }
        /// <summary>
        /// This overload also sends property values serialized into the query string; the page
        /// deserializes them back when it initializes the host.
        /// </summary>
        public static string BuildUrl(Type RecipeType, RecipePropertyInfo Properties)
        {
            return BuildBaseUrl<ExecuteNewApplicationRecipePage>(
                Arg("RecipeType", RecipeType.FullName + "," + RecipeType.Assembly.GetName().Name),
                Arg("Properties", Properties.SerializeToQueryStringValue())
            );
        }

        [Privobex.Web.HttpArgs.QueryStringArgument]
        public string RecipeType { get; set; }

        [Privobex.Web.HttpArgs.QueryStringArgument(IsOptional = true)]
        public string Properties { get; set; }

        protected override void CreateChildControls()
        {
            // Passing true makes an unknown type name throw instead of returning null.
            var recipeType = Type.GetType(this.RecipeType, true);
            if (!typeof(IApplicationCreatingRecipe).IsAssignableFrom(recipeType))
                throw new ArgumentException(this.RecipeType + " is not an IApplicationCreatingRecipe");

            var recipeHost = new RecipeEditorHost();
            // When no Properties argument is given, an empty string is deserialized instead.
            recipeHost.Initialize(recipeType, RecipePropertyInfo.DeserializeFromQueryStringValue(this.Properties ?? ""));
            // The redirect follows a fixed order: an explicit RedirectUrl wins, then an
            // IApplicationRecipe goes to its application's overview, and anything else goes to the
            // all-applications list.
            recipeHost.ExtensionSaved += (_s, _e) =>
            {
                if (!string.IsNullOrEmpty(_e.Extension.RedirectUrl))
                {
                    this.Response.Redirect(_e.Extension.RedirectUrl);
                }
                else if (_e.Extension is IApplicationRecipe)
                {
                    this.Response.Redirect(ApplicationOverviewPage.BuildUrl((_e.Extension as IApplicationRecipe).ApplicationId));
                }
                else
                {
                    this.Response.Redirect(AllApplicationsPage.BuildUrl(null));
                }
            };

            // The title comes from the host, so it must be set after Initialize.
            this.Title = "Create New " + recipeHost.RecipeName;

            // The last breadcrumb entry has an empty URL because it names the current recipe.
            this.MainContent.Add(
                new Breadcrumb()
                {                    
                    { "Admin", AdministrationOverviewPage.BuildUrl() },
                    { "Create New Application", CreateNewApplicationPage.BuildUrl() },
                    { recipeHost.RecipeName, string.Empty}
                },
                new Div(recipeHost.RecipeDescription) { Class = "subH1"},
                new WhiteBox(recipeHost)
            );
        }
    }
}
