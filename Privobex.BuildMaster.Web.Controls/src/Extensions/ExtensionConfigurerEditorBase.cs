using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.Configurers.Extension;
using Privobex.BuildMaster.Web;
using Privobex.Diagnostics;

namespace Privobex.BuildMaster.Web.Controls.Extensions
{
    /// <summary>
    /// Base class for all legacy extension configurer editors.
    /// </summary>
    public abstract class ExtensionConfigurerEditorBase : ExtensionEditorBase<ExtensionConfigurerBase>
    {
        /// <summary>
        /// Initializes a new instance of the ExtensionConfigurerEditorBase class.
        /// </summary>
        protected ExtensionConfigurerEditorBase()
        {
        }

        /// <summary>
        /// Configurer editors expose no context properties, so this accepts any context, including
        /// null, and keeps nothing.
        /// </summary>
        internal override void SetEditContext(Internal.ExtensionEditorContext context)
        {
        }
    }
}
