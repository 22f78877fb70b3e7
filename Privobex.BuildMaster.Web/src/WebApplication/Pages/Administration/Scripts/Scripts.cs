/*
 * Supplies modal administration pages for legacy scripts: one adds or edits an ambient variable,
 * one prepares a parameter form, one creates or edits a script's metadata, and one deletes a
 * script. Each page reads its target from query string arguments and loads the script through
 * DB.Scripts_GetScript. When an existing item is found, the page prefills its controls from it. It
 * then attaches a postback handler that writes through a matching DB method and closes the modal
 * window. A page edits when its optional name or id argument matches stored data, and creates
 * otherwise.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.Scripting;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Data;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using System.Web.UI.WebControls;
using D = Privobex.BuildMaster.Data.Domains;

using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.Web.Controls.InfoBox;
using ValidatingTextBox = Privobex.Web.Controls.ValidatingTextBox;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Scripts
{
    [ModalPage]
    [PageTitle("Add Ambient Variable")]
    [CanonicalUrl("/administration/legacy-scripts/variable")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ModifyScripts)]
    [Tag("script-repository")]
    internal sealed class CreateOrUpdateVariablePage : BuildMasterPage
    {
        /// <summary>
        /// Required; the lookup and the save on this page are both keyed by it.
        /// </summary>
        [QueryStringArgument]
        public int ScriptId { get; set; }
        /// <summary>
        /// Optional; when it is absent or matches no stored variable, the page stays in add mode.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public string ScriptVariableName { get; set; }

        public static string BuildUrl(int scriptId, string scriptVariableName = null)
        {
            return BuildBaseUrl<CreateOrUpdateVariablePage>(Arg("ScriptId", scriptId), Arg("ScriptVariableName", scriptVariableName));
        }

        protected override void CreateChildControls()
        {
            var model = DB.Scripts_GetScript(this.ScriptId);
            // First() throws when the script id returns no row, so an unknown id fails before any
            // control is built.
            var script = model.Scripts_Extended.First();

            // The static String.Equals compares ordinally and case-sensitively. A null name
            // matches only a variable whose stored name is also null.
            var variable = model.ScriptVariables.FirstOrDefault(p => String.Equals(p.ScriptVariable_Name, this.ScriptVariableName));

            var txtName = new ValidatingTextBox
            {
                Required = true,
                Width = 300,
                ValidationExpression = @"^[^\$]+"
            };

            var txtValue = new ValidatingTextBox
            {
                Required = true,
                Width = 300
            };

            // In edit mode the name is read-only because the save call identifies the variable by
            // that name.
            if (variable != null)
            {
                txtName.ReadOnly = true;
                txtName.Text = variable.ScriptVariable_Name;
                txtValue.Text = variable.Value_Text;
                this.Title = "Edit Ambient Variable";
            }

            var btnSave = new PostBackButtonLink
            {
                InnerText = "Save"
            };

            btnSave.Click += (s, e) =>
            {
                // The name is trimmed before saving, so "  Path " is stored as "Path"; the value
                // is passed exactly as typed.
                DB.Scripts_CreateOrUpdateVariable(
                    this.ScriptId,
                    txtName.Text.Trim(),
                    txtValue.Text
                );

                this.CloseModalWindow();
            };

            this.MainContent.Add(
                new SlimFormField("Script variable name:", txtName)
                {
                    HelpText = new LiteralHtml("This should be the <i>undecorated</i> name of the " +
                        "variable which will be assigned to this " +
                        "value in the script (meaning this should not start with special " +
                        "characters used to identify the variable like <b>$</b>)")
                },
                new SlimFormField("Value:", txtValue)
                {
                    HelpText = "Any BuildMaster variables or functions here will " +
                        "be expanded just before the script is run."
                },
                new ActionButtonContainer(
                    btnSave,
                    new CloseModalButtonLink()
                 )
            );
        }
    }
    [ModalPage]
    [PageTitle("Add Parameter")]
    [CanonicalUrl("/administration/legacy-scripts/parameter")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ModifyScripts)]
    [Tag("script-repository")]
    internal sealed class CreateOrUpdateParameterPage : BuildMasterPage
    {
        [QueryStringArgument]
        public int ScriptId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string ParameterName { get; set; }

        public static string BuildUrl(int scriptId, string parameterName = null)
        {
            return BuildBaseUrl<CreateOrUpdateParameterPage>(Arg("ScriptId", scriptId), Arg("ParameterName", parameterName));
        }

        protected override void CreateChildControls()
        {
            var model = DB.Scripts_GetScript(this.ScriptId);
            var script = model.Scripts_Extended.First();

            // Uses the same matching rule as the variable page: ordinal and case-sensitive, and a
            // null ParameterName matches only a parameter stored with a null name.
            var parameter = model.ScriptParameters.FirstOrDefault(p => String.Equals(p.Parameter_Name, this.ParameterName));

            var txtName = new ValidatingTextBox
            {
                Required = true,
                Width = 300
            };
            var txtDefaultValue = new ValidatingTextBox
            {
                Width = 300
            };
            var txtDescription = new ValidatingTextBox
            {
                TextMode = TextBoxMode.MultiLine,
                Width = 300,
                Rows = 5
            };
            var ddlType = new DropDownList();
            // Each item shows the type's display name and carries its code as the value, so
            // SelectedValue is set and read as a code.
            ddlType.Items.AddRange(D.ScriptParameterTypes.GetValues().Select(v => new ListItem(D.ScriptParameterTypes.GetName(v), v)).ToArray());
            // Standard is the default for new parameters; edit mode overwrites it with the stored
            // ParameterType_Code.
            ddlType.SelectedValue = D.ScriptParameterTypes.Standard;

            if (parameter != null)
            {
                this.Title = "Edit Parameter";

                txtName.ReadOnly = true;
                txtName.Text = parameter.Parameter_Name;
                txtDefaultValue.Text = parameter.DefaultValue_Text;
                txtDescription.Text = parameter.Description_Text;
                ddlType.SelectedValue = parameter.ParameterType_Code;
            }

            var btnSave = new PostBackButtonLink
            {
                InnerText = "Save"
            };

            // When editing, the stored parameter name is sent instead of the text box value, so
            // the key always equals the existing parameter's name.
            btnSave.Click += (s, e) =>
            {
                DB.Scripts_CreateOrUpdateParameter(
                    this.ScriptId,
                    (parameter != null) ? parameter.Parameter_Name : txtName.Text,
                    ddlType.SelectedValue,
                    txtDefaultValue.Text,
                    txtDescription.Text
                );

                this.CloseModalWindow(true);
            };

            throw new NotSupportedException("Legacy parameter editing not supported.");
        }
    }
    [ModalPage]
    [PageTitle("Create Script")]
    [CanonicalUrl("/administration/legacy-scripts/edit")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ModifyScripts)]
    [Tag("script-repository")]
    internal sealed class CreateOrUpdateScriptPage : BuildMasterPage
    {
        /// <summary>
        /// Both arguments are optional: an id selects edit mode, while a type code alone describes
        /// a new script.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public int? ScriptId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string ScriptTypeCode { get; set; }

        /// <summary>
        /// Each overload sets only one argument, so a generated URL carries either an id or a type
        /// code.
        /// </summary>
        public static string BuildUrl(int? scriptId)
        {
            return HttpArgumentProvider.BuildUrl<CreateOrUpdateScriptPage>(Arg("ScriptId", scriptId));
        }
        public static string BuildUrl(string scriptTypeCode)
        {
            return HttpArgumentProvider.BuildUrl<CreateOrUpdateScriptPage>(Arg("ScriptTypeCode", scriptTypeCode));
        }


        protected override void CreateChildControls()
        {
            var scriptTypes = ExtensionsManager.GetComponentsByBaseClass<ScriptTypeBase>().ToList();

            string scriptTypeCode = this.ScriptTypeCode;

            ExtensionComponent type = null;

            var txtScriptName = new ValidatingTextBox { Required = true, MaxLength = 50 };
            var chkAutoSync = new CheckBox { Text = "Keep synchronized", Checked = true };
            var txtDescription = new ValidatingTextBox { Rows = 5 };

            // With an id, the stored script's type code replaces the query string value for
            // display, and its name, sync flag and description prefill the form.
            if (this.ScriptId.HasValue)
            {
                var script = DB.Scripts_GetScript(ScriptId).Scripts_Extended.First();

                scriptTypeCode = script.ScriptType_Code;

                txtScriptName.Text = script.Script_Name;
                // The explicit cast converts the stored indicator to the bool the checkbox needs.
                chkAutoSync.Checked = (bool)script.AutoSync_Indicator;
                txtDescription.Text = script.Description_Text;
            }

            var btnClose = new PostBackButtonLink
            {
                InnerText = "Save"
            };

            btnClose.Click += (s, e) =>
            {
                // An empty description is saved as null through NullIf. The returned id is
                // unwrapped with Value, which throws if the call returns no id.
                int newScriptId = DB.Scripts_CreateOrUpdateScript(
                    ScriptId,
                    txtScriptName.Text,
                    txtDescription.Text.NullIf(string.Empty),
                    this.ScriptTypeCode,
                    (YNIndicator)true,
                    (YNIndicator)chkAutoSync.Checked
                ).Value;

                // A new script opens its details page using the id just returned, while an edit
                // closes the dialog with false.
                if (this.ScriptId == null)
                    this.CloseModalWindow(ScriptDetailsPage.BuildUrl(newScriptId));
                else
                    this.CloseModalWindow(false);
            };

            this.MainContent.Add(
                new SlimFormField("Name:", txtScriptName),
                new SlimFormField("Type:", new Span(type != null ? type.Name : scriptTypeCode)),
                new SlimFormField("Parameter synchronization:", chkAutoSync)
                {
                    HelpText = "When this option is checked, edits to the " +
                        "script will automatically update BuildMaster " +
                        "metadata (such as parameters and description)."
                },
                new SlimFormField("Description:", txtDescription),
                new ActionButtonContainer(
                    btnClose,
                    new CloseModalButtonLink()
                 )
            );
        }
    }
    [ModalPage]
    [CanonicalUrl("/administration/legacy-scripts/delete")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ModifyScripts)]
    [Tag("script-repository")]
    internal sealed class DeleteScriptPage : BuildMasterSimplePage
    {
        [QueryStringArgument]
        public int ScriptId { get; set; }

        public static string BuildUrl(int scriptId)
        {
            return HttpArgumentProvider.BuildUrl<DeleteScriptPage>(Arg("ScriptId", scriptId));
        }

        protected override void CreateChildControls()
        {
            // The script is loaded only for its name, which feeds both the title and the button
            // text; First() throws for an unknown id.
            var script = DB.Scripts_GetScript(ScriptId).Scripts_Extended.First();

            this.Title = "Delete " + script.Script_Name + " Script";

            var btnDelete = new PostBackButtonLink { InnerText = "Yes, Delete " + script.Script_Name };
            // After the delete, the modal closes and points to the scripts overview instead of any
            // page of the deleted script.
            btnDelete.Click += (s, e) =>
            {
                DB.Scripts_DeleteScript(ScriptId);
                this.CloseModalWindow(ScriptsOverviewPage.BuildUrl());
            };

            this.MainContent.Add(
                new InfoBox(InfoBoxType.Warning, new P("If you delete this script, it will be gone forever. Are you sure you want to do this?")),
                new ActionButtonContainer(
                    btnDelete,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
