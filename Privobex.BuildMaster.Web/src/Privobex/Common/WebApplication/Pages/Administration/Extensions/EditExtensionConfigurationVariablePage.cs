/*
 * Shows a modal administration form for editing one extension configuration variable at an
 * optional scope. The page reads its query-string arguments, checks that the variable name is
 * defined, and loads the stored row when an id is given. It builds a value box and six scope
 * selectors, then lays them out. On Save it creates or updates the row, or deletes it, and then
 * closes the modal. The scope selectors are filled and shown only when ExpandScopes is true;
 * otherwise a button reopens this page in that mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.VariableFunctions;
using Privobex.BuildMaster.Variables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Common.WebApplication.Pages.Controls;
using Privobex.Data;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.Common.WebApplication.Pages.Administration.Extensions
{
    [CanonicalUrl("/administration/extensions/extension/variables/edit")]
    [SecuredTaskRequired(SecuredTask.AdminExtensionConfiguration)]
    [ModalPage(Width = 650, Height = 500)]
    internal sealed class EditExtensionConfigurationVariablePage : SharedSimplePage
    {
        /// <summary>
        /// The argument names must match the query-string properties below so that the values bind
        /// back when the page loads. The "Create at different scope" button calls this with a null
        /// id and expandScopes set to true.
        /// </summary>
        public static string BuildUrl(string variableName, int? variableId = null, bool expandScopes = false)
        {
            return HttpArgumentProvider.BuildUrl<EditExtensionConfigurationVariablePage>(
                Arg("VariableName", variableName),
                Arg("VariableId", variableId),
                Arg("ExpandScopes", expandScopes)
            );
        }

        [QueryStringArgument]
        public string VariableName { get; set; }

        [QueryStringArgument(IsOptional = true)]
        public int? VariableId { get; set; }

        [QueryStringArgument(IsOptional = true)]
        public bool ExpandScopes { get; set; }

        protected override void CreateChildControls()
        {
            // The title shows the name with a leading "$", the same way the form displays it
            // further down.
            this.Title = string.Format("Edit ${0}", this.VariableName);

            // A name that no extension defines stops the page here, before GetExtensionVariable is
            // asked for its definition.
            if (!ExtensionConfigurationVariable.IsDefined(this.VariableName))
                throw new InvalidOperationException("Invalid extension or variable name.");

            var variableDef = ExtensionConfigurationVariable.GetExtensionVariable(this.VariableName);

            Variables variable = null;

            // Without an id, variable stays null. Every later read uses null propagation, so a new
            // variable starts with empty text, no scope selected, and no existing id passed on
            // Save.
            if (this.VariableId.HasValue)
                variable = DB.Variables_GetVariable(this.VariableId);

            IEnumerable<string> suggestions = null;
            // The provider type is created by reflection, so it needs a public parameterless
            // constructor. Its async result is waited on synchronously with .Result, which blocks
            // the request. It receives a Config that returns defaults for everything.
            if (variableDef.SuggestionProvider != null)
                suggestions = ((ISuggestionProvider)Activator.CreateInstance(variableDef.SuggestionProvider)).GetSuggestionsAsync(new Config()).Result;

            // For a new variable, the empty byte array decodes to "". Type maps the definition's
            // expected type to a web validation type, so the box checks input as a date, number or
            // text.
            var txtValue = new ValidatingTextBox
            {
                AutoCompleteValues = suggestions,
                Required = variableDef.Required,
                DefaultText = variableDef.DefaultValue,
                Text = PrivobexLib.UTF8Encoding.GetString(variable?.Variable_Value ?? new byte[0]),
                Type = AH.Switch<ExpectedValueDataType, System.Web.UI.WebControls.ValidationDataType>(variableDef.Type)
                    .Case(ExpectedValueDataType.Date, System.Web.UI.WebControls.ValidationDataType.Date)
                    .Case(ExpectedValueDataType.Double, System.Web.UI.WebControls.ValidationDataType.Double)
                    .Case(ExpectedValueDataType.Integer, System.Web.UI.WebControls.ValidationDataType.Integer)
                    .Case(ExpectedValueDataType.String, System.Web.UI.WebControls.ValidationDataType.String)
                    .End()
            };

            // Each scope list starts with an "any" item whose value is the empty string.
            // SelectedValue is the stored scope id as a string, or null when the row has no such
            // scope or does not exist.
            var ddlEnvironment = new SelectList(new SelectListItem("any environment", string.Empty))
            {
                SelectedValue = variable?.Environment_Id?.ToString()
            };

            var ddlServerRole = new SelectList(new SelectListItem("any server role", string.Empty))
            {
                SelectedValue = variable?.ServerRole_Id?.ToString()
            };

            var ddlServer = new SelectList(new SelectListItem("any server", string.Empty))
            {
                SelectedValue = variable?.Server_Id?.ToString()
            };

            var ddlApplicationGroup = new SelectList(new SelectListItem("any application group", string.Empty))
            {
                SelectedValue = variable?.ApplicationGroup_Id?.ToString()
            };

            var ddlApplication = new SelectList(new SelectListItem("any application", string.Empty))
            {
                SelectedValue = variable?.Application_Id?.ToString()
            };

            var ddlDeployable = new SelectList(new SelectListItem("any deployable", string.Empty))
            {
                SelectedValue = variable?.Deployable_Id?.ToString()
            };

            // The lists are filled from the database only in expanded mode. In the default mode
            // each list holds only its "any" item, and the scope panel is hidden.
            if (ExpandScopes)
            {
                ddlEnvironment.Items.AddRange(
                                    DB.Environments_GetEnvironments().Select(e => new SelectListItem(e.Environment_Name, e.Environment_Id.ToString()))
                                );

                ddlServerRole.Items.AddRange(
                                    DB.ServerRoles_GetServerRoles().Select(r => new SelectListItem(r.ServerRole_Name, r.ServerRole_Id.ToString()))
                                );

                ddlServer.Items.AddRange(
                                    DB.Servers_GetServers(null).Select(s => new SelectListItem(s.Server_Name, s.Server_Id.ToString()))
                                );

                ddlApplicationGroup.Items.AddRange(
                                    DB.ApplicationGroups_GetApplicationGroups().Select(g => new SelectListItem(g.ApplicationGroup_Name, g.ApplicationGroup_Id.ToString()))
                                );

                ddlApplication.Items.AddRange(
                                    DB.Applications_GetApplications(null, null).Select(a => new SelectListItem(a.Application_Name, a.Application_Id.ToString()))
                                );

                ddlDeployable.Items.AddRange(
                                    DB.Applications_GetDeployables(null).Select(d => new SelectListItem(d.Deployable_Name, d.Deployable_Id.ToString()))
                                );
            }

            var btnSave = new PostBackButtonLink(
                "Save",
                () =>
                {
                    // Non-empty text is saved as a UTF-8 scalar with the selected scopes. Passing
                    // the loaded Variable_Id makes this an update of that row; a null id creates a
                    // new row.
                    if (!string.IsNullOrEmpty(txtValue.Text))
                    {
                        DB.Variables_CreateOrUpdateVariable(
                            this.VariableName,
                            VariableValueType.Scalar,
                            PrivobexLib.UTF8Encoding.GetBytes(txtValue.Text),
                            AH.ParseInt(ddlEnvironment.SelectedValue),
                            AH.ParseInt(ddlServerRole.SelectedValue),
                            AH.ParseInt(ddlServer.SelectedValue),
                            AH.ParseInt(ddlApplicationGroup.SelectedValue),
                            AH.ParseInt(ddlApplication.SelectedValue),
                            AH.ParseInt(ddlDeployable.SelectedValue),
                            (YNIndicator)false,
                            (YNIndicator)false,
                            variable?.Variable_Id
                        );
                    }
                    else if (variable != null && !this.ExpandScopes)
                    {
                        // Clearing the box deletes the loaded row, but only outside expanded mode.
                        // In expanded mode, empty text saves nothing and deletes nothing. For
                        // example, clearing an existing value in the default view removes it.
                        DB.Variables_DeleteVariable(variable.Variable_Id);
                    }

                    // The modal closes after any of the three outcomes: saved, deleted, or nothing
                    // done.
                    this.CloseModalWindow(false);
                }
            );

            // The scope panel stays part of the form even when it is hidden, so the selectors
            // still exist for the Save handler to read.
            this.MainContent.Add(
                new SlimFormField("Extension:", variableDef.ExtensionName),
                new SlimFormField("Variable name:", new Element("code", "$" + this.VariableName)),
                new SimpleVirtualCompositeControl(
                    new SlimFormField("Environment:", ddlEnvironment),
                    new SlimFormField("Server role:", ddlServerRole),
                    new SlimFormField("Server:", ddlServer),
                    new SlimFormField("Application group:", ddlApplicationGroup),
                    new SlimFormField("Application", ddlApplication),
                    new SlimFormField("Deployable", ddlDeployable)
                )
                {
                    Visible = this.ExpandScopes
                },
                new SlimFormField("Value:", txtValue),
                new ActionButtonContainer(
                    new LeftAlignedButtonContainer(new ButtonLink(EditExtensionConfigurationVariablePage.BuildUrl(this.VariableName, null, true), "Create at different scope...")
                    {
                        Class = "button solid grey"
                    })
                    {
                        // The button appears only in the default view. Because its URL carries no
                        // id, the reopened page starts blank, and Save there creates a new row
                        // rather than changing the current one.
                        Visible = !this.ExpandScopes
                    },
                    btnSave,
                    new CloseModalButtonLink()
                )
            );
        }

        /// <summary>
        /// Config answers every property name with a default ComponentConfigurationValue and has a
        /// null editor context. This gives a suggestion provider a configuration object that holds
        /// no values.
        /// </summary>
        public class Config : IComponentConfiguration
        {
            ComponentConfigurationValue IComponentConfiguration.this[string propertyName]
            {
                get { return default(ComponentConfigurationValue); }
            }

            object IComponentConfiguration.EditorContext
            {
                get { return null; }
            }
        }
    }
}
