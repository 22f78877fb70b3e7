/*
 * Hosts the variable editor in a modal, either to edit an existing declaration or to create a new
 * variable of a chosen type. The two BuildUrl overloads produce the two query-string shapes, and
 * CreateChildControls picks the mode from whether a declaration id is present. When the editor
 * reports a save, the modal closes.
 */
using System;
using System.ComponentModel;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.Variables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.Controls.Extensions.Internal;
using Privobex.BuildMaster.Web.Security;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.Documentation;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Variables
{
    [Tag("variables")]
    [ModalPage]
    [CanonicalUrl("/administration/variables/edit")]
    [SecuredTaskRequired(BuildMasterSecuredTask.AdminVariables)]
    internal sealed class EditVariablePage : BuildMasterPage, IScopedByApplication
    {
        /// <summary>
        /// Edit-mode URL: the declaration id alone selects the variable, and scope and type stay
        /// unset.
        /// </summary>
        public static string BuildUrl(int applicationId, int variableDeclarationId)
        {
            return BuildMasterPage.BuildBaseUrl<EditVariablePage>(
                Arg("ApplicationId", applicationId),
                Arg("VariableDeclarationId", variableDeclarationId)
            );
        }
        /// <summary>
        /// Create-mode URL: there is no declaration id, so the page initializes the editor from
        /// scope, application and type.
        /// </summary>
        public static string BuildUrl(string variableScopeCode, int applicationId, Type variableType)
        {
            return BuildMasterPage.BuildBaseUrl<EditVariablePage>(
                Arg("VariableScopeCode", variableScopeCode),
                Arg("ApplicationId", applicationId),
                Arg("VariableType", variableType)
            );
        }

        [QueryStringArgument]
        public int ApplicationId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? VariableDeclarationId { get; set; }
        [QualifiedTypeQueryStringArgument(IsOptional = true)]
        public Type VariableType { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string VariableScopeCode { get; set; }

        int? IScopedByApplication.ApplicationId { get { return this.ApplicationId; } }

        protected override void CreateChildControls()
        {
            var host = new VariableEditorHost();
            // A present id wins; for example, a URL with VariableDeclarationId=7 edits that
            // declaration even if VariableType is also given.
            if (this.VariableDeclarationId != null)
            {
                host.Initialize(this.VariableDeclarationId.Value);
                this.Title = "Edit Variable";
            }
            else
            {
                host.Initialize(this.VariableScopeCode, this.ApplicationId, this.VariableType);
                // The create title comes from the type's DisplayNameAttribute, so VariableType
                // must be set in this branch.
                this.Title = string.Format("Create New {0}", AhReflection.GetCustomAttribute<DisplayNameAttribute>(this.VariableType).DisplayName);
            }

            host.ExtensionSaved += (s, e) =>
            {
                this.CloseModalWindow();
            };

            this.MainContent.Add(host);
        }
    }
}
