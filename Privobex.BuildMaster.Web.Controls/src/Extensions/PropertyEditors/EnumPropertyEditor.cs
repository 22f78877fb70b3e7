using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.Controls.Extensions.PropertyEditors
{
    /// <summary>
    /// Provides a Enum type property editor for extension components.
    /// </summary>
    public class EnumPropertyEditor : PropertyEditor
    {
        /// <summary>
        /// One option per enum member. The option text is the member's Description if it has one,
        /// else its name; the option value is the member's numeric value as a string.
        /// </summary>
        public EnumPropertyEditor(PropertyInfo property)
            : base(property, new Select())
        {
            this.EditorControl.Items.AddRange(
                this.Property.PropertyType.GetFields(BindingFlags.Public | BindingFlags.Static)
                .Select(
                    f => (
                        f.Name,
                        TextAttribute: f.GetCustomAttribute<DescriptionAttribute>(),
                        Value: (int)f.GetValue(null)
                    )
                )
                .Select(
                    f => (
                        Text: f.TextAttribute != null ? f.TextAttribute.Description : f.Name,
                        f.Value
                    )
                )
                .Select(f => new Option(f.Text, f.Value.ToString()))
                .ToArray()
            );
        }

        protected Select EditorControl => (Select)base.EditorControl;

        /// <summary>
        /// Binds the rendered edit form from values of the specified configuration instance.
        /// </summary>
        /// <param name="instance">Instance to bind to.</param>
        protected internal override void BindToControl(object instance)
        {
            // The select is bound to the numeric value, e.g. a value of 2 selects the option whose
            // value is "2".
            this.EditorControl.SelectedValue = Convert.ToInt32(this.Property.GetValue(instance, null)).ToString();
        }
        /// <summary>
        /// When overridden in a derived class, updates the values of the specified configuration instance from the rendered UI.
        /// </summary>
        /// <param name="instance">Instance to populate.</param>
        protected internal override void WriteToInstance(object instance)
        {
            // int.Parse throws if the selected value is not numeric. Since the options come from
            // the enum, they are always numeric.
            if (!string.IsNullOrEmpty(this.EditorControl.SelectedValue))
                this.Property.SetValue(instance, int.Parse(this.EditorControl.SelectedValue), null);
        }

        protected internal override string GetRawValue()
        {
            // Text that does not parse as an int gives null, so that key is left out of the raw
            // configuration.
            int? value = AH.ParseInt(this.EditorControl.SelectedValue);
            return value?.ToString();
        }
    }
}
