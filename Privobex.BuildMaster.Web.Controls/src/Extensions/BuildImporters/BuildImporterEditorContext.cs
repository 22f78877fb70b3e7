/*
 * Carries the build importer template an editor works on; the generic subclass passes the same
 * template to the base constructor and keeps a TTemplate-typed copy, so callers get the typed
 * template and untyped code can still read it.
 */
using Privobex.BuildMaster.Extensibility.BuildImporters;
using Privobex.BuildMaster.Web.Controls.Extensions.Internal;

namespace Privobex.BuildMaster.Web.Controls.Extensions.BuildImporters
{
    [UndisclosedAttribute]
    public sealed class BuildImporterEditorContext<TTemplate> : BuildImporterEditorContext
        where TTemplate : BuildImporterTemplateBase
    {
        public BuildImporterEditorContext(TTemplate template)
            : base(template)
        {
            // The base already stored this object, so both Template properties refer to the same
            // template.
            this.Template = template;
        }

        /// <summary>
        /// Hides the base property with the TTemplate type, so no cast is needed.
        /// </summary>
        public new TTemplate Template { get; private set; }
    }

    [UndisclosedAttribute]
    public class BuildImporterEditorContext : ExtensionEditorContext
    {
        public BuildImporterEditorContext(BuildImporterTemplateBase template)
        {
            this.Template = template;
        }

        public BuildImporterTemplateBase Template { get; private set; }
    }
}
