using System.Web.UI;
using Privobex.BuildMaster.Extensibility.Providers.SourceControl;
using Privobex.BuildMaster.Web.Controls.Extensions.Internal;

namespace Privobex.BuildMaster.Web.Controls.Extensions
{
    /// <summary>
    /// Provides a base class for custom editors for extension component types that need finer-grain control.
    /// </summary>
    public abstract class RepositoryEditorBase : ExtensionEditorBase<RepositoryBase>
    {
        protected RepositoryEditorBase()
        {
        }

        /// <summary>
        /// Gets a heading to use above the editable repository information.
        /// </summary>
        public virtual string DescriptionHeading
        {
            get { return "Repository Information"; }
        }

        /// <summary>
        /// Gets a description to use above the editable repository information.
        /// </summary>
        public virtual string DescriptionContent
        {
            get { return "This source control provider supports defining multiple repositories."; }
        }

        public ProviderEditorBase ProviderEditor
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the provider editor context from the owning <see cref="ProviderEditorBase"/> control.
        /// </summary>
        /// <returns>Context of <see cref="ProviderEditorBase"/> containing this editor.</returns>
        protected IProviderEditorContext GetProviderEditorContext()
        {
            // Walks up the control tree from the direct parent, so this editor need not be an
            // immediate child of the provider's host.
            Control p = this.Parent;
            while (p != null)
            {
                // Stops at the first enclosing host for provider extensions; hosts for other
                // extension types are passed over.
                if (p is ExtensionEditorHostBase<Extensibility.Providers.ProviderBase>)
                    break;

                p = p.Parent;
            }

            // Returns null when no provider host encloses this editor, for example before it is
            // added to a page.
            if (p == null)
                return null;

            var phost = ((ExtensionEditorHostBase<Extensibility.Providers.ProviderBase>)p).ExtensionEditor as ProviderEditorBase;
            // A provider host whose editor is not a ProviderEditorBase yields no context either.
            if (phost == null)
                return null;

            return phost.EditorContext;
        }

        /// <summary>
        /// Sealed with an empty body, so derived editors cannot act on the generic edit context.
        /// </summary>
        internal sealed override void SetEditContext(Internal.ExtensionEditorContext context)
        {
        }
    }
}
