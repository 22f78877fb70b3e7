/*
 * Hosts a recipe editor for the recipe type named in the query string and redirects once the
 * recipe is saved. The editor is initialized with the type and with properties deserialized from
 * the optional RecipeProperties argument. The saved handler is attached before the host is added
 * to the page. The page title and description are read from the editor. The breadcrumb depends
 * only on the recipe type's simple name.
 */
using System;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.Recipes;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.Controls.Extensions.Internal;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Applications;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Recipes
{
    [Tag("recipes")]
    [SecuredTaskRequired(SecuredTask.RecipeExecute)]
    [PageTitle("Execute Recipe")]
    [CanonicalUrl("/recipes/execute")]
    internal sealed class ExecuteRecipePage : BuildMasterPage
    {
        [QualifiedTypeQueryStringArgument]
        public Type RecipeType { get; set; }
        /// <summary>
        /// Serialized recipe properties, such as the unchanged string SelectRecipePage passes
        /// through, decoded by RecipePropertyInfo.DeserializeFromQueryStringValue.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public string RecipeProperties { get; set; }

        public static string BuildUrl(Type recipeType, string recipeProperties)
        {
            return BuildBaseUrl<ExecuteRecipePage>(Arg("RecipeType", recipeType), Arg("RecipeProperties", recipeProperties));
        }

        protected override void CreateChildControls()
        {
            var editor = new RecipeEditorHost();
            editor.Initialize(this.RecipeType, RecipePropertyInfo.DeserializeFromQueryStringValue(this.RecipeProperties));
            // Chooses the redirect in this order: a non-empty RedirectUrl set by the saved recipe,
            // then the overview of the application named by a recipe that implements
            // IApplicationRecipe, then the system overview.
            editor.ExtensionSaved += delegate(object s, ExtensionSavedEventArgs<RecipeBase> e)
            {
                var appRecipe = e.Extension as IApplicationRecipe;
                string url;
                if (!string.IsNullOrEmpty(e.Extension.RedirectUrl))
                    url = e.Extension.RedirectUrl;
                else if (appRecipe != null)
                    url = ApplicationOverviewPage.BuildUrl(appRecipe.ApplicationId);
                else
                    url = BuildMasterOverviewPage.BuildUrl();

                this.Context.Response.Redirect(url);
            };

            this.Title = editor.RecipeName;
            this.MainContent.Add(
                this.CreateBreadcrumb(editor.RecipeName),
                new Div(editor.RecipeDescription) { Class = "subH1" },
                new WhiteBox(editor)
            );
        }

        private Breadcrumb CreateBreadcrumb(string recipeName)
        {
            // Compares only the type's Name, ignoring namespace and case, so any type named
            // ExtensionApplicationRecipe gets the Admin / Create New Application trail; every
            // other recipe gets Admin followed by an "Execute Recipe:" entry.
            return string.Equals(this.RecipeType.Name, "ExtensionApplicationRecipe", StringComparison.OrdinalIgnoreCase) ?
                new Breadcrumb
                {
                    { "Admin", AdministrationOverviewPage.BuildUrl() },
                    { "Create New Application", CreateNewApplicationPage.BuildUrl() },
                    { recipeName, "" }
                }
                :
                new Breadcrumb
                {
                    { "Admin", AdministrationOverviewPage.BuildUrl() },
                    { "Execute Recipe: " + recipeName, "" }
                };
        }
    }
}
