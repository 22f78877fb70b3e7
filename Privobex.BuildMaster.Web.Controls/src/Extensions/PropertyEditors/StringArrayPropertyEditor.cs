using System;
using System.Linq;
using System.Reflection;
using System.Web.UI.WebControls;
using Privobex.Web;

namespace Privobex.BuildMaster.Web.Controls.Extensions.PropertyEditors
{
    /// <summary>
    /// Provides a multiline string type property editor for extension components.
    /// </summary>
    public class StringArrayPropertyEditor : StringPropertyEditor
    {
        public StringArrayPropertyEditor(PropertyInfo property)
            : base(property)
        {
            this.EditorControl.TextMode = TextBoxMode.MultiLine;
            this.EditorControl.Rows = 5;
        }

        /// <summary>
        /// The label shows one entry per line, e.g. "Servers: (one per line)".
        /// </summary>
        protected override string EditorLabel => (base.EditorLabel + " (one per line)");

        /// <summary>
        /// Binds the rendered edit form from values of the specified configuration instance.
        /// </summary>
        /// <param name="instance">Instance to bind to.</param>
        protected internal override void BindToControl(object instance)
        {
            this.EditorControl.Text = string.Join(
                Environment.NewLine,
                (string[])this.Property.GetValue(instance, null) ?? new string[0]
            );
        }
        /// <summary>
        /// When overridden in a derived class, updates the values of the specified configuration instance from the rendered UI.
        /// </summary>
        /// <param name="instance">Instance to populate.</param>
        protected internal override void WriteToInstance(object instance)
        {
            // An empty box stores null, not an empty array.
            if (string.IsNullOrEmpty(this.EditorControl.Text))
            {
                this.Property.SetValue(instance, null);
            }
            else
            {
                // Splits on either line ending, so both CRLF and LF input work. Blank lines stay
                // as empty entries.
                this.Property.SetValue(instance, System.Text.RegularExpressions.Regex.Split(this.EditorControl.Text, @"\r?\n"), null);
            }
        }

        protected internal override string GetRawValue()
        {
            return AH.NullIf(this.EditorControl.Text, string.Empty);
        }
    }
}
