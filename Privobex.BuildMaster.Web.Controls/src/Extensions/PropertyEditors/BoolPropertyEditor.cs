using System;
using System.ComponentModel;
using System.Reflection;
using System.Web.UI.WebControls;
using Privobex.Web;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.Controls.Extensions.PropertyEditors
{
    /// <summary>
    /// Provides a bool type property editor for extension components.
    /// </summary>
    public class BoolPropertyEditor : PropertyEditor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BoolPropertyEditor"/> class.
        /// </summary>
        /// <param name="property">Property to create editor for.</param>
        public BoolPropertyEditor(PropertyInfo property)
            : base(property, new SimpleCheckBox())
        {
            // The checkbox carries its own label text. A trailing colon is trimmed, so "Enabled:"
            // shows as "Enabled".
            var displayName = this.Property.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName ?? this.Property.Name;
            this.EditorControl.Text = displayName.TrimEnd(':');
        }

        protected CheckBox EditorControl => (CheckBox)base.EditorControl;

        /// <summary>
        /// Binds the rendered edit form from values of the specified configuration instance.
        /// </summary>
        /// <param name="instance">Instance to bind to.</param>
        protected internal override void BindToControl(object instance)
        {
            // Unboxing to bool requires the property to actually hold a bool, which the type check
            // in GetPropertyEditor makes sure of.
            this.EditorControl.Checked = (bool)this.Property.GetValue(instance, null);
        }
        /// <summary>
        /// When overridden in a derived class, updates the values of the specified configuration instance from the rendered UI.
        /// </summary>
        /// <param name="instance">Instance to populate.</param>
        protected internal override void WriteToInstance(object instance)
        {
            this.Property.SetValue(instance, this.EditorControl.Checked, null);
        }

        /// <summary>
        /// Always yields a value ("True" or "False"), so a bool key is always present in the raw
        /// configuration.
        /// </summary>
        protected internal override string GetRawValue()
        {
            return this.EditorControl.Checked.ToString();
        }

        /// <summary>
        /// Wraps a checkbox and forwards all post handling to it. When AutoPostBack is set, it also
        /// writes a script block after the checkbox.
        /// </summary>
        private class SimpleCheckBoxContainer : ISimplePostControl
        {
            private ISimplePostControl checkbox;

            public SimpleCheckBoxContainer(SimpleCheckBox checkbox)
            {
                this.checkbox = checkbox;
            }

            public bool AutoPostBack { get; set; }

            bool ISimplePostControl.IsParticipatingInPost => this.checkbox.IsParticipatingInPost;

            string ISimplePostControl.Key
            {
                get { return this.checkbox.Key; }
                set { this.checkbox.Key = value; }
            }

            void ISimplePostControl.ProcessValidPost()
            {
                this.checkbox.ProcessValidPost();
            }

            void ISimplePostControl.SetValue(string value)
            {
                this.checkbox.SetValue(value);
            }

            /// <summary>
            /// The checkbox is always written first; the script block follows only when
            /// AutoPostBack is on.
            /// </summary>
            void ISimpleControl.WriteHtml(SlimHtmlTextWriter writer)
            {
                ((ISimpleControl)this.checkbox).WriteHtml(writer);

                if (!this.AutoPostBack)
                    return;

                writer.Write("<script type=\"text/javascript\">");
                writer.Write("</script>");
            }
        }
    }
}
