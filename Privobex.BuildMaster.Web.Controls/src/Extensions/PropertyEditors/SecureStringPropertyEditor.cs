using System.Reflection;
using System.Security;
using System.Web.UI.WebControls;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.Controls.Extensions.PropertyEditors
{
    using ValidatingTextBox = Privobex.Web.Controls.ValidatingTextBox;
    /// <summary>
    /// Provides a secure string type property editor for extension components.
    /// </summary>
    public class SecureStringPropertyEditor : PropertyEditor
    {
        public SecureStringPropertyEditor(PropertyInfo property)
            : base(property, new ValidatingTextBox())
        {
            this.EditorControl.TextMode = this.EditMode == Privobex.Web.FieldEditMode.Multiline ? TextBoxMode.MultiLine : TextBoxMode.Password;
        }

        protected ValidatingTextBox EditorControl => (ValidatingTextBox)base.EditorControl;

        /// <summary>
        /// Binds the rendered edit form from values of the specified configuration instance.
        /// </summary>
        /// <param name="instance">Instance to bind to.</param>
        protected internal override void BindToControl(object instance)
        {
            // The stored secret is never shown. A missing or empty one makes the field required;
            // otherwise an "unchanged" hint appears.
            var currentValue = this.Property.GetValue(instance) as SecureString;
            if (currentValue == null || currentValue.Length == 0)
            {
                this.EditorControl.Required = this.Required;
            }
            else
            {
                this.EditorControl.DefaultText = "unchanged";
            }
        }
        /// <summary>
        /// When overridden in a derived class, updates the values of the specified configuration instance from the rendered UI.
        /// </summary>
        /// <param name="instance">Instance to populate.</param>
        protected internal override void WriteToInstance(object instance)
        {
            // A blank entry keeps the existing secret, so this editor cannot clear a stored one.
            if (!string.IsNullOrEmpty(this.EditorControl.Text))
            {
                var secure = new SecureString();
                foreach (var c in this.EditorControl.Text)
                {
                    secure.AppendChar(c);
                }

                // The copy is made read-only before it is assigned, so it cannot be changed
                // through the property.
                secure.MakeReadOnly();
                this.Property.SetValue(instance, secure);
            }
        }

        protected internal override string GetRawValue()
        {
            // Returns the plain typed text, or null when the field is blank.
            return string.IsNullOrEmpty(this.EditorControl.Text) ? null : this.EditorControl.Text;
        }
    }
}
