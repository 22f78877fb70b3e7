/*
 * Base for build importer editors bound to a template type: SetEditContext reads the template from
 * a BuildImporterEditorContext and casts it to TTemplate, and BindToForm does nothing.
 */
using System.Web.UI;
using Privobex.BuildMaster.Extensibility.BuildImporters;
using Privobex.BuildMaster.Web.Controls.Extensions.Internal;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.Controls.Extensions.BuildImporters
{
    public abstract class BuildImporterEditorBase<TTemplate> : ExtensionEditorBase<BuildImporterBase>
        where TTemplate : BuildImporterTemplateBase
    {
        protected TTemplate Template { get; set; }

        public override void BindToForm(BuildImporterBase extension)
        {
        }

        internal override void SetEditContext(ExtensionEditorContext context)
        {
            // Both casts throw InvalidCastException if the context or its template has another
            // type.
            this.Template = (TTemplate)((BuildImporterEditorContext)context).Template;
        }
    }
}
