using System;
using Privobex.BuildMaster.Extensibility.Providers;
using Privobex.BuildMaster.Web.Controls.Extensions.Internal;

namespace Privobex.BuildMaster.Web.Controls.Extensions
{
    /// <summary>
    /// Provides a user interface for editing components that extend <see cref="ProviderBase"/>.
    /// </summary>
    public abstract class ProviderEditorBase : ExtensionEditorBase<ProviderBase>
    {
        /// <summary>
        /// Initializes a new instance of the ProviderEditorBase class.
        /// </summary>
        protected ProviderEditorBase()
        {
        }

        /// <summary>
        /// Gets the internal editor context.
        /// </summary>
        public IProviderEditorContext EditorContext { get; private set; }

        /// <summary>
        /// Set only by the base getter of DisplayLogCommandLineArgumentsCheckBox.
        /// </summary>
        private bool baseGetterRead;

        /// <summary>
        /// Gets a value indicating whether the "Log Full Command Line/Arguments" checkbox should be shown, which defaults
        /// to "true."
        /// </summary>
        public virtual bool DisplayLogCommandLineArgumentsCheckBox
        {
            get { this.baseGetterRead = true; return true; }
        }

        public bool? DisplayLogCommandLineArgumentsCheckBox2
        {
            get
            {
                // The getter is read for its side effect on baseGetterRead; the value itself is not
                // used.
                var x = this.DisplayLogCommandLineArgumentsCheckBox;

                // An override that never calls the base getter leaves the flag unset and gives
                // false; otherwise the result is null.
                if (!this.baseGetterRead)
                    return false;
                else
                    return null;
            }
        }

        internal override void SetEditContext(ExtensionEditorContext context)
        {
            // Provider editors need a provider context; any other kind of context throws,
            // including Empty.
            if (context == null) throw new ArgumentNullException("context");
            var providerContext = context as IProviderEditorContext;
            if (providerContext == null) throw new ArgumentException(string.Format("IProviderEditorContext was expected; received {0}", context.GetType()), "context");
            this.EditorContext = providerContext;
        }
    }
}
