/*
 * Builds a plan editor's text input for a file-path argument, with a browser bound to the
 * argument's value. Files are listed only when the property's attribute asks for them, and that
 * flag is read once, in the constructor.
 */
using System.Reflection;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.Controls.Plans
{
    public sealed class FilePathArgumentEditor : OperationArgumentEditor
    {
        private readonly bool includeFiles;
        public FilePathArgumentEditor(PropertyInfo prop)
            : base(prop)
        {
            // Read once at construction. Without the attribute, only folders are browsed.
            this.includeFiles = prop.GetCustomAttribute<FilePathEditorAttribute>()?.IncludeFiles ?? false;
        }

        protected override ISimpleControl BuildEditorHtml()
        {
            // For a property named Path with files included, the binding reads "planargvalue:
            // Path, filebrowser: { files: true }". The doubled braces in the format string produce
            // the literal braces.
            return new Element("input")
            {
                Attributes =
                {
                    { "type", "text" },
                    { "data-bind", string.Format("planargvalue: {0}, filebrowser: {{ files: {1} }}", this.Property.Name, this.includeFiles ? "true" : "false") }
                }
            };
        }
    }
}
