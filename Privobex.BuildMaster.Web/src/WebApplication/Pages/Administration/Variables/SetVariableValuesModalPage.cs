/*
 * Shows a modal form for setting variable values in a context given by optional query string
 * arguments: application, environment, server, application group, deployable, release and build.
 * BuildUrl writes those arguments, the page reads them back into its properties, and
 * CreateChildControls passes each one unchanged to a VariableOverview control. A Save button tells
 * that control to write its values and then closes the modal window. Cancel closes the window
 * without saving.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Data;
using Privobex.Documentation;
using Privobex.Serialization;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.Web.Support;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Variables
{
    /// <summary>
    /// Provides a modal pop-up window to set variable values.
    /// </summary>
    [CanonicalUrl("/administration/variables/set-values")]
    [ModalPage]
    [SecuredTaskRequired(Web.Security.SecuredTask.VariableDefinitions_Configure)]
    [Tag("variables")]
    internal sealed class SetVariableValuesModalPage : CanonicalPageBase, IScopedByApplication, IScopedByEnvironment
    {
        /// <summary>
        /// Creates a new instance of SetVariableValuesModalPage.
        /// </summary>
        public SetVariableValuesModalPage()
        {
            // Set here so that CreateChildControls can show it in the page heading.
            this.Title = "Set Variable Values";
        }

        public override ResourceVersion TargetClientResourceVersion => PrivobexLibCR.Versions.jq161;

        [QueryStringArgument(IsOptional = true)]
        public int? ApplicationId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? EnvironmentId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? ServerId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? ApplicationGroupId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? DeployableId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string ReleaseNumber { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string BuildNumber { get; set; }

        /// <summary>
        /// Every argument defaults to null, so callers name just the scopes they need, for example
        /// BuildUrl(applicationId: 3, environmentId: 7). The names passed to Arg match the property
        /// names the page reads back.
        /// </summary>
        public static string BuildUrl(int? applicationId = null, int? environmentId = null, int? serverId = null, int? applicationGroupId = null, int? deployableId = null, string releaseNumber = null, string buildNumber = null)
        {
            return BuildBaseUrl<SetVariableValuesModalPage>(
                Arg("ApplicationId", applicationId),
                Arg("EnvironmentId", environmentId),
                Arg("ServerId", serverId),
                Arg("ApplicationGroupId", applicationGroupId),
                Arg("DeployableId", deployableId),
                Arg("ReleaseNumber", releaseNumber),
                Arg("BuildNumber", buildNumber)
            );
        }

        protected override void CreateChildControls()
        {
            var ctlVariables = new VariableOverview
            {
                ApplicationId = this.ApplicationId,
                EnvironmentId = this.EnvironmentId,
                ServerId = this.ServerId,
                ApplicationGroupId = this.ApplicationGroupId,
                DeployableId = this.DeployableId,
                ReleaseNumber = this.ReleaseNumber,
                BuildNumber = this.BuildNumber
            };
            var btnSave = new PostBackButtonLink
            {
                InnerText = "Save"
            };
            // Visibility is checked at PreRender, late in the page cycle, rather than when the
            // button is built; when the overview reports no variables, only Cancel is shown.
            btnSave.PreRender += (s, e) => btnSave.Visible = ctlVariables.HasVariables;
            btnSave.Click += (s, e) =>
            {
                // Values are written before the window closes, so an exception from
                // UpdateVariables leaves the modal open.
                ctlVariables.UpdateVariables();
                this.CloseModalWindow(false);
            };

            // The form field gets an empty label, and the literal space only separates the Save
            // and Cancel buttons.
            this.MainContent.Add(
                new PageHeading
                {
                    Title = this.Title
                },
                new FormFieldGroup(
                    "Variables",
                    "Specify values for variables.",
                    true,
                    new StandardFormField(
                        string.Empty,
                        ctlVariables
                    )
                ),
                btnSave,
                new LiteralControl(" "),
                new CloseModalButtonLink
                {
                    InnerText = "Cancel",
                    Class = "buttonMinor"
                }
            );
        }
    }
}
