/*
 * Renders one environment's tab panel: a list of its action groups followed by a row of buttons
 * for import/export, creating an action group and picking an environment-scoped recipe.
 * ActionGroups is filled by the builder before CreateChildControls runs. CreateChildControls both
 * adds the groups and builds the buttons, and Render writes everything in its own order. The
 * panel's div id comes from FormatId(EnvironmentName), and EnvironmentTabContainer uses the same
 * value as each tab link's anchor, so the two must stay in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility.Recipes;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Applications;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Plans;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;

namespace Privobex.BuildMaster.Web.Controls.DeploymentPlans
{
    public sealed class EnvironmentTab : Control
    {
        /// <summary>
        /// Filled only by CreateChildControls and read by Render, so child creation must run before
        /// rendering or the button row comes out empty.
        /// </summary>
        private List<Control> buttons = new List<Control>();

        public int ApplicationId { get; set; }
        public int EnvironmentId { get; set; }
        public string EnvironmentName { get; set; }
        public List<ActionGroup> ActionGroups { get; private set; }

        public EnvironmentTab()
        {
            this.ActionGroups = new List<ActionGroup>();
        }
        public EnvironmentTab(Data.Tables.Environments environment)
            : this()
        {
            this.EnvironmentId = environment.Environment_Id;
            this.EnvironmentName = environment.Environment_Name;
        }

        protected override void CreateChildControls()
        {
            foreach (var ag in this.ActionGroups)
                this.Controls.Add(ag);

            // Both modal buttons are hidden unless the current user may administer deployment
            // plans for this application and environment; the recipe picker is given no such
            // check.
            this.buttons.Add(new OpenModalButtonLink()
            {
                Visible = WebUserContext.Current.IsAuthorizedForTask(Privobex.BuildMaster.Web.Security.SecuredTask.AdminDeploymentPlans, this.ApplicationId, this.EnvironmentId),
                InnerText = "Import/Export",
                Href = SelectImportExportPage.BuildUrl(this.ApplicationId, this.EnvironmentId),
                ModalHeight = 350,
                Class = "buttonMinor",
            });
            this.buttons.Add(new OpenModalButtonLink()
            {
                Visible = WebUserContext.Current.IsAuthorizedForTask(Privobex.BuildMaster.Web.Security.SecuredTask.AdminDeploymentPlans, this.ApplicationId, this.EnvironmentId),
                InnerText = "Create Action Group",
                Href = SelectNewActionGroupTypePage.BuildUrl(this.ApplicationId, this.EnvironmentId),
                UpdateOnClose = (PartialRenderDirective)this.Parent,
                ModalWidth = 750,
                ModalHeight = 500
            });
            this.buttons.Add(
                new RecipePickerButton(RecipeScopes.Environment)
                {
                    RecipePropertyInfo = new RecipePropertyInfo()
                    {
                        ApplicationId = this.ApplicationId,
                        EnvironmentId = this.EnvironmentId
                    }
                }
            );

            // The buttons are also added to Controls so they take part in the page lifecycle;
            // Render outputs them from the list.
            this.Controls.Add(this.buttons.ToArray());
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write(
@"
<!-- BEGIN ENVIRONMENT TAB --> 
<div id=""{0}"">
    <ul class=""action-groups ui-helper-reset"">",
FormatId(this.EnvironmentName)
            );

            foreach (var ag in this.ActionGroups)
                ag.RenderControl(writer);

            // When there are no action groups, a placeholder item is written so the list still
            // shows a message.
            if (!this.ActionGroups.Any())
                writer.Write(@"<li class=""no-action-groups"">There are no action groups for this environment.</li>");

            writer.Write(
@"
    </ul>");
            writer.Write(@"<div class=""action-button-container"">");
            foreach (var b in this.buttons)
                b.RenderControl(writer);
            writer.Write("</div>");

            writer.Write(
@"
</div>
<!-- END ENVIRONMENT TAB -->");
        }

        /// <summary>
        /// Runs of characters outside a–z, 0–9 and underscore become a single "-", then any leading
        /// non-letters are removed. For example, "Build / Prod" becomes "Build-Prod", "2012
        /// Staging" becomes "Staging", and "123" becomes an empty string.
        /// </summary>
        internal static string FormatId(string id)
        {
            // IDs cannot start with an Integer
            string idFormatted = Regex.Replace(id, @"([^a-z0-9_])+", "-", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            return Regex.Replace(idFormatted, "^([^a-z])+", "", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }
    }
}
