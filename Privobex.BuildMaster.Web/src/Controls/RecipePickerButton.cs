using System.Linq;
using System.Web;
using System.Web.UI;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.Recipes;
using Privobex.BuildMaster.Web.WebApplication.Recipes;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.Controls
{
    /// <summary>
    /// Renders a hyperlink that loads the <see cref="SelectRecipe"/> page in a popup using
    /// the specified search parameters.
    /// </summary>
    internal sealed class RecipePickerButton : ModalHyperLink
    {
        /// <summary>
        /// Flag set: a recipe is offered when any of its scopes overlaps these.
        /// </summary>
        private readonly RecipeScopes scopes;
        /// <summary>
        /// Gets or sets the recipe property information.
        /// </summary>
        public RecipePropertyInfo RecipePropertyInfo { get; set; }
        /// <summary>
        /// Gets or sets the button display type.
        /// </summary>
        public DisplayTypes DisplayType { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RecipePickerButton"/> class.
        /// </summary>
        public RecipePickerButton(RecipeScopes scopes)
        {
            this.scopes = scopes;

            this.DisplayType = DisplayTypes.Button;

            this.ModalHeight = 600;
            this.ModalWidth = 750;
            // On close the modal asks for a partial render of "render-nothing" with no target.
            this.UpdateOnClose = new PartialRenderDirective
            {
                Data = "render-nothing",
                Target = null
            };

            this.ToolTip = "Click here to execute a recipe in this context...";
        }

        /// <summary>
        /// Creates the child controls.
        /// </summary>
        protected override void CreateChildControls()
        {
            // With no matching recipes installed, the control hides itself and builds no URL.
            if (!ExtensionsManager.GetComponentsByBaseClass<RecipeBase>().Where(r => (Privobex.BuildMaster.Util.Reflection.GetCustomAttribute<RecipePropertiesAttribute>(r.ComponentType).RecipeScope & this.scopes) != 0).Any())
            {
                this.Visible = false;
                return;
            }

            switch (this.DisplayType)
            {
                case DisplayTypes.Image:
                    // Defaults apply only when the image or text is unset, so values set in markup
                    // are kept.
                    if (string.IsNullOrEmpty(this.ImageUrl))
                        this.ImageUrl = "/resources/images/icons/wand.png";
                    break;
                case DisplayTypes.Button:
                    this.CssClass = "button";
                    if (string.IsNullOrEmpty(this.Text))
                        this.Text = "Execute Recipe";
                    break;
            }

            var title = this.GetTitle();
            var description = this.GetDescription();

            // Scopes are sent as their integer value; title and description are URL-encoded here.
            this.NavigateUrl = BuildMaster.Web.WUtil.RoutedUrl<SelectRecipe>(
                "recipeScopes=" + ((int)this.scopes),
                "recipePropertyInfo=" + this.RecipePropertyInfo,
                "title=" + HttpUtility.UrlEncode(title),
                "description=" + HttpUtility.UrlEncode(description)
            );
        }

        private string GetTitle()
        {
            // Examples takes precedence over Wizards when both flags are set; GetDescription
            // follows the same order.
            if ((this.scopes & RecipeScopes.Examples) != 0)
                return "Example Applications";
            else if ((this.scopes & RecipeScopes.Wizards) != 0)
                return "New Wizard Application";
            else
                return "Select a Recipe";
        }
        private string GetDescription()
        {
            if ((this.scopes & RecipeScopes.Examples) != 0)
                return "Select an example application to create.";
            else if ((this.scopes & RecipeScopes.Wizards) != 0)
                return "Select a wizard application you would like to create.";
            else
                return "Choose the recipe you wish to execute.";
        }

        /// <summary>
        /// Display types for the hyperlink.
        /// </summary>
        public enum DisplayTypes
        {
            /// <summary>
            /// Display as a button.
            /// </summary>
            Button,
            /// <summary>
            /// Display as an image.
            /// </summary>
            Image,
            /// <summary>
            /// Display as text only.
            /// </summary>
            TextOnly
        }
    }
}
