/*
 * Shows a modal list of recipe extensions whose declared scope overlaps the RecipeScopes bit mask,
 * under a title and description taken from the query string. Choosing an item navigates the parent
 * window to ExecuteRecipePage for that recipe type, passing the RecipePropertyInfo string along
 * unchanged. A close button dismisses the modal.
 */
using System.Linq;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.Recipes;
using Privobex.BuildMaster.Web.Controls;
using Privobex.Extensibility;
using Privobex.Web.Controls;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Recipes
{
    [ModalPage]
    [Tag("recipes")]
    [CanonicalUrl("/recipes/select")]
    internal sealed class SelectRecipePage : BuildMasterPage
    {
        /// <summary>
        /// Bit mask of recipe scopes; a recipe is listed when any of its scope bits is also set
        /// here.
        /// </summary>
        [Privobex.Web.HttpArgs.QueryStringArgument]
        public int RecipeScopes { get; set; }
        [Privobex.Web.HttpArgs.QueryStringArgument(IsOptional = true)]
        public string RecipePropertyInfo { get; set; }
        [Privobex.Web.HttpArgs.QueryStringArgument(IsOptional = true)]
        public string CustomTitle { get; set; }
        [Privobex.Web.HttpArgs.QueryStringArgument(IsOptional = true)]
        public string CustomDescription { get; set; }

        public static string BuildUrl(int recipeScopes, string recipePropertyInfo, string customTitle, string customDescription)
        {
            return Privobex.Web.HttpArgs.HttpArgumentProvider.BuildUrl<SelectRecipePage>(Arg("RecipeScopes", recipeScopes), Arg("RecipePropertyInfo", recipePropertyInfo), Arg("CustomTitle", customTitle), Arg("CustomDescription", customDescription));
        }

        protected override void CreateChildControls()
        {
            this.Title = this.CustomTitle;

            // Tests each component's RecipePropertiesAttribute scope against the mask. With
            // RecipeScopes 3, a scope of 2 gives 2 & 3 = 2 and is kept, while a scope of 4 gives 0
            // and is dropped. The query is deferred, so the filter runs each time the sequence is
            // enumerated.
            var recipes = ExtensionsManager.GetComponentsByBaseClass<RecipeBase>()
                .Where(r => ((int)Privobex.BuildMaster.Util.Reflection.GetCustomAttribute<RecipePropertiesAttribute>(r.ComponentType).RecipeScope & this.RecipeScopes) != 0)
                ;

            this.MainContent.Add(
                new PageHeading
                {
                    Description = this.CustomDescription
                },
                new ItemPickList<ExtensionComponent>
                {
                    ItemCollectionSource = recipes,
                    GetItemDescription = c => c.Description,
                    GetItemTitle = c => c.Name,
                    GetItemNavigateUrl = c => ExecuteRecipePage.BuildUrl(c.ComponentType, this.RecipePropertyInfo),
                    NavigateParent = true
                },
                new ActionButtonContainer(
                    new Privobex.Web.Controls.ButtonLinks.CloseModalButtonLink()
                )
            );
        }
    }
}
