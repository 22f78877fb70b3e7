using System.Reflection;
using System.Web.UI.WebControls;
using Privobex.Documentation;
using Privobex.Web;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.Controls.Extensions.PropertyEditors
{
    using ValidatingTextBox = Privobex.Web.Controls.ValidatingTextBox;
    /// <summary>
    /// Provides a string type property editor for extension components.
    /// </summary>
    public class StringPropertyEditor : PropertyEditor
    {
        protected ValidatingTextBox EditorControl => (ValidatingTextBox)base.EditorControl;

        public StringPropertyEditor(PropertyInfo property)
            : base(property, new ValidatingTextBox())
        {
            // A Password edit mode shows "unchanged" as its hint. A non-blank
            // PlaceholderTextAttribute set later replaces that hint.
            switch (this.EditMode)
            {
                case FieldEditMode.Multiline:
                    this.EditorControl.TextMode = TextBoxMode.MultiLine;
                    this.EditorControl.Rows = 3;
                    break;
                case FieldEditMode.Password:
                    this.EditorControl.DefaultText = "unchanged";
                    this.EditorControl.TextMode = TextBoxMode.Password;
                    break;
            }

            this.EditorControl.Required = this.Required;
            
            var placeholderText = this.Property.GetCustomAttribute<PlaceholderTextAttribute>()?.Text;
            if (!string.IsNullOrWhiteSpace(placeholderText))
                this.EditorControl.DefaultText = placeholderText;
        }

        /// <summary>
        /// Binds the rendered edit form from values of the specified configuration instance.
        /// </summary>
        /// <param name="instance">Instance to bind to.</param>
        protected internal override void BindToControl(object instance)
        {
            // Null shows as empty. Note that in Password mode this still places the stored value
            // in the text box.
            this.EditorControl.Text = this.Property.GetValue(instance, null)?.ToString() ?? string.Empty;
        }
        /// <summary>
        /// When overridden in a derived class, updates the values of the specified configuration instance from the rendered UI.
        /// </summary>
        /// <param name="instance">Instance to populate.</param>
        protected internal override void WriteToInstance(object instance)
        {
            // In Password mode a blank entry keeps the stored value. In every other mode even
            // empty text is written back.
            if (this.EditorControl.TextMode != TextBoxMode.Password || !string.IsNullOrEmpty(this.EditorControl.Text))
            {
                this.Property.SetValue(instance, this.EditorControl.Text, null);
            }
        }

        protected internal override string GetRawValue()
        {
            // The same rule as WriteToInstance: a blank password gives null, while blank text in
            // other modes gives an empty string.
            return (this.EditorControl.TextMode != TextBoxMode.Password || !string.IsNullOrEmpty(this.EditorControl.Text))
                ? this.EditorControl.Text 
                : null;
        }
    }
}
