/*
 * Adapts the extension editor base to an older action-editor API. Derived classes implement
 * BindActionToForm and CreateActionFromForm, and their validation hooks receive
 * ActionEditorValidationEventArgs instead of the generic ValidationEventArgs. BindToForm only
 * records the action, and the binding runs later in OnLoad. The wrapper args convert implicitly in
 * both directions, which lets the sealed overrides, the virtual overloads and the events pass one
 * validation object between the two shapes.
 */
using System.Web.UI;
using Privobex.BuildMaster.Extensibility.Actions;
using Privobex.BuildMaster.Web.Controls.Extensions;

namespace Privobex.BuildMaster.Web.Controls
{
	[System.Obsolete("Note the name: *Old*ActionEditorBase. Switch to ActionEditorBase.")]
    /// <summary>
    /// Abstract base class for user control-based action editors.
    /// </summary>
    public abstract class OldActionEditorBase : Extensions.ActionEditorBase
    {
        /// <summary>
        /// Action passed to BindToForm and held until OnLoad; null means there is nothing to bind.
        /// </summary>
        private ActionBase _actionToBind = null;

        /// <summary>
        /// When implemented in a derived class, this method should bind the specified action to the form elements.
        /// </summary>
        public abstract void BindActionToForm(ActionBase action);

        /// <summary>
        /// When implemented in a derived class, this method should return new action based on the form's state.
        /// </summary>
        public abstract ActionBase CreateActionFromForm();

        #region Events

        public new event System.EventHandler<ActionEditorValidationEventArgs> ValidateBeforeCreate
        {
            add
            {
                // The cast runs the implicit conversion, so each handler gets a new wrapper around
                // the base's args.
                base.ValidateBeforeCreate += (s, e) => value(s, (ActionEditorValidationEventArgs)e);
            }
            remove
            {
                base.ValidateBeforeCreate -= (s, e) => value(s, (ActionEditorValidationEventArgs)e);
            }
        }
        public new event System.EventHandler<ActionEditorValidationEventArgs> ValidateBeforeSave
        {
            add
            {
                base.ValidateBeforeSave += (s, e) => value(s, (ActionEditorValidationEventArgs)e);
            }
            remove
            {
                base.ValidateBeforeSave -= (s, e) => value(s, (ActionEditorValidationEventArgs)e);
            }
        }
        protected sealed override void OnValidateBeforeCreate(ValidationEventArgs<ActionBase> e)
        {
            // The cast selects the wrapper overload; without it this call would resolve to this
            // same method and recurse.
            this.OnValidateBeforeCreate((ActionEditorValidationEventArgs)e);
        }
        protected sealed override void OnValidateBeforeSave(ValidationEventArgs<ActionBase> e)
        {
            this.OnValidateBeforeSave((ActionEditorValidationEventArgs)e);
        }

        protected virtual void OnValidateBeforeSave(ActionEditorValidationEventArgs e)
        {
            // The call must go through base: the argument converts back to the inner
            // ValidationEventArgs, and a plain call with it would land in the sealed override
            // above, which calls this method again.
            base.OnValidateBeforeSave(e);
        }
        protected virtual void OnValidateBeforeCreate(ActionEditorValidationEventArgs e)
        {
            base.OnValidateBeforeCreate(e);
        }
        #endregion

        #region ActionEditorBase Members

        /// <summary>
        /// Binds the specified action to the form elements.
        /// </summary>
        public sealed override void BindToForm(ActionBase extension)
        {
            // A second call before load replaces the pending action, so only the last one is
            // bound.
            _actionToBind = extension;
        }

        /// <summary>
        /// When implemented in a derived class, this method should return new action based on the form's state.
        /// </summary>
        public sealed override ActionBase CreateFromForm()
        {
            return this.CreateActionFromForm();
        }
        #endregion

        protected override void OnLoad(System.EventArgs e)
        {
            base.OnLoad(e);
            // Base load runs first; if BindToForm was never called, the derived form is left as it
            // is.
            if (_actionToBind != null) {
                this.BindActionToForm(_actionToBind);
            }
        }
    }

    public class ActionEditorValidationEventArgs : System.EventArgs
    {
        private ValidationEventArgs<ActionBase> _innerArgs;

        /// <summary>
        /// Private, so a wrapper around existing args is made only through the implicit conversion
        /// below.
        /// </summary>
        private ActionEditorValidationEventArgs(ValidationEventArgs<ActionBase> innerArgs)
        {
            _innerArgs = innerArgs;
        }
        public ActionEditorValidationEventArgs()
            : this(new ValidationEventArgs<ActionBase>())
        {
        }
        public ActionEditorValidationEventArgs(ActionBase action)
            : this(new ValidationEventArgs<ActionBase>(action))
        {
        }

		/// <summary>
		/// Defines an implicit conversion of a wrapper class to the inner ValidationEventArgs object.
		/// </summary>
		/// <param name="e">Event args to convert.</param>
		/// <returns>Inner ValidationEventArgs.</returns>
		public static implicit operator ValidationEventArgs<ActionBase>(ActionEditorValidationEventArgs e)
        {
            // Returns the wrapped args, so values set through this wrapper appear in the result.
            return e._innerArgs;
        }
        public static implicit operator ActionEditorValidationEventArgs(ValidationEventArgs<ActionBase> e)
        {
            return new ActionEditorValidationEventArgs(e);
        }

        public ActionBase Action
        {
            get { return _innerArgs.Extension; }
        }

        public string Message
        {
            get { return _innerArgs.Message; }
            set { _innerArgs.Message = value; }
        }

        [System.Obsolete("Use ValidLevel")]
        public bool IsValid
        {
            // Warning counts as valid here; assigning true sets Valid and replaces any Warning.
            get { return (this.ValidLevel != ActionEditorValidLevels.Error); }
            set { this.ValidLevel = value ? ActionEditorValidLevels.Valid : ActionEditorValidLevels.Error; }
        }
        [System.Obsolete("Use ValidLevel")]
        public bool IssueWarning
        {
            get { return (this.ValidLevel == ActionEditorValidLevels.Warning); }
            set { this.ValidLevel = ActionEditorValidLevels.Warning; }
        }
        public ActionEditorValidLevels ValidLevel
        {
            // Error and Warning pair with the matching level in each direction, with Valid given
            // as the last argument.
            get { return Util.Decode<ActionEditorValidLevels>(_innerArgs.ValidLevel, ValidationLevels.Error, ActionEditorValidLevels.Error, ValidationLevels.Warning, ActionEditorValidLevels.Warning, ActionEditorValidLevels.Valid); }
            set { _innerArgs.ValidLevel = Util.Decode<ValidationLevels>(value, ActionEditorValidLevels.Error, ValidationLevels.Error, ActionEditorValidLevels.Warning, ValidationLevels.Warning, ValidationLevels.Valid); }
        }
    }
}
