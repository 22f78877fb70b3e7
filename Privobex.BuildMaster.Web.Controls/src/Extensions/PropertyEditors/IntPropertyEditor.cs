using System;
using System.Reflection;
using System.Web.UI.WebControls;
using Privobex.Web;

namespace Privobex.BuildMaster.Web.Controls.Extensions.PropertyEditors
{
    /// <summary>
    /// Provides a int type property editor for extension components.
    /// </summary>
    public class IntPropertyEditor : StringPropertyEditor
    {
        public IntPropertyEditor(PropertyInfo property)
            : base(property)
        {
            // Reuses the text box but validates its input as an integer.
            this.EditorControl.Type = ValidationDataType.Integer;
        }

        /// <summary>
        /// Updates the values of the specified configuration instance from the rendered UI.
        /// </summary>
        /// <param name="instance">Instance to populate.</param>
        protected internal override void WriteToInstance(object instance)
        {
            // Empty or non-numeric text is stored as 0.
            this.Property.SetValue(instance, AH.ParseInt(this.EditorControl.Text) ?? 0, null);
        }

        protected internal override string GetRawValue()
        {
            // Normalizes the text through a parse, so text that is not an int yields null.
            int? value = AH.ParseInt(this.EditorControl.Text);
            return value?.ToString();
        }
    }
}
