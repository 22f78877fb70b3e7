using System;
using Privobex.BuildMaster.Extensibility.Predicates;
using Privobex.BuildMaster.Web.Controls.Extensions.Internal;

namespace Privobex.BuildMaster.Web.Controls.Extensions
{
    /// <summary>
    /// Base class for all legacy predicate editors.
    /// </summary>
    public abstract class PredicateEditorBase : ExtensionEditorBase<PredicateBase>
    {
        /// <summary>
        /// Initializes a new instance of the PredicateEditorBase class.
        /// </summary>
        protected PredicateEditorBase()
        {
        }

        /// <summary>
        /// Gets a context object representing the current editor environment.
        /// </summary>
        public IPredicateEditorContext EditorContext { get; private set; }

        /// <summary>
        /// Left overridable; a subclass that replaces this without calling it leaves EditorContext
        /// null.
        /// </summary>
        internal override void SetEditContext(ExtensionEditorContext context)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            // Unlike the issue tracker editor, this passes the parameter name to
            // ArgumentException, so callers can see which argument was rejected.
            var typedContext = context as IPredicateEditorContext;
            if (typedContext == null)
                throw new ArgumentException(string.Format("IPredicateEditorContext was expected; received {0}", context.GetType()), "context");

            // typedContext is already of this type, so the cast always succeeds.
            this.EditorContext = (IPredicateEditorContext)typedContext;
        }
    }
}
