namespace Privobex.BuildMaster.Web.Controls.Extensions.Internal
{
    /// <summary>
    /// Base class for the contexts passed to extension editors.
    /// </summary>
    public abstract class ExtensionEditorContext
    {
        /// <summary>
        /// A context that carries no information.
        /// </summary>
        public static readonly ExtensionEditorContext Empty = new EmptyExtensionEditorContext();

        /// <summary>
        /// Initializes a new instance of the ExtensionEditorContext class.
        /// </summary>
        protected ExtensionEditorContext()
        {
        }

        /// <summary>
        /// The only concrete subclass; Empty is the single shared instance of it.
        /// </summary>
        private sealed class EmptyExtensionEditorContext : ExtensionEditorContext
        {
            public EmptyExtensionEditorContext()
            {
            }
        }
    }
}
