using System.ComponentModel;
using System.Reflection;
using Privobex.BuildMaster.Extensibility;
using Privobex.Web;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.Controls.Extensions.PropertyEditors
{
    /// <summary>
    /// base class for sub-editors in ExtensionEditors
    /// </summary>
    public abstract class PropertyEditor
    {
        #region Constructors

        /// <summary>
        /// The constructor reads the FieldEditModeAttribute once, so subclass constructors can rely
        /// on EditMode.
        /// </summary>
        protected PropertyEditor(PropertyInfo property, ISimplePostControl editorControl)
        {
            this.Property = property;
            this.EditorControl = editorControl;
            this.EditMode = property.GetCustomAttribute<FieldEditModeAttribute>()?.EditMode;
        }

        #endregion

        #region Properties

        protected FieldEditMode? EditMode { get; }

        protected ISimplePostControl EditorControl { get; }

        protected internal PropertyInfo Property { get; }

        /// <summary>
        /// Gets the input label for this editor control.
        /// </summary>
        protected virtual string EditorLabel
        {
            get
            {
                // The label falls back to the property name and always ends in ":", e.g. "Host:".
                return (this.Property.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName ?? this.Property.Name) + ":";
            }
        }

        /// <summary>
        /// Gets the help text for this editor control. By default, the description attribute of the property is used.
        /// </summary>
        public virtual string EditorHelpText
        {
            get
            {
                return this.Property.GetCustomAttribute<DescriptionAttribute>()?.Description;
            }
        }

        /// <summary>
        /// True only when the property has the documentation RequiredAttribute.
        /// </summary>
        public virtual bool Required => this.Property.GetCustomAttribute<Documentation.RequiredAttribute>() != null;

        #endregion

        #region Public/Protected Methods

        /// <summary>
        /// Builds the label, the control and the help text. When there is no Description, the help
        /// text is built from null.
        /// </summary>
        public SlimFormField GetFormField()
        {
            return new SlimFormField(
                this.EditorLabel,
                this.EditorControl
            )
            {
                HelpText = new LiteralHtml(this.EditorHelpText)
            };
        }

        /// <summary>
        /// Binds the rendered edit form from values of the specified configuration instance.
        /// </summary>
        /// <param name="instance">Instance to bind to.</param>
        protected internal abstract void BindToControl(object instance);
        /// <summary>
        /// When overridden in a derived class, updates the values of the specified configuration instance from the rendered UI.
        /// </summary>
        /// <param name="instance">Instance to populate.</param>
        protected internal abstract void WriteToInstance(object instance);

        /// <summary>
        /// Get the value that was posted, but not typed yet.
        /// </summary>
        protected internal abstract string GetRawValue();

        /// <summary>
        /// After ensuring that all values have been read, but prior to rendering, allows the editor to add it's own updates
        /// </summary>
        protected internal virtual void ProcessAllValues(Privobex.Extensibility.IComponentConfiguration config)
        {
        }

        #endregion
    }
}
