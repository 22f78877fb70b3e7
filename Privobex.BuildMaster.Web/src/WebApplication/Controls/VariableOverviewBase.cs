/*
 * Renders, for the scope given by the identifier properties, each variable a subclass enumerates:
 * either its value as plain text or an editable setter control, followed by a link to declare a
 * new variable. Child controls are built during OnInit, and each editable setter is wrapped by the
 * subclass in a VariableInfoBase kept in variableInfos. Those infos later feed both
 * GetVariablesXml and the subclass's UpdateVariables. A setter is either the control named by a
 * CustomSetterAttribute on the deserialized variable type, bound through a reflected generic
 * method, or a validating text box.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility.Variables;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Variables;
using Privobex.Data;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    /// <summary>
    /// Renders a list of variables appropriate for the scope and deployment.
    /// </summary>
    public abstract class VariableOverviewBase : Control
    {
        /// <summary>
        /// Filled only in CreateChildControls and only for editable variables, so in ReadOnly mode
        /// it stays empty: GetVariablesXml then returns null and UpdateVariables passes an empty
        /// list.
        /// </summary>
        private List<VariableInfoBase> variableInfos = new List<VariableInfoBase>();

        protected VariableOverviewBase()
        {
        }

        /// <summary>
        /// Gets or sets the environment identifier.
        /// </summary>
        public int? EnvironmentId { get; set; }
        /// <summary>
        /// Gets or sets the server identifier.
        /// </summary>
        public int? ServerId { get; set; }
        /// <summary>
        /// Gets or sets the application group identifier.
        /// </summary>
        public int? ApplicationGroupId { get; set; }
        /// <summary>
        /// Gets or sets the application identifier.
        /// </summary>
        public int? ApplicationId { get; set; }
        /// <summary>
        /// Gets or sets the deployable identifier.
        /// </summary>
        public int? DeployableId { get; set; }
        /// <summary>
        /// Gets or sets the release number.
        /// </summary>
        public string ReleaseNumber { get; set; }
        /// <summary>
        /// Gets or sets the build number.
        /// </summary>
        public string BuildNumber { get; set; }
        /// <summary>
        /// Gets or sets the execution identifier.
        /// </summary>
        public int? ExecutionId { get; set; }

        /// <summary>
        /// Gets or sets whether the variable control is read only.
        /// </summary>
        public bool ReadOnly { get; set; }
        /// <summary>
        /// Gets or sets whether the add icon is hidden.
        /// </summary>
        public bool HideAddIcon { get; set; }
        /// <summary>
        /// Gets whether there are variables.
        /// </summary>
        public bool HasVariables { get; private set; }

        /// <summary>
        /// Gets the variable scope.
        /// </summary>
        protected string VariableScope
        {
            get
            {
                // Computed on every access from the current property values; nothing is cached.
                return Util.Variables.InferScope(
                    this.EnvironmentId,
                    this.ServerId,
                    this.ApplicationGroupId,
                    this.ApplicationId,
                    this.DeployableId,
                    this.ReleaseNumber,
                    this.BuildNumber,
                    this.ExecutionId
                );
            }
        }

        /// <summary>
        /// Returns null when there are no editable variables; otherwise one Variables element with
        /// a Variable child for each info whose current value is non-null, e.g. a Build-scope
        /// variable with an empty box and default "1.0" yields Name and Value="1.0".
        /// </summary>
        public string GetVariablesXml()
        {
            if (this.variableInfos.Count == 0)
                return null;

            var sb = new StringBuilder();
            // No indentation, so the whole document comes back as one unbroken string.
            using (var writer = XmlWriter.Create(sb, new XmlWriterSettings { NewLineHandling = NewLineHandling.None, Indent = false }))
            {
                writer.WriteStartElement("Variables");
                foreach (var info in this.variableInfos)
                {
                    // The setter is read twice per variable, once here and once for the attribute
                    // value.
                    if (info.GetVariableValue() != null)
                    {
                        writer.WriteStartElement("Variable");
                        writer.WriteAttributeString("Name", info.VariableName);
                        writer.WriteAttributeString("Value", info.GetVariableValue());
                        writer.WriteEndElement();
                    }
                }
                writer.WriteEndElement();
            }

            return sb.ToString();
        }
        public void UpdateVariables()
        {
            // The list is wrapped read-only, so the subclass can read the infos but not add or
            // remove them.
            this.UpdateVariables(this.variableInfos.AsReadOnly());
        }

        protected override void OnInit(EventArgs e)
        {
            // The setters must already be in the control tree before view state and posted values
            // are loaded; if they were built later, the user's edits would not reach them.
            this.EnsureChildControls();

            base.OnInit(e);
        }
        protected override void CreateChildControls()
        {
            foreach (var infoTemp in this.GetVariablesInScope())
            {
                var div = new Div
                {
                    Controls = { new Div { InnerText = infoTemp.Declaration.Variable_Name + ": " } },
                    Style = "margin-bottom:5px;"
                };

                // Shows the scoped value, falling back to the declaration default; no setter or
                // info is recorded, so the variable is never saved.
                if (this.ReadOnly)
                {
                    div.Controls.Add(new Div
                    {
                        InnerText = infoTemp.DefinitionValue ?? infoTemp.Declaration.DefaultValue_Text,
                        Style = "border:solid 1px #ccc; padding:3px 6px;display:inline-block;"
                    });
                }
                else
                {
                    var setter = VariableOverviewBase.GetVariableSetter(infoTemp.Declaration.Variable_Configuration, infoTemp.DefinitionValue, infoTemp.Declaration.DefaultValue_Text);
                    div.Controls.Add(setter);
                    var info = this.GetVariableInfo(infoTemp, setter);
                    this.variableInfos.Add(info);
                }

                // Set for read-only variables too, so it reports variables shown, not variables
                // editable.
                this.HasVariables = true;
                this.Controls.Add(div);
            }

            // The prompt reads "Declare another variable..." only when variables exist and the add
            // icon is visible; with the icon hidden it says none are defined even if some are
            // listed. A null ApplicationId is passed to the link as 0.
            this.Controls.Add(
                new I(this.HasVariables && !this.HideAddIcon ? "Declare another variable..." : "No variables are defined."),
                new LiteralControl("&nbsp;"),
                new Privobex.BuildMaster.Web.Controls.SecuredModalHyperLink
                {
                    ImageUrl = "~/Resources/Images/Icons/smalladdicon.svg",
                    NavigateUrl = CreateVariablePage.BuildUrl(this.VariableScope, this.ApplicationId.GetValueOrDefault()),
                    ToolTip = "Create a new " + Data.Domains.VariableScope.GetName(this.VariableScope) + " variable definition",
                    RefreshOnClose = true,
                    Visible = !this.HideAddIcon
                }
            );
        }

        /// <summary>
        /// The order of this sequence is the display order.
        /// </summary>
        protected abstract IEnumerable<EnumeratedVariable> GetVariablesInScope();
        /// <summary>
        /// Called only for editable variables, with the setter already added to the row.
        /// </summary>
        protected abstract VariableInfoBase GetVariableInfo(EnumeratedVariable variable, Control setter);
        /// <summary>
        /// Receives every info collected for editable variables, in display order.
        /// </summary>
        protected abstract void UpdateVariables(IList<VariableInfoBase> variables);

        private static Control GetVariableSetter(string configXml, string value, string defaultValue)
        {
            // The cast throws if the persisted XML describes something other than a VariableBase.
            var variable = (VariableBase)Util.Persistence.DeserializeFromPersistedObjectXml(configXml);

            var customAttribute = variable.GetType().GetCustomAttribute<CustomSetterAttribute>();
            if (customAttribute != null)
            {
                // The control type must implement IVariableSetter for exactly the variable's
                // runtime type, or the generic binding below could not accept it.
                if (!typeof(IVariableSetter<>).MakeGenericType(variable.GetType()).IsAssignableFrom(customAttribute.ControlType))
                    throw new InvalidOperationException("Variable custom setter does not implement IVariableSetter.");

                // The setter control needs a public parameterless constructor.
                var setter = (Control)Activator.CreateInstance(customAttribute.ControlType);

                // The type argument is only known at run time, so BindToSetter is found by its
                // name and closed over the variable type; renaming that method breaks this call.
                typeof(VariableOverviewBase)
                    .GetMethod("BindToSetter", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)
                    .MakeGenericMethod(variable.GetType())
                    .Invoke(null, new object[] { variable, setter, value, defaultValue });

                return setter;
            }
            else
            {
                // The box is required only when no default exists; it shows the stored value, with
                // the default as DefaultText.
                return new Privobex.Web.Controls.ValidatingTextBox { Required = string.IsNullOrEmpty(defaultValue), Text = value, DefaultText = defaultValue, Width = 225 };
            }
        }
        private static void BindToSetter<TVariable>(TVariable variable, IVariableSetter<TVariable> setter, string value, string defaultValue) where TVariable : VariableBase
        {
            // Binding runs first so a non-empty stored value then overrides whatever the binding
            // set; an empty stored value leaves the bound state.
            setter.BindToVariable(variable, defaultValue);
            if (!string.IsNullOrEmpty(value))
                setter.VariableValue = value;
        }

        /// <summary>
        /// Pairs a declaration with the value defined for the current scope; a null DefinitionValue
        /// makes the display fall back to the declaration default.
        /// </summary>
        protected abstract class EnumeratedVariable
        {
            public EnumeratedVariable(VariableDeclarations declaration)
            {
                this.Declaration = declaration;
            }

            public VariableDeclarations Declaration { get; private set; }
            public abstract string DefinitionValue { get; }
        }
        protected class VariableInfoBase
        {
            protected VariableInfoBase()
            {
            }

            public int VariableDeclarationId { get; set; }
            public string VariableName { get; set; }
            public string VariableScope { get; set; }
            public string DefaultValue { get; set; }
            public Control VariableSetter { get; set; }

            /// <summary>
            /// Reads a custom IVariableSetter first, then any ITextControl, and throws for any
            /// other control. With the flag left true, an empty result in Build, Promotion or
            /// Execution scope is replaced by DefaultValue; other scopes return the empty value
            /// unchanged.
            /// </summary>
            public string GetVariableValue(bool noDefaultForBPXScope = true)
            {
                string value;
                var customSetter = this.VariableSetter as IVariableSetter;
                if (customSetter != null)
                {
                    value = customSetter.VariableValue;
                }
                else
                {
                    var defaultSetter = this.VariableSetter as ITextControl;
                    if (defaultSetter == null)
                        throw new InvalidOperationException("Unexpected variable setter control.");
                    value = defaultSetter.Text;
                }

                if (string.IsNullOrEmpty(value) && noDefaultForBPXScope)
                {
                    // E.g. an empty Execution-scope value with DefaultValue "debug" returns
                    // "debug", while an empty Server-scope value returns the empty string.
                    if (this.VariableScope == Privobex.BuildMaster.Data.Domains.VariableScope.Build || this.VariableScope == Privobex.BuildMaster.Data.Domains.VariableScope.Promotion || this.VariableScope == Privobex.BuildMaster.Data.Domains.VariableScope.Execution)
                        return this.DefaultValue;
                }

                return value;
            }
        }
    }
}
