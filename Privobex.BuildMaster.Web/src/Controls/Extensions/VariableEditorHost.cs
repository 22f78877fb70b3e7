/*
 * Edits a variable declaration. One Initialize overload starts a new variable of a given type for
 * a scope and application; the other loads a stored declaration by ID. CreateChildControls builds
 * the fields and emits client script that shows or hides the required, default-value and stage
 * fields as the user changes them, and OnLoad fills those fields on the first request.
 * SaveExtension checks the default-value and stage rules, then writes through one create-or-update
 * call. OnExtensionSaveError shows its validation messages inline instead of passing them to the
 * base handling.
 */
using System;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.Variables;
using Privobex.BuildMaster.Web.Controls.Extensions.Internal;
using Privobex.Data;
using Privobex.Serialization;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using static Privobex.BuildMaster.Data.Domains;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Privobex.BuildMaster.Web.Controls.Extensions
{
    internal sealed class VariableEditorHost : ExtensionEditorHostBase<VariableBase>
    {
        /// <summary>
        /// Set only by the new-variable Initialize, and read only when creating a declaration.
        /// </summary>
        private int applicationId;
        private string scopeCode;
        /// <summary>
        /// Null while creating a new variable; OnLoad, the client script and SaveExtension all test
        /// it to choose between the create and edit behavior.
        /// </summary>
        private Data.Tables.VariableDeclarations declaration;

        private Privobex.Web.Controls.ValidatingTextBox txtName;
        private Privobex.Web.Controls.ValidatingTextBox txtDefaultValue;
        private CheckBox chkRequired;
        private DropDownList ddlScope;
        private LiteralControl ctlName;
        private LiteralControl ctlScope;
        private InfoBox ctlError;
        private LiteralControl ctlErrorText;
        private Privobex.Web.Controls.ValidatingTextBox txtStage;

        protected override string FriendlyExtensionComponentName => "Variable";
        protected override bool DisplayErrorsAsModal => false;

        /// <summary>
        /// scopeCode becomes the preselected scope in OnLoad, so it must be one of the scopes
        /// offered there.
        /// </summary>
        public void Initialize(string scopeCode, int applicationId, Type variableType)
        {
            this.applicationId = applicationId;
            this.scopeCode = scopeCode;
            this.InitializeNew(variableType);
        }
        public void Initialize(int variableDeclarationId)
        {
            // An unknown ID throws. The scope is taken from the stored declaration, and this
            // editor offers no way to change it.
            this.declaration = DB.Variables_GetVariableDeclaration(variableDeclarationId);

            if (this.declaration == null)
                throw new ArgumentException(string.Format("Variable {0} is not defined.", variableDeclarationId));

            this.scopeCode = this.declaration.Scope_Code;

            this.InitializeExisting(this.declaration.Variable_Configuration);
        }

        protected override void CreateChildControls()
        {
            // Names are limited to 50 characters made of letters, digits, spaces, underscore,
            // hyphen and period.
            this.txtName = new Privobex.Web.Controls.ValidatingTextBox
            {
                Required = true,
                Width = 250,
                MaxLength = 50,
                ValidationExpression = @"^[a-zA-Z0-9_\-\. ]+$",
                ValidatorText = "Variable names must contain only alphanumeric characters, spaces, or any of the following: .-_"
            };
            this.ctlName = new LiteralControl();
            this.ctlScope = new LiteralControl();
            this.txtDefaultValue = new Privobex.Web.Controls.ValidatingTextBox { Width = 250 };
            // Numeric variables get integer validation on their default value.
            if (this.ExtensionType == typeof(NumericVariable))
                this.txtDefaultValue.Type = ValidationDataType.Integer;

            // Fixed IDs are set on the controls that the client script shows and hides.
            this.chkRequired = new CheckBox { ID = "chkRequired", Text = "Value is required (no default)" };
            var ctlRequiredField = new Div(this.chkRequired) { ID = "ctlRequiredField" };

            this.ddlScope = new DropDownList { ID = "ddlScope" };

            // Suggests existing pipeline stage names but accepts any text; SaveExtension decides
            // whether a stage is needed.
            this.txtStage = new Privobex.Web.Controls.ValidatingTextBox
            {
                AutoCompleteValues = DB.BuildExecutions_GetPipelineStageNames().Select(s => s.PipelineStage_Name),
                Required = false,
            };
            var ctlStage = new SlimFormField("Pipeline stage:", new Div(this.txtStage)) { ID = "ctlStage" };

            var ctlDefaultValueField = new Div(this.txtDefaultValue) { ID = "ctlDefaultValueField" };
            this.ctlErrorText = new LiteralControl();
            // Hidden until OnExtensionSaveError puts a validation message in it.
            this.ctlError = new InfoBox { BoxType = InfoBoxType.Error, Visible = false, Controls = { this.ctlErrorText } };

            this.Controls.Add(
                this.ctlError,
                new SlimFormField("Name:", this.txtName, this.ctlName),
                new SlimFormField(
                    "Scope:",
                    this.ddlScope,
                    this.ctlScope,
                    new P
                    {
                        InnerHtml = "To learn how variables and scoping work, refer to the <a target=\"_blank\" href=\"http://docs.example/support/documentation/buildmaster/global-components/configuration-variables?utm_source=buildmaster&utm_medium=varlink&utm_campaign=bminternal5\">variables documentation</a>.",
                        Style = "font-size: 10px;"
                    }
                ),
                ctlStage,
                new SlimFormField("Default value:", ctlRequiredField, ctlDefaultValueField),
                this.ExtensionEditor,
                new Div { Style = "margin-top:10px;", InnerHtml = "&nbsp;" },
                new ActionButtonContainer(
                    this.SaveButton,
                    new CloseModalButtonLink()
                ),
                new RenderJQueryDocReadyDelegator(w =>
                {
                    // Hides the default-value field while the required box is checked, then fires
                    // the handler once so the initial state is applied when the page loads.
                    w.Write("$('#{0}').change(function(){{", this.chkRequired.ClientID);
                    w.Write("  if($(this).is(':checked')) $('#{0}').hide(); else $('#{0}').show();", ctlDefaultValueField.ClientID);
                    w.Write("});");
                    w.Write("$('#{0}').change();", chkRequired.ClientID);

                    // The scope can only be chosen when creating, so the scope-driven toggles are
                    // emitted only in that case.
                    if (this.declaration == null)
                    {
                        w.Write("$('#{0}').change(function(){{", this.ddlScope.ClientID);
                        // Scope codes B, P and X show the required checkbox and reapply its state;
                        // any other scope hides it and always shows the default-value field.
                        w.Write("  if($(this).val() == 'B' || $(this).val() == 'P'|| $(this).val() == 'X') {{ $('#{0}').show(); $('#{1}').change(); }} else {{ $('#{0}').hide(); $('#{2}').show(); }}", ctlRequiredField.ClientID, this.chkRequired.ClientID, ctlDefaultValueField.ClientID);
                        // Only P and X show the stage field. Otherwise the field is hidden and its
                        // text cleared, so no stale stage is posted.
                        w.Write("  if($(this).val() == 'P' || $(this).val() == 'X') {{ $('#{0}').show(); }} else {{ $('#{0}').hide(); $('#{1}').val(''); }}", ctlStage.ClientID, this.txtStage.ClientID);
                        w.Write("});");
                        // Fires the handler once for the preselected scope.
                        w.Write("$('#{0}').change();", ddlScope.ClientID);
                    }
                })
            );
        }

        protected override void OnLoad(EventArgs e)
        {
            // Fields are filled only on the first request, so on a postback the values the user
            // posted are not overwritten here.
            if (!this.Page.IsPostBack)
            {
                if (this.declaration != null)
                {
                    // For an existing variable, the name and scope are shown as HTML-encoded text
                    // instead of editable inputs.
                    this.txtName.Visible = false;
                    this.ctlName.Text = HttpUtility.HtmlEncode(this.declaration.Variable_Name);

                    this.ddlScope.Visible = false;
                    this.ctlScope.Text = HttpUtility.HtmlEncode(VariableScope.GetName(this.declaration.Scope_Code));

                    this.txtDefaultValue.Text = this.declaration.DefaultValue_Text;
                    this.chkRequired.Checked = this.declaration.Required_Indicator;
                    // The required option is offered only for Build, Promotion and Execution
                    // scopes, the same set that SaveExtension treats as requirable.
                    this.chkRequired.Visible = this.declaration.Scope_Code == VariableScope.Build
                        || this.declaration.Scope_Code == VariableScope.Promotion
                        || this.declaration.Scope_Code == VariableScope.Execution;

                    this.txtStage.Text = this.declaration.Scoped_PipelineStage_Name;
                }
                else
                {
                    this.ctlName.Visible = false;
                    this.ctlScope.Visible = false;

                    // no longer allowing users to create Application variables
                    this.ddlScope.Items.AddRange(
                        new[] { VariableScope.Release, VariableScope.Build, VariableScope.Execution }
                        .Select(c => new ListItem(VariableScope.GetName(c), c))
                        .ToArray()
                    );
                    // This must be one of the three scopes just added, because DropDownList
                    // rejects a SelectedValue that is not among its items.
                    this.ddlScope.SelectedValue = this.scopeCode;
                }
            }

            base.OnLoad(e);
        }

        protected override void SaveExtension()
        {
            string scope = this.declaration != null ?
                this.declaration.Scope_Code :
                this.ddlScope.SelectedValue;

            // Only these scopes may leave the default empty, and only by marking the variable
            // required.
            var isRequirable = scope == VariableScope.Build || scope == VariableScope.Promotion || scope == VariableScope.Execution;

            string defaultValue = this.txtDefaultValue.Text.NullIf(string.Empty);

            // For example, a Release-scoped variable with an empty default always fails. A
            // Build-scoped one with an empty default passes only when Required is checked, and is
            // then saved as required with a null default.
            if (defaultValue == null)
            {
                if (isRequirable && !this.chkRequired.Checked)
                    throw new ValidationException("A default value must be specified if the variable value is not required.");
                else if (!isRequirable)
                    throw new ValidationException("A default value must be specified.");
            }

            // Execution and Promotion variables must name a pipeline stage.
            if (scope == VariableScope.Execution || scope == VariableScope.Promotion)
            {
                if (string.IsNullOrWhiteSpace(this.txtStage.Text))
                    throw new ValidationException("A pipeline stage is required for deployment variables.");
            }

            // The type-specific settings come from the extension editor and are stored as
            // serialized XML.
            var variable = this.ExtensionEditor.CreateFromForm();

            // An update passes null for the name, scope and application, keeps the stored
            // environment ID, and sends the stage only for Execution or Promotion declarations. A
            // create ties the new row to applicationId and stores the stage only for Execution
            // scope. In both branches a required variable is saved with a null default.
            if (this.declaration != null)
            {
                // update existing
                DB.Variables_CreateOrUpdateVariableDeclaration(
                    variableDeclaration_Id: this.declaration.VariableDeclaration_Id,
                    variableName: null,
                    variableScope_Code: null,
                    scopingApplication_Id: default(int?),
                    scopedPipelineStage_Name: (this.declaration.Scope_Code == VariableScope.Execution
                        || this.declaration.Scope_Code == VariableScope.Promotion) ? this.txtStage.Text : null,
                    scopedEnvironment_Id: this.declaration.Scoped_Environment_Id,
                    requiredIndicator: isRequirable && this.chkRequired.Checked,
                    variableConfiguration: Persistence.SerializeToPersistedObjectXml(variable),
                    defaultValue: !isRequirable || !this.chkRequired.Checked ? defaultValue : null, // set default value to NULL if required
                    isSensitive: false
                );
            }
            else
            {
                // create new
                DB.Variables_CreateOrUpdateVariableDeclaration(
                    variableDeclaration_Id: null,
                    variableName: this.txtName.Text,
                    variableScope_Code: this.ddlScope.SelectedValue,
                    scopingApplication_Id: this.applicationId,
                    scopedPipelineStage_Name: this.ddlScope.SelectedValue == VariableScope.Execution ? this.txtStage.Text : null,
                    scopedEnvironment_Id: null,
                    requiredIndicator: isRequirable && this.chkRequired.Checked,
                    variableConfiguration: Persistence.SerializeToPersistedObjectXml(variable),
                    defaultValue: !isRequirable || !this.chkRequired.Checked ? defaultValue : null, // set default value to NULL if required
                    isSensitive: false
                );
            }
        }
        protected override ExtensionEditorContext CreateEditorContext()
        {
            // Variable editors are given an empty context.
            return ExtensionEditorContext.Empty;
        }
        protected override ExtensionEditorBase<VariableBase> CreateGenericExtensionEditor(Type extensionType)
        {
            // The generic editor is told not to show its message for types that have no
            // properties.
            return new GenericExtensionEditor<VariableBase>(extensionType) { HideNoPropertiesMessage = true };
        }
        protected override void OnExtensionSaveError(UnhandledExceptionEventArgs e)
        {
            // Only the private ValidationException thrown by SaveExtension's rule checks is shown
            // in the inline error box; any other exception goes to the base handling. The message
            // is HTML-encoded because it is written as literal markup.
            if (e.ExceptionObject is ValidationException vex)
            {
                this.ctlErrorText.Text = HttpUtility.HtmlEncode(vex.Message);
                this.ctlError.Visible = true;
            }
            else
            {
                base.OnExtensionSaveError(e);
            }
        }

        /// <summary>
        /// Private, so only this class's own rule checks raise it, which lets OnExtensionSaveError
        /// tell them apart from other failures.
        /// </summary>
        private sealed class ValidationException : Exception
        {
            public ValidationException(string message) : base(message) { }
        }
    }
}
