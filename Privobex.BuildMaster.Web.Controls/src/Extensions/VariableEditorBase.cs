using Privobex.BuildMaster.Extensibility.Variables;
using Privobex.BuildMaster.Web.Controls.Extensions.Internal;

namespace Privobex.BuildMaster.Web.Controls.Extensions
{
    /// <summary>
    /// Provides a user interface for editing components that extend <see cref="VariableBase"/>.
    /// </summary>
    public abstract class VariableEditorBase : ExtensionEditorBase<VariableBase>
    {
        /// <summary>
        /// Initializes a new instance of the VariableEditorBase class.
        /// </summary>
        protected VariableEditorBase()
        {
        }

        /// <summary>
        /// Variable editors accept any context, including Empty, and keep none of it.
        /// </summary>
        internal override void SetEditContext(ExtensionEditorContext context)
        {
            // do nothing
        }
    }
}
