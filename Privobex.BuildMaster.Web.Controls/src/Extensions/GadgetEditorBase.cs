namespace Privobex.BuildMaster.Web.Controls.Extensions
{
    using Privobex.BuildMaster.Extensibility.Gadgets;
    using Privobex.BuildMaster.Web.Controls.Extensions.Internal;

    /// <summary>
    /// Base class for user controls that are to be used as gadget editors.
    /// </summary>
    public abstract class GadgetEditorBase : ExtensionEditorBase<GadgetBase>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GadgetEditorBase"/> class.
        /// </summary>
        protected GadgetEditorBase()
        {
        }

        /// <summary>
        /// Gadget editors take no values from the edit context, so the override does nothing.
        /// </summary>
        internal override void SetEditContext(ExtensionEditorContext context)
        {
        }
    }
}
