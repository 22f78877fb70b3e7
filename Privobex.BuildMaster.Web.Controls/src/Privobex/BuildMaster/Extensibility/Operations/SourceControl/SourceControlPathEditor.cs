/*
 * Argument editor that replaces the default control with a plain text input whose data-bind adds
 * scmbrowser: ProviderName beside the usual planargvalue binding. It ignores edit mode and
 * placeholder.
 */
using System.Reflection;
using Privobex.BuildMaster.Web.Controls.Plans;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Extensibility.Operations.SourceControl
{
    public sealed class SourceControlPathEditor : OperationArgumentEditor
    {
        public SourceControlPathEditor(PropertyInfo property)
            : base(property)
        {

        }

        protected override ISimpleControl BuildEditorHtml()
        {
            return new Element("input")
            {
                Attributes =
                {
                    { "type", "text" },
                    { "data-bind", string.Format("planargvalue: {0}, scmbrowser: ProviderName", this.Property.Name) }
                }
            };
        }
    }
}
