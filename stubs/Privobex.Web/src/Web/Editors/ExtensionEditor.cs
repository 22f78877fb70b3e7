// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.Serialization;
using Privobex.Web.Controls;
using Privobex.Web.Editors.PropertyEditors;

namespace Privobex.Web.Editors
{
    /// <summary>
    /// The form that edits an extension's settings: one field per persisted property of the extension type (a check
    /// box for a flag, a list for an enum, a text box for text and numbers, a multi-line one for lists of lines and text marked
    /// [FieldEditMode(Multiline)]), labelled by its
    /// [DisplayName] and described by its [Description]. <see cref="BindToInstance"/> shows an instance's values;
    /// after a postback <see cref="WriteToInstance"/> puts the values entered back into an instance. A type may name
    /// its own editor (derived from this one, making its form in <see cref="CreateEditorControl"/>) with [CustomEditor],
    /// and a property the <see cref="PropertyEditor"/> that edits it.
    /// </summary>
    public class ExtensionEditor
    {
        private readonly List<KeyValuePair<PropertyInfo, Control>> fields = new List<KeyValuePair<PropertyInfo, Control>>();
        private readonly List<PropertyEditor> propertyEditors = new List<PropertyEditor>();
        private ISimpleControl editorControl;

        public ExtensionEditor()
        {
        }

        /// <summary>The type of extension edited.</summary>
        protected Type ExtensionType { get; private set; }

        /// <summary>Whether a type with no settings shows an empty editor rather than a notice.</summary>
        protected bool HideNoPropertiesMessage { get; set; }

        /// <summary>What the fields may consult (the application or environment the extension is edited in).</summary>
        public object EditorContext { get; set; }

        /// <summary>The form, created the first time it is asked for.</summary>
        public ISimpleControl EditorControl => this.EnsureEditorControl();

        /// <summary>The editor for an extension type: the one its [CustomEditor] names, else a new <typeparamref name="TEditor"/>.</summary>
        protected static ExtensionEditor GetEditorInternal<TEditor>(Type type)
            where TEditor : ExtensionEditor, new()
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));
            var custom = type.GetCustomAttribute<CustomEditorAttribute>(true)?.EditorType;
            var editor = custom != null && typeof(ExtensionEditor).IsAssignableFrom(custom)
                ? (ExtensionEditor)Activator.CreateInstance(custom)
                : new TEditor();
            editor.ExtensionType = type;
            return editor;
        }

        /// <summary>Shows the instance's values in the fields.</summary>
        public virtual void BindToInstance(object instance)
        {
            if (instance == null)
                throw new ArgumentNullException(nameof(instance));
            this.EnsureEditorControl();
            foreach (var field in this.fields)
            {
                var value = field.Key.GetValue(instance);
                switch (field.Value)
                {
                    case CheckBox check:
                        check.Checked = value is bool b && b;
                        break;
                    case SelectList list:
                        list.SelectedValue = value?.ToString();
                        break;
                    case TextBox text:
                        text.Text = value is IEnumerable lines && !(value is string)
                            ? string.Join(Environment.NewLine, lines.Cast<object>().Select(ToText))
                            : ToText(value);
                        break;
                }
            }
            foreach (var editor in this.propertyEditors)
                editor.BindToControl(instance);
        }

        /// <summary>Puts the values entered in the fields into the instance.</summary>
        public virtual void WriteToInstance(object instance)
        {
            if (instance == null)
                throw new ArgumentNullException(nameof(instance));
            this.EnsureEditorControl();
            foreach (var field in this.fields)
            {
                var property = field.Key;
                object value;
                switch (field.Value)
                {
                    case CheckBox check:
                        value = check.Checked;
                        break;
                    case SelectList list:
                        value = string.IsNullOrEmpty(list.SelectedValue) ? null : Enum.Parse(Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType, list.SelectedValue);
                        break;
                    case TextBox text:
                        value = FromText(property.PropertyType, text.Text);
                        break;
                    default:
                        continue;
                }
                if (value == null && property.PropertyType.IsValueType && Nullable.GetUnderlyingType(property.PropertyType) == null)
                    value = Activator.CreateInstance(property.PropertyType);
                property.SetValue(instance, value);
            }
            foreach (var editor in this.propertyEditors)
                editor.WriteToInstance(instance);
        }

        private ISimpleControl EnsureEditorControl()
        {
            if (this.editorControl != null)
                return this.editorControl;
            if (this.ExtensionType == null)
                throw new InvalidOperationException("The editor has no extension type.");
            return this.editorControl = this.CreateEditorControl();
        }

        /// <summary>Makes the form: by default one field per persisted property.</summary>
        protected virtual ISimpleControl CreateEditorControl()
        {
            var form = new SimpleVirtualCompositeControl();
            var properties = this.ExtensionType.GetPersistentProperties()
                .Where(p => p.CanWrite && p.GetSetMethod() != null && p.GetCustomAttribute<BrowsableAttribute>(true)?.Browsable != false)
                .ToList();
            foreach (var property in properties)
            {
                var editorType = property.GetCustomAttribute<CustomEditorAttribute>(true)?.EditorType;
                if (editorType != null && typeof(PropertyEditor).IsAssignableFrom(editorType))
                {
                    var editor = (PropertyEditor)Activator.CreateInstance(editorType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { property }, null);
                    editor.EditorControl.Key = "ext_" + property.Name;
                    if (editor.EditorControl is Control c)
                        c.ID = "ext_" + property.Name;
                    this.propertyEditors.Add(editor);
                    form.Add(new SlimFormField(GetLabel(property), editor.EditorControl) { HelpText = GetHelpText(property) });
                    continue;
                }
                var control = CreateField(property);
                control.ID = "ext_" + property.Name;
                this.fields.Add(new KeyValuePair<PropertyInfo, Control>(property, control));
                form.Add(new SlimFormField(GetLabel(property), control) { HelpText = GetHelpText(property) });
            }
            if (this.fields.Count == 0 && this.propertyEditors.Count == 0 && !this.HideNoPropertiesMessage)
                form.Add(InfoBox.Info("There are no options to configure."));
            return form;
        }

        private static string GetLabel(PropertyInfo property) => (property.GetCustomAttribute<DisplayNameAttribute>(true)?.DisplayName ?? property.Name) + ":";

        private static string GetHelpText(PropertyInfo property) => property.GetCustomAttribute<DescriptionAttribute>(true)?.Description;

        private static Control CreateField(PropertyInfo property)
        {
            var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            if (type == typeof(bool))
                return new SimpleCheckBox();
            if (type.IsEnum)
            {
                var list = new SelectList(Enum.GetNames(type).Select(n => new SelectListItem(GetEnumText(type, n), n)));
                if (type != property.PropertyType)
                    list.Items.Insert(0, new SelectListItem(string.Empty, string.Empty));
                return list;
            }
            var text = new ValidatingTextBox
            {
                Required = property.GetCustomAttributes(true).Any(a => a.GetType().Name == "RequiredAttribute")
            };
            if (type == typeof(int) || type == typeof(long) || type == typeof(short))
                text.Type = ValidationDataType.Integer;
            else if (type == typeof(double) || type == typeof(decimal) || type == typeof(float))
                text.Type = ValidationDataType.Double;
            else if (IsListOfText(type) || property.GetCustomAttribute<FieldEditModeAttribute>()?.EditMode == FieldEditMode.Multiline)
            {
                text.TextMode = TextBoxMode.MultiLine;
                text.Rows = 4;
            }
            return text;
        }

        private static string GetEnumText(Type type, string name)
            => type.GetField(name)?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? name;

        private static bool IsListOfText(Type type)
            => type == typeof(string[]) || (type.IsGenericType && typeof(IEnumerable<string>).IsAssignableFrom(type));

        private static string ToText(object value) => value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : value?.ToString();

        private static object FromText(Type propertyType, string text)
        {
            var type = Nullable.GetUnderlyingType(propertyType) ?? propertyType;
            if (IsListOfText(type))
            {
                var lines = (text ?? string.Empty).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
                if (type == typeof(string[]) || type.IsAssignableFrom(typeof(string[])))
                    return lines;
                return Activator.CreateInstance(type, new object[] { lines });
            }
            if (string.IsNullOrEmpty(text))
                return null;
            if (type == typeof(string))
                return text;
            return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text);
        }
    }
}
