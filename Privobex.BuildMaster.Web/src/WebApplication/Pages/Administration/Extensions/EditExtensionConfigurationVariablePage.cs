/*
 * Renders a modal form that sets the value of an extension configuration variable, either at its
 * current scope or at a chosen scope, and saves or deletes the stored variable record. The page
 * reads its query-string arguments, rejects undefined variable names, and loads the existing
 * record when an id is given. It then builds six scope drop-downs and a typed value box. The scope
 * lists are filled from the database only when ExpandScopes is set. The Save callback writes the
 * value with the selected scope ids, or deletes the record when the box is left empty, and then
 * closes the modal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Variables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.Controls.Layout;
using Privobex.BuildMaster.Web.Controls.Plans;
using Privobex.Data;
using Privobex.Extensibility;
using Privobex.Extensibility.VariableFunctions;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

using ValidationDataType = System.Web.UI.WebControls.ValidationDataType;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using ISuggestionProvider = Privobex.Web.ISuggestionProvider;
using ValidatingTextBox = Privobex.Web.Controls.ValidatingTextBox;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Extensions
{
    [CanonicalUrl(path: "/administration/extensions/extension/variables/edit")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ConfigureExtensionVariables)]
    [ModalPage(Width = 650, Height = 500)]
    internal sealed class EditExtensionConfigurationVariablePage : BuildMasterSimplePage
    {
        /// <summary>
        /// Builds a link to this page from the three query-string arguments. The page calls it with
        /// a null id and expandScopes true for its "Create at different scope..." button, so that
        /// form starts with no existing record.
        /// </summary>
        public static string BuildUrl(string variableName, int? variableId = null, bool expandScopes = false)
        {
            return HttpArgumentProvider.BuildUrl<EditExtensionConfigurationVariablePage>(Arg("VariableName", variableName), Arg("VariableId", variableId), Arg("ExpandScopes", expandScopes));
        }

        [QueryStringArgument]
        public string VariableName { get; set; }
        /// <summary>
        /// When this is absent, no record is loaded and saving creates a new variable instead of
        /// updating one.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public int? VariableId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public bool ExpandScopes { get; set; }

        protected async override Task CreateChildControlsAsync()
        {
            this.Title = "Edit $" + this.VariableName;

            // Stops before any lookup, so GetExtensionVariable below is only reached with a
            // defined name.
            if (!ExtensionConfigurationVariable.IsDefined(this.VariableName))
                throw new InvalidOperationException("Invalid extension or variable name.");

            var configuration = ExtensionConfigurationVariable.GetExtensionVariable(this.VariableName);

            global::Privobex.BuildMaster.Data.Tables.Variables variable = null;
            // With no id, variable stays null, so every later "variable?." expression gives null:
            // the drop-downs get no selected value and the text box starts empty.
            if (this.VariableId != null)
                variable = DB.Variables_GetVariable(VariableId);

            IEnumerable<string> autocompleteSuggestions = null;
            // SuggestionProvider is a type, not an instance. Activator needs it to have a public
            // parameterless constructor and to implement ISuggestionProvider, or the cast fails.
            if (configuration.SuggestionProvider != null)
            {
                var provider = (ISuggestionProvider)Activator.CreateInstance(configuration.SuggestionProvider);
                // The provider is given an empty Config, whose indexer returns a default value for
                // every property, together with a default cancellation token.
                autocompleteSuggestions = await provider.GetSuggestionsAsync(new Config(), default).ToListAsync();
            }

            // Each scope list starts with an "any" entry whose value is the empty string. That
            // empty value is what AH.ParseInt receives on save when no specific scope is picked.
            var ddlEnvironment = new SelectList
            {
                Items = {
                    new SelectListItem("any environment", "")
                },
                SelectedValue = variable?.Environment_Id?.ToString()
            };
            var ddlServerRole = new SelectList
            {
                Items = {
                    new SelectListItem("any server role", "")
                },
                SelectedValue = variable?.ServerRole_Id?.ToString()
            };
            var ddlServer = new SelectList
            {
                Items = {
                    new SelectListItem("any server", "")
                },
                SelectedValue = variable?.Server_Id?.ToString()
            };
            // Without ExpandScopes these queries are skipped, and each list keeps only its "any"
            // entry. They are hidden in that mode anyway.
            if (this.ExpandScopes)
            {
                ddlEnvironment.Items.AddRange(
                    from e in DB.Environments_GetEnvironments() select new SelectListItem(e.Environment_Name, e.Environment_Id.ToString())
                );
                ddlServerRole.Items.AddRange(
                    from r in DB.ServerRoles_GetServerRoles() select new SelectListItem(r.ServerRole_Name, r.ServerRole_Id.ToString())
                );
                ddlServer.Items.AddRange(
                    from s in DB.Servers_GetServers(null) select new SelectListItem(s.Server_Name, s.Server_Id.ToString())
                );
            }

            var ddlApplicationGroup = new SelectList
            {
                Items = {
                    new SelectListItem("any application group", "")
                },
                SelectedValue = variable?.ApplicationGroup_Id?.ToString()
            };
            var ddlApplication = new SelectList
            {
                Items = {
                    new SelectListItem("any application", "")
                },
                SelectedValue = variable?.Application_Id?.ToString()
            };
            var ddlDeployable = new SelectList
            {
                Items = {
                    new SelectListItem("any deployable", "")
                },
                SelectedValue = variable?.Deployable_Id?.ToString()
            };
            if (this.ExpandScopes)
            {
                ddlApplicationGroup.Items.AddRange(
                    from g in DB.ApplicationGroups_GetApplicationGroups() select new SelectListItem(g.ApplicationGroup_Name, g.ApplicationGroup_Id.ToString())
                );
                // Applications come from ApplicationCache rather than from a DB call like the
                // other lists.
                ddlApplication.Items.AddRange(
                    from a in ApplicationCache.GetApplications(false) select new SelectListItem(a.Application_Name, a.Application_Id.ToString())
                );
                ddlDeployable.Items.AddRange(
                    from d in DB.Applications_GetDeployables(null) select new SelectListItem(d.Deployable_Name, d.Deployable_Id.ToString())
                );
            }

            // The stored value is raw bytes decoded as UTF-8. A missing record decodes an empty
            // array, which gives empty text. The validation type is mapped case by case from the
            // configuration's four ExpectedValueDataType values.
            var txtValue = new ValidatingTextBox
            {
                AutoCompleteValues = autocompleteSuggestions,
                Required = configuration.Required,
                DefaultText = configuration.DefaultValue,
                Text = PrivobexLib.UTF8Encoding.GetString(variable?.Variable_Value ?? new byte[0]),
                Type = AH.Switch<ExpectedValueDataType, ValidationDataType>(configuration.Type)
                    .Case(ExpectedValueDataType.Date, ValidationDataType.Date)
                    .Case(ExpectedValueDataType.Double, ValidationDataType.Double)
                    .Case(ExpectedValueDataType.Integer, ValidationDataType.Integer)
                    .Case(ExpectedValueDataType.String, ValidationDataType.String)
                    .End()
            };
            // The callback runs on postback and reads the captured controls' posted values, not
            // the values they were built with.
            var lbSubmit = new PostBackButtonLink("Save", () =>
            {
                // Example: opening an existing record without expanded scopes and clearing the box
                // makes Save delete it. Clearing it in expanded mode saves nothing. Any non-empty
                // text is stored as an unsensitive scalar, and a null Variable_Id means a new
                // record.
                if (!string.IsNullOrEmpty(txtValue.Text))
                {
                    // insert or update
                    DB.Variables_CreateOrUpdateVariable(
                        Variable_Name: this.VariableName,
                        ValueType_Code: VariableValueType.Scalar,
                        Variable_Value: PrivobexLib.UTF8Encoding.GetBytes(txtValue.Text),
                        Environment_Id: AH.ParseInt(ddlEnvironment.SelectedValue),
                        ServerRole_Id: AH.ParseInt(ddlServerRole.SelectedValue),
                        Server_Id: AH.ParseInt(ddlServer.SelectedValue),
                        ApplicationGroup_Id: AH.ParseInt(ddlApplicationGroup.SelectedValue),
                        Application_Id: AH.ParseInt(ddlApplication.SelectedValue),
                        Deployable_Id: AH.ParseInt(ddlDeployable.SelectedValue),
                        Sensitive_Indicator: false,
                        EvaluateVariables_Indicator: false, // the schema has no masked-value flag; the value is plain text
                        Variable_Id: variable?.Variable_Id
                    );
                }
                else if (variable != null && !this.ExpandScopes)
                {
                    // delete
                    DB.Variables_DeleteVariable(variable.Variable_Id);
                }

                // Reached in all three outcomes, including the one where nothing is written.
                this.CloseModalWindow(false);
            });

            // The six scope fields are grouped so they can be hidden together outside expanded
            // mode. The Deployable field appears only under the legacy deployables setting or when
            // the record already has a deployable id.
            this.MainContent.Add(
                new SlimFormField("Extension:", configuration.ExtensionName),
                new SlimFormField("Variable name:", new Element("code", "$" + this.VariableName)),
                new SlimFormField("Description:", configuration.Description),
                new SimpleVirtualCompositeControl(
                    new SlimFormField("Environment:", ddlEnvironment),
                    new SlimFormField("Server role:", ddlServerRole),
                    new SlimFormField("Server:", ddlServer),
                    new SlimFormField("Application group:", ddlApplicationGroup),
                    new SlimFormField("Application", ddlApplication),
                    new SlimFormField("Deployable", ddlDeployable) { Visible = BuildMasterConfig.Legacy.Deployables || (variable?.Deployable_Id != null) }
                ) { Visible = this.ExpandScopes },
                new SlimFormField("Value:", txtValue),
                new ActionButtonContainer(
                    new LeftAlignedButtonContainer(new ButtonLink(EditExtensionConfigurationVariablePage.BuildUrl(this.VariableName, null, true), "Create at different scope...") { Class = "button solid grey" }) { Visible = !ExpandScopes },
                    lbSubmit,
                    new CloseModalButtonLink()
                )
            );
        }

        /// <summary>
        /// Empty configuration passed to the suggestion provider: every property lookup returns the
        /// default value, and there is no editor context.
        /// </summary>
        public class Config : IComponentConfiguration
        {
            ComponentConfigurationValue IComponentConfiguration.this[string propertyName] => default(ComponentConfigurationValue);

            object IComponentConfiguration.EditorContext => null;
        }
    }
}
