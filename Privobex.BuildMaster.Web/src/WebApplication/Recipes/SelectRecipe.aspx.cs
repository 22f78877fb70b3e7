/*
 * Lists the recipe extensions whose declared scope overlaps the scopes requested in the query
 * string, in a pop-up page. Each entry links to the recipe execution page for that component type.
 * The page passes along the recipePropertyInfo value from its own query string. The title and
 * description come from the query string when they are present and fall back to fixed defaults.
 */
using System.Linq;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.Recipes;
using Privobex.BuildMaster.Web.Controls;
using Privobex.Extensibility;
using Privobex.BuildMaster.Web.Security;
using Privobex.Data;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Privobex.Web.Controls.ButtonLinks;

namespace Privobex.BuildMaster.Web.WebApplication.Recipes
{
    [Tag("recipes")]
    internal sealed class SelectRecipe : LegacyPopUpPageBase
    {
        public RecipeScopes RecipeScopes
        {
            // int.Parse throws when recipeScopes is missing or not numeric. The number is cast to
            // RecipeScopes and tested as bit flags.
            get { return (RecipeScopes)int.Parse(this.Request.QueryString["recipeScopes"]); }
        }
        public string RecipePropertyInfo
        {
            get { return this.Request.QueryString["recipePropertyInfo"]; }
        }
        public string CustomTitle
        {
            // A missing or empty title falls back to "Select a Recipe". The description below
            // follows the same rule.
            get { return string.IsNullOrEmpty(this.Request.QueryString["title"]) ? "Select a Recipe" : this.Request.QueryString["title"]; }
        }
        public string CustomDescription
        {
            get { return string.IsNullOrEmpty(this.Request.QueryString["description"]) ? "Choose the recipe you wish to execute." : this.Request.QueryString["description"]; }
        }

        protected override SecuredTask[] TasksPerformed
        {
            // Returns an empty array, so the page names no secured task.
            get { return new SecuredTask[0]; }
        }

        protected override void CreateChildControls()
        {
            this.Title = this.CustomTitle;

            // A recipe is kept when its attribute's scope shares at least one bit with the
            // requested scopes. For example, requested flags 3 with a recipe scope of 2 give 2, so
            // the recipe is listed, while a recipe scope of 4 gives 0, so it is left out.
            var recipes = ExtensionsManager.GetComponentsByBaseClass<RecipeBase>().Where(r => (Privobex.BuildMaster.Util.Reflection.GetCustomAttribute<RecipePropertiesAttribute>(r.ComponentType).RecipeScope & this.RecipeScopes) != 0);

            this.MainContent.Add(
                new PageHeading { Description = this.CustomDescription },
                new ItemPickList<ExtensionComponent>
                {
                    ItemCollectionSource = recipes,
                    GetItemDescription = c => c.Description,
                    GetItemTitle = c => c.Name,
                    GetItemNavigateUrl = c => Privobex.BuildMaster.Web.WebApplication.Pages.Recipes.ExecuteRecipePage.BuildUrl(c.ComponentType, this.RecipePropertyInfo),
                    NavigateParent = true
                },
                new ActionButtonContainer(new CloseModalButtonLink())
            );
        }
    }
}
