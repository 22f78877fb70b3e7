namespace Privobex.BuildMaster.Web.Controls.Extensions
{
    using Privobex.BuildMaster.Extensibility.Notifiers;
    using Privobex.BuildMaster.Web.Controls.Extensions.Internal;

    /// <summary>
    /// Base class for user controls that are to be used as notifier editors.
    /// </summary>
    public abstract class NotifierEditorBase : ExtensionEditorBase<NotifierBase>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NotifierEditorBase"/> class.
        /// </summary>
        protected NotifierEditorBase()
        {
        }

        /// <summary>
        /// Notifier editors take no values from the edit context, so the override does nothing.
        /// </summary>
        internal override void SetEditContext(ExtensionEditorContext context)
        {
        }
    }
}
