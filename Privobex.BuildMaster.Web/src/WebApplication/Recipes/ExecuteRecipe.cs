/*
 * Hosts a recipe editor on a blank master page, with the recipe type and its serialized property
 * info taken from the query string. After the editor reports a saved extension, the page redirects
 * to one of three places. It goes to the extension's own URL, to its application's overview for
 * application recipes, or else to the all-applications page.
 */
using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.Recipes;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.Security;
using Privobex.Documentation;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.WebApplication.Recipes
{
    /// <summary>
    /// The specialized page for editing a recipe.
    /// </summary>
    [Tag("recipes")]
    internal sealed class ExecuteRecipe : LegacyPageBase
    {
        /// <summary>
        /// Gets the recipe property info data from the query string.
        /// </summary>
        public RecipePropertyInfo RecipePropertyInfo
        {
            get
            {
                // A missing value is passed as an empty string instead of null, and the value is
                // deserialized again on every access.
                return RecipePropertyInfo.DeserializeFromQueryStringValue(Request.QueryString["recipePropertyInfo"] ?? "");
            }
        }

        public ExecuteRecipe()
        {
            this.MasterPageFile = "~/Resources/MasterPages/Blank.master";
        }

        /// <summary>
        /// Craetes the controls that appear in the content area.
        /// </summary>
        protected override void CreateChildControls()
        {
            var host = new RecipeEditorHost();

            // Passing true makes a missing or unresolvable recipeType throw here instead of
            // returning null.
            var type = System.Type.GetType(Request.QueryString["recipeType"], true);
            host.Initialize(type, this.RecipePropertyInfo);
            // The branches are checked in order, so a non-empty RedirectUrl wins even for an
            // application recipe.
            host.ExtensionSaved += (s, e) =>
            {
                // if an extension defines a redirect URL, go there first
                if (!string.IsNullOrEmpty(e.Extension.RedirectUrl))
                {
                    this.Response.Redirect(e.Extension.RedirectUrl);
                }
                else if (e.Extension is IApplicationRecipe)
                {
                    // For example, ApplicationId 12 redirects to ~/Applications/12/Overview.aspx.
                    this.Response.Redirect("~/Applications/" + ((IApplicationRecipe)e.Extension).ApplicationId + "/Overview.aspx");
                }
                else
                {
                    this.Response.Redirect(Pages.AllApplicationsPage.BuildUrl());
                }
            };

            Title = host.RecipeName;

            this.MainContent.AddHtml("h1", Title);
            // The description is HTML-encoded before it is placed into the literal markup.
            this.MainContent.AddLiteral("<div class=\"subH1\">{0}</div>", WUtil.HtmlEncode(host.RecipeDescription));

            this.MainContent.Add(host);
        }

        protected override SecuredTask[] TasksPerformed { get { return new[] { SecuredTask.AdminRecipes_Execute }; } }

        protected override Privobex.Web.ClientResources.ResourceVersion TargetClientScriptVersion => Privobex.Web.ClientResources.PrivobexLibCR.Versions.jq161;
    }
}
