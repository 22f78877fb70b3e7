using System;
using System.Reflection;
using System.Web;
using System.Web.UI;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.Variables;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls.Variables;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Variables
{
    /// <summary>
    /// Provides a modal pop-up window to add/edit a variable to the database.
    /// </summary>
    [CanonicalUrl("/administration/variables/edit")]
    [ModalPage]
    [SecuredTaskRequired(Web.Security.SecuredTask.VariableDefinitions_Configure)]
    [Tag("variables")]
    internal sealed class EditVariableModalPage : CanonicalPageBase
    {
        /// <summary>
        /// Creates a new instance of EditVariableModalPage.
        /// </summary>
        public EditVariableModalPage()
        {
        }

        /// <summary>
        /// Pins the client script version this dialog's controls are written against.
        /// </summary>
        public override ResourceVersion TargetClientResourceVersion => PrivobexLibCR.Versions.jq161;

        /// <summary>
        /// Gets/sets the application that the variable should be created in.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public int? ApplicationId { get; set; }
        /// <summary>
        /// Gets/sets the ID of the variable definition that will be modified.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public int? VariableDeclarationId { get; set; }
        /// <summary>
        /// Gets/sets the type of the variable to create when creating a new variable editor.
        /// </summary>
        [QualifiedTypeQueryStringArgument(IsOptional = true)]
        public Type VariableType { get; set; }
        /// <summary>
        /// Gets/sets the scope of the variable to create when creating a new variable editor.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public string VariableScopeCode { get; set; }

        protected override void CreateChildControls()
        {
            var host = new VariableEditorHost();

            // An ID in the query string selects edit mode and takes precedence; the scope,
            // application and type arguments are then not used.
            if (this.VariableDeclarationId != null)
            {
                host.Initialize(this.VariableDeclarationId.Value);
                Title = "Edit Variable";
            }
            else
            {
                host.Initialize(this.VariableScopeCode, this.ApplicationId, this.VariableType);
                // Create mode needs VariableType to be present and to carry
                // ExtensionPropertiesAttribute, because the title reads its Name directly.
                Title = string.Format("Create New {0}", Privobex.BuildMaster.Util.Reflection.GetCustomAttribute<ExtensionPropertiesAttribute>(this.VariableType).Name);
            }

            // The host raises this only after a successful save, so the dialog closes without the
            // opener reloading.
            host.ExtensionSaved += (s, e) =>
            {
                this.CloseModalWindow(false);
            };

            this.MainContent.Add(host);
        }

        /// <summary>
        /// Builds the edit-mode URL; ApplicationId may be null and is passed along as given.
        /// </summary>
        public static string BuildUrl(int? applicationId, int variableDeclarationId)
        {
            return BuildBaseUrl<EditVariableModalPage>(
                Arg("ApplicationId", applicationId),
                Arg("VariableDeclarationId", variableDeclarationId)
            );
        }
        /// <summary>
        /// Builds the create-mode URL; the variable type travels as a qualified type name so the
        /// page can rebind it to a Type.
        /// </summary>
        public static string BuildUrl(string variableScopeCode, int? applicationId, Type variableType)
        {
            return BuildBaseUrl<EditVariableModalPage>(
                Arg("VariableScopeCode", variableScopeCode),
                Arg("ApplicationId", applicationId),
                Arg("VariableType", variableType)
            );
        }
    }
}
