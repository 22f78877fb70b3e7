using System;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.IssueTrackerConnections;
using Privobex.BuildMaster.Extensibility.Resources;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Controls.Extensions.Internal;
using Privobex.Diagnostics;

namespace Privobex.BuildMaster.Web.Controls.Extensions
{
    /// <summary>
    /// Base class for all legacy issue tracker application configuration editors.
    /// </summary>
    public abstract class IssueTrackerApplicationConfigurationEditorBase : ExtensionEditorBase<IssueTrackerApplicationConfigurationBase>
    {
        /// <summary>
        /// Initializes a new instance of the IssueTrackerApplicationConfigurationEditorBase class.
        /// </summary>
        protected IssueTrackerApplicationConfigurationEditorBase()
        {
        }

        /// <summary>
        /// Gets a context object representing the current editor environment.
        /// </summary>
        public IIssueTrackerApplicationConfigurationEditorContext EditorContext { get; private set; }

        /// <summary>
        /// Sealed so editors of this kind always get a typed context through this check; a subclass
        /// cannot replace how EditorContext is assigned.
        /// </summary>
        internal sealed override void SetEditContext(ExtensionEditorContext context)
        {
            // A null context fails here rather than as a NullReferenceException in the GetType
            // call below.
            if (context == null)
                throw new ArgumentNullException("context");

            // A context of another kind is rejected with its runtime type in the message, so
            // EditorContext is never left null after a successful call.
            var typedContext = context as IIssueTrackerApplicationConfigurationEditorContext;
            if (typedContext == null)
                throw new ArgumentException(string.Format("IIssueTrackerApplicationConfigurationEditorContext was expected; received {0}", context.GetType()));

            this.EditorContext = typedContext;
        }
    }
}
