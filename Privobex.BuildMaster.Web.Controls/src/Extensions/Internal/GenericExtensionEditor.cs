/*
 * Builds an editing form for an extension type by reflection: CreateChildControls walks the type's
 * persistent properties and makes one PropertyEditor for each property that is readable and
 * writable, of a supported type (bool, string, string array, int, enum), not marked
 * Browsable(false) and not declared on ActionBase or RemoteActionBase. Each editor owns one
 * control and copies values between that control and an instance. BindToForm pushes an existing
 * extension's values into the controls, and CreateFromForm constructs a new extensionType instance
 * and pulls the control values into it. Both call EnsureChildControls first so the editor list
 * exists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Extensibility.Actions;
using Privobex.BuildMaster.Web.Controls.Extensions.Internal;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.Controls.Extensions.Internal
{
    [UndisclosedAttribute]
    public sealed class GenericExtensionEditor<T> : ExtensionEditorBase<T>
    {
        /// <summary>
        /// The type that is reflected over and instantiated; it must have a public parameterless
        /// constructor and be assignable to T.
        /// </summary>
        private Type extensionType;
        /// <summary>
        /// Filled once by CreateChildControls; the same order drives display, binding and writing.
        /// </summary>
        private List<PropertyEditor> propertyEditors = new List<PropertyEditor>();

        public GenericExtensionEditor(Type extensionType)
        {
            this.extensionType = extensionType;
        }

        /// <summary>
        /// Only affects the placeholder shown when no property qualifies; set it before child
        /// controls are created.
        /// </summary>
        public bool HideNoPropertiesMessage { get; set; }

        public override void BindToForm(T extension)
        {
            // Without this the editor list could still be empty and nothing would be bound.
            this.EnsureChildControls();
            foreach (var editor in propertyEditors)
                editor.BindToControl(extension);
        }
        public override T CreateFromForm()
        {
            this.EnsureChildControls();
            // Properties without an editor keep whatever the parameterless constructor gave them.
            var extension = (T)Activator.CreateInstance(extensionType);
            foreach (var editor in propertyEditors)
                editor.WriteToInstance(extension);
            return extension;
        }

        internal override void SetEditContext(ExtensionEditorContext context)
        {
        }

        protected override void CreateChildControls()
        {
            // Properties need both a getter and a setter because each editor reads them when
            // binding and writes them when saving.
            foreach (var property in Persistence.GetPersistentProperties(extensionType, false))
            {
                if (property.CanRead && property.CanWrite)
                {
                    // The check is on the exact declaring type, so properties declared in derived
                    // classes still get editors.
                    if (property.DeclaringType != typeof(ActionBase) && property.DeclaringType != typeof(RemoteActionBase))
                    {
                        var browsable = property.GetCustomAttribute<BrowsableAttribute>();
                        // A property with no Browsable attribute is shown; one marked
                        // Browsable(false) is skipped.
                        if (browsable == null || browsable.Browsable)
                        {
                            PropertyEditor editor = null;

                            // Types are matched exactly, so nullable ints, lists and other types
                            // reach the continue and get no field; string[] is tested separately
                            // from string.
                            if (property.PropertyType == typeof(bool))
                                editor = new BoolPropertyEditor(property);
                            else if (property.PropertyType == typeof(string))
                                editor = new StringPropertyEditor(property);
                            else if (property.PropertyType == typeof(string[]))
                                editor = new StringArrayPropertyEditor(property);
                            else if (property.PropertyType == typeof(int))
                                editor = new IntPropertyEditor(property);
                            else if (property.PropertyType.IsEnum)
                                editor = new EnumPropertyEditor(property);
                            else
                                continue;

                            this.propertyEditors.Add(editor);
                        }
                    }
                }
            }

            // Each field shows the editor's display name and its help text, in the order the
            // properties were returned.
            if (this.propertyEditors.Count > 0)
            {
                foreach (var editor in this.propertyEditors)
                {
                    this.Controls.Add(
                        new SlimFormField(editor.DisplayName, editor.GetFormField())
                        {
                            HelpText = editor.HelpText                            
                        }
                    );
                }
            }
            else if (this.propertyEditors.Count == 0)
            {
                // The placeholder is always added but is hidden when HideNoPropertiesMessage is
                // true.
                this.Controls.Add(new SlimFormField("Options:", "There are no editable options.") { Visible = !this.HideNoPropertiesMessage });
            }
        }

        /// <summary>
        /// Pairs one reflected property with one control; subclasses define how the value moves in
        /// each direction.
        /// </summary>
        private abstract class PropertyEditor
        {
            protected PropertyEditor(PropertyInfo property, Control control)
            {
                Property = property;
                Control = control;

                var fieldEditMode = Property.GetCustomAttribute<FieldEditModeAttribute>();
                // EditMode stays null when the property has no FieldEditMode attribute.
                this.EditMode = fieldEditMode?.EditMode;
            }

            public Control Control { get; private set; }
            public PropertyInfo Property { get; private set; }
            public virtual string GeneratedName
            {
                get
                {
                    // For example, a property named Timeout gets "Timeout:".
                    return Property.Name + ":";
                }
            }
            public string DisplayName
            {
                get
                {
                    // A DisplayName attribute's text is used as given, without the colon that
                    // GeneratedName adds.
                    var displayName = Property.GetCustomAttribute<DisplayNameAttribute>();
                    if (displayName != null)
                        return displayName.DisplayName;
                    else
                        return this.GeneratedName;
                }
            }
            public string HelpText
            {
                get
                {
                    // Null when there is no Description attribute, so the field has no help text.
                    var description = Property.GetCustomAttribute<DescriptionAttribute>();
                    if (description != null)
                        return description.Description;
                    else
                        return null;
                }
            }

            public abstract void BindToControl(object instance);
            public abstract void WriteToInstance(object instance);

            public virtual Control GetFormField()
            {
                // Default layout wraps the control in a div; no subclass here overrides it.
                return new Div(this.Control);
            }

            protected FieldEditMode? EditMode { get; }
        }
        private class StringPropertyEditor : PropertyEditor
        {
            public StringPropertyEditor(PropertyInfo property)
                : base(property, new ValidatingTextBox())
            {
                // Multiline gives three rows and Password masks input; any other mode leaves a
                // single-line box.
                var control = (ValidatingTextBox)this.Control;
                
                var editMode = this.EditMode;
                if (editMode != null)
                {
                    switch (this.EditMode)
                    {
                        case FieldEditMode.Multiline:
                            control.TextMode = TextBoxMode.MultiLine;
                            control.Rows = 3;
                            break;
                        case FieldEditMode.Password:
                            control.TextMode = TextBoxMode.Password;
                            break;
                    }
                }
            }

            /// <summary>
            /// Passes the property value with string.Empty as the fallback to Util.CoalesceStr and
            /// puts the result in the text box.
            /// </summary>
            public override void BindToControl(object instance)
            {
                ((TextBox)(ValidatingTextBox)this.Control).Text = Util.CoalesceStr(this.Property.GetValue(instance, null), string.Empty);
            }
            public override void WriteToInstance(object instance)
            {
                ValidatingTextBox control = (ValidatingTextBox)this.Control;
                // The raw text is written, so an empty box stores an empty string.
                Property.SetValue(instance, ((TextBox)control).Text, null);
            }
        }
        private class StringArrayPropertyEditor : StringPropertyEditor
        {
            public StringArrayPropertyEditor(PropertyInfo property)
                : base(property)
            {
                // Runs after the base constructor, so five multiline rows replace any layout the
                // base chose from a FieldEditMode attribute.
                var editor = (TextBox)(ValidatingTextBox)this.Control;
                editor.TextMode = TextBoxMode.MultiLine;
                editor.Rows = 5;
            }

            public override string GeneratedName
            {
                get
                {
                    // For example, "Servers:" becomes "Servers: (one per line)"; a DisplayName
                    // attribute bypasses this.
                    return base.GeneratedName + " (one per line)";
                }
            }

            /// <summary>
            /// A null array shows as an empty box; the elements are joined with
            /// Environment.NewLine.
            /// </summary>
            public override void BindToControl(object instance)
            {
                ((TextBox)(ValidatingTextBox)this.Control).Text = string.Join(Environment.NewLine, (string[])(this.Property.GetValue(instance, null) ?? new string[0]));
            }
            public override void WriteToInstance(object instance)
            {
                ValidatingTextBox control = (ValidatingTextBox)this.Control;
                // Splits on LF or CRLF, so "a\r\nb\n" gives {"a", "b", ""}, and an empty box gives
                // one empty string rather than an empty array.
                Property.SetValue(instance, Regex.Split(((TextBox)control).Text, @"\r?\n"), null);
            }
        }
        /// <summary>
        /// Reuses the string text box and its binding, and turns on integer validation for the box.
        /// </summary>
        private class IntPropertyEditor : StringPropertyEditor
        {
            public IntPropertyEditor(PropertyInfo property)
                : base(property)
            {
                ((ValidatingTextBox)this.Control).Type = ValidationDataType.Integer;
            }
            public override void WriteToInstance(object instance)
            {
                ValidatingTextBox control = (ValidatingTextBox)this.Control;
                // When the AH.ParseInt result is null, 0 is written.
                Property.SetValue(instance, AH.ParseInt(((TextBox)control).Text) ?? 0, null);
            }
        }
        private class BoolPropertyEditor : PropertyEditor
        {
            /// <summary>
            /// The checkbox label is the display name with trailing colons trimmed, so "Enabled:"
            /// becomes "Enabled".
            /// </summary>
            public BoolPropertyEditor(PropertyInfo property)
                : base(property, new CheckBox())
            {
                ((CheckBox)this.Control).Text = this.DisplayName.TrimEnd(':');
            }

            public override void BindToControl(object instance)
            {
                ((CheckBox)this.Control).Checked = (bool)Property.GetValue(instance, null);
            }
            public override void WriteToInstance(object instance)
            {
                var control = (CheckBox)this.Control;
                this.Property.SetValue(instance, control.Checked, null);
            }
        }
        private class EnumPropertyEditor : PropertyEditor
        {
            /// <summary>
            /// One item per public static field of the enum: the text is the member's Description
            /// or its name, and the value is its integer as a string. For example, Fast = 2 with
            /// Description("Quick") gives item "Quick" with value "2".
            /// </summary>
            public EnumPropertyEditor(PropertyInfo property)
                : base(property, new DropDownList())
            {
                ((DropDownList)this.Control).Items.AddRange(
                    property.PropertyType.GetFields(BindingFlags.Public | BindingFlags.Static)
                    .Select(f => new { Name = f.Name, Text = f.GetCustomAttribute<DescriptionAttribute>(), Value = (int)f.GetValue(null) })
                    .Select(f => new { Name = f.Text != null ? f.Text.Description : f.Name, Value = f.Value })
                    .Select(f => new ListItem(f.Name, f.Value.ToString()))
                    .ToArray()
                );
            }

            /// <summary>
            /// Converts through Convert.ToInt32 so the string matches the item values built in the
            /// constructor.
            /// </summary>
            public override void BindToControl(object instance)
            {
                ((DropDownList)Control).SelectedValue = Convert.ToInt32(this.Property.GetValue(instance, null)).ToString();
            }

            public override void WriteToInstance(object instance)
            {
                var control = (DropDownList)this.Control;
                // With no selected value, the property keeps the value from the new instance's
                // constructor.
                if (!string.IsNullOrEmpty(control.SelectedValue))
                    Property.SetValue(instance, int.Parse(control.SelectedValue), null);
            }
        }
    }
}
