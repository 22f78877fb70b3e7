/*
 * Builds the form field for one operation argument: GetFormField pairs a label from GeneratedName
 * with the control from BuildEditorHtml and uses the property's description as help text. The
 * default control is a text input, a password input or a three-row textarea, chosen by the
 * property's FieldEditModeAttribute. It is bound to the client model through a planargvalue
 * data-bind on the property name. Subclasses override BuildEditorHtml or GeneratedName to supply
 * other controls or labels.
 */
using System.ComponentModel;
using System.Reflection;
using Privobex.BuildMaster.Web.Controls.Plans.ArgumentEditors;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.Controls.Plans
{
    public class OperationArgumentEditor
    {
        protected OperationArgumentEditor(PropertyInfo property)
            : this(ArgumentInfo.Get(property))
        {
            // The chained constructor runs first and tolerates null through the null-conditional
            // lookup, so a null property is rejected only here, after ArgumentInfo and EditMode
            // are set.
            if (property == null)
                throw new System.ArgumentNullException(nameof(property));
        }
        internal OperationArgumentEditor(ArgumentInfo argInfo)
        {
            this.ArgInfo = argInfo;
            this.EditMode = this.Property?.GetCustomAttribute<FieldEditModeAttribute>()?.EditMode;
        }

        protected internal IOperationEditorContext EditorContext { get; internal set; }
        protected FieldEditMode? EditMode { get; }
        protected PropertyInfo Property => this.ArgInfo.Property;
        protected virtual string GeneratedName
        {
            get
            {
                // The display name falls back to the property name and a colon is appended, so a
                // property Timeout with no DisplayNameAttribute gives Timeout:.
                return (this.Property.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName ?? this.Property.Name) + ":";
            }
        }

        private ArgumentInfo ArgInfo { get; }

        protected virtual ISimpleControl BuildEditorHtml()
        {
            var input = this.EditMode == FieldEditMode.Multiline ? new Element("textarea") { Attributes = { { "rows","3" } } }
                : this.EditMode == FieldEditMode.Password ? new Element("input") { Attributes = { { "type" , "password" } } }
                : new Element("input") { Attributes = { { "type", "text" } } };

            var info = ArgumentInfo.Get(this.Property);
            var placeholder = info.PlaceholderText;

            // A boolean argument with neither a placeholder nor a default value gets the
            // placeholder false.
            if (placeholder == null && this.Property.PropertyType == typeof(bool))
                placeholder = "false";

            if (placeholder != null)
                input.Attributes["placeholder"] = placeholder.ToString();

            input.Attributes["data-bind"] = "planargvalue: " + this.Property.Name;
            return input;
        }

        public Privobex.Web.Controls.SlimFormField GetFormField()
        {
            var label = this.GeneratedName;
            var desc = this.Property.GetCustomAttribute<System.ComponentModel.DescriptionAttribute>()?.Description;

            return new SlimFormField(label, this.BuildEditorHtml())
            {
                HelpText = new LiteralHtml(desc)
            };
        }

    }
}
